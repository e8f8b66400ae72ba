using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.NeuroTools;

namespace CommonInstruments.CommonBurstAnalyzer
{
    /// <summary>
    /// The burst detection of one timestamp entity (channel), packet by packet, with the parameters
    /// of <see cref="BurstDetectorSettings"/> (see <see cref="BurstDetectorAlgorithm"/> for the
    /// rules). Flush reports each new or grown burst as a <see cref="Burst"/>: ongoing ones with
    /// Finished false, then once more with Finished true.
    /// </summary>
    public class BurstDetector
    {
        private readonly BurstDetectorAlgorithm algorithm = new BurstDetectorAlgorithm();
        private long lastReportedStart = long.MinValue;

        public BurstDetector(int id, BurstDetectorSettings settings)
        {
            ID = id;
            settings.ApplyTo(algorithm);
        }

        /// <summary>
        /// The timestamp entity ID.
        /// </summary>
        public int ID { get; }

        /// <summary>
        /// Raised by Flush and Finish for each burst reported: the detector, the burst, and whether
        /// it is a burst not reported before (false when an ongoing burst grew or ended).
        /// </summary>
        public event Action<BurstDetector, Burst, bool> EvtBurst;

        /// <summary>
        /// Every spike before this time (µs) has been added.
        /// </summary>
        public void SetCurrentTimestamp(long timestamp)
        {
            algorithm.SetCurrentTime(timestamp);
        }

        public void AddTimestamps(TimeStamp[] timestamps)
        {
            algorithm.AddSpikes(timestamps.Select(t => t.Timestamp));
        }

        public void Flush()
        {
            Report(algorithm.Flush());
        }

        /// <summary>
        /// The data have ended: the last burst is closed and reported as finished.
        /// </summary>
        public void Finish()
        {
            Report(algorithm.Finish());
        }

        public void Reset()
        {
            algorithm.Reset();
            lastReportedStart = long.MinValue;
        }

        private void Report(List<BurstDetectorAlgorithm.DetectedBurst> bursts)
        {
            foreach (BurstDetectorAlgorithm.DetectedBurst detected in bursts)
            {
                bool isNew = detected.Start != lastReportedStart;
                lastReportedStart = detected.Start;
                var burst = new Burst { Timestamp = detected.Start, Duration = detected.Duration, SpikeCount = detected.SpikeCount, Finished = detected.Finished };
                EvtBurst?.Invoke(this, burst, isNew);
            }
        }
    }
}
