/*
 * Extends the trace view model into a zoom view whose X window has the width of
 * TimeResolutionInterval and trails the newest burst timestamp. Each forward move of MaxTimestamp
 * recomputes the window through SetXAxisRange. SetParameters both hides unselected series and
 * stores the list that the four group flags read, so it must run before any binding reads those
 * flags. CopyData appends another view model's points into this one's series, batched into one
 * redraw once a surface is attached. The remaining properties hold axis label providers and unit
 * texts for the view to bind.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using SciChart.Data.Numerics;
using GalteLio.Parameter;
using AlvaLio.Common;
using AlvaLio.WpfHelper.ChartCustomization;

namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    /// <summary>
    /// Zoom view: follows the newest data with a window the width of TimeResolutionInterval and
    /// exposes per-axis labels and formatters.
    /// </summary>
    public class BurstAnalyzerParameterZoomDisplayViewModel : BurstAnalyzerParameterTraceDisplayViewModel
    {
        /// <summary>
        /// Null until SetParameters runs; the Is*Group properties pass it straight to the group
        /// helper.
        /// </summary>
        private List<EnBurstAnalyzerParameter> parameters;
        private WpfHelper.ChartCustomization.TimeAxisLabelFormatter xTimeAxisLabelFormatter;
        private string timeAxisDescription;
        private ILabelProvider timeAxisLabelFormatter;
        private ILabelProvider numberAxisLabelFormatter;
        private string frequencyAxisDescription;
        private ILabelProvider frequencyAxisLabelFormatter;
        private string time2AxisDescription;
        private ILabelProvider time2AxisLabelFormatter;
        /// <summary>
        /// Same units as the burst timestamps; SetXAxisRange divides it by 1,000,000 to get
        /// seconds. It starts at 0.
        /// </summary>
        private long maxTimestamp;
        private bool zoomOffline;

        public BurstAnalyzerParameterZoomDisplayViewModel(LongTimeResolutionInterval zoomDisplayTimeResolutionInterval, double markerDiameter = 4d)
            : base(markerDiameter)
        {
            // The private setter means this formatter is assigned only here, showing X labels as
            // hours, minutes and seconds.
            this.XTimeAxisLabelFormatter = new WpfHelper.ChartCustomization.TimeAxisLabelFormatter {
                TimeFormat = WpfHelper.ChartCustomization.TimeAxisLabelFormatter.TimeFormatType.HoursMinutesSeconds
            };

            // SetXAxisRange reads the interval width, so the interval has to be assigned before
            // that call.
            this.TimeResolutionInterval = zoomDisplayTimeResolutionInterval;
            // Sets the initial window to 0 through the interval width, since MaxTimestamp is still
            // 0.
            this.SetXAxisRange();
        }

        private bool allowXAxisManipulations;
        /// <summary>
        /// Only stored and announced here; nothing in this class reads it.
        /// </summary>
        public bool AllowXAxisManipulations
        {
            get
            {
                return this.allowXAxisManipulations;
            }
            set
            {
                this.allowXAxisManipulations = value;
                OnChanged("AllowXAxisManipulations");
            }
        }

        private LongTimeResolutionInterval timeResolutionInterval;
        public LongTimeResolutionInterval TimeResolutionInterval
        {
            get
            {
                return this.timeResolutionInterval;
            }
            set
            {
                // Equality check avoids redundant change notifications; changing the interval does
                // not move the X range by itself.
                if (this.timeResolutionInterval == value)
                {
                    return;
                }

                this.timeResolutionInterval = value;
                OnChanged("TimeResolutionInterval");
            }
        }

        public WpfHelper.ChartCustomization.TimeAxisLabelFormatter XTimeAxisLabelFormatter
        {
            get
            {
                return this.xTimeAxisLabelFormatter;
            }
            private set
            {
                if (this.xTimeAxisLabelFormatter == value)
                {
                    return;
                }

                this.xTimeAxisLabelFormatter = value;
                OnChanged("XTimeAxisLabelFormatter");
            }
        }

        public ILabelProvider TimeAxisLabelFormatter
        {
            get
            {
                return this.timeAxisLabelFormatter;
            }
            set
            {
                if (this.timeAxisLabelFormatter == value)
                {
                    return;
                }

                this.timeAxisLabelFormatter = value;
                OnChanged("TimeAxisLabelFormatter");
            }
        }

        /// <summary>
        /// The getter wraps the stored unit text, e.g. setting "ms" yields "Burst Duration (ms)";
        /// before any set it yields "Burst Duration ()".
        /// </summary>
        public string TimeAxisDescription
        {
            get
            {
                return $"Burst Duration ({timeAxisDescription})";
            }
            set
            {
                this.timeAxisDescription = value;
                OnChanged("TimeAxisDescription");
            }
        }

        /// <summary>
        /// A single provider, with no unit text alongside it, unlike the time and frequency axes.
        /// </summary>
        public ILabelProvider NumberAxisLabelFormatter
        {
            get
            {
                return this.numberAxisLabelFormatter;
            }
            set
            {
                if (this.numberAxisLabelFormatter == value)
                {
                    return;
                }

                this.numberAxisLabelFormatter = value;
                OnChanged("NumberAxisLabelFormatter");
            }
        }

        /// <summary>
        /// The setter only raises a notification; the label is fixed.
        /// </summary>
        public string CountAxisDescription
        {
            get
            {
                return "Spike Count";
            }
            set
            {
                OnChanged("CountAxisDescription");
            }
        }

        public ILabelProvider FrequencyAxisLabelFormatter
        {
            get
            {
                return this.frequencyAxisLabelFormatter;
            }
            set
            {
                if (this.frequencyAxisLabelFormatter == value)
                {
                    return;
                }

                this.frequencyAxisLabelFormatter = value;
                OnChanged("FrequencyAxisLabelFormatter");
            }
        }

        /// <summary>
        /// Works like TimeAxisDescription: "Hz" yields "Spike Frequency (Hz)".
        /// </summary>
        public string FrequencyAxisDescription
        {
            get
            {
                return $"Spike Frequency ({frequencyAxisDescription})";
            }
            set
            {
                this.frequencyAxisDescription = value;
                OnChanged("FrequencyAxisDescription");
            }
        }

        public ILabelProvider Time2AxisLabelFormatter
        {
            get
            {
                return this.time2AxisLabelFormatter;
            }
            set
            {
                if (this.time2AxisLabelFormatter == value)
                {
                    return;
                }

                this.time2AxisLabelFormatter = value;
                OnChanged("Time2AxisLabelFormatter");
            }
        }

        /// <summary>
        /// Labels the inter-burst interval axis, e.g. "s" yields "Interburst Interval (s)".
        /// </summary>
        public string Time2AxisDescription
        {
            get
            {
                return $"Interburst Interval ({time2AxisDescription})";
            }
            set
            {
                this.time2AxisDescription = value;
                OnChanged("Time2AxisDescription");
            }
        }

        /// <summary>
        /// These throw if read before SetParameters has assigned the list.
        /// </summary>
        public bool IsTimeGroup => BurstAnalyzerDisplayGroupHelper.GetDisplayGroups(this.parameters).Contains(DisplayGroup.Time);

        public bool IsCountGroup => BurstAnalyzerDisplayGroupHelper.GetDisplayGroups(this.parameters).Contains(DisplayGroup.Count);

        public bool IsFrequencyGroup => BurstAnalyzerDisplayGroupHelper.GetDisplayGroups(this.parameters).Contains(DisplayGroup.Frequency);

        public bool IsTime2Group => BurstAnalyzerDisplayGroupHelper.GetDisplayGroups(this.parameters).Contains(DisplayGroup.Time2);

        /// <summary>
        /// Only stored and announced here; nothing in this class reads it.
        /// </summary>
        public bool ZoomOffline
        {
            get
            {
                return this.zoomOffline;
            }
            set
            {
                this.zoomOffline = value;
                OnChanged("ZoomOffline");
            }
        }

        /// <summary>
        /// Internal, so the window can only be advanced from inside this assembly.
        /// </summary>
        internal long MaxTimestamp
        {
            get
            {
                return this.maxTimestamp;
            }
            set
            {
                // Only moves forward, so older or repeated timestamps never pull the window back;
                // 0 is the one way to reset it.
                if (this.maxTimestamp < value
                    ||
                    value == 0)
                {
                    // E.g. with 25,000,000 stored, 20,000,000 is ignored, while 0 resets the
                    // window to 0 through the interval width.
                    this.maxTimestamp = value;
                    this.SetXAxisRange();
                }
            }
        }

        /// <summary>
        /// The base call sets IsVisible per series first; the group flags then follow the same
        /// list.
        /// </summary>
        public override void SetParameters(List<EnBurstAnalyzerParameter> parameters)
        {
            base.SetParameters(parameters);

            // The list is stored by reference, so later changes by the caller affect the group
            // flags without a notification.
            this.parameters = parameters;
            // These notifications must come after the assignment above, or bindings would re-read
            // the old list, or null on the first call.
            OnChanged("IsTimeGroup");
            OnChanged("IsFrequencyGroup");
            OnChanged("IsCountGroup");
            OnChanged("IsTime2Group");
        }

        /// <summary>
        /// Uses the same batching rule as AddData in the base class, so a full copy causes one
        /// redraw instead of one per point.
        /// </summary>
        public void CopyData(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels)
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    InnerCopyData(renderableSeriesViewModels);
                }
            }
            else
            {
                InnerCopyData(renderableSeriesViewModels);
            }
        }

        /// <summary>
        /// Appends rather than replaces, so callers must clear first to avoid duplicates. Source
        /// and target must have the same series layout, indexed by parameter.
        /// </summary>
        private void InnerCopyData(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels)
        {
            // Indexes both collections by (int)parameter, which relies on the source also being
            // built by the base constructor in enum order.
            foreach (var parameter in Enum.GetValues(typeof(EnBurstAnalyzerParameter)).Cast<EnBurstAnalyzerParameter>().Distinct())
            {
                // The bound comes from the source's X count, and Y is read at the same index,
                // which holds because AddData always adds one X and one Y per series, using NaN
                // for a missing interval.
                for (var i = 0; i < renderableSeriesViewModels[(int)parameter].DataSeries.XValues.Count; i++)
                {
                    // XValues and YValues are read through the untyped series interface, hence the
                    // casts; they hold for the double/double series the base constructor creates.
                    var xValue = (double)renderableSeriesViewModels[(int)parameter].DataSeries.XValues[i];
                    var yValue = (double)renderableSeriesViewModels[(int)parameter].DataSeries.YValues[i];

                    // X and Y are appended as a pair so the target's counts stay equal, as later
                    // copies and drawing expect.
                    RenderableSeriesViewModels[(int)parameter].DataSeries.XValues.Add(xValue);
                    RenderableSeriesViewModels[(int)parameter].DataSeries.YValues.Add(yValue);
                }
            }
        }

        private void SetXAxisRange()
        {
            // The window ends at the newest time in seconds, or at the interval width if less data
            // has arrived. With a 10 s interval and max 25,000,000 µs, the range is 15 to 25. With
            // max 4,000,000 µs, it is 0 to 10.
            var to = Math.Max(this.MaxTimestamp / 1000000d, TimeResolutionInterval.ActualValueInSecondsD);
            // From is clamped at 0, so the window never starts before zero; when to equals the
            // width exactly, from is also 0.
            var from = to > TimeResolutionInterval.ActualValueInSecondsD
                ? to - TimeResolutionInterval.ActualValueInSecondsD
                : 0;

            // A new range object is assigned each time, which raises the base class's change
            // notification for the bound X axis.
            XAxisRange = new DoubleRange(from, to);
        }
    }
}
