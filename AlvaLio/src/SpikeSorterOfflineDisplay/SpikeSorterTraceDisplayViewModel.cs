/*
 * Shows one channel as a set of overlaid line series, one per added data segment, and keeps at
 * most OverlayNumber of them by dropping the oldest. Each new segment becomes its own data series
 * drawn in the theme trace color. Lowering OverlayNumber trims series from the front, so the
 * series list stays in arrival order, oldest first. Nothing is drawn or kept while plotSurface is
 * null. List changes are wrapped in SuspendUpdates so the chart redraws once per batch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using AlvaLio.Common;

namespace AlvaLio.SpikeSorterOfflineDisplay
{
    public class SpikeSorterTraceDisplayViewModel : TraceDisplayViewModelBase
    {
        public IEnumerable<IDataSeries<double, double>> Traces
        {
            get
            {
                // Treats every series as holding double x and y values, as AddSegementData creates
                // them.
                return plotSurface.RenderableSeries.Select(r => (IDataSeries<double, double>)r.DataSeries);
            }
        }

        public bool Empty
        {
            get
            {
                // Reports empty when there is no surface, no series, or only series without
                // points.
                if (plotSurface != null)
                {
                    if (plotSurface.RenderableSeries.Count > 0)
                    {
                        if (plotSurface.RenderableSeries.Any(r => r.DataSeries.Count > 0))
                        {
                            return false;
                        }
                    }

                }

                return true;
            }
        }

        public double XMin
        {
            get
            {
                // Reads across all overlaid series; XScaleToFit checks Empty before reading these.
                return (double)Traces.Min(d => d.XMin);
            }
        }

        public double XMax
        {
            get
            {
                return (double)Traces.Max(d => d.XMax);
            }
        }

        private int overlayNumber;
        public int OverlayNumber
        {
            get
            {
                return overlayNumber;
            }
            set
            {
                if (overlayNumber != value)
                {
                    // Only a smaller count removes data: lowering from 5 to 2 with five series
                    // shown removes the three oldest. A larger count keeps the current series and
                    // lets more accumulate.
                    if (value < overlayNumber)
                    {
                        ClearData(value);
                    }
                    overlayNumber = value;
                }
            }
        }

        private void ClearData(int count)
        {
            if (plotSurface != null)
            {
                if (plotSurface.RenderableSeries.Count > count)
                {
                    using (plotSurface.SuspendUpdates())
                    {
                        int dataToClear = plotSurface.RenderableSeries.Count - count;
                        for (int i = 0; i < dataToClear; i++)
                        {
                            // Always removes index 0, so the newest series survive.
                            plotSurface.RenderableSeries.RemoveAt(0);
                        }
                    }
                }
            }
        }

        public void SetVoltageRange(double min, double max)
        {
            // Assigns a new range object, unlike the overview, which changes a display's existing
            // range in place.
            IRange<double> range = new DoubleRange();
            range.Min = min;
            range.Max = max;

            VoltageRange = range;
        }

        public void ClearAllData()
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    // Removes all series; the OverlayNumber limit stays as it was.
                    plotSurface.RenderableSeries.Clear();
                }
            }
        }

        /// <summary>
        /// Uses the theme resource BranelorTrace1 when it resolves to a Color, otherwise SteelBlue.
        /// </summary>
        private Color generateTraceColor()
        {
            Color traceColor = Colors.SteelBlue;

            object res;
            if (plotSurface != null)
            {
                res = plotSurface.TryFindResource("BranelorTrace1");
                if (res is Color)
                {
                    traceColor = (Color)res;
                }
            }

            return traceColor;
        }

        /// <summary>
        /// Add the current data segment to renderable series.
        /// </summary>
        /// <param name="xValues">X axis data</param>
        /// <param name="yValues">Y axis data</param>
        public void AddSegementData(IEnumerable<double> xValues, IEnumerable<double> yValues)
        {
            Color traceColor = generateTraceColor();
            var dataSeries = new XyDataSeries<double, double>();
            dataSeries.Append(xValues, yValues);
            FastLineRenderableSeries line = new FastLineRenderableSeries() { Stroke = traceColor, DataSeries = dataSeries };

            // Without a surface, the new series is built and then discarded.
            if (plotSurface != null)
            {
                // At the limit, the oldest series leaves before the new one is added, so the count
                // stays at OverlayNumber. With the default of 5, the sixth segment replaces the
                // first.
                if (plotSurface.RenderableSeries.Count == OverlayNumber)
                {
                    using (plotSurface.SuspendUpdates())
                    {
                        plotSurface.RenderableSeries.RemoveAt(0);
                        plotSurface.RenderableSeries.Add(line);
                    }
                }
                else
                {
                    using (plotSurface.SuspendUpdates())
                    {
                        plotSurface.RenderableSeries.Add(line);
                    }
                }
            }
        }

        public SpikeSorterTraceDisplayViewModel()
        {
            // Defaults are x 0 to 100, voltage -100 to 100 and five overlaid segments. The
            // overview replaces the ranges, and replaces the overlay count when it holds one.
            xAxisRange = new DoubleRange(0, 100);
            voltageRange = new DoubleRange(-100, 100);
            plotSurface = null;
            overlayNumber = 5;
        }

        public void SetXAxisRange(double from, double to)
        {
            var range = new DoubleRange(from, to);
            XAxisRange = range;
        }

        public void XScaleToFit()
        {
            if (!Empty)
            {
                // Fits the x axis to the earliest and latest x value across all overlaid segments.
                SetXAxisRange(XMin, XMax);
            }
        }
    }
}
