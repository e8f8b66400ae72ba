/*
 * Draws one cell's sweep traces on a chart surface, or caches them until a surface is attached.
 * AddSegments turns each y trace into a line series colored along a ten-step yellow-to-red ramp.
 * GetAllTraces reads the traces back from the surface's series, or from the cache when there is no
 * surface. A view that creates the surface sets PlotSurface and then calls DrawCachedData to draw
 * what arrived earlier.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using AlvaLio.Common;
using SciChart.Charting;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using SciChart.Data.Model;

namespace AlvaLio.SweepExplorerDisplay.SweepRawDisplay
{
    public class SweepTraceDisplayViewModel : TraceDisplayViewModelBase
    {
        #region Fields

        private readonly List<Color> colorList;

        /// <summary>
        /// Holds the source data which should be drawn once the display is initialized.
        /// </summary>
        private Tuple<List<double>, List<List<double>>> cachedData;

        #endregion Fields

        public SweepTraceDisplayViewModel()
        {
            colorList = new List<Color>();
            for (var i = 0; i < 10; i++)
            {
                var r = 255.0;
                // Green falls in equal steps while red stays full: i = 0 gives 255 (yellow), i = 3
                // gives 170, and i = 9 gives 0 (pure red).
                var g = 255.0 - 28.333333333333332 * i;
                var b = 0;
                Color color = Color.FromRgb((byte)r, (byte)g, (byte)b);
                colorList.Add(color);
            }

            xAxisRange = new DoubleRange(0.0, 100.0);
            voltageRange = new DoubleRange(-100.0, 100.0);
            plotSurface = null;
            cachedData = null;
        }

        #region Public Methods

        public void SetVoltageRange(double min, double max)
        {
            VoltageRange = new DoubleRange(min, max);
        }

        #endregion Public Methods

        public void ClearAllData()
        {
            if (plotSurface != null)
            {
                // Clearing inside SuspendUpdates lets the chart redraw once after the whole
                // change.
                using (plotSurface.SuspendUpdates())
                {
                    plotSurface.RenderableSeries.Clear();
                }
            }

            // Dropping the cache keeps DrawCachedData from redrawing old traces.
            cachedData = null;
        }

        /// <summary>
        /// Item1 holds the x values of the first series only, which AddSegments shares with every
        /// series it creates. The result has empty lists when the surface has no series.
        /// </summary>
        public Tuple<List<double>, List<List<double>>> GetAllTraces()
        {
            if (plotSurface != null)
            {
                ObservableCollection<IRenderableSeries> series = plotSurface.RenderableSeries;

                if (series.Count == 0)
                {
                    return new Tuple<List<double>, List<List<double>>>(new List<double>(), new List<List<double>>());
                }

                var xTrace = new List<double>(series.First().DataSeries.Count);
                var yTraces = new List<List<double>>(series.Count);

                xTrace.AddRange(series.First().DataSeries.XValues.Cast<double>());

                foreach (var item in series)
                {
                    var yTrace = new List<double>();
                    yTrace.AddRange(item.DataSeries.YValues.Cast<double>());
                    yTraces.Add(yTrace);
                }

                return new Tuple<List<double>, List<List<double>>>(xTrace, yTraces);
            }
            else
            {
                return cachedData;
            }
        }

        /// <summary>
        /// With a surface, this adds series without removing existing ones, so callers clear first
        /// to replace. Without a surface, the cache is overwritten rather than extended.
        /// </summary>
        public void AddSegments(List<double> xValues, List<List<double>> yTraces)
        {
            if (plotSurface != null)
            {
                var lineRenderSeries = new List<FastLineRenderableSeries>(yTraces.Count);
                foreach (var yValues in yTraces)
                {
                    var lineDataSeries = new XyDataSeries<double, double>();
                    lineDataSeries.Append(xValues, yValues);

                    int idx;
                    if (yTraces.Count == 1)
                    {
                        idx = 0;
                    }
                    else
                    {
                        var step = yTraces.Count - 1;
                        // Spreads traces across the ten colors by position using integer division.
                        // Example: 4 traces give step 3, and positions 0 to 3 map to 0, 3, 6 and
                        // 9, so the first trace is yellow and the last red.
                        idx = 9 * lineRenderSeries.Count / step;
                    }

                    var fastRenderSeries = new FastLineRenderableSeries
                    {
                        Stroke = colorList[idx],
                        DataSeries = lineDataSeries,
                        XAxisId = "XAxis1",
                        YAxisId = "YAxis1"
                    };
                    lineRenderSeries.Add(fastRenderSeries);
                }

                var series = plotSurface.RenderableSeries;

                // All new series are added in one suspended batch.
                using (plotSurface.SuspendUpdates())
                {
                    foreach (var fastRenderSeries in lineRenderSeries)
                    {
                        series.Add(fastRenderSeries);
                    }
                }
            }
            else
            {
                cachedData = new Tuple<List<double>, List<List<double>>>(xValues, yTraces);
            }
        }

        public void DrawCachedData()
        {
            if (cachedData != null)
            {
                AddSegments(cachedData.Item1, cachedData.Item2);
            }
        }

        public void SetXAxisRange(double from, double to)
        {
            XAxisRange = new DoubleRange(from, to);
        }
    }
}
