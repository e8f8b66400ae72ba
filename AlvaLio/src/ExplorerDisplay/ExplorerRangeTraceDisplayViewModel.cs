/*
 * Holds the chart data for the explorer range trace: raw voltage samples, event onsets and event
 * ends, each in its own XyDataSeries. Clearing and appending run under addDataLock so calls from
 * different threads do not interleave. When a plot surface is attached, they also run inside
 * SuspendUpdates, so the chart redraws once per batch. Resampled min/max data and event
 * coordinates are divided by 1e6 to get plot x values before they reach the series. Passing both
 * voltage axis limits with new data also moves VoltageRange.
 */
using AlvaLio.Common;
using AlvaLio.EventExplorerDisplay;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using System.Collections.Generic;

namespace AlvaLio.ExplorerDisplay
{
    public class ExplorerRangeTraceDisplayViewModel : TraceDisplayViewModelBase
    {
        /// <summary>
        /// Fixed height at which event markers are drawn, since events carry only x positions.
        /// </summary>
        private const double EventYValue = 0.1;

        /// <summary>
        /// Serializes ClearData, AddChannelData and SetEventData against each other.
        /// </summary>
        private readonly object addDataLock;

        private XyDataSeries<double, double> electrodeRawData;

        protected IRange<double> xAxisTotalRange;


        public XyDataSeries<double, double> ElectrodeRawData
        {
            get { return electrodeRawData; }
            // Also raises Empty, because replacing the series can change whether any data is
            // present.
            set { electrodeRawData = value; OnChanged("ElectrodeRawData"); OnChanged("Empty"); }
        }

        public XyDataSeries<double, double> Events { get; set; }
        public XyDataSeries<double, double> EventsEnd { get; set; }

        public override bool Empty => electrodeRawData == null || electrodeRawData.Count == 0;

        /// <summary>
        /// Reflects the min and max x-Values of the whole data
        /// Used for setting a wider/zoomed out range of the data
        /// For using the data completely this range must be the same with the range of the chart's x-axis.
        /// </summary>
        public IRange<double> XAxisTotalRange
        {
            get { return xAxisTotalRange; }
            set { xAxisTotalRange = value; OnChanged("XAxisTotalRange"); }
        }

