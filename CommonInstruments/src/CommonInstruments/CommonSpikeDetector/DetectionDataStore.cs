using System.Collections.Generic;
using MathNet.Numerics.Statistics;

namespace CommonInstruments.CommonSpikeDetector
{
    /// <summary>
    /// What the spike detection keeps per channel (hardware ID): its state from one packet to the
    /// next, and the noise statistics (raw AD values) measured for the thresholds.
    /// </summary>
    public class DetectionDataStore
    {
        /// <summary>
        /// Earliest time (µs) of the next spike: the last spike plus the dead time.
        /// </summary>
        public Dictionary<int, long> nextDetectionTimeStamp { get; } = new Dictionary<int, long>();

        /// <summary>
        /// Last sample of the packet detected before; null makes the channel start afresh with the
        /// next packet.
        /// </summary>
        public Dictionary<int, int?> lastMeasuredValue { get; } = new Dictionary<int, int?>();

        /// <summary>
        /// Noise statistics over the measure window.
        /// </summary>
        public Dictionary<int, RunningStatistics> statValEstimates { get; } = new Dictionary<int, RunningStatistics>();
    }
}
