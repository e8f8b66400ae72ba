/*
 * Shows overlaid spike cutouts as line series on a SciChart surface, one series per trace, all
 * sharing the same X values. AddSegments appends each batch at the end of the series collection
 * and keeps at most OverlayNumber series by dropping from the front, so the oldest go first.
 * OverlayOverdrawn is set whenever traces are dropped. While no plot surface is attached,
 * AddSegments only stores the batch in cachedData, and DrawCachedData later replays it through the
 * same path. The trace color is read from a resource once, when the first non-null surface is
 * assigned.
 */
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using SciChart.Charting.Model.DataSeries;
using AlvaLio.Common;
using System.Linq;
using System.Windows.Media;
using SciChart.Core.Extensions;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Windows;

namespace AlvaLio.SpikeOfflineDisplay.CutoutDisplay
{
    public class SpikeCutoutTraceDisplayViewModel : TraceDisplayViewModelBase
    {
        /// <summary>
        /// Holds only the last batch given to AddSegments while no surface is attached. In that
        /// state GetAllTraces returns it.
        /// </summary>
        private Tuple<List<double>, List<List<double>>> cachedData;

        private IEnumerable<IDataSeries<double, double>> Traces => plotSurface.RenderableSeries.Select(x => (x.DataSeries as IDataSeries<double, double>));

        private bool overlayOverdrawn;

        public bool OverlayOverdrawn
        {
            get => overlayOverdrawn;
            set
            {
                if (overlayOverdrawn != value)
                {
                    overlayOverdrawn = value;
                    OnChanged(nameof(OverlayOverdrawn));
                }
            }
        }

        /// <summary>
        /// XMin and XMax scan every series. XScaleToFit reads them only when the base reports that
        /// the display is not Empty.
        /// </summary>
        public double XMin => (double)Traces.Min(x => x.XMin);

        public double XMax => (double)Traces.Max(x => x.XMax);

        private int overlayNumber;

        /// <summary>
        /// Lowering the limit trims existing series at once, oldest first. Raising it brings
        /// nothing back, and the new limit only governs later AddSegments calls.
        /// </summary>
        public int OverlayNumber
        {
            get => overlayNumber;
            set
            {
                if (overlayNumber != value)
                {
                    if (value < overlayNumber)
                    {
                        RemovePossibleExtraSeries(value);
                    }

                    overlayNumber = value;
                }
            }
        }

        /// <summary>
        /// Series are appended at the end, so removing index 0 drops the oldest; 120 series with a
        /// new limit of 100 removes 20. SuspendUpdates groups the removals into one redraw.
        /// </summary>
        private void RemovePossibleExtraSeries(int number)
        {
            if (plotSurface is { RenderableSeries: var collection })
            {
                if (collection.Count > number)
                {
                    OverlayOverdrawn = true;

                    using (plotSurface.SuspendUpdates())
                    {
                        int removeTimes = collection.Count - number;
                        for (int i = 0; i < removeTimes; i++)
                        {
                            collection.RemoveAt(0);
                        }
                    }
                }
            }
        }

        public void SetVoltageRange(double min, double max)
        {
            VoltageRange = new DoubleRange()
            {
                Min = min,
                Max = max
            };
        }

        /// <summary>
        /// Resets the flag and removes every series; cachedData is not touched.
        /// </summary>
        public void ClearAllData()
        {
            OverlayOverdrawn = false;
            if (plotSurface is not null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    plotSurface.RenderableSeries.Clear();
                }
            }
        }

        private Color seriesColor;

        /// <summary>
        /// Falls back to SteelBlue when there is no surface, or when the resource is missing or is
        /// not a Color.
        /// </summary>
        private Color GetColor()
        {
            if (plotSurface is not null)
            {
                if (plotSurface.TryFindResource("BranelorTrace1") is Color c)
                {
                    return c;
                }
            }

            return Colors.SteelBlue;
        }

        /// <summary>
        /// The fields are set directly, so the default limit of 100 skips the trimming in the
        /// OverlayNumber setter. The handler waits for PlotSurface to be set before it picks the
        /// trace color.
        /// </summary>
        public SpikeCutoutTraceDisplayViewModel()
        {
            xAxisRange = new DoubleRange(0, 100);
            voltageRange = new DoubleRange(-100, 100);
            plotSurface = null;
            overlayNumber = 100;
            cachedData = null;
            seriesColor = Colors.SteelBlue;

            this.PropertyChanged += OnPlotSurfaceChanged;
        }

