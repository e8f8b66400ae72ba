/*
 * Drives the PSTH zoom chart. It keeps a sliding time window on the X axis, exposes axis labels
 * and descriptions for binding, and reports which display groups the current parameters use. A
 * larger MaxTimestamp or a new TimeResolutionInterval calls RefreshTimeRange, which passes a
 * window to the base class's SetVisibleXRange; ZoomOffline stops MaxTimestamp from moving it.
 * SetParameters stores the parameter list and raises notifications so the three Is...Group flags
 * are read again. CopyData appends each series' points from another collection of series view
 * models into this one's.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlvaLio.Common;
using AlvaLio.WpfHelper.ChartCustomization;
using GalteLio.Parameter;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace AlvaLio.PsthDisplay
{
    public class PsthAnalyzerZoomDisplayViewModel : PsthAnalyzerTraceDisplayViewModel
    {
        private string numberAxisDescription;
        private ILabelProvider numberAxisLabelFormatter;
        private List<EnPsthAnalyzerParameter> parameters;
        private string frequencyAxisDescription;
        private ILabelProvider frequencyAxisLabelFormatter;
        private string timeAxisDescription;
        private ILabelProvider timeAxisLabelFormatter;
        private WpfHelper.ChartCustomization.TimeAxisLabelFormatter xTimeAxisLabelFormatter;
        private bool allowXAxisManipulations;
        private LongTimeResolutionInterval timeResolutionInterval;
        private bool zoomOffline;
        private long maxTimestamp;

        public bool AllowXAxisManipulations
        {
            get { return allowXAxisManipulations; }
            set
            {
                allowXAxisManipulations = value;
                OnChanged("AllowXAxisManipulations");
            }
        }

        /// <summary>
        /// Write-only. Each assignment rebuilds the window at once, even while ZoomOffline is set.
        /// </summary>
        public LongTimeResolutionInterval TimeResolutionInterval
        {
            set
            {
                timeResolutionInterval = value;
                RefreshTimeRange();
            }
        }

        /// <summary>
        /// When true, MaxTimestamp still records new values but leaves the visible window where it
        /// is.
        /// </summary>
        public bool ZoomOffline
        {
            get { return zoomOffline; }
            set
            {
                zoomOffline = value;
                OnChanged("ZoomOffline");
            }
        }

        internal long MaxTimestamp
        {
            get { return maxTimestamp; }
            set
            {
                // Only a larger timestamp, or zero as a reset, is accepted: with 5,000,000 stored,
                // 4,000,000 and 5,000,000 are dropped, while 6,000,000 or 0 are stored.
                if (value != 0 && maxTimestamp >= value) return;
                maxTimestamp = value;
                // The value is stored even while offline, so a later TimeResolutionInterval change
                // builds its window from it.
                if (ZoomOffline) return;
                RefreshTimeRange();
            }
        }

        public PsthAnalyzerZoomDisplayViewModel(LongTimeResolutionInterval zoomDisplayTimeResolutionInterval)
            : base(4)
        {
            this.XTimeAxisLabelFormatter = new WpfHelper.ChartCustomization.TimeAxisLabelFormatter { TimeFormat = AlvaLio.WpfHelper.ChartCustomization.TimeAxisLabelFormatter.TimeFormatType.HoursMinutesSeconds };
            // Assigning through the property runs RefreshTimeRange immediately; with MaxTimestamp
            // still 0, the window starts as 0 to the interval length in seconds.
            this.TimeResolutionInterval = zoomDisplayTimeResolutionInterval;
        }

        public WpfHelper.ChartCustomization.TimeAxisLabelFormatter XTimeAxisLabelFormatter
        {
            get { return this.xTimeAxisLabelFormatter; }
            private set
            {
                if (this.xTimeAxisLabelFormatter == value) return;

                this.xTimeAxisLabelFormatter = value;
                this.OnChanged("XTimeAxisLabelFormatter");
            }
        }

        public ILabelProvider TimeAxisLabelFormatter
        {
            get { return this.timeAxisLabelFormatter; }
            set
            {
                if (this.timeAxisLabelFormatter == value) return;

                this.timeAxisLabelFormatter = value;
                this.OnChanged("TimeAxisLabelFormatter");
            }
        }

        public string TimeAxisDescription
        {
            // Only the unit part is stored: after setting "s" this reads "Time (s)", and it reads
            // "Time ()" if nothing was set.
            get { return "Time" + " (" + this.timeAxisDescription + ")"; }
            set
            {
                this.timeAxisDescription = value;
                this.OnChanged("TimeAxisDescription");
            }
        }

        public ILabelProvider FrequencyAxisLabelFormatter
        {
            get { return this.frequencyAxisLabelFormatter; }
            set
            {
                if (this.frequencyAxisLabelFormatter == value) return;

                this.frequencyAxisLabelFormatter = value;
                this.OnChanged("FrequencyAxisLabelFormatter");
            }
        }

        public string FrequencyAxisDescription
        {
            get { return "Frequency" + " (" + this.frequencyAxisDescription + ")"; }
            set
            {
                this.frequencyAxisDescription = value;
                this.OnChanged("FrequencyAxisDescription");
            }
        }

        public ILabelProvider NumberAxisLabelFormatter
        {
            get { return this.numberAxisLabelFormatter; }
            set
            {
                if (this.numberAxisLabelFormatter == value) return;

                this.numberAxisLabelFormatter = value;
                this.OnChanged("NumberAxisLabelFormatter");
            }
        }

        public string NumberAxisDescription
        {
            get { return "Number"; }
            set
            {
                this.numberAxisDescription = value;
                this.OnChanged("NumberAxisDescription");
            }
        }

        public bool IsTimeGroup
        {
            // Recomputed from the stored parameters on every read, so bindings see a change only
            // when SetParameters raises its notification.
            get { return PsthAnalyzerDisplayGroupHelper.GetDisplayGroups(this.parameters).Contains(DisplayGroup.Time); }
        }

        public bool IsFrequencyGroup
        {
            get { return PsthAnalyzerDisplayGroupHelper.GetDisplayGroups(this.parameters).Contains(DisplayGroup.Frequency); }
        }

        public bool IsNumberGroup
        {
            get { return PsthAnalyzerDisplayGroupHelper.GetDisplayGroups(this.parameters).Contains(DisplayGroup.Number); }
        }

        /// <summary>
        /// The base setup runs first, then the list is kept and the three group flags are
        /// announced, so bindings read them against the new list.
        /// </summary>
        public override void SetParameters(List<EnPsthAnalyzerParameter> parameters)
        {
            base.SetParameters(parameters);
            this.parameters = parameters;
            this.OnChanged("IsTimeGroup");
            this.OnChanged("IsFrequencyGroup");
            this.OnChanged("IsNumberGroup");
        }

        public void CopyData(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels)
        {
            // Suspending updates lets the chart redraw once after all points are added; with no
            // surface attached the expression is null, which using accepts, and copying runs
            // without suspension.
            using (this.plotSurface?.SuspendUpdates())
            {
                // Each enum value is used as an index into both series collections, so both need a
                // series at every parameter's numeric value; Distinct drops values repeated by
                // aliased members so no series is copied twice.
                foreach (EnPsthAnalyzerParameter parameter in Enum.GetValues(typeof(EnPsthAnalyzerParameter)).Cast<EnPsthAnalyzerParameter>().Distinct())
                {
                    // Existing points are not cleared; the source's points are appended after
                    // them, one X and its matching Y per step.
                    for (int i = 0; i < renderableSeriesViewModels[(int)parameter].DataSeries.XValues.Count; i++)
                    {
                        this.RenderableSeriesViewModels[(int)parameter]
                            .DataSeries.XValues.Add(
                                (double)renderableSeriesViewModels[(int)parameter].DataSeries.XValues[i]);
                        this.RenderableSeriesViewModels[(int)parameter]
                            .DataSeries.YValues.Add(
                                (double)renderableSeriesViewModels[(int)parameter].DataSeries.YValues[i]);
                    }
                }
            }
        }

        private void RefreshTimeRange()
        {
            // With a 10 s interval and MaxTimestamp 25,000,000, the right edge is 25 s and the
            // left edge 15 s; with 3,000,000 the right edge is raised to 10 s and the left edge
            // becomes 0, so the window stays one interval wide.
            double recentTimestampConvertedToSeconds = Math.Max(this.MaxTimestamp / 1e6, this.timeResolutionInterval.ActualValueInSecondsD);
            double min = recentTimestampConvertedToSeconds > this.timeResolutionInterval.ActualValueInSecondsD ? recentTimestampConvertedToSeconds - this.timeResolutionInterval.ActualValueInSecondsD : 0;

            this.SetVisibleXRange(min, recentTimestampConvertedToSeconds, this.MaxTimestamp);
        }

        public void SetTimeRangeMin(double min)
        {
            // Moves only the lower bound of the base class's TimeRange, leaving the upper bound
            // and MaxTimestamp unchanged.
            this.TimeRange.Min = min;
        }
    }
}
