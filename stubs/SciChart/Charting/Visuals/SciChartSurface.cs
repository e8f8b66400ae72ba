// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using SciChart.Drawing.Common;

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// The chart control. The stand-in draws nothing: it holds the axes, the renderable series and the
    /// annotations (they are its logical children, so XAML bindings on them see the chart's DataContext),
    /// links each series' data to the surface, and fits the axes to the data when a data series asks for it.
    /// </summary>
    public class SciChartSurface : Control, ISeriesHost
    {
        public static readonly DependencyProperty RenderableSeriesProperty = DependencyProperty.Register(
            nameof(RenderableSeries), typeof(ObservableCollection<IRenderableSeries>), typeof(SciChartSurface),
            new PropertyMetadata(null, OnRenderableSeriesChanged));

        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(
            nameof(XAxis), typeof(IAxis), typeof(SciChartSurface), new PropertyMetadata(null, OnXAxisChanged));

        public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register(
            nameof(YAxis), typeof(IAxis), typeof(SciChartSurface), new PropertyMetadata(null, OnYAxisChanged));

        public static readonly DependencyProperty ChartTitleProperty = DependencyProperty.Register(
            nameof(ChartTitle), typeof(string), typeof(SciChartSurface), new PropertyMetadata(null));

        public static readonly DependencyProperty RenderSurfaceProperty = DependencyProperty.Register(
            nameof(RenderSurface), typeof(IRenderSurface), typeof(SciChartSurface), new PropertyMetadata(null));

        private static string runtimeLicenseKey;

        private readonly List<object> logicalChildren = new List<object>();
        private readonly List<IRenderableSeries> attachedSeries = new List<IRenderableSeries>();
        private readonly List<IAxis> attachedXAxes = new List<IAxis>();
        private readonly List<IAxis> attachedYAxes = new List<IAxis>();
        private readonly List<AnnotationBase> attachedAnnotations = new List<AnnotationBase>();
        private int suspendCount;
        private bool redrawPending;

        public SciChartSurface()
        {
            XAxes = new AxisCollection();
            YAxes = new AxisCollection();
            Annotations = new AnnotationCollection();
            AxisAreaLeft = new StackPanel();
            ModifierSurface = new ChartModifierSurface(this);
            XAxes.CollectionChanged += (sender, e) => OnAxesChanged(true);
            YAxes.CollectionChanged += (sender, e) => OnAxesChanged(false);
            Annotations.CollectionChanged += (sender, e) => Synchronize(attachedAnnotations, Annotations, a => { }, a => { });
            SetCurrentValue(RenderableSeriesProperty, new ObservableCollection<IRenderableSeries>());
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get => (ObservableCollection<IRenderableSeries>)GetValue(RenderableSeriesProperty);
            set => SetValue(RenderableSeriesProperty, value);
        }

        /// <summary>
        /// The first X axis; setting it puts the axis first in XAxes.
        /// </summary>
        public IAxis XAxis
        {
            get => (IAxis)GetValue(XAxisProperty);
            set => SetValue(XAxisProperty, value);
        }

        /// <summary>
        /// The first Y axis; setting it puts the axis first in YAxes.
        /// </summary>
        public IAxis YAxis
        {
            get => (IAxis)GetValue(YAxisProperty);
            set => SetValue(YAxisProperty, value);
        }

        public AxisCollection XAxes { get; }

        public AxisCollection YAxes { get; }

        public AnnotationCollection Annotations { get; }

        public string ChartTitle
        {
            get => (string)GetValue(ChartTitleProperty);
            set => SetValue(ChartTitleProperty, value);
        }

        /// <summary>
        /// The renderer the chart would draw with (kept only).
        /// </summary>
        public IRenderSurface RenderSurface
        {
            get => (IRenderSurface)GetValue(RenderSurfaceProperty);
            set => SetValue(RenderSurfaceProperty, value);
        }

        /// <summary>
        /// The area that would hold the axes on the left side (not laid out by the stand-in, so its width is 0).
        /// </summary>
        public FrameworkElement AxisAreaLeft { get; }

        /// <summary>
        /// The panel behind the series, in whose coordinates hit tests work. The stand-in has no template, so the
        /// plot area is the surface itself.
        /// </summary>
        public FrameworkElement GridLinesPanel => this;

        internal ChartModifierSurface ModifierSurface { get; }

        protected override IEnumerator LogicalChildren => logicalChildren.ToList().GetEnumerator();

        /// <summary>
        /// Keeps the licence key; the stand-in has nothing to unlock.
        /// </summary>
        public static void SetRuntimeLicenseKey(string key)
        {
            runtimeLicenseKey = key;
        }

        /// <summary>
        /// Holds redrawing back until the returned object is disposed; nested calls are counted.
        /// </summary>
        public IUpdateSuspender SuspendUpdates()
        {
            suspendCount++;
            return new UpdateSuspender(this);
        }

        /// <summary>
        /// Asks for a redraw (deferred while updates are suspended).
        /// </summary>
        public void InvalidateElement()
        {
            if (suspendCount > 0)
            {
                redrawPending = true;
                return;
            }

            redrawPending = false;
            InvalidateVisual();
        }

        /// <summary>
        /// Sets the visible range of every Y axis to the range of the data of the series that use it; X axes keep theirs.
        /// </summary>
        public void ZoomExtentsY()
        {
            FitToData(YAxes);
        }

        /// <summary>
        /// Sets the visible range of every axis to the range of the data of the series that use it.
        /// </summary>
        void ISeriesHost.ZoomExtents()
        {
            FitToData(XAxes.Concat(YAxes).ToList());
        }

        /// <summary>
        /// The axis of XAxes (or YAxes) with the given Id.
        /// </summary>
        internal IAxis FindAxis(string axisId, bool isXAxis)
        {
            return (isXAxis ? XAxes : YAxes).FirstOrDefault(axis => axis.Id == axisId);
        }

        /// <summary>
        /// Minimum and maximum over the data series of all series drawn against the axis, or null when there is no data.
        /// </summary>
        internal IRange GetDataRange(IAxis axis)
        {
            bool isXAxis = XAxes.Contains(axis);
            double min = double.NaN;
            double max = double.NaN;
            foreach (var series in RenderableSeries ?? Enumerable.Empty<IRenderableSeries>())
            {
                var dataSeries = series.DataSeries;
                string axisId = isXAxis ? series.XAxisId : series.YAxisId;
                if (dataSeries == null || !dataSeries.HasValues || axisId != axis.Id)
                {
                    continue;
                }

                double seriesMin = (isXAxis ? dataSeries.XMin : dataSeries.YMin).ToDouble();
                double seriesMax = (isXAxis ? dataSeries.XMax : dataSeries.YMax).ToDouble();
                min = double.IsNaN(min) || seriesMin < min ? seriesMin : min;
                max = double.IsNaN(max) || seriesMax > max ? seriesMax : max;
            }

            return double.IsNaN(min) || double.IsNaN(max) ? null : new DoubleRange(min, max);
        }

        private void FitToData(IEnumerable<IAxis> axes)
        {
            foreach (var axis in axes)
            {
                var range = GetDataRange(axis);
                if (range != null)
                {
                    axis.VisibleRange = range;
                }
            }

            InvalidateElement();
        }

        private static void OnRenderableSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (SciChartSurface)d;
            if (e.OldValue is ObservableCollection<IRenderableSeries> oldSeries)
            {
                oldSeries.CollectionChanged -= surface.OnSeriesCollectionChanged;
            }

            if (e.NewValue is ObservableCollection<IRenderableSeries> newSeries)
            {
                newSeries.CollectionChanged += surface.OnSeriesCollectionChanged;
            }

            surface.OnSeriesCollectionChanged(null, null);
        }

        private static void OnXAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SciChartSurface)d).ReplaceFirstAxis(((SciChartSurface)d).XAxes, (IAxis)e.OldValue, (IAxis)e.NewValue);
        }

        private static void OnYAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SciChartSurface)d).ReplaceFirstAxis(((SciChartSurface)d).YAxes, (IAxis)e.OldValue, (IAxis)e.NewValue);
        }

        private void ReplaceFirstAxis(AxisCollection axes, IAxis oldAxis, IAxis newAxis)
        {
            // The new axis goes in first, so the collection never lacks the axis the property names.
            if (newAxis != null && !axes.Contains(newAxis))
            {
                axes.Insert(0, newAxis);
            }

            if (oldAxis != null && !ReferenceEquals(oldAxis, newAxis))
            {
                axes.Remove(oldAxis);
            }
        }

        private void OnAxesChanged(bool isXAxis)
        {
            var axes = isXAxis ? XAxes : YAxes;
            Synchronize(isXAxis ? attachedXAxes : attachedYAxes, axes,
                axis =>
                {
                    if (axis is AxisBase axisBase)
                    {
                        axisBase.ParentSurface = this;
                        axisBase.IsXAxis = isXAxis;
                    }
                },
                axis =>
                {
                    if (axis is AxisBase axisBase && ReferenceEquals(axisBase.ParentSurface, this))
                    {
                        axisBase.ParentSurface = null;
                    }
                });

            // XAxis/YAxis always name an axis of their collection (the first one unless set otherwise).
            var property = isXAxis ? XAxisProperty : YAxisProperty;
            var current = (IAxis)GetValue(property);
            if (current == null || !axes.Contains(current))
            {
                SetCurrentValue(property, axes.FirstOrDefault());
            }
        }

        private void OnSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Synchronize(attachedSeries, RenderableSeries ?? Enumerable.Empty<IRenderableSeries>(),
                series =>
                {
                    if (series is BaseRenderableSeries renderableSeries)
                    {
                        renderableSeries.ParentSurface = this;
                    }
                },
                series =>
                {
                    if (series is BaseRenderableSeries renderableSeries && ReferenceEquals(renderableSeries.ParentSurface, this))
                    {
                        renderableSeries.ParentSurface = null;
                    }
                });
            InvalidateElement();
        }

        /// <summary>
        /// Brings the list of attached items in line with the collection: items that left are detached and
        /// stop being logical children, new items are attached and become logical children.
        /// </summary>
        private void Synchronize<T>(List<T> attached, IEnumerable<T> current, Action<T> attach, Action<T> detach)
        {
            var currentItems = current.ToList();
            foreach (var item in attached.Where(a => !currentItems.Contains(a)).ToList())
            {
                attached.Remove(item);
                detach(item);
                RemoveChild(item);
            }

            foreach (var item in currentItems.Where(c => c != null && !attached.Contains(c)))
            {
                attached.Add(item);
                attach(item);
                AddChild(item);
            }
        }

        private void AddChild(object child)
        {
            // An element that already has a logical parent (for example a series shown on two surfaces) keeps it.
            if (child is FrameworkElement element && element.Parent == null && !logicalChildren.Contains(child))
            {
                logicalChildren.Add(child);
                AddLogicalChild(child);
            }
        }

        private void RemoveChild(object child)
        {
            if (logicalChildren.Remove(child))
            {
                RemoveLogicalChild(child);
            }
        }

        private sealed class UpdateSuspender : IUpdateSuspender
        {
            private SciChartSurface surface;

            public UpdateSuspender(SciChartSurface surface)
            {
                this.surface = surface;
            }

            public void Dispose()
            {
                if (surface == null)
                {
                    return;
                }

                var owner = surface;
                surface = null;
                owner.suspendCount--;
                if (owner.suspendCount == 0 && owner.redrawPending)
                {
                    owner.InvalidateElement();
                }
            }
        }
    }
}
