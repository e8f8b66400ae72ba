/*
 * Drives a zoomed chart of sweep-analyzer parameter traces over a sliding time window. The newest
 * timestamp arrives through MaxTimestamp and the window width through TimeResolutionInterval. Both
 * feed setXVisibleRange, which passes a range in seconds to the base class's UpdateXAxisRange.
 * SetSeriesVisibility stores the chosen parameters, and the five group flags are recomputed from
 * them on each read, so it notifies those flags afterwards. CopyData replaces the series with
 * clones of another set of series, matched by position, and point clicks are relayed to the
 * evtParameterDisplayPointClicked callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlvaLio.Common;
using AlvaLio.WpfHelper.ChartCustomization;
using GalteLio.Parameter;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
    public class SweepAnalyzerParameterZoomDisplayViewModel : SweepAnalyzerParameterTraceDisplayViewModel
    {
        #region construction

        /// <summary>
        /// Sets the tick format to hours, minutes and seconds, then assigns the interval. Assigning
        /// the interval already computes a first x range while MaxTimestamp is still zero, so the
        /// window starts at 0 and spans one interval.
        /// </summary>
        public SweepAnalyzerParameterZoomDisplayViewModel(LongTimeResolutionInterval zoomDisplayTimeResolutionInterval)
            : base(8.0)
        {
            // The full qualification selects the WpfHelper formatter rather than this namespace's
            // TimeAxisLabelFormatter, which has a different constructor and scales values by a
            // unit factor.
            this.XTimeAxisLabelFormatter = new WpfHelper.ChartCustomization.TimeAxisLabelFormatter
            {
                TimeFormat = WpfHelper.ChartCustomization.TimeAxisLabelFormatter.TimeFormatType.HoursMinutesSeconds
            };

            this.TimeResolutionInterval = zoomDisplayTimeResolutionInterval;
        }

        #endregion construction

        #region public methods

        public override void SetSeriesVisibility(List<EnSweepAnalyzerParameter> parameters)
        {
            // Stored before the notifications below, because each group flag reads this list on
            // every get; notifying first would expose the previous selection to listeners.
            this.parameters = parameters;
            base.SetSeriesVisibility(parameters);
            this.OnChanged("IsDimensionlessGroup");
            this.OnChanged("IsVoltageGroup");
            this.OnChanged("IsTimeGroup");
            this.OnChanged("IsVoltagePerTimeGroup");
            this.OnChanged("IsVoltageMultipleTimeGroup");
        }

        /// <summary>
        /// Copies the plot data points to the display's dataSeries.
        /// </summary>
        public void CopyData(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels)

        {
            // Suspending plot surface updates for the whole loop lets the chart redraw once, when
            // the using block disposes the suspension token, instead of after each series swap.
            if (this.plotSurface != null)
            {
                using (this.plotSurface.SuspendUpdates())
                {
                    int i = 0;
                    // Series are paired by position. The source must not have more entries than
                    // RenderableSeriesViewModels, or indexing past its end fails, while extra
                    // target entries keep their old data. Each source series must be an
                    // XyDataSeries<double, double>, or the cast throws.
                    foreach (IRenderableSeriesViewModel renderableSeriesViewModel in renderableSeriesViewModels)
                    {
                        RenderableSeriesViewModels[i].DataSeries = (IDataSeries)((XyDataSeries<double, double>)renderableSeriesViewModel.DataSeries).Clone();
                        RenderableSeriesViewModels[i].IsVisible = renderableSeriesViewModel.IsVisible;
                        i++;
                    }
                }
            }
            else
            {
                // Without a plot surface there is nothing to suspend, so the same positional copy
                // runs directly.
                int i = 0;
                foreach (IRenderableSeriesViewModel renderableSeriesViewModel in renderableSeriesViewModels)
                {
                    RenderableSeriesViewModels[i].DataSeries = (IDataSeries)((XyDataSeries<double, double>)renderableSeriesViewModel.DataSeries).Clone();
                    RenderableSeriesViewModels[i].IsVisible = renderableSeriesViewModel.IsVisible;
                    i++;
                }
            }
        }

        /// <summary>
        /// Handles the click on a parameter display and relays the time stamp of the mouse position.
        /// </summary>
        public void OnEvtParameterDisplayPointClicked(long timeStamp)
        {
            // The null-conditional call turns a click with no callback assigned into a no-op.
            this.evtParameterDisplayPointClicked?.Invoke(timeStamp);
        }

        #endregion public methods

        #region public properties

        /// <summary>
        /// Receives the timestamp exactly as passed to OnEvtParameterDisplayPointClicked; being a
        /// plain field, assigning it replaces any earlier handler.
        /// </summary>
        public Action<long> evtParameterDisplayPointClicked;

        private WpfHelper.ChartCustomization.TimeAxisLabelFormatter xTimeAxisLabelFormatter;

        public WpfHelper.ChartCustomization.TimeAxisLabelFormatter XTimeAxisLabelFormatter
        {
            get => this.xTimeAxisLabelFormatter;

            // Only the constructor assigns it, so the label format stays fixed for the life of the
            // instance.
            private set
            {
                if (this.xTimeAxisLabelFormatter != value)
                {
                    this.xTimeAxisLabelFormatter = value;
                    base.OnChanged("XTimeAxisLabelFormatter");
                }
            }
        }

        /// <summary>
        /// Fixed caption; unlike the other axis descriptions it has no unit part and no setter.
        /// </summary>
        public string DimensionlessAxisDescription => "Ratio";

        private ILabelProvider dimensionlessAxisLabelFormatter;

        public ILabelProvider DimensionlessAxisLabelFormatter
        {
            get => this.dimensionlessAxisLabelFormatter;

            set
            {
                // Reference comparison skips the notification when the same provider is assigned
                // again.
                if (this.dimensionlessAxisLabelFormatter != value)
                {
                    this.dimensionlessAxisLabelFormatter = value;
                    base.OnChanged("DimensionlessAxisLabelFormatter");
                }
            }
        }

        private string voltageAxisDescription;

        public string VoltageAxisDescription
        {
            // The stored unit is wrapped on read, so setting "V" yields "Voltage (V)"; while
            // unset, the null concatenates as empty and gives "Voltage ()".
            get => "Voltage (" + voltageAxisDescription + ")";

            set
            {
                // Unlike the formatter setters there is no equality check, so every assignment
                // raises a notification, even with an unchanged value.
                this.voltageAxisDescription = value;
                base.OnChanged("VoltageAxisDescription");
            }
        }

        private ILabelProvider voltageAxisLabelFormatter;

        public ILabelProvider VoltageAxisLabelFormatter
        {
            get => this.voltageAxisLabelFormatter;

            set
            {
                if (this.voltageAxisLabelFormatter != value)
                {
                    this.voltageAxisLabelFormatter = value;
                    base.OnChanged("VoltageAxisLabelFormatter");
                }
            }
        }

        private ILabelProvider timeAxisLabelFormatter;

        public ILabelProvider TimeAxisLabelFormatter
        {
            get => this.timeAxisLabelFormatter;
            set
            {
                if (this.timeAxisLabelFormatter != value)
                {
                    this.timeAxisLabelFormatter = value;
                    base.OnChanged("TimeAxisLabelFormatter");
                }
            }
        }

        private string timeAxisDescription;

        public string TimeAxisDescription
        {
            // Same wrapping as the voltage caption: "s" gives "Time (s)".
            get => "Time (" + timeAxisDescription + ")";

            set
            {
                this.timeAxisDescription = value;
                base.OnChanged("TimeAxisDescription");
            }
        }

        private ILabelProvider voltagePerTimeAxisLabelFormatter;

        public ILabelProvider VoltagePerTimeAxisLabelFormatter
        {
            get => this.voltagePerTimeAxisLabelFormatter;

            set
            {
                if (this.voltagePerTimeAxisLabelFormatter != value)

                {
                    this.voltagePerTimeAxisLabelFormatter = value;
                    base.OnChanged("VoltagePerTimeAxisLabelFormatter");
                }
            }
        }

        private ILabelProvider voltageMultipleTimeAxisLabelFormatter;

        public ILabelProvider VoltageMultipleTimeAxisLabelFormatter
        {
            get => this.voltageMultipleTimeAxisLabelFormatter;

            set
            {
                if (this.voltageMultipleTimeAxisLabelFormatter != value)

                {
                    this.voltageMultipleTimeAxisLabelFormatter = value;
                    base.OnChanged("VoltageMultipleTimeAxisLabelFormatter");
                }
            }
        }

        private string voltagePerTimeAxisDescription;

        public string VoltagePerTimeAxisDescription
        {
            // Wraps the stored unit the same way, e.g. "V/s" gives "Voltage per Time (V/s)".
            get => "Voltage per Time (" + voltagePerTimeAxisDescription + ")";

            set
            {
                this.voltagePerTimeAxisDescription = value;
                base.OnChanged("VoltagePerTimeAxisDescription");
            }
        }

        /// <summary>
        /// Each flag recomputes the display groups from the current parameter list on every read,
        /// so views learn of changes only through the notifications that SetSeriesVisibility
        /// raises.
        /// </summary>
        public bool IsDimensionlessGroup => SweepAnalyzerDisplayGroupHelper.GetDisplayGroups(this.parameters).Contains(DisplayGroup.Dimensionless);

        public bool IsVoltageGroup => SweepAnalyzerDisplayGroupHelper.GetDisplayGroups(this.parameters).Contains(DisplayGroup.Voltage);

        public bool IsTimeGroup => SweepAnalyzerDisplayGroupHelper.GetDisplayGroups(this.parameters).Contains(DisplayGroup.Time);

        public bool IsVoltagePerTimeGroup => SweepAnalyzerDisplayGroupHelper.GetDisplayGroups(this.parameters).Contains(DisplayGroup.VoltagePerTime);
        
        public bool IsVoltageMultipleTimeGroup => SweepAnalyzerDisplayGroupHelper.GetDisplayGroups(this.parameters).Contains(DisplayGroup.VoltageMultipleTime);

        private string voltageMultipleTimeAxisDescription;

        public string VoltageMultipleTimeAxisDescription
        {
            // Wraps the stored unit like the other captions; assignments always notify.
            get => "Voltage multiple Time (" + voltageMultipleTimeAxisDescription + ")";

            set
            {
                this.voltageMultipleTimeAxisDescription = value;
                base.OnChanged("VoltageMultipleTimeAxisDescription");
            }
        }

        /// <summary>
        /// Set-only. Each assignment recomputes the visible x range at once, whatever the value of
        /// ZoomOffline, so changing the width also snaps an offline view back to the latest data.
        /// </summary>
        public LongTimeResolutionInterval TimeResolutionInterval
        {
            set
            {
                timeResolutionInterval = value;
                setXVisibleRange();
            }
        }

        private LongTimeResolutionInterval timeResolutionInterval;

        private bool zoomOffline;

        /// <summary>
        /// While true, growth of MaxTimestamp no longer moves the x window, so the current zoom
        /// stays in place. Setting it back to false does not itself recompute the range.
        /// </summary>
        public bool ZoomOffline
        {
            get => this.zoomOffline;
            set
            {
                this.zoomOffline = value;
                base.OnChanged("ZoomOffline");
            }
        }

        private bool allowXAxisManipulations;

        public bool AllowXAxisManipulations
        {
            get => this.allowXAxisManipulations;
            set
            {
                this.allowXAxisManipulations = value;
                base.OnChanged("AllowXAxisManipulations");
            }
        }

        internal long MaxTimestamp
        {
            get => this.maxTimestamp;
            set
            {
                // Accepts zero as a reset and otherwise only larger values, so the maximum never
                // shrinks except to zero. With 5,000,000 stored, 3,000,000 is ignored, while
                // 6,000,000 and 0 are both taken. An accepted value is stored even while offline;
                // only the window update is skipped.
                if (value == 0 || this.maxTimestamp < value)
                {
                    this.maxTimestamp = value;
                    if (!this.ZoomOffline)
                    {
                        setXVisibleRange();
                    }
                }
            }
        }

        private long maxTimestamp;

        /// <summary>
        /// The initial selection applies until the first SetSeriesVisibility call, so the group
        /// flags start from the two amplitude parameters.
        /// </summary>
        private List<EnSweepAnalyzerParameter> parameters = new List<EnSweepAnalyzerParameter>
        {
            EnSweepAnalyzerParameter.MinimumAmplitude,
            EnSweepAnalyzerParameter.MaximumAmplitude
        };

        /// <summary>
        /// Sets the visible range of the x axis
        /// </summary>
        private void setXVisibleRange()
        {
            // MaxTimestamp divided by 1e6 gives seconds, and the upper edge never drops below one
            // interval width. With a 10 s interval, 25,000,000 gives 25, while 4,000,000 gives 10.
            double maxSeconds = Math.Max(this.MaxTimestamp / 1.0E6, this.timeResolutionInterval.ActualValueInSecondsD);
            // The lower edge trails the upper edge by one interval and is clamped to 0 until data
            // passes the first interval. An upper edge of 25 gives 15..25, and 10 gives 0..10, so
            // the width stays one interval.
            double minSeconds = maxSeconds > this.timeResolutionInterval.ActualValueInSecondsD ? maxSeconds - this.timeResolutionInterval.ActualValueInSecondsD : 0;
            // The raw timestamp is passed to the base class along with the range in seconds.
            UpdateXAxisRange(minSeconds, maxSeconds, this.MaxTimestamp);
        }
        #endregion public properties
    }
}
