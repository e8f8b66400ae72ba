using Branelor.NeuroTools;

namespace CommonInstruments.CommonBurstAnalyzer
{
    /// <summary>
    /// The parameters of the burst detection of a channel (times in ms), as the burst analyzer's
    /// UI names them.
    /// </summary>
    public class BurstDetectorSettings
    {
        public long MaxIntervalToStart { get; set; } = 50;

        public long MaxIntervalToEnd { get; set; } = 50;

        public long MinIntervalBetweenBursts { get; set; } = 100;

        public long MinDuration { get; set; } = 50;

        public int MinNumberOfSpikesInBurst { get; set; } = 4;

        /// <summary>
        /// Gives these parameters (in µs) to a burst detection algorithm.
        /// </summary>
        public void ApplyTo(BurstDetectorAlgorithm algorithm)
        {
            algorithm.MaxIntervalToStart = MaxIntervalToStart * 1000;
            algorithm.MaxIntervalToEnd = MaxIntervalToEnd * 1000;
            algorithm.MinIntervalBetweenBursts = MinIntervalBetweenBursts * 1000;
            algorithm.MinBurstDuration = MinDuration * 1000;
            algorithm.MinSpikesInBurst = MinNumberOfSpikesInBurst;
        }
    }
}
