using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace AlvaLio.EventExplorerDisplay
{
    /// <summary>
    /// The marker of one event in an EventRenderPanel: a filled bar moved to the event's pixel
    /// position by SetCoordinate.
    /// </summary>
    public class EventUIElement : FrameworkElement
    {
        private const double MarkerHeight = 20;
        private readonly Brush brush;
        private readonly TranslateTransform offset;
        private double markerWidth;

        public EventUIElement(EventCoordinate coordinate, Brush brush, int coordinateIndex, int adornerIndex)
        {
            Coordinate = coordinate;
            this.brush = brush;
            CoordinateIndex = coordinateIndex;
            AdornerIndex = adornerIndex;
            markerWidth = 1;
            offset = new TranslateTransform();
            RenderTransform = offset;
        }

        /// <summary>
        /// The event (in time) this marker stands for.
        /// </summary>
        public EventCoordinate Coordinate { get; }

        /// <summary>
        /// Index of the event in the panel's event list.
        /// </summary>
        public int CoordinateIndex { get; }

        /// <summary>
        /// Index of the event whose highlight this marker carries.
        /// </summary>
        public int AdornerIndex { get; set; }

        public bool HasAdorner { get; set; }

        /// <summary>
        /// Left edge of the marker in panel pixels.
        /// </summary>
        public double OffsetX => offset.X;

        /// <summary>
        /// Moves the marker to the pixel coordinates of its event; it is at least one pixel wide.
        /// </summary>
        public void SetCoordinate(EventCoordinate drawCoordinate)
        {
            offset.X = drawCoordinate.X1;
            markerWidth = Math.Max(1, drawCoordinate.Width);
            InvalidateVisual();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(markerWidth, MarkerHeight);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(brush, null, new Rect(0, 0, markerWidth, MarkerHeight));
        }
    }

    /// <summary>
    /// A vertical line over the panel's whole height: the draggable cursor or the position
    /// indicator.
    /// </summary>
    public class EventCursorUIElement : FrameworkElement
    {
        private readonly Pen pen;
        private readonly TranslateTransform offset;

        /// <summary>
        /// The position is the cursor time; the pixel position comes with SetCoordinate.
        /// </summary>
        public EventCursorUIElement(double position, Brush brush, double thickness)
        {
            Position = position;
            pen = new Pen(brush ?? Brushes.Black, thickness);
            offset = new TranslateTransform();
            RenderTransform = offset;
            IsHitTestVisible = false;
        }

        public double Position { get; }

        /// <summary>
        /// Pixel position of the line.
        /// </summary>
        public double OffsetX => offset.X;

        public void SetCoordinate(double x)
        {
            offset.X = x;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(pen.Thickness, 0);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawLine(pen, new Point(0, 0), new Point(0, RenderSize.Height));
        }
    }

    /// <summary>
    /// Frames the highlighted event marker.
    /// </summary>
    public class EventHiliteAdorner : Adorner
    {
        private static readonly Pen FramePen = new Pen(Brushes.Black, 2);

        public EventHiliteAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = AdornedElement.RenderSize;
            double width = AdornedElement is EventUIElement marker ? Math.Max(1, marker.DesiredSize.Width) : size.Width;
            drawingContext.DrawRectangle(null, FramePen, new Rect(-2, -2, width + 4, size.Height + 4));
        }
    }
}
