/*
 * Keeps an overlay of spike cutout waveforms on a chart surface, with one line series per cutout,
 * coloured by unit and tagged with its unit index. AddSegments turns a batch of traces into line
 * series and keeps at most OverlayNumber of them on the surface, dropping the oldest first and
 * setting OverlayOverdrawn once any are dropped. While no plot surface is attached, the latest
 * batch is held in a cache instead; DrawCachedData replays it once a surface exists, and
 * GetAllTraces returns the cache in that state. GetAllTraces and AddSegments share one data shape:
 * unit indices, one shared x list, and one y list per trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AlvaLio.Common;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using SciChart.Data.Model;

namespace AlvaLio.SpikeExplorerDisplay.CutoutDisplay
{
    public class SpikeCutoutDisplayViewModel : TraceDisplayViewModelBase
    {
        // The cache stores the last added segment data
        private Tuple<List<int>, List<double>, List<List<double>>> cachedData = null;

        /// <summary>
        /// The cast expects every series on the surface to carry an IDataSeries&lt;double,
        /// double&gt;, which is what AddSegments creates; the sequence is re-evaluated on each
        /// read.
        /// </summary>
        private IEnumerable<IDataSeries<double, double>> Traces
        {
            get
            {
                return plotSurface.RenderableSeries.Select(b => (IDataSeries<double, double>)b.DataSeries);
            }
        }


        /// <summary>
        /// Becomes true once series have been dropped to keep within the limit; within this class
        /// only ClearAllData sets it back to false.
        /// </summary>
        private bool overlayOverdrawn = false;

        public bool OverlayOverdrawn
        {
            get { return overlayOverdrawn; }
            set
            {
                // Skipping equal values stops each over-limit batch from raising a change
                // notification again when the flag is already true.
                if (overlayOverdrawn == value) return;

                overlayOverdrawn = value;
                OnChanged(nameof(OverlayOverdrawn));
            }
        }

        private int overlayNumber = 100;

        public int OverlayNumber
        {
            get { return overlayNumber; }
            set
            {
                if (overlayNumber == value) return;
                // Lowering the limit trims the surface at once: 100 shown and a new value of 60
                // removes the 40 oldest. Raising it removes nothing and only lets later batches
                // keep more.
                if (value < overlayNumber)
                    RemoveOverlay(value);
                overlayNumber = value;
            }
        }

        /// <summary>
        /// Index 0 holds the earliest added series because AddSegments appends at the end. With no
        /// surface, or when the surface is already within the limit, nothing changes and
        /// OverlayOverdrawn keeps its value.
        /// </summary>
        private void RemoveOverlay(int nRemaining)
        {
            if (plotSurface == null)
                return;

            var renderableSeries = plotSurface.RenderableSeries;
            if (renderableSeries.Count <= nRemaining)
                return;

            OverlayOverdrawn = true;
            // Suspending updates makes the chart redraw once after all removals instead of after
            // each one.
            using (plotSurface.SuspendUpdates())
            {
                int nRemove = renderableSeries.Count - nRemaining;
                for (int iRemove = 0; iRemove < nRemove; ++iRemove) // remove oldest
                    renderableSeries.RemoveAt(0);
            }
        }

        public void SetVoltageRange(double min, double max)
        {
            VoltageRange = new DoubleRange(min, max);
        }

        /// <summary>
        /// Removes all previous elements of the RenderableSeries
        /// </summary>
        public void ClearAllData()
        {
            // Dropping the cache as well means a later DrawCachedData draws nothing.
            OverlayOverdrawn = false;
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                    plotSurface.RenderableSeries.Clear();
            }
            cachedData = null;
        }

        /// <summary>
        /// Gets all current traces as well as a shared XValue array and sourceIDs
        /// Note: Everything fails if the renderableSeries are not the same length.
        /// This works only this shared XValue array.
        /// </summary>
        /// <returns>
        /// Item1: List of sourceIDs,
        /// Item2: Shared XValue e.g. Time
        /// Item3: List of yTraces. The index corresponds to the sourceID. 
        /// </returns>
        public Tuple<List<int>, List<double>, List<List<double>>> GetAllTraces()
        {
            // With a surface, the result is rebuilt from the drawn series. The x values come from
            // the first series only, and each unit index is read back from the first element of
            // the int[] tag that AddSegments sets.
            if (plotSurface != null)
            {
                var renderableSeries = plotSurface.RenderableSeries;
                // An empty surface yields three empty lists rather than null.
                if (renderableSeries.Count == 0)
                    return new Tuple<List<int>, List<double>, List<List<double>>>(new List<int>(), new List<double>(), new List<List<double>>());

                var xValues = new List<double>(renderableSeries.First().DataSeries.Count);
                xValues.AddRange(renderableSeries.First().DataSeries.XValues.Cast<double>());

                var yTraces = new List<List<double>>(renderableSeries.Count);
                var spikeSourceIDs = new List<int>(renderableSeries.Count);

                foreach (var renderableSerie in renderableSeries)
                {
                    var yValues = new List<double>();
                    yValues.AddRange(renderableSerie.DataSeries.YValues.Cast<double>());
                    yTraces.Add(yValues);
                    spikeSourceIDs.Add(((int[])renderableSerie.DataSeries.Tag)[0]);
                }

                return new Tuple<List<int>, List<double>, List<List<double>>>(spikeSourceIDs, xValues, yTraces);
            }
            else
            {
                // Without a surface this returns the cached tuple itself, which is null when
                // nothing was cached and otherwise holds the lists given to AddSegments, not
                // copies.
                return cachedData;
            }
        }

        /// <summary>
        /// Adds a list of traces to the RenderableSeries
        /// </summary>
        /// <param name="units">Index of Unit</param>
        /// <param name="xValues">List of bins e.g. holding the times </param>
        /// <param name="yTraces">List of List of values. I.e. the waveform of spikeforms</param>
        public void AddSegments(List<int> units, List<double> xValues, List<List<double>> yTraces)
        {
            // units and yTraces are indexed together, so units needs at least as many entries as
            // yTraces; the same xValues list is appended to every new series.
            if (plotSurface != null)
            {
                // Add new series
                var renderableSeriesList = new List<FastLineRenderableSeries>(yTraces.Count);
                for (int iTrace = 0; iTrace < yTraces.Count; ++iTrace)
                {
                    var yValues = yTraces[iTrace];
                    var xyDataSeries = new XyDataSeries<double, double>
                    {
                        Tag = new int[] { units[iTrace] }
                    };
                    xyDataSeries.Append(xValues, yValues);
                    var fastLineRenderableSeries = new FastLineRenderableSeries
                    {
                        Stroke = SpikeSorterDisplay.SpikeSorterTraceDisplayViewModel.GetUnitColor(units[iTrace]),
                        DataSeries = xyDataSeries,                        
                        XAxisId = "XAxisId",
                        YAxisId = "YAxisId"        
                    };

                    renderableSeriesList.Add(fastLineRenderableSeries);
                }

                var currentRenderableSeries = plotSurface.RenderableSeries;
                // Example: 90 shown, 20 incoming, limit 100 removes the 10 oldest then adds 20,
                // leaving 100.
                if(currentRenderableSeries.Count + yTraces.Count > OverlayNumber)
                {
                    OverlayOverdrawn = true;

                    using (plotSurface.SuspendUpdates())
                    {
                        if (OverlayNumber < yTraces.Count) // incomming stuff is larger than the actual set limit -> full reset
                        {
                            // Example: with a limit of 100 and 150 incoming traces, the surface is
                            // cleared and only the first 100 new traces are added, so the other 50
                            // are never drawn.
                            currentRenderableSeries.Clear();
                            for (int c = 0; c < OverlayNumber; ++c)
                                currentRenderableSeries.Add(renderableSeriesList[c]);
                            // Returning inside the using block still disposes the suspension, so
                            // the chart redraws, but the trim-and-append steps below are skipped.
                            return;
                        }

                        // On this path the incoming count is at most the limit, so nRemove never
                        // exceeds the number of series shown.
                        int nRemove = currentRenderableSeries.Count + yTraces.Count - OverlayNumber;
                        for (int iRemove = 0; iRemove < nRemove && currentRenderableSeries.Count > 0; ++iRemove) // remove oldest
                            currentRenderableSeries.RemoveAt(0);

                        foreach (var renderableSeries in renderableSeriesList)  // add new traces
                            currentRenderableSeries.Add(renderableSeries);
                    }      
                }
                else
                {
                    using (plotSurface.SuspendUpdates())
                        foreach (var renderableSeries in renderableSeriesList)
                            currentRenderableSeries.Add(renderableSeries);                 
                }
            }
            else
            {
                // Each call overwrites the earlier cached batch, so a batch not yet drawn is lost
                // if another arrives before a surface exists.
                cachedData = new Tuple<List<int>, List<double>, List<List<double>>>(units, xValues, yTraces);
            }
        }

        /// <summary>
        /// plotSurface starts null, so AddSegments caches its batches until plotSurface is set.
        /// </summary>
        public  SpikeCutoutDisplayViewModel()
        {
            xAxisRange = new DoubleRange(0.0, 100.0);
            voltageRange = new DoubleRange(-100.0, 100.0);
            plotSurface = null;
            overlayNumber = 100;
        }

        public void DrawCachedData()
        {
            // Replays the cached batch after clearing the cache; with no surface AddSegments
            // caches it again.
            if (cachedData != null)
            {
                var data = cachedData;
                cachedData = null;
                AddSegments(data.Item1, data.Item2, data.Item3);
            }
        }

        public void SetXAxisRange(double from, double to)
        {
            XAxisRange = new DoubleRange(from, to);
        }

        public void XScaleToFit()
        {
            // Min and max are taken over every drawn series, so traces with differing x ranges
            // widen the axis to cover all of them.
            if (!Empty)
                SetXAxisRange((double)Traces.Min(b => b.XMin), (double)Traces.Max(b => b.XMax));
        }
    }
}
