/*
 * Draws the drag feedback for a multi-cell selection as a column of blue outlines, one per
 * selected cell. Each outline is the size of the adorned element, and they are stacked downward
 * from its top. The base class clips the drawing to the scroll viewer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    class MultiSelectionDragDropAdorner : DragDropAdorner
    {
        private static readonly Pen _pen;

        static MultiSelectionDragDropAdorner()
        {
            _pen = new Pen(Brushes.Blue, 2);
            // Freezing makes the single shared pen unmodifiable, so all instances can reuse it.
            _pen.Freeze();
        }

        private readonly int _selectedCellsCount;

        public MultiSelectionDragDropAdorner(UIElement adornedElement, ScrollViewer boundingScrollViewer, int selectedCellsCount)
            : base(adornedElement, boundingScrollViewer)
        {
            _selectedCellsCount = selectedCellsCount;
        }

        protected override void RenderDragDrop(DrawingContext drawingContext)
        {
            Rect rect = new Rect(AdornedElement.RenderSize);

            double offset = 0;
            // Example: with cells 20 high and a count of 3, the outlines start at y 0, 20 and 40.
            // A count of zero or less draws nothing.
            for (int i = 0; i < _selectedCellsCount; i++)
            {
                drawingContext.DrawRectangle(null,
                    _pen,
                    new Rect(0, offset, rect.Width, rect.Height));

                offset += rect.Height;
            }
        }
    }
}
