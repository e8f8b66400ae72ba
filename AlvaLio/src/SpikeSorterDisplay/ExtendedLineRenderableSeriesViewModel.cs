namespace AlvaLio.SpikeSorterDisplay
{
    using SciChart.Charting.Model.ChartSeries;

    /// <summary>
    /// Line series that also records the unit it draws and the time of its last spike.
    /// </summary>
    public class ExtendedLineRenderableSeriesViewModel : LineRenderableSeriesViewModel
    {
        /// <summary>
        /// Timestamp of the last drawn spike 
        /// </summary>
        internal long Timestamp { get; set; }

        internal int Unit { get; set; }
    }
}
