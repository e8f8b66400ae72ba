/*
 * Keeps a per-unit scatter chart of clustered spikes. Each unit owns two series in the collection:
 * a scatter series at index 2 × unit and a line series at 2 × unit + 1, both in the unit's colour.
 * SetTimestamp grows these pairs through Initialize up to the highest unit ID, appends each unit's
 * points to its scatter series and refits both axes to the scatter data. Unless only clustering
 * spikes are shown, points older than the overlay window are dropped first, so the plot shows a
 * sliding time window.
 */
namespace AlvaLio.SpikeSorterDisplay
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using SciChart.Charting.Model.ChartSeries;
    using SciChart.Charting.Model.DataSeries;
    using SciChart.Charting.Visuals.PointMarkers;
    using SciChart.Core.Extensions;
    using SciChart.Data.Model;
    using SciChart.Data.Numerics;

    public class SpikeSorterScatterDisplayViewModel : Common.DisplayViewModelBase
    {
        /// <summary>
        /// Diameter of every point marker, fixed in the constructor: 6 for large markers, else 3.
        /// </summary>
        private readonly double markerSize;
        /// <summary>
        /// Width of the sliding window in spike timestamp units, used both to drop old points and
        /// to filter new ones.
        /// </summary>
        private long overlayDuration;

        private ObservableCollection<BaseRenderableSeriesViewModel> renderableSeriesViewModels;
        private IRange<double> xAxisRange;
        private IRange<double> yAxisRange;

        public override bool Empty
        {
            get
            {
                if (this.RenderableSeriesViewModels != null)
                {
                    if (this.RenderableSeriesViewModels.Count > 0)
                    {
                        // Empty is true when the collection is null, has no series, or none of its
                        // series holds a point.
                        return !this.RenderableSeriesViewModels.Any(s => s.DataSeries.Count > 0);
                    }
                }

                return true;
            }
        }

        public ObservableCollection<BaseRenderableSeriesViewModel> RenderableSeriesViewModels
        {
            get => this.renderableSeriesViewModels;
            set
            {
                this.renderableSeriesViewModels = value;
                this.OnChanged("RenderableSeriesViewModels");
            }
        }

        public IRange<double> XAxisRange
        {
            get => this.xAxisRange;
            set
            {
                this.xAxisRange = value;
                this.OnChanged("XAxisRange");
            }
        }

        public IRange<double> YAxisRange
        {
            get => this.yAxisRange;
            set
            {
                this.yAxisRange = value;
                this.OnChanged("YAxisRange");
            }
        }

        /// <summary>
        /// Created once in the constructor; only its contents change.
        /// </summary>
        internal List<int> SelectedUnits { get; }

        internal bool GetFirstUnselectedUnitIndex(out int index)
        {
            // Each unit owns two series and unit 0 is never offered, so with 8 series (units 0–3)
            // the search covers units 1, 2 and 3; if unit 1 is selected, 2 is returned.
            var numberOfUnits = Math.Max(0, (this.RenderableSeriesViewModels.Count / 2) - 1);
            for (var i = 1; i <= numberOfUnits; ++i)
            {
                var unitIsSelected = this.SelectedUnits.Contains(i);
                if (unitIsSelected)
                {
                    continue;
                }

                index = i;
                return true;
            }

            // With no series, or every unit from 1 upward selected, the search fails with index
            // -1.
            index = -1;
            return false;
        }

        /// <summary>
        /// Write-only; a new value takes effect at the next SetTimestamp.
        /// </summary>
        internal long OverlayDuration
        {
            set => this.overlayDuration = value;
        }

        public SpikeSorterScatterDisplayViewModel(bool largeMarker = false)
        {
            this.plotSurface = null;
            this.RenderableSeriesViewModels = new ObservableCollection<BaseRenderableSeriesViewModel>();
            this.markerSize = largeMarker ? 6 : 3;
            this.xAxisRange = new DoubleRange(-100, 100);
            this.yAxisRange = new DoubleRange(-100, 100);
            this.overlayDuration = 100000; // that is equivalent to 100 ms
            this.SelectedUnits = new List<int>();
        }

        internal void ClearAndInitialize(int nrOfUnits)
        {
            this.RenderableSeriesViewModels.Clear();
            this.Initialize(nrOfUnits);
        }

        internal void Initialize(int nrOfUnits)
        {
            // Starts at the number of units already present and runs to nrOfUnits inclusive, so
            // only missing pairs are added: with 4 series (units 0 and 1) and nrOfUnits 3 it adds
            // units 2 and 3, giving 8 series.
            for (var unit = this.RenderableSeriesViewModels.Count / 2; unit <= nrOfUnits; unit++)
            {
                var renderableSeriesViewModel = new XyScatterRenderableSeriesViewModel()
                {
                    PointMarker = new EllipsePointMarker { Width = this.markerSize, Height = this.markerSize, StrokeThickness = 1, Stroke = SpikeSorterTraceDisplayViewModel.GetUnitColor(unit), Fill = SpikeSorterTraceDisplayViewModel.GetUnitColor(unit) },
                    DataSeries = new XyDataSeries<double, double>() { AcceptsUnsortedData = true }, ResamplingMode = ResamplingMode.None,
                    IsVisible = true,
                    IsSelected = true
                };

                // The scatter series must go in before the line series so the pair lands at 2 ×
                // unit and 2 × unit + 1, which SetTimestamp relies on.
                this.RenderableSeriesViewModels.Add(renderableSeriesViewModel);

                // add a LineRendereableSeries for each unit which will be used for connecting lines for scatter timebased plot
                var lineRenderableSeriesViewModel = new LineRenderableSeriesViewModel()
                {
                    DataSeries = new XyDataSeries<double, double>() { AcceptsUnsortedData = true },
                    ResamplingMode = ResamplingMode.None,
                    IsVisible = true,
                    IsSelected = true,
                    Stroke = SpikeSorterTraceDisplayViewModel.GetUnitColor(unit)
                };

                this.RenderableSeriesViewModels.Add(lineRenderableSeriesViewModel);
            }
        }

        /// <summary>
        /// Only scatter series are emptied; line series keep their points and the axis ranges stay
        /// as they were.
        /// </summary>
        public void ClearData()
        {
            foreach (var renderableSeriesViewModel in this.RenderableSeriesViewModels)
            {
                if (!(renderableSeriesViewModel is XyScatterRenderableSeriesViewModel xyScatterSeriesViewModel))
                {
                    continue;
                }

                xyScatterSeriesViewModel.DataSeries.Clear(refreshScale: false);
            }
        }

        internal void SetTimestamp(List<ClusterData> clusterPoints, long timestamp)
        {
            // In clustering-only mode every passed point is shown, so nothing is flushed by time.
            if (!SpikeSorterTraceDisplayViewModel.showOnlySpikesOfClustering)
            {
                FlushOldSpikesFromData(timestamp); // remove spikes outside display time range
            }

            // Otherwise only points inside the window pass: at timestamp 500000 with the default
            // window of 100000, points stamped 400000 or later are kept.
            var spikesOfClustering = SpikeSorterTraceDisplayViewModel.showOnlySpikesOfClustering ? clusterPoints : clusterPoints.Where(p => p.Spike.Timestamp >= timestamp - this.overlayDuration).ToList();
            if (!spikesOfClustering.Any())
            {
                // The axes are refitted to the points that remain; with none left they keep their range.
                this.UpdateAxis();
                return;
            }

            // The highest unit ID decides how many pairs must exist, so a point of a new unit has
            // a series before appending.
            var nrOfUnits = spikesOfClustering.Max(d => d.Spike.UnitID);
            this.Initialize(nrOfUnits);

            // Points are added to what each scatter series already holds; the line series at odd
            // indices are not filled here.
            for (var unit = 0; unit < this.RenderableSeriesViewModels.Count / 2; unit++)
            {
                var clusterPointsPerUnit = spikesOfClustering.Where(p => p.Spike.UnitID == unit).ToList();
                // The first series is a XyScatterRenderableSeriesViewModel the second one a LineRenderableSeriesViewModel
                ((XyDataSeries<double, double>)this.RenderableSeriesViewModels[2 * unit].DataSeries).Append(
                    clusterPointsPerUnit.Select(p => p.X), clusterPointsPerUnit.Select(p => p.Y), clusterPointsPerUnit.Select(p => new SpikeMetadata(p.Spike)));
            }

            this.UpdateAxis();
        }

        private void FlushOldSpikesFromData(long tStamp)
        {
            foreach (var rendSer in this.renderableSeriesViewModels)
            {
                if (!(rendSer is XyScatterRenderableSeriesViewModel xyScatterSeriesViewModel))
                {
                    continue;
                }

                var dataSeries = xyScatterSeriesViewModel.DataSeries as XyDataSeries<double, double>;
                if (dataSeries == null)
                {
                    continue;
                }

                // Every point's metadata must be a SpikeMetadata. Old points are counted and that
                // many are removed from the front, which matches the old ones only while each
                // series is in timestamp order.
                var startingPoints = dataSeries.Metadata.Count(p => ((SpikeMetadata)p).Spike.Timestamp < tStamp - this.overlayDuration);
                dataSeries.RemoveRange(0, startingPoints);
            }
        }

        /// <summary>
        /// Replaces rather than extends the data series at index, which may be a scatter or a line
        /// series.
        /// </summary>
        internal void SetData(int index, List<double> xValues, List<double> yValues, List<IPointMetadata> metadata)
        {
            var dataS = new XyDataSeries<double, double> { AcceptsUnsortedData = true };
            dataS.Append(xValues, yValues, metadata);

            this.RenderableSeriesViewModels[index].DataSeries = dataS;
        }

        private void UpdateAxis()
        {
            // Line series are left out, so connecting lines never widen the axes.
            var xyScatterSeriesViewModels = this.renderableSeriesViewModels.Where(s => s is XyScatterRenderableSeriesViewModel && s.DataSeries != null && s.DataSeries.Count > 0).ToList();
            if (!xyScatterSeriesViewModels.Any())
            {
                return;
            }

            // The range spans every scatter series that holds at least one point.
            this.XAxisRange = new DoubleRange(xyScatterSeriesViewModels.Min(s => s.DataSeries.XMin).ToDouble(), xyScatterSeriesViewModels.Max(s => s.DataSeries.XMax).ToDouble());
            this.YAxisRange = new DoubleRange(xyScatterSeriesViewModels.Min(s => s.DataSeries.YMin).ToDouble(), xyScatterSeriesViewModels.Max(s => s.DataSeries.YMax).ToDouble());
        }
    }
}
