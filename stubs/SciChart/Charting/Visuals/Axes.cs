// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>
    /// When an axis fits its visible range to the data.
    /// </summary>
    public enum AutoRange
    {
        Once,
        Always,
        Never,
    }

    /// <summary>
    /// Side of the chart an axis is placed on.
    /// </summary>
    public enum AxisAlignment
    {
        Default,
        Left,
    }

    /// <summary>
    /// An axis of a SciChartSurface.
    /// </summary>
    public interface IAxis : IHitTestable
    {
        string Id { get; set; }

        IRange VisibleRange { get; set; }

        AutoRange AutoRange { get; set; }

        /// <summary>
        /// Widens the visible range by minFraction of its size below and maxFraction above (negative values narrow it).
        /// </summary>
        void ZoomBy(double minFraction, double maxFraction);
    }

    /// <summary>
    /// Axis settings and the mapping between data values and pixels. The stand-in draws nothing: pixel
    /// positions are computed over the parent surface's size (X from the left edge, Y from the bottom edge).
    /// </summary>
    public abstract class AxisBase : Control, IAxis
    {
        public static readonly DependencyProperty AxisIdProperty = DependencyProperty.Register(
            nameof(AxisId), typeof(string), typeof(AxisBase), new PropertyMetadata("DefaultAxisId"));

        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(
            nameof(VisibleRange), typeof(IRange), typeof(AxisBase), new PropertyMetadata(null));

        public static readonly DependencyProperty AutoRangeProperty = DependencyProperty.Register(
            nameof(AutoRange), typeof(AutoRange), typeof(AxisBase), new PropertyMetadata(AutoRange.Once));

        public static readonly DependencyProperty AxisTitleProperty = DependencyProperty.Register(
            nameof(AxisTitle), typeof(string), typeof(AxisBase), new PropertyMetadata(null));

        public static readonly DependencyProperty AxisAlignmentProperty = DependencyProperty.Register(
            nameof(AxisAlignment), typeof(AxisAlignment), typeof(AxisBase), new PropertyMetadata(AxisAlignment.Default));

        public static readonly DependencyProperty DrawMajorGridLinesProperty = DependencyProperty.Register(
            nameof(DrawMajorGridLines), typeof(bool), typeof(AxisBase), new PropertyMetadata(true));

        public static readonly DependencyProperty DrawMinorGridLinesProperty = DependencyProperty.Register(
            nameof(DrawMinorGridLines), typeof(bool), typeof(AxisBase), new PropertyMetadata(true));

        public static readonly DependencyProperty LabelProviderProperty = DependencyProperty.Register(
            nameof(LabelProvider), typeof(ILabelProvider), typeof(AxisBase), new PropertyMetadata(null));

        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(
            nameof(LabelFormatter), typeof(ILabelProvider), typeof(AxisBase), new PropertyMetadata(null));

        public string AxisId
        {
            get => (string)GetValue(AxisIdProperty);
            set => SetValue(AxisIdProperty, value);
        }

        /// <summary>
        /// Same as AxisId.
        /// </summary>
        public string Id
        {
            get => AxisId;
            set => AxisId = value;
        }

        public IRange VisibleRange
        {
            get => (IRange)GetValue(VisibleRangeProperty);
            set => SetValue(VisibleRangeProperty, value);
        }

        public AutoRange AutoRange
        {
            get => (AutoRange)GetValue(AutoRangeProperty);
            set => SetValue(AutoRangeProperty, value);
        }

        public string AxisTitle
        {
            get => (string)GetValue(AxisTitleProperty);
            set => SetValue(AxisTitleProperty, value);
        }

        public AxisAlignment AxisAlignment
        {
            get => (AxisAlignment)GetValue(AxisAlignmentProperty);
            set => SetValue(AxisAlignmentProperty, value);
        }

        public bool DrawMajorGridLines
        {
            get => (bool)GetValue(DrawMajorGridLinesProperty);
            set => SetValue(DrawMajorGridLinesProperty, value);
        }

        public bool DrawMinorGridLines
        {
            get => (bool)GetValue(DrawMinorGridLinesProperty);
            set => SetValue(DrawMinorGridLinesProperty, value);
        }

        public ILabelProvider LabelProvider
        {
            get => (ILabelProvider)GetValue(LabelProviderProperty);
            set => SetValue(LabelProviderProperty, value);
        }

        /// <summary>
        /// Label provider set under its older name.
        /// </summary>
        public ILabelProvider LabelFormatter
        {
            get => (ILabelProvider)GetValue(LabelFormatterProperty);
            set => SetValue(LabelFormatterProperty, value);
        }

        /// <summary>
        /// The surface whose XAxes or YAxes holds this axis (set by the surface).
        /// </summary>
        internal SciChartSurface ParentSurface { get; set; }

        internal bool IsXAxis { get; set; }

        public void ZoomBy(double minFraction, double maxFraction)
        {
            var range = VisibleRange;
            if (range == null)
            {
                return;
            }

            double min = range.Min;
            double max = range.Max;
            double size = max - min;
            VisibleRange = new DoubleRange(min - (size * minFraction), max + (size * maxFraction));
        }

        /// <summary>
        /// Maps data values of the current visible range to pixels and back.
        /// </summary>
        public ICoordinateCalculator<double> GetCurrentCoordinateCalculator()
        {
            var range = VisibleRange;
            double min = range == null ? double.NaN : range.Min;
            double max = range == null ? double.NaN : range.Max;
            double size = ParentSurface == null ? 0 : (IsXAxis ? ParentSurface.ActualWidth : ParentSurface.ActualHeight);
            return new LinearCoordinateCalculator(min, max, size, !IsXAxis);
        }

        /// <summary>
        /// The axis is not laid out by the stand-in, so it has bounds only when the application placed it in a visual tree.
        /// </summary>
        public Rect GetBoundsRelativeTo(IHitTestable relativeTo)
        {
            var target = relativeTo is ChartModifierSurface modifierSurface ? modifierSurface.Surface : relativeTo as UIElement;
            if (ActualWidth <= 0 || ActualHeight <= 0 || target == null)
            {
                return Rect.Empty;
            }

            try
            {
                return new Rect(TranslatePoint(new Point(0, 0), target), RenderSize);
            }
            catch (InvalidOperationException)
            {
                return Rect.Empty;
            }
        }

        /// <summary>
        /// The range of the data of the parent surface's series that use this axis, or null when there is none.
        /// </summary>
        internal IRange GetDataRange()
        {
            return ParentSurface?.GetDataRange(this);
        }
    }

    /// <summary>
    /// An axis of numbers.
    /// </summary>
    public class NumericAxis : AxisBase
    {
    }

    /// <summary>
    /// The X or Y axes of a surface.
    /// </summary>
    public class AxisCollection : ObservableCollection<IAxis>
    {
    }
}
