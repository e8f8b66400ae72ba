using System.Collections.Generic;
using System.Linq;
using GalteLio.Parameter;

namespace CommonInstruments.CommonBurstAnalyzer
{
    /// <summary>
    /// The finished bursts of every channel (by hardware ID) and the network bursts of every well
    /// (by array index) of an analysis, with the spikes counted, as the parameter displays and the
    /// export use them. Times in µs.
    /// </summary>
    public class BurstResults
    {
        private readonly SortedDictionary<int, List<Burst>> channelBursts = new SortedDictionary<int, List<Burst>>();
        private readonly SortedDictionary<int, long> channelSpikes = new SortedDictionary<int, long>();
        private readonly SortedDictionary<int, List<Burst>> networkBursts = new SortedDictionary<int, List<Burst>>();
        private readonly SortedDictionary<int, long> networkSpikes = new SortedDictionary<int, long>();

        /// <summary>
        /// Hardware IDs of the channels with spikes or bursts.
        /// </summary>
        public IEnumerable<int> Channels => channelSpikes.Keys.Union(channelBursts.Keys).OrderBy(id => id);

        /// <summary>
        /// Array indices of the wells analysed for network bursts.
        /// </summary>
        public IEnumerable<int> Wells => networkSpikes.Keys.Union(networkBursts.Keys).OrderBy(id => id);

        public void Clear()
        {
            channelBursts.Clear();
            channelSpikes.Clear();
            networkBursts.Clear();
            networkSpikes.Clear();
        }

        public void AddSpikes(int hardwareID, long count)
        {
            channelSpikes.TryGetValue(hardwareID, out long spikes);
            channelSpikes[hardwareID] = spikes + count;
        }

        public void AddNetworkSpikes(int arrayIndex, long count)
        {
            networkSpikes.TryGetValue(arrayIndex, out long spikes);
            networkSpikes[arrayIndex] = spikes + count;
        }

        /// <summary>
        /// Keeps a finished burst of a channel; returns its parameters for the displays.
        /// </summary>
        public BurstAnalyzerData AddChannelBurst(int hardwareID, Burst burst)
        {
            return Add(channelBursts, hardwareID, burst);
        }

        /// <summary>
        /// Keeps a network burst of a well; returns its parameters (Hwid is the array index).
        /// </summary>
        public BurstAnalyzerData AddNetworkBurst(int arrayIndex, Burst burst)
        {
            return Add(networkBursts, arrayIndex, burst);
        }

        public List<BurstAnalyzerData> GetChannelBurstData(int hardwareID)
        {
            return ToData(hardwareID, GetList(channelBursts, hardwareID));
        }

        public List<BurstAnalyzerData> GetNetworkBurstData(int arrayIndex)
        {
            return ToData(arrayIndex, GetList(networkBursts, arrayIndex));
        }

        public BurstAnalyzerAggregatedData GetChannelAggregatedData(int hardwareID)
        {
            channelSpikes.TryGetValue(hardwareID, out long spikes);
            return Aggregate(hardwareID, GetList(channelBursts, hardwareID), spikes);
        }

        public BurstAnalyzerAggregatedData GetNetworkAggregatedData(int arrayIndex)
        {
            networkSpikes.TryGetValue(arrayIndex, out long spikes);
            return Aggregate(arrayIndex, GetList(networkBursts, arrayIndex), spikes);
        }

        /// <summary>
        /// Totals and means of bursts in time order: the interburst interval is the time from the
        /// end of a burst to the start of the next; the percentage is of all spikes counted.
        /// </summary>
        public static BurstAnalyzerAggregatedData Aggregate(int id, IList<Burst> bursts, long totalSpikeCount)
        {
            var data = new BurstAnalyzerAggregatedData { ID = id, TotalSpikeCount = totalSpikeCount, TotalBurstCount = bursts.Count };
            if (bursts.Count == 0)
            {
                return data;
            }
            data.MeanDuration = bursts.Average(b => (double)b.Duration);
            data.MeanSpikesInBursts = bursts.Average(b => (double)b.SpikeCount);
            data.MeanSpikeRate = bursts.Average(b => b.SpikeFrequency);
            if (bursts.Count > 1)
            {
                data.MeanInterBurstInterval = Enumerable.Range(1, bursts.Count - 1).Average(i => (double)(bursts[i].Timestamp - bursts[i - 1].Timestamp - bursts[i - 1].Duration));
            }
            if (totalSpikeCount > 0)
            {
                data.PercentageSpikesInBursts = 100.0 * bursts.Sum(b => (long)b.SpikeCount) / totalSpikeCount;
            }
            return data;
        }

        private static BurstAnalyzerData Add(SortedDictionary<int, List<Burst>> bursts, int id, Burst burst)
        {
            if (!bursts.TryGetValue(id, out List<Burst> list))
            {
                list = new List<Burst>();
                bursts.Add(id, list);
            }
            var copy = new Burst();
            copy.Copy(burst);
            list.Add(copy);
            return ToData(id, copy, list.Count > 1 ? list[list.Count - 2] : null);
        }

        private static List<Burst> GetList(SortedDictionary<int, List<Burst>> bursts, int id)
        {
            return bursts.TryGetValue(id, out List<Burst> list) ? list : new List<Burst>();
        }

        private static List<BurstAnalyzerData> ToData(int id, List<Burst> bursts)
        {
            return bursts.Select((b, i) => ToData(id, b, i > 0 ? bursts[i - 1] : null)).ToList();
        }

        private static BurstAnalyzerData ToData(int id, Burst burst, Burst previous)
        {
            return new BurstAnalyzerData
            {
                Hwid = id,
                Timestamp = burst.Timestamp,
                Duration = burst.Duration,
                SpikeCount = burst.SpikeCount,
                SpikeFrequency = burst.SpikeFrequency,
                InterBurstInterval = previous == null ? long.MinValue : burst.Timestamp - previous.Timestamp - previous.Duration
            };
        }
    }
}
