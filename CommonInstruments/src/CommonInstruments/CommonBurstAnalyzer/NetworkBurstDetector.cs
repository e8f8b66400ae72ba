using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.NeuroTools;

namespace CommonInstruments.CommonBurstAnalyzer
{
    /// <summary>
    /// The network burst detection of one well (timestamp group): it collects the spikes of the
    /// well's channels, and AnalyzeCollectedBursts finds the network bursts (see
    /// <see cref="NetworkBurstDetectorAlgorithm"/>) in the interval of the last packet; Flush
    /// reports them as finished <see cref="Burst"/> records.
    /// </summary>
    public class NetworkBurstDetector
    {
        private readonly NetworkBurstDetectorAlgorithm algorithm = new NetworkBurstDetectorAlgorithm();
        private readonly List<Burst> analyzed = new List<Burst>();
        private long currentTimestamp;
        private long packetDuration;
        private bool analysisToReport;

        public NetworkBurstDetector(int groupID, BurstDetectorSettings burstSettings, NetworkBurstDetectorSettings networkSettings)
        {
            GroupID = groupID;
            burstSettings.ApplyTo(algorithm.ChannelBurstParameters);
            networkSettings.ApplyTo(algorithm);
        }

        /// <summary>
        /// The timestamp group (array index) of the well.
        /// </summary>
        public int GroupID { get; }

        /// <summary>
        /// The spikes of all channels in the interval of the last analysis.
        /// </summary>
        public long AnalyzedSpikeCount { get; private set; }

        /// <summary>
        /// Raised by Flush after an analysis, with the network bursts it found (in time order, maybe
        /// none).
        /// </summary>
        public event Action<NetworkBurstDetector, List<Burst>> EvtNetworkBursts;

        public void AddTimeStamps(int timeStampID, TimeStamp[] timestamps)
        {
            algorithm.AddSpikes(timeStampID, timestamps.Select(t => t.Timestamp));
        }

        /// <summary>
        /// The data have reached <paramref name="timestamp"/> (µs) with packets of
        /// <paramref name="duration"/>: the next analysis covers the interval from timestamp minus
        /// duration to timestamp.
        /// </summary>
        public void SetCurrentTimestamp(long timestamp, long duration)
        {
            currentTimestamp = timestamp;
            packetDuration = duration;
        }

        /// <summary>
        /// Finds the network bursts in the spikes collected in the interval up to the current
        /// timestamp; the spikes are then dropped.
        /// </summary>
        public void AnalyzeCollectedBursts()
        {
            long from = currentTimestamp - packetDuration;
            AnalyzedSpikeCount = algorithm.CountSpikes(from, currentTimestamp);
            foreach (NetworkBurstDetectorAlgorithm.NetworkBurst networkBurst in algorithm.Analyze(from, currentTimestamp))
            {
                analyzed.Add(new Burst { Timestamp = networkBurst.Start, Duration = networkBurst.Duration, SpikeCount = networkBurst.SpikeCount, Finished = true });
            }
            algorithm.Reset();
            analysisToReport = true;
        }

        public void Flush()
        {
            if (!analysisToReport)
            {
                return;
            }
            analysisToReport = false;
            var bursts = analyzed.ToList();
            analyzed.Clear();
            EvtNetworkBursts?.Invoke(this, bursts);
        }

        public void Reset()
        {
            algorithm.Reset();
            analyzed.Clear();
            analysisToReport = false;
            AnalyzedSpikeCount = 0;
        }
    }
}
