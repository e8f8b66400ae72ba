/*
 * Shows a Histogram as an XY series: each bucket becomes one point, with the bucket centre as x
 * and the bucket count as y. The PSTH view model clears and refills it whenever the selected
 * channel or the bin width changes. When a plot surface is attached, the point loop runs inside
 * SuspendUpdates, so the chart is not redrawn point by point.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using Branelor.MathTools.Statistics;
using AlvaLio.Common;

namespace AlvaLio.PsthDisplay
{
    /// <summary>
    /// ViewModel class for the TraceDisplay (PSTH). Visualizes timestamp data as histogram.
    /// </summary>
    public class PsthHistogramZoomDisplayViewModel : TraceDisplayViewModelBase
    {
        /// <summary>
        /// One series instance is kept, and clearing or filling changes it in place, so the
        /// setter's notification fires only if the series is replaced.
        /// </summary>
        private IDataSeries<double, double> spikeTsHistogramSeries;
        public IDataSeries<double, double> SpikeTsHistogramSeries
        {
            get { return this.spikeTsHistogramSeries; }
            set
            {
                this.spikeTsHistogramSeries = value;
                OnChanged("SpikeTsHistogramSeries");
            }
        }

        #region Constructor

        public PsthHistogramZoomDisplayViewModel()
            : base()
        {
            this.spikeTsHistogramSeries = new XyDataSeries<double, double>();
            // Initial x range until SetXAxisRange is called.
            this.xAxisRange = new DoubleRange(0, 1000);
            this.voltageRange = new DoubleRange();
            this.TimeAxisLabelFormatter = new TimeAxisLabelFormatter();
        }
        public TimeAxisLabelFormatter TimeAxisLabelFormatter { get; }
        #endregion

        public void SetXAxisRange(double from, double to)
        {
            // Scales the bounds by 1000. For example, -0.1 and 0.5 become -100 and 500.
            this.XAxisRange.SetMinMax(from * 1000, to * 1000);
        }

        public void ClearTimestampData()
        {
            // Suspends chart redraws during the clear only when a surface is attached.
            if (this.plotSurface != null)
            {
                using (this.plotSurface.SuspendUpdates())
                {
                    this.spikeTsHistogramSeries.Clear(suspendUpdates: false);
                }
            }
            else
            {
                this.spikeTsHistogramSeries.Clear(suspendUpdates: false);
            }
        }

        public void AddTsHistogram(Histogram hist)
        {
            // Clears first, outside any suspension, so a histogram with no data leaves the series
            // empty.
            this.spikeTsHistogramSeries.Clear(suspendUpdates: false);
            if (hist.DataCount > 0)
            {
                if (this.plotSurface != null)
                {
                    using (this.plotSurface.SuspendUpdates())
                    {
                        for (int i = 0; i < hist.BucketCount; i++)
                        {
                            var bucket = hist[i];
                            // Places each bar at its bucket centre. For example, bounds 10 and 20
                            // give x = 15 with the count as y.
                            this.spikeTsHistogramSeries.Append(0.5 * (bucket.LowerBound + bucket.UpperBound), new double[] { bucket.Count });
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < hist.BucketCount; i++)
                    {
                        var bucket = hist[i];
                        this.spikeTsHistogramSeries.Append(0.5 * (bucket.LowerBound + bucket.UpperBound), new double[] { bucket.Count });
                    }
                }
            }
        }
    }
}