        /// <summary>
        /// Unsubscribes after the first non-null surface, so the color is read once and a later
        /// surface does not change it.
        /// </summary>
        private void OnPlotSurfaceChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName.Equals(nameof(PlotSurface)))
            {
                if (plotSurface is not null)
                {
                    seriesColor = GetColor();
                    this.PropertyChanged -= OnPlotSurfaceChanged;
                }
            }
        }

        /// <summary>
        /// Reads the data back from the chart. X values come from the first series only, because
        /// AddSegments gives every series the same X list, and Y values come as one list per series
        /// in collection order, oldest first. With no surface it returns the cached batch, or null
        /// if there is none; an empty collection gives two empty lists.
        /// </summary>
        public Tuple<List<double>, List<List<double>>> GetAllTraces()
        {
            if (plotSurface is {RenderableSeries: var collection})
            {
                if (collection.Count == 0)
                {
                    return new Tuple<List<double>, List<List<double>>>(new List<double>(), new List<List<double>>());
                }

                List<double> xValues = new List<double>(collection.First().DataSeries.Count);
                var yValues = new List<List<double>>(collection.Count);

                xValues.AddRange((IEnumerable<double>)collection.First().DataSeries.XValues);
                
                foreach (var series in collection)
                {
                    var yStored = new List<double>();
                    yValues.Add(yStored);
                    yStored.AddRange((IEnumerable<double>)series.DataSeries.YValues);
                }

                return new Tuple<List<double>, List<List<double>>>(xValues, yValues);
            }

            if (cachedData is not null)
            {
                return cachedData;
            }

            return null;
        }

        /// <summary>
        /// Which branch runs depends on the batch size, the series already shown and OverlayNumber.
        /// Every new series gets the same X values, color and axis ids.
        /// </summary>
        public void AddSegments(List<double> xValues, List<List<double>> yTraces)
        {
            if (plotSurface is { RenderableSeries: var collection })
            {
                var oldNumber = yTraces.Count;
                var cachedNumber = OverlayNumber;

                // A batch larger than the whole limit replaces everything. With a limit of 100 and
                // 150 new traces, all old series are cleared and only the last 100 new ones are
                // added.
                if (oldNumber > cachedNumber)
                {
                    List<FastLineRenderableSeries> addingSeries =
                        new List<FastLineRenderableSeries>(OverlayNumber);

                    OverlayOverdrawn = true;

                    for (int i = 0; i < OverlayNumber; i++)
                    {
                        var xyDataSeries = new XyDataSeries<double, double>();

                        // This takes the last OverlayNumber traces of the batch, oldest first. For
                        // example, 150 traces with a limit of 100 keeps indices 50 up to 149, so
                        // the display order is kept.
                        xyDataSeries.Append(xValues, yTraces[yTraces.Count - OverlayNumber + i]);

                        FastLineRenderableSeries lineRenderableSeries = new FastLineRenderableSeries()
                        {
                            Stroke = seriesColor,
                            DataSeries = xyDataSeries,
                            XAxisId = "XAxis1",
                            YAxisId = "YAxis1"
                        };
                        addingSeries.Add(lineRenderableSeries);
                    }

                    using (plotSurface.SuspendUpdates())
                    {
                        collection.Clear();

                        foreach (var x in addingSeries)
                        {
                            collection.Add(x);
                        }
                    }
                }
                else if (collection.Count + yTraces.Count > OverlayNumber)
                {
                    List<FastLineRenderableSeries> addingSeries =
                        new List<FastLineRenderableSeries>(OverlayNumber);
                    
                    OverlayOverdrawn = true;

                    foreach (var yTrace in yTraces)
                    {
                        var xyDataSeries = new XyDataSeries<double, double>();

                        xyDataSeries.Append(xValues, yTrace);

                        FastLineRenderableSeries lineRenderableSeries = new FastLineRenderableSeries()
                        {
                            Stroke = seriesColor,
                            DataSeries = xyDataSeries,
                            XAxisId = "XAxis1",
                            YAxisId = "YAxis1"
                        };
                        addingSeries.Add(lineRenderableSeries);
                    }

                    using (plotSurface.SuspendUpdates())
                    {
                        // Only the excess over the limit is removed, oldest first, so 30 existing
                        // plus 80 new with a limit of 100 removes 10 and ends with 100.
                        int removeTimes = collection.Count + yTraces.Count - OverlayNumber;
                        for (int i = 0; i < removeTimes; i++)
                        {
                            // This branch only runs when the batch is no larger than the limit, so
                            // removeTimes never exceeds the existing count and this check never
                            // ends the loop early.
                            if (!collection.IsEmpty())
                            {
                                collection.RemoveAt(0);
                            }
                        }

                        foreach (var x in addingSeries)
                        {
                            collection.Add(x);
                        }
                    }
                }
                else
                {
                    List<FastLineRenderableSeries> addingSeries = new List<FastLineRenderableSeries>(yTraces.Count);
                    OverlayOverdrawn = false;

                    foreach (var yTrace in yTraces)
                    {
                        var xyDataSeries = new XyDataSeries<double, double>();

                        xyDataSeries.Append(xValues, yTrace);

                        FastLineRenderableSeries lineRenderableSeries = new FastLineRenderableSeries()
                        {
                            Stroke = seriesColor,
                            DataSeries = xyDataSeries,
                            XAxisId = "XAxis1",
                            YAxisId = "YAxis1"
                        };
                        addingSeries.Add(lineRenderableSeries);
                    }

                    using (plotSurface.SuspendUpdates())
                    {
                        foreach (var x in addingSeries)
                        {
                            collection.Add(x);
                        }
                    }
                }
            }
            else
            {
                // Without a surface the batch is only stored, replacing any earlier cached batch.
                // The overlay limit is not applied until DrawCachedData replays it.
                cachedData = new Tuple<List<double>, List<List<double>>>(xValues, yTraces);
            }
        }

        public void DrawCachedData()
        {
            if (cachedData != null)
            {
                // This goes back through AddSegments, so the overlay limit applies to cached data
                // too. The cache is cleared first, and AddSegments caches it again if there is
                // still no plot surface.
                var data = cachedData;
                cachedData = null;
                AddSegments(data.Item1, data.Item2);
            }
        }

        public void SetXAxisRange(double from, double to)
        {
            XAxisRange = new DoubleRange(from, to);
        }

        /// <summary>
        /// Fits the X axis to the span of all shown series; when the base reports Empty it does
        /// nothing.
        /// </summary>
        public void XScaleToFit()
        {
            if (!Empty)
            {
                SetXAxisRange(XMin, XMax);
            }
        }
    }
}
