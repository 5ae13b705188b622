using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    #region DragDrop Adorners
    /// <summary>
    /// DragDrop adorner for inserting before the adorned element.
    /// </summary>
    internal class DragDropInsertAboveAdorner : DragDropAdorner
    {
        #region private members
        //brush and pen used to draw the indicator
        private static readonly Pen _pen;
        private static readonly PathGeometry _triangle;
        #endregion

        /// <summary>
        /// Static constructor used to initialize the brush, pen, and triangle.
        /// </summary>
        static DragDropInsertAboveAdorner()
        {
            // Static and frozen, so one read-only pen and triangle are shared by every adorner and
            // every render.
            _pen = new Pen(Brushes.Blue, 2);
            _pen.Freeze();

            // The triangle runs from (5,0) to (0,-5) to (0,5): tip at the right, 5 px deep and 10
            // px high. Its segments are unstroked and it is drawn with a null pen, so only the
            // fill shows.
            var leftLine = new LineSegment(new Point(0, -5), false);
            leftLine.Freeze();

            var rightLine = new LineSegment(new Point(0, 5), false);
            rightLine.Freeze();

            var figure = new PathFigure();
            figure.StartPoint = new Point(5, 0);
            figure.Segments.Add(leftLine);
            figure.Segments.Add(rightLine);
            figure.Freeze();

            _triangle = new PathGeometry();
            _triangle.Figures.Add(figure);
            _triangle.Freeze();
        }

        /// <summary>
        /// Initializes new instance of the DragDropInsertAboveAdorner class.
        /// </summary>
        /// <param name="adornedElement">The element being adorned.</param>
        /// <param name="boundingScrollViewer">The scroll viewer that does the bounding/scrolling.</param>
        public DragDropInsertAboveAdorner(UIElement adornedElement, ScrollViewer boundingScrollViewer)
            : base(adornedElement, boundingScrollViewer)
        {
        }

        /// <summary>
        /// Renders the drag/drop indicator.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        protected override void RenderDragDrop(DrawingContext drawingContext)
        {
            // Blue line along the top edge. The triangle at the left end is not rotated and points
            // right; the one at the right end is turned 180 degrees and points left, so both point
            // inwards.
            var size = new Rect(AdornedElement.RenderSize);

            var origin = new Point(0, 0);
            var end = new Point(size.Right, 0);

            //draw the line indicator
            drawingContext.DrawLine(_pen, origin, end);
            //draw the triangles at each end
            DrawTriangle(drawingContext, origin, 0);
            DrawTriangle(drawingContext, end, 180);
        }

        /// <summary>
        /// Draws a triangle.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="origin">The origin for the triangle.</param>
        /// <param name="rotation">The angle of rotation for the triangle.</param>
        private void DrawTriangle(DrawingContext drawingContext, Point origin, double rotation)
        {
            // The rotation is pushed after the translation, so the triangle turns about its own
            // origin and then moves to the end point. Each push needs its Pop, or later drawing
            // stays transformed.
            drawingContext.PushTransform(new TranslateTransform(origin.X, origin.Y));
            drawingContext.PushTransform(new RotateTransform(rotation));
            drawingContext.DrawGeometry(_pen.Brush, null, _triangle);
            drawingContext.Pop();
            drawingContext.Pop();
        }
    }

    /// <summary>
    /// DragDrop adorner for inserting after the adorned element.
    /// </summary>
    internal class DragDropInsertBelowAdorner : DragDropAdorner
    {
        #region private members
        //brush and pen used to draw the indicator
        private static readonly Pen _pen;
        private static readonly PathGeometry _triangle;
        #endregion

        /// <summary>
        /// Static constructor used to initialize the brush, pen, and triangle.
        /// </summary>
        static DragDropInsertBelowAdorner()
        {
            // Same pen and triangle as the insert-above adorner, built separately for this class.
            _pen = new Pen(Brushes.Blue, 2);
            _pen.Freeze();

            var leftLine = new LineSegment(new Point(0, -5), false);
            leftLine.Freeze();

            var rightLine = new LineSegment(new Point(0, 5), false);
            rightLine.Freeze();

            var figure = new PathFigure();
            figure.StartPoint = new Point(5, 0);
            figure.Segments.Add(leftLine);
            figure.Segments.Add(rightLine);
            figure.Freeze();

            _triangle = new PathGeometry();
            _triangle.Figures.Add(figure);
            _triangle.Freeze();
        }

        /// <summary>
        /// Initializes new instance of the DragDropInsertBelowAdorner class.
        /// </summary>
        /// <param name="adornedElement">The element being adorned.</param>
        /// <param name="boundingScrollViewer">The scroll viewer that does the bounding/scrolling.</param>
        public DragDropInsertBelowAdorner(UIElement adornedElement, ScrollViewer boundingScrollViewer)
            : base(adornedElement, boundingScrollViewer)
        {
        }

        /// <summary>
        /// Renders the drag/drop indicator.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        protected override void RenderDragDrop(DrawingContext drawingContext)
        {
            var size = new Rect(AdornedElement.RenderSize);

            // The same marker as the insert-above adorner, drawn along the bottom edge.
            var origin = new Point(0, size.Bottom);
            var end = new Point(size.Right, size.Bottom);

            //draw the line indicator
            drawingContext.DrawLine(_pen, origin, end);
            //draw the triangles at each end
            DrawTriangle(drawingContext, origin, 0);
            DrawTriangle(drawingContext, end, 180);
        }

        /// <summary>
        /// Draws a triangle.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="origin">The origin for the triangle.</param>
        /// <param name="rotation">The angle of rotation for the triangle.</param>
        private void DrawTriangle(DrawingContext drawingContext, Point origin, double rotation)
        {
            drawingContext.PushTransform(new TranslateTransform(origin.X, origin.Y));
            drawingContext.PushTransform(new RotateTransform(rotation));
            drawingContext.DrawGeometry(_pen.Brush, null, _triangle);
            drawingContext.Pop();
            drawingContext.Pop();
        }
    }
    #endregion
}
