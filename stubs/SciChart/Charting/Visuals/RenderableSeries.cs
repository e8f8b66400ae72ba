// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Core.Extensions;
using SciChart.Data.Numerics;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    /// <summary>
    /// A series shown on a SciChartSurface: its data series and how it would be drawn.
    /// </summary>
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }

        bool IsSelected { get; set; }

        string XAxisId { get; set; }

        string YAxisId { get; set; }

        IHitTestProvider HitTestProvider { get; }
    }

    /// <summary>
    /// Finds the data point of a series under a mouse position.
    /// </summary>
    public interface IHitTestProvider
    {
        /// <summary>
        /// Tests the point (in GridLinesPanel coordinates) against the series. Without interpolation the nearest
        /// data point within hitTestRadius pixels is a hit; with interpolation the nearest line segment is, and the
        /// X value is the one under the point.
        /// </summary>
        HitTestInfo HitTest(Point rawPoint, double hitTestRadius = 7.07, bool interpolate = false);
    }

    /// <summary>
    /// Result of a hit test.
    /// </summary>
    public class HitTestInfo
    {
        internal HitTestInfo(bool isHit, IComparable xValue, IComparable yValue = null)
        {
            IsHit = isHit;
            XValue = xValue;
            YValue = yValue;
        }

        public bool IsHit { get; }

        public IComparable XValue { get; }

        public IComparable YValue { get; }
    }

    /// <summary>
    /// Base of the renderable series. The stand-in draws nothing; it keeps the settings and tells its data
    /// series which surface shows it.
    /// </summary>
    public abstract class BaseRenderableSeries : FrameworkElement, IRenderableSeries
    {
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(
            nameof(DataSeries), typeof(IDataSeries), typeof(BaseRenderableSeries),
            new PropertyMetadata(null, OnDataSeriesChanged));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(BaseRenderableSeries), new PropertyMetadata(false));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Color), typeof(BaseRenderableSeries), new PropertyMetadata(Colors.Black));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            nameof(StrokeThickness), typeof(int), typeof(BaseRenderableSeries), new PropertyMetadata(1));

        public static readonly DependencyProperty StrokeDashArrayProperty = DependencyProperty.Register(
            nameof(StrokeDashArray), typeof(double[]), typeof(BaseRenderableSeries), new PropertyMetadata(null));

        public static readonly DependencyProperty ResamplingModeProperty = DependencyProperty.Register(
            nameof(ResamplingMode), typeof(ResamplingMode), typeof(BaseRenderableSeries), new PropertyMetadata(ResamplingMode.MinMax));

        public static readonly DependencyProperty XAxisIdProperty = DependencyProperty.Register(
            nameof(XAxisId), typeof(string), typeof(BaseRenderableSeries), new PropertyMetadata("DefaultAxisId"));

        public static readonly DependencyProperty YAxisIdProperty = DependencyProperty.Register(
            nameof(YAxisId), typeof(string), typeof(BaseRenderableSeries), new PropertyMetadata("DefaultAxisId"));

        public static readonly DependencyProperty PointMarkerProperty = DependencyProperty.Register(
            nameof(PointMarker), typeof(IPointMarker), typeof(BaseRenderableSeries), new PropertyMetadata(null));

        private SciChartSurface parentSurface;

        protected BaseRenderableSeries()
        {
            // Every series type, columns included, gets this same point-and-segment test, whereas
            // SciChart tests a column series against the bounds of its columns rather than only
            // its data points.
            HitTestProvider = new PointHitTestProvider(this);
        }

        public IDataSeries DataSeries
        {
            get => (IDataSeries)GetValue(DataSeriesProperty);
            set => SetValue(DataSeriesProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public Color Stroke
        {
            get => (Color)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public int StrokeThickness
        {
            get => (int)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public double[] StrokeDashArray
        {
            get => (double[])GetValue(StrokeDashArrayProperty);
            set => SetValue(StrokeDashArrayProperty, value);
        }

        public ResamplingMode ResamplingMode
        {
            get => (ResamplingMode)GetValue(ResamplingModeProperty);
            set => SetValue(ResamplingModeProperty, value);
        }

        public string XAxisId
        {
            get => (string)GetValue(XAxisIdProperty);
            set => SetValue(XAxisIdProperty, value);
        }

        public string YAxisId
        {
            get => (string)GetValue(YAxisIdProperty);
            set => SetValue(YAxisIdProperty, value);
        }

        public IPointMarker PointMarker
        {
            get => (IPointMarker)GetValue(PointMarkerProperty);
            set => SetValue(PointMarkerProperty, value);
        }

        public IHitTestProvider HitTestProvider { get; }

        /// <summary>
        /// The hit point of a hit test on this series.
        /// </summary>
        public SeriesInfo GetSeriesInfo(HitTestInfo hitTestInfo)
        {
            return new SeriesInfo(this, hitTestInfo.XValue, hitTestInfo.YValue);
        }

        /// <summary>
        /// The surface whose RenderableSeries holds this series (set by the surface).
        /// </summary>
        internal SciChartSurface ParentSurface
        {
            get => parentSurface;
            set
            {
                parentSurface = value;
                if (DataSeries is ISurfaceLink link)
                {
                    link.ParentSurface = value;
                }
            }
        }

        private static void OnDataSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (BaseRenderableSeries)d;
            if (e.OldValue is ISurfaceLink oldLink && ReferenceEquals(oldLink.ParentSurface, series.parentSurface))
            {
                oldLink.ParentSurface = null;
            }

            if (e.NewValue is ISurfaceLink newLink)
            {
                newLink.ParentSurface = series.parentSurface;
            }

            series.parentSurface?.InvalidateElement();
        }
    }

    /// <summary>
    /// Hit test over the pixel positions of the data points, computed with the axes the series uses.
    /// </summary>
    internal sealed class PointHitTestProvider : IHitTestProvider
    {
        private readonly BaseRenderableSeries series;

        public PointHitTestProvider(BaseRenderableSeries series)
        {
            this.series = series;
        }

        /// <summary>
        /// Each call recomputes pixel positions from all raw data points and the axes' current
        /// visible ranges, so a hit can be found although nothing was drawn; SciChart tests against
        /// the points of the series' last render pass, which may be resampled, and reports no hit
        /// before the series has been drawn.
        /// </summary>
        public HitTestInfo HitTest(Point rawPoint, double hitTestRadius, bool interpolate)
        {
            var miss = new HitTestInfo(false, null);
            var surface = series.ParentSurface;
            var dataSeries = series.DataSeries;
            var xAxis = surface?.FindAxis(series.XAxisId, true) as AxisBase;
            var yAxis = surface?.FindAxis(series.YAxisId, false) as AxisBase;
            if (dataSeries == null || xAxis == null || yAxis == null || dataSeries.Count == 0)
            {
                return miss;
            }

            var xCalculator = xAxis.GetCurrentCoordinateCalculator();
            var yCalculator = yAxis.GetCurrentCoordinateCalculator();
            int count = Math.Min(dataSeries.XValues.Count, dataSeries.YValues.Count);
            var x = new double[count];
            var y = new double[count];
            for (int i = 0; i < count; i++)
            {
                x[i] = ((IComparable)dataSeries.XValues[i]).ToDouble();
                y[i] = ((IComparable)dataSeries.YValues[i]).ToDouble();
            }

            var px = new double[count];
            var py = new double[count];
            xCalculator.GetCoordinates(x, px, count, 0.0);
            yCalculator.GetCoordinates(y, py, count, 0.0);

            double best = double.PositiveInfinity;
            int bestIndex = -1;
            int segments = interpolate ? count - 1 : count;
            for (int i = 0; i < segments; i++)
            {
                var start = new Point(px[i], py[i]);
                double distance = interpolate
                    ? DistanceToSegment(rawPoint, start, new Point(px[i + 1], py[i + 1]))
                    : (rawPoint - start).Length;
                if (distance < best)
                {
                    best = distance;
                    bestIndex = i;
                }
            }

            if (bestIndex < 0 || best > hitTestRadius)
            {
                return miss;
            }

            IComparable xValue = interpolate
                ? xCalculator.GetDataValue(rawPoint.X)
                : (IComparable)dataSeries.XValues[bestIndex];
            IComparable yValue = interpolate
                ? yCalculator.GetDataValue(rawPoint.Y)
                : (IComparable)dataSeries.YValues[bestIndex];
            return new HitTestInfo(true, xValue, yValue);
        }

        private static double DistanceToSegment(Point p, Point a, Point b)
        {
            var ab = b - a;
            double lengthSquared = ab.LengthSquared;
            double t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, Vector.Multiply(p - a, ab) / lengthSquared));
            return (p - (a + (t * ab))).Length;
        }
    }

    public class FastLineRenderableSeries : BaseRenderableSeries
    {
    }

    public class FastColumnRenderableSeries : BaseRenderableSeries
    {
    }

    public class XyScatterRenderableSeries : BaseRenderableSeries
    {
    }

    /// <summary>
    /// The colours of a heat map: gradient stops spread over the values Minimum to Maximum.
    /// </summary>
    public class HeatmapColorPalette
    {
        public GradientStopCollection GradientStops { get; } = new GradientStopCollection();

        public double Minimum { get; set; }

        public double Maximum { get; set; } = 1.0;
    }
}
