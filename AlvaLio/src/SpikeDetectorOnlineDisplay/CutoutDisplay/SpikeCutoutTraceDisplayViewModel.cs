/*
 * Manages one chart of overlaid spike cutouts, each trace a separate line series on a SciChart
 * surface, keeping at most OverlayNumber of them by dropping the oldest series at index 0. Until
 * the code-behind assigns the surface, AddSegments keeps only the latest batch in cachedData, and
 * DrawCachedData replays it once the surface is set. OverlayOverdrawn reports whether traces were
 * discarded to respect the limit. GetAllTraces reads the surviving traces back out of the series
 * so another chart can copy them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using AlvaLio.Common;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Data.Model;

namespace AlvaLio.SpikeDetectorOnlineDisplay.CutoutDisplay
{
    public class SpikeCutoutTraceDisplayViewModel : TraceDisplayViewModelBase
    {
        /// <summary>
        /// Holds the most recent batch passed to AddSegments while no surface exists; each new
        /// batch replaces the previous one.
        /// </summary>
        private Tuple<List<double>, List<List<double>>> cachedData;
        private bool overlayOverdrawn;
        private int overlayNumber;
        
        
        /// <summary>
        /// Requires plotSurface; casts every series' data to double x and y, matching the
        /// XyDataSeries&lt;double, double&gt; created in AddSegments.
        /// </summary>
        private IEnumerable<IDataSeries<double, double>> Traces => plotSurface.RenderableSeries.Select(x => (IDataSeries<double, double>)x.DataSeries);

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
        /// Min and Max throw when there are no series, so callers must check first, as XScaleToFit
        /// does with Empty.
        /// </summary>
        private double XMin => (double)Traces.Min(o => o.XMin);
        private double XMax => (double)Traces.Max(o => o.XMax);

        /// <summary>
        /// Only a decrease acts on the chart, removing the oldest series at once; an increase only
        /// raises the cap for later batches, and no change notification is raised. Example: with
        /// 100 series shown, setting 25 removes the first 75.
        /// </summary>
        public int OverlayNumber
        {
            get => overlayNumber;
            set
            {
                if (overlayNumber != value)
                {
                    if(value < overlayNumber)
                    { 
                        ReduceTraceCountTo(value);
                    }
                    overlayNumber = value;
                }
            }
        }
        
        /// <summary>
        /// Does nothing without a surface; cachedData is left untrimmed and is capped when
        /// AddSegments later draws it.
        /// </summary>
        private void ReduceTraceCountTo(int targetOverlayNumber)
        {
            if (plotSurface != null)
            {
                ObservableCollection<IRenderableSeries> series = plotSurface.RenderableSeries;

                if (series.Count > targetOverlayNumber)
                {
                    OverlayOverdrawn = true;
                    // SuspendUpdates batches the removals into a single redraw.
                    using (plotSurface.SuspendUpdates())
                    {
                        int amountToRemove = series.Count - targetOverlayNumber;
                        for (int i = 0; i < amountToRemove; i++)
                        {
                            // Index 0 is the oldest trace, because AddSegments appends new series
                            // at the end.
                            series.RemoveAt(0);
                        }
                    }
                }
            }
        }

        public void SetVoltageRange(double min, double max)
        {
            VoltageRange = new DoubleRange(min, max);
        }

        /// <summary>
        /// Resets the flag, removes all series and drops any cached batch, so nothing reappears
        /// through DrawCachedData.
        /// </summary>
        public void ClearAllData()
        {
            OverlayOverdrawn = false;
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    plotSurface.RenderableSeries.Clear();
                }
            }
            cachedData = null;
        }

        /// <summary>
        /// Uses the surface's trace color resource; falls back to SteelBlue when there is no
        /// surface or the resource is not a Color.
        /// </summary>
        private Color GetTracesColorFromResources ()
        {
            Color defaultTraceColor = Colors.SteelBlue;
            Color color;
            {
                if((plotSurface as FrameworkElement)?.TryFindResource("BranelorTrace1") is Color foundColor)
                {
                    color = foundColor;
                }
                else
                {
                    color = defaultTraceColor;
                }
            }

            return color;
        }

        /// <summary>
        /// Returns copies as (shared x values, one y list per series). The x values come from the
        /// first series alone, which holds when all series share them, as they do within one
        /// AddSegments batch. Without a surface it returns cachedData, which may be null; with an
        /// empty surface, two empty lists.
        /// </summary>
        public Tuple<List<double>, List<List<double>>> GetAllTraces()
        {
            if (plotSurface != null)
            {
                ObservableCollection<IRenderableSeries> renderable = plotSurface.RenderableSeries;

                if(renderable.Count == 0)
                {
                    return new Tuple<List<double>, List<List<double>>>(new List<double>(), new List<List<double>>());
                }
                
                List<double> xValues = new List<double>(renderable.First().DataSeries.Count);
                List<List<double>> yTraces = new List<List<double>>(renderable.Count);

                xValues.AddRange(renderable.First().DataSeries.XValues as IEnumerable<double>);
                
                foreach (IRenderableSeries spikeForm in renderable)
                {
                    List<double> trace = new List<double>();
                    trace.AddRange(spikeForm.DataSeries.YValues as IEnumerable<double>);
                    yTraces.Add(trace);
                }
                return new Tuple<List<double>, List<List<double>>>(xValues, yTraces);
            }

            return cachedData;
        }
        
        /// <summary>
        /// Adds one series per y trace, all sharing xValues, and enforces the OverlayNumber cap
        /// while keeping the newest traces.
        /// </summary>
        public void AddSegments(List<double> xValues, List<List<double>> yTraces)
        {
            if (plotSurface != null)
            {
                Color colorBrush = GetTracesColorFromResources();

                using (plotSurface.SuspendUpdates())
                {
                    ObservableCollection<IRenderableSeries> renderable = plotSurface.RenderableSeries;

                    // Overflow path, with OverlayNumber 10: 8 shown plus 5 new gives
                    // reduceTraceCount 3, so the 3 oldest series are reused for new traces 0–2,
                    // traces 3–4 get new series, and the total ends at 10. With 4 shown and 15
                    // new, all 4 are reused and removeDataCount is 5. Incoming traces 0–4 are
                    // skipped, 5–8 fill the reused series and 9–14 get new ones.
                    if (renderable.Count + yTraces.Count > OverlayNumber)
                    {
                        OverlayOverdrawn = true;
                        List<IRenderableSeries> reusableSeries = new List<IRenderableSeries>();
                        int reduceTraceCount = renderable.Count + yTraces.Count - OverlayNumber;
                        {
                            // No more series can be taken than exist; the rest of the excess comes
                            // from the incoming batch.
                            int removeRenderableCount = renderable.Count < reduceTraceCount ? renderable.Count : reduceTraceCount;
                            for (int i = 0; i < removeRenderableCount; i++)
                            {
                                IRenderableSeries rend = renderable[0];
                                renderable.RemoveAt(0);
                                // Emptied and kept rather than discarded, so the series can be
                                // refilled below without allocating new ones.
                                rend.DataSeries.Clear(false);
                                reusableSeries.Add(rend);
                            }
                        }

                        {
                            // How many of the oldest incoming traces exceed the cap on their own
                            // and are never drawn; zero unless the batch alone is larger than
                            // OverlayNumber.
                            int removeDataCount = yTraces.Count - OverlayNumber < 0 ? 0 : yTraces.Count - OverlayNumber;
                            for (int i = 0; i < reusableSeries.Count; i++)
                            {
                                IRenderableSeries rend = reusableSeries[i];
                                renderable.Add(rend);
                                ((XyDataSeries<double, double>)rend.DataSeries).Append(xValues, yTraces[i + removeDataCount]);
                            }
                        
                            // Remaining traces after those placed in reused series, starting past
                            // the skipped ones.
                            for (int i = (reusableSeries.Count + removeDataCount); i < yTraces.Count; i++)
                            {
                                XyDataSeries<double, double> ds1 = new XyDataSeries<double, double>();
                                ds1.Append(xValues, yTraces[i]);
                                // The axis ids bind each new series to the surface's axes of those
                                // names.
                                FastLineRenderableSeries rs1 = new FastLineRenderableSeries {Stroke = colorBrush, DataSeries = ds1, XAxisId = "XAxis1", YAxisId = "YAxis1" };
                                renderable.Add(rs1);
                            }
                        }
                        
                    }
                    else
                    {
                        // Everything fits, so the flag is cleared even if earlier batches had set
                        // it.
                        OverlayOverdrawn = false;
                        foreach (List<double> trace in yTraces)
                        {
                            XyDataSeries<double, double> ds1 = new XyDataSeries<double, double>();
                            ds1.Append(xValues, trace);
                            FastLineRenderableSeries rs1 = new FastLineRenderableSeries { Stroke = colorBrush, DataSeries = ds1, XAxisId = "XAxis1", YAxisId = "YAxis1" };
                            renderable.Add(rs1);
                        }
                    }
                }
                // A drawn batch is never cached.
                return;
            }

            // No surface yet: only this batch is kept, uncapped, until DrawCachedData passes it
            // back here.
            cachedData = new Tuple<List<double>, List<List<double>>>(xValues, yTraces);
        }
        public SpikeCutoutTraceDisplayViewModel()
        {
            xAxisRange = new DoubleRange(0, 100);
            voltageRange = new DoubleRange(-100, 100);
            plotSurface = null;
            // Matches the largest value in AllowedOverlayNumberList.
            overlayNumber = 100;
            cachedData = null;
        }

        /// <summary>
        /// Called from the overview code-behind once PlotSurface is set.
        /// </summary>
        public void DrawCachedData()
        {
            if (cachedData != null)
            {
                var data = cachedData;
                // Cleared before replaying so that, if the surface is still missing, AddSegments
                // caches the batch again instead of losing it.
                cachedData = null;
                AddSegments(data.Item1, data.Item2);
            }
        }
        public void SetXAxisRange(double from, double to)
        {
            XAxisRange = new DoubleRange(from, to);
        }
        
        /// <summary>
        /// Fits the x axis to the smallest XMin and largest XMax across all series; skipped when
        /// Empty.
        /// </summary>
        public void XScaleToFit()
        {
            if(!Empty)
                SetXAxisRange(XMin, XMax);
        }

    }
}