        private bool isVisible;
        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; OnChanged("IsVisible"); }
        }

        public ExplorerRangeTraceDisplayViewModel()
        {
            electrodeRawData = new XyDataSeries<double, double>();
            // The total x range is 0 to 1 until SetXAxisTotalRange is called.
            XAxisTotalRange = new DoubleRange(0, 1);
            Events = new XyDataSeries<double, double>();
            EventsEnd = new XyDataSeries<double, double>();
            addDataLock = new object();
            isVisible = true;
        }

        public void SetXAxisTotalRange(double min, double max)
        {
            XAxisTotalRange = new DoubleRange(min, max);
            OnChanged("XAxisTotalRange");
        }

        /// <summary>
        /// Both branches clear all three series and raise Empty; the first only wraps the work in a
        /// suspended chart update.
        /// </summary>
        public void ClearData()
        {
            lock (addDataLock)
            {
                SciChart.Charting.Visuals.SciChartSurface currentPlotSurface = plotSurface;
                if (currentPlotSurface != null)
                {
                    using (plotSurface.SuspendUpdates())
                    {
                        ElectrodeRawData.Clear();
                        Events.Clear();
                        EventsEnd.Clear();
                        OnChanged("Empty");
                        return;
                    }
                }
                else
                {
                    ElectrodeRawData.Clear();
                    Events.Clear();
                }
                EventsEnd.Clear();
                OnChanged("Empty");
            }
        }

        /// <summary>
        /// Appends rather than replaces, so repeated calls extend the trace; time and voltage are
        /// paired by index.
        /// </summary>
        public void AddChannelData(IList<double> time, IList<double> voltage,
            double? voltageAxisMin, double? voltageAxisMax)
        {
            lock (addDataLock)
            {
                SciChart.Charting.Visuals.SciChartSurface currentPlotSurface = plotSurface;
                if (currentPlotSurface != null)
                {
                    using (plotSurface.SuspendUpdates())
                    {
                        ElectrodeRawData.Append(time, voltage);
                        OnChanged("Empty");

                        AdaptVoltageRange(voltageAxisMin, voltageAxisMax);
                        return;
                    }
                }
                else
                {
                    ElectrodeRawData.Append(time, voltage);
                }
                OnChanged("Empty");

                AdaptVoltageRange(voltageAxisMin, voltageAxisMax);
            }
        }

        /// <summary>
        /// Each resampled point becomes two samples at the same x, its minimum then its maximum, so
        /// the line draws a vertical stroke over that span. For example, Tick 2,500,000 with yMin
        /// -3, yMax 4 and adcStepFactor 0.5 gives (2.5, -1.5) and (2.5, 2.0). The lists are built
        /// outside the lock, and AddChannelData takes it.
        /// </summary>
        public void AddResampledChannelData(List<ResampleMinMaxPoint<int>> resampledChannelData, double adcStepFactor, double? voltageAxisMin, double? voltageAxisMax)
        {
            // The capacity is exact: two entries per input point.
            List<double> xValues = new List<double>(2 * resampledChannelData.Count);
            List<double> yValues = new List<double>(2 * resampledChannelData.Count);

            foreach (ResampleMinMaxPoint<int> pair in resampledChannelData)
            {
                double xValue = pair.Tick / 1e6;
                xValues.Add(xValue);
                yValues.Add(pair.yMin * adcStepFactor);
                xValues.Add(xValue);
                yValues.Add(pair.yMax * adcStepFactor);
            }

            this.AddChannelData(xValues, yValues, voltageAxisMin, voltageAxisMax);
        }

        public void ClearEventData()
        {
            Events.Clear();
            EventsEnd.Clear();
        }

        /// <summary>
        /// Every event gets an onset marker, but an end marker only when X2 lies after X1, so
        /// Events and EventsEnd can differ in count. For example, X1 = 1,000,000 and X2 = 3,000,000
        /// give an onset at 1 and an end at 3, while X1 = X2 gives only the onset.
        /// </summary>
        public void AddEventData(List<EventCoordinate> eventCoordinatesList)
        {
            List<double> xOfeventBegin = new List<double>();
            List<double> yOfeventBegin = new List<double>();
            List<double> xOfeventEnd = new List<double>();
            List<double> yOfeventEnd = new List<double>();

            foreach (EventCoordinate eventLine in eventCoordinatesList)
            {
                xOfeventBegin.Add((eventLine.X1) / 1e6);
                yOfeventBegin.Add(EventYValue);
                
                if(eventLine.X1 < eventLine.X2)
                {
                    xOfeventEnd.Add((eventLine.X2) / 1e6);
                    yOfeventEnd.Add(EventYValue);
                }
            }


            SetEventData(xOfeventBegin, yOfeventBegin, xOfeventEnd, yOfeventEnd);
        }

        /// <summary>
        /// Replaces rather than appends: both event series are cleared before the new points go in,
        /// under the same lock as the raw data.
        /// </summary>
        private void SetEventData(List<double> X_onset, List<double> Y_onset, List<double> X_duration, List<double> Y_duration)
        {
            lock (addDataLock)
            {
                SciChart.Charting.Visuals.SciChartSurface currentPlotSurface = plotSurface;
                if (currentPlotSurface != null)
                {
                    using (plotSurface.SuspendUpdates())
                    {
                        Events.Clear();
                        Events.Append(X_onset, Y_onset);
                        EventsEnd.Clear();
                        EventsEnd.Append(X_duration, Y_duration);
                        return;
                    }
                }
                else
                {
                    Events.Clear();
                    Events.Append(X_onset, Y_onset);
                }
                EventsEnd.Clear();
                EventsEnd.Append(X_duration, Y_duration);
            }
        }

        /// <summary>
        /// The axis changes only when both limits are given; if either is null, the current
        /// VoltageRange stays.
        /// </summary>
        private void AdaptVoltageRange(double? voltageAxisMin, double? voltageAxisMax)
        {
            if (voltageAxisMin.HasValue && voltageAxisMax.HasValue)
            {
                VoltageRange = new DoubleRange(voltageAxisMin.Value, voltageAxisMax.Value);
            }
        }
    }
}
