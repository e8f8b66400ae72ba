/*
 * A single histogram trace whose series can be swapped, cleared, or replaced by a copy of another
 * trace's series. When a chart surface is attached, each change is wrapped in SuspendUpdates, so
 * the chart redraws once after the change rather than during it. Without a surface, the change is
 * made directly.
 */
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Core;
using SciChart.Data.Model;

namespace AlvaLio.SpikeAnalyzerDisplay
{
    public class SpikeAnalyzerHistoTraceViewModel : TraceDisplayViewModelBase
    {
        private IDataSeries histogram;

        public SpikeAnalyzerHistoTraceViewModel()
        {
            histogram = new XyDataSeries<double, double>();
        }

        public IDataSeries Histogram
        {
            get => histogram;
            set
            {
                if (plotSurface != null)
                {
                    using (plotSurface.SuspendUpdates())
                    {
                        histogram = value;
                        OnChanged(nameof(Histogram));
                    }
                }
                else
                {
                    histogram = value;
                    OnChanged(nameof(Histogram));
                }
            }
        }

        public void ClearAllData()
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    // The series is cleared in place rather than replaced, so no Histogram change
                    // notification is raised.
                    Histogram.Clear(false);
                }
            }
            else
            {
                Histogram.Clear(false);
            }
        }

        public void CopyData(IDataSeries dataSeries)
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    // dataSeries must be an XyDataSeries of doubles because of the cast; cloning
                    // keeps this trace's data apart from the source trace's series.
                    Histogram = ((XyDataSeries<double, double>) dataSeries).Clone();
                }
            }
            else
            {
                Histogram = ((XyDataSeries<double, double>) dataSeries).Clone();
            }
        }
    }
}
