/*
 * Base adorner for drag-and-drop feedback that clips whatever a subclass draws to the visible area
 * of a scroll viewer. Subclasses supply only RenderDragDrop, which runs inside that clip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    abstract class DragDropAdorner : Adorner
    {
        private readonly ScrollViewer _boundingScrollViewer;

        protected abstract void RenderDragDrop(DrawingContext drawingContext);

        public DragDropAdorner(UIElement adornedElement, ScrollViewer boundingScrollViewer)
            : base(adornedElement)
        {
            _boundingScrollViewer = boundingScrollViewer;
            // The adorner ignores hit testing, so it never takes mouse input away from the
            // elements beneath it during a drag.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // This gives the adorned element's origin in scroll viewer coordinates. Negating it
            // below moves the clip back to the viewer's top-left. Example: an element at (10, 40)
            // gets a clip starting at (-10, -40).
            Point topLeft = AdornedElement.TranslatePoint(new Point(0, 0), _boundingScrollViewer);

            // The scroll bar sizes are always subtracted, so drawing never covers the scroll bars.
            double width = _boundingScrollViewer.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            double height = _boundingScrollViewer.ActualHeight - SystemParameters.HorizontalScrollBarHeight;

            drawingContext.PushClip(new RectangleGeometry(new Rect(-topLeft.X, -topLeft.Y, width, height)));
            RenderDragDrop(drawingContext);
            // This pops the clip pushed above, so it does not leak into later drawing.
            drawingContext.Pop();
        }
    }
}
