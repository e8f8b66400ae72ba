/*
 * Holds the explorer trace chart data: one raw voltage series and one event series, alongside the
 * x and voltage axis ranges of TraceDisplayViewModelBase. New channel data replaces the previous
 * trace rather than extending it. Events are drawn as segments at a fixed height, separated by NaN
 * gaps. When a plot surface is attached, each change runs inside SuspendUpdates so the chart
 * redraws once.
 */
using System.Collections.Generic;
using SciChart.Charting.Model.DataSeries;
using AlvaLio.Common;
using System.Linq;
using AlvaLio.EventExplorerDisplay;
using SciChart.Data.Model;

namespace AlvaLio.ExplorerDisplay
{
    public class ExplorerTraceDisplayViewModel: TraceDisplayViewModelBase
    {
        private const double EventYValue = 0.1;
        
        private XyDataSeries<double, double> electrodeRawData;

        public XyDataSeries<double, double> ElectrodeRawData
        {
            get { return electrodeRawData; }
            set { this.electrodeRawData = value; OnChanged("ElectrodeRawData"); }
        }

        public XyDataSeries<double, double> Events { get; set; }

        public ExplorerTraceDisplayViewModel()
        {
            electrodeRawData = new XyDataSeries<double, double>();
            // Sets the backing fields directly rather than going through XAxisRange and
            // VoltageRange.
            xAxisRange = new DoubleRange(0, 1000);
            // The initial range runs from -100 up to 100.
            voltageRange = new DoubleRange(-100, 100);
            plotSurface = null;
            Events = new XyDataSeries<double, double>();
        }

        /// <summary>
        /// The integer limits become doubles in the new range, which replaces the current one
        /// through the VoltageRange property.
        /// </summary>
        public void SetVoltageRange(int min, int max)
        {
            var range = new DoubleRange()
            {
                Min = min,
                Max = max
            };
            this.VoltageRange = range;
        }

        /// <summary>
        /// Both branches clear the trace and the events; the first only batches the changes into
        /// one chart update.
        /// </summary>
        public void ClearData()
        {
            SciChart.Charting.Visuals.SciChartSurface currentPlotSurface = plotSurface;
            if (currentPlotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    ElectrodeRawData.Clear();
                    Events.Clear();
                }
            }
            else
            {
                ElectrodeRawData.Clear();
            }
            Events.Clear();
        }
        
        public void AddChannelData(IEnumerable<double> xValues, IEnumerable<double> yValues)
        {
            SciChart.Charting.Visuals.SciChartSurface currentPlotSurface = plotSurface;
            if (currentPlotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    AddData(xValues, yValues);
                }
            }
            else
            {
                AddData(xValues, yValues);
            }
        }

        /// <summary>
        /// Clears first, so each call replaces the trace, and an empty x sequence leaves the series
        /// empty. An x array is used as is; other sequences are copied once, so Any and Append do
        /// not enumerate them twice.
        /// </summary>
        private void AddData(IEnumerable<double> xValues, IEnumerable<double> yValues)
        {
            ElectrodeRawData.Clear();
            double[] xArray = xValues as double[] ?? xValues.ToArray();
            if (xArray.Any())
                ElectrodeRawData.Append(xArray, yValues);
        }

        public void ClearEventData()
        {
            Events.Clear();
        }

        /// <summary>
        /// For each event this adds (X1, 0.1), then (X2, 0.1) when X2 lies after X1, then a point
        /// at the last x with a NaN y that breaks the line before the next event. For example, X1 =
        /// 1,000,000 and X2 = 3,000,000 give (1, 0.1), (3, 0.1), (3, NaN), while X1 = X2 gives (1,
        /// 0.1), (1, NaN). The x and y lists therefore stay equal in length.
        /// </summary>
        public void AddEventData(List<EventCoordinate> eventCoordinatesList)
        {
            List<double> xOfeventLine = new List<double>();
            List<double> yOfeventLine = new List<double>();

            foreach (EventCoordinate eventLine in eventCoordinatesList)
            {
                xOfeventLine.Add((eventLine.X1)/1e6);
                yOfeventLine.Add(EventYValue);

                if (eventLine.X1 < eventLine.X2)
                {
                    xOfeventLine.Add((eventLine.X2) / 1e6);
                    yOfeventLine.Add(EventYValue);
                    xOfeventLine.Add((eventLine.X2)/1e6);
                }
                else
                {
                    xOfeventLine.Add((eventLine.X1)/1e6);
                }
                yOfeventLine.Add(double.NaN);
            }

            SetEventData(xOfeventLine, yOfeventLine);
        }

        /// <summary>
        /// Replaces the whole event series in one step rather than appending to it.
        /// </summary>
        private void SetEventData(List<double> X, List<double> Y)
        {
            SciChart.Charting.Visuals.SciChartSurface currentPlotSurface = plotSurface;
            if (currentPlotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    Events.Clear();
                    Events.Append(X, Y);
                }
            }
            else
            {
                Events.Clear();
                Events.Append(X, Y);
            }
        }

        public void SetXAxisRange(double from, double to)
        {
            this.XAxisRange = new DoubleRange(from, to);
        }
    }
}
