namespace AlvaLio.SpikeExplorerDisplay
{
    using WpfTools.MVVM;

    /// <summary>
    /// Short tooltip View Model for the EventMapChart.
    /// </summary>
    public class TooltipViewModel : ViewModelBase
    {
        /// <summary>
        /// Gets or sets the x value.
        /// </summary>
        public double XValue { get; set; }

        /// <summary>
        /// Gets or sets the y value.
        /// </summary>
        public double YValue { get; set; }
    }
}
