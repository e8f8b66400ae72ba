namespace AlvaLio.BurstAnalyzerDisplay
{
    using AlvaLio.Common;
    using System.Linq;

    using WpfTools.MVVM;

    /// <summary>
    /// View model describing a single network burst.
    /// </summary>
    public class NetworkBurstViewModel : TraceDisplayViewModelBase
    {
        // gives the X coordinates of the network burst
        public double From { get; set; }
        /// <summary>
        /// Both are X axis values in the same unit as the chart range, i.e. seconds.
        /// </summary>
        public double To { get; set; }

        public NetworkBurstViewModel(double from, double to)
        {
            this.From = from;
            this.To = to;
        }
    }


}
