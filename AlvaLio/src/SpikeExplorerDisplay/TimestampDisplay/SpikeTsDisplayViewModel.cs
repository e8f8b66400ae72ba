/*
 * View model for a spike timestamp raster: each unit index has its own line series, and every
 * timestamp becomes a vertical tick from 0 to 1 in its unit's series. Series are added on demand
 * up to the highest unit seen. When a surface exists, changes are batched under SuspendUpdates.
 */
using AlvaLio.Common;
using AlvaLio.SpikeSorterDisplay;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using SciChart.Data.Numerics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace AlvaLio.SpikeExplorerDisplay.TimestampDisplay
{
    /// <summary>
    /// Implements the <see cref="TraceDisplayViewModelBase" />
    /// </summary>
    /// <seealso cref="TraceDisplayViewModelBase" />
    public class SpikeTsDisplayViewModel : TraceDisplayViewModelBase
    {
        #region Properties

        private ObservableCollection<LineRenderableSeriesViewModel> renderableSeriesViewModels;
        public ObservableCollection<LineRenderableSeriesViewModel> RenderableSeriesViewModels
        {
            get { return renderableSeriesViewModels; }
            set { renderableSeriesViewModels = value; OnChanged("RenderableSeriesViewModels"); }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SpikeTsDisplayViewModel"/> class.
        /// </summary>
        public SpikeTsDisplayViewModel()
        {
            // The default ranges are written to the base class fields directly, so no change
            // notification fires during construction.
            renderableSeriesViewModels = new ObservableCollection<LineRenderableSeriesViewModel>();
            xAxisRange = new DoubleRange(0, 1000);
            voltageRange = new DoubleRange(0, 10);
        }

        /// <summary>
        /// Moves the bounds of the existing XAxisRange object instead of replacing it.
        /// </summary>
        public void SetXAxisRange(double from, double to)
        {
            XAxisRange.SetMinMax(from, to);
        }

        public void ClearTimestampData()
        {
            // With no surface yet, using accepts the null from ?. and the collection is cleared
            // without suspension.
            using (var suspender = plotSurface?.SuspendUpdates())
            {
                RenderableSeriesViewModels.Clear();
            }
        }
        /// <summary>
        /// Each item is a (time, unit index) pair. With withClear false, existing series and their
        /// points are kept and new ticks are appended.
        /// </summary>
        public void AddTimestamps(IEnumerable<Tuple<double, int>> timeStamps, bool withClear = true)
        {
            using (var uPS = plotSurface?.SuspendUpdates())
            {
                if (withClear)
                {
                    RenderableSeriesViewModels.Clear();
                }

                if (timeStamps.Any())
                {
                    int maxUnitsInSeries = timeStamps.Max(ts => ts.Item2);
                    int currMaxInPlot = RenderableSeriesViewModels.Count;
                    // Grows the series list to cover the largest unit index. For example, an empty
                    // list and a highest unit of 2 yield series 0, 1 and 2, each colored by its
                    // index.
                    while (currMaxInPlot <= maxUnitsInSeries)
                    {
                        // Need to create new elements
                        RenderableSeriesViewModels.Add(new LineRenderableSeriesViewModel
                        {
                            DataSeries = new XyDataSeries<double, double>(),
                            Stroke = SpikeSorterTraceDisplayViewModel.GetUnitColor(currMaxInPlot),
                            ResamplingMode = SciChart.Data.Numerics.ResamplingMode.None,
                            XAxisId = "XAxisId",
                            YAxisId = "YAxisId"
                        });
                        currMaxInPlot++;
                    }
                }

                foreach (Tuple<double, int> singleEventPlot in timeStamps)
                {
                    RenderableSeriesViewModels[singleEventPlot.Item2].DataSeries.XValues.Add(singleEventPlot.Item1);
                    RenderableSeriesViewModels[singleEventPlot.Item2].DataSeries.YValues.Add(0d);
                    RenderableSeriesViewModels[singleEventPlot.Item2].DataSeries.XValues.Add(singleEventPlot.Item1);
                    RenderableSeriesViewModels[singleEventPlot.Item2].DataSeries.YValues.Add(1d);
                    RenderableSeriesViewModels[singleEventPlot.Item2].DataSeries.XValues.Add(singleEventPlot.Item1);
                    // The NaN point breaks the line, so consecutive ticks in one series are not
                    // joined.
                    RenderableSeriesViewModels[singleEventPlot.Item2].DataSeries.YValues.Add(double.NaN);
                }
            }
        }
    }
}
