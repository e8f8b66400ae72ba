/*
 * Extends the SciChart line series view model with a timestamp, an averaging sample count and a
 * series kind (raw sweep, mean, or mean ± standard deviation). It can also produce a detached
 * duplicate of itself.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;

namespace AlvaLio.SweepsDisplay
{
    public class ExtendedLineRenderableSeriesViewModel : LineRenderableSeriesViewModel
    {
        public enum EnSeriesType
        {
            SweepData,
            Mean,
            MeanPlusStdDev,
            MeanMinusStdDev
        }

        internal long Timestamp { get; set; }

        internal int AverageSampleCount { get; set; }

        internal EnSeriesType SeriesType { get; set; }

        /// <summary>
        /// Copies the extra properties and the appearance properties, and clones the data series so
        /// that later changes to the original points do not show in the copy. The `as` cast gives a
        /// null DataSeries if the clone is not an IDataSeries&lt;double, double&gt;.
        /// </summary>
        internal ExtendedLineRenderableSeriesViewModel CreateCopy()
        {
            var extendedLineRenderableSeriesViewModel = new ExtendedLineRenderableSeriesViewModel
            {
                Timestamp = Timestamp,
                DataSeries = DataSeries.Clone() as IDataSeries<double, double>,
                AverageSampleCount = AverageSampleCount,
                SeriesType = SeriesType,
                XAxisId = XAxisId,
                YAxisId = YAxisId,
                Stroke = Stroke,
                StrokeDashArray = StrokeDashArray,
                IsVisible = IsVisible,
                IsSelected = IsSelected,
                Opacity = Opacity
            };
            return extendedLineRenderableSeriesViewModel;
        }
    }
}
