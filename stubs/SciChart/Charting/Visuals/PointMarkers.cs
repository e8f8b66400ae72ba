// Stand-in for the missing SciChart library: only the members this program calls.
using System.Windows;
using System.Windows.Media;

namespace SciChart.Charting.Visuals.PointMarkers
{
    /// <summary>
    /// The marker drawn at each point of a series (the stand-in keeps its settings and draws nothing).
    /// </summary>
    public interface IPointMarker
    {
        Color Fill { get; set; }

        Color Stroke { get; set; }
    }

    /// <summary>
    /// Marker settings: Width and Height (from FrameworkElement), fill and stroke colours, stroke thickness.
    /// </summary>
    public abstract class BasePointMarker : FrameworkElement, IPointMarker
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            nameof(Fill), typeof(Color), typeof(BasePointMarker), new PropertyMetadata(Colors.Transparent));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Color), typeof(BasePointMarker), new PropertyMetadata(Colors.Black));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            nameof(StrokeThickness), typeof(double), typeof(BasePointMarker), new PropertyMetadata(1.0));

        public Color Fill
        {
            get => (Color)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public Color Stroke
        {
            get => (Color)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }
    }

    public class EllipsePointMarker : BasePointMarker
    {
    }

    public class SquarePointMarker : BasePointMarker
    {
    }

    public class TrianglePointMarker : BasePointMarker
    {
    }

    public class InvertedTrianglePointMarker : BasePointMarker
    {
    }
}
