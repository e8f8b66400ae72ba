using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.NeuroTools
{
    /// <summary>
    /// Finds the network bursts of the channels of one well. The bursts of each channel are found
    /// with <see cref="BurstDetectorAlgorithm"/> (same parameters for every channel); a network
    /// burst is a time where at least MinSimultaneousChannels channels are in a burst at once. It
    /// reaches from the earliest start to the latest end of the channel bursts taking part (those
    /// overlapping that time; network bursts sharing channel bursts are one), and it counts only
    /// when at least MinChannelsActive channels take part. Its spikes are counted as SpikeCountMode
    /// says. Times in µs.
    /// </summary>
    public class NetworkBurstDetectorAlgorithm
    {
        /// <summary>
        /// Which spikes a network burst counts: none, those of the channel bursts taking part, or
        /// all spikes of all channels within its duration.
        /// </summary>
        public enum enSpikeCountMode
        {
            enNoSpikeCounting,
            enOnlyInBursts,
            enAllInDuration
        }

        /// <summary>
        /// A network burst: start and duration (µs), counted spikes and the channels taking part.
        /// </summary>
        public class NetworkBurst
        {
            public long Start { get; set; }

            public long Duration { get; set; }

            public int SpikeCount { get; set; }

            public List<int> Channels { get; set; } = new List<int>();
        }

        private class ChannelBurst
        {
            public int Channel;
            public long Start;
            public long End;
            public int Count;
        }

        private readonly SortedDictionary<int, List<long>> spikesPerChannel = new SortedDictionary<int, List<long>>();

        /// <summary>
        /// Holds the burst parameters of the channels; each analysis detects with a copy of them.
        /// </summary>
        public BurstDetectorAlgorithm ChannelBurstParameters { get; } = new BurstDetectorAlgorithm();

        public int MinChannelsActive { get; set; } = 1;

        public int MinSimultaneousChannels { get; set; } = 1;

        public enSpikeCountMode SpikeCountMode { get; set; } = enSpikeCountMode.enOnlyInBursts;

        /// <summary>
        /// Number of spikes collected between from and to (both included), all channels.
        /// </summary>
        public int CountSpikes(long from, long to)
        {
            return spikesPerChannel.Values.Sum(l => l.Count(t => t >= from && t <= to));
        }

        public void Reset()
        {
            spikesPerChannel.Clear();
        }

        public void AddSpikes(int channel, IEnumerable<long> spikeTimes)
        {
            if (!spikesPerChannel.TryGetValue(channel, out List<long> spikes))
            {
                spikes = new List<long>();
                spikesPerChannel.Add(channel, spikes);
            }
            spikes.AddRange(spikeTimes);
        }

        /// <summary>
        /// The network bursts in the spikes collected between from and to (both included); the
        /// bursts of the channels end at the latest at to.
        /// </summary>
        public List<NetworkBurst> Analyze(long from, long to)
        {
            var spikes = spikesPerChannel.ToDictionary(p => p.Key, p => p.Value.Where(t => t >= from && t <= to).OrderBy(t => t).ToList());
            var channelBursts = new List<ChannelBurst>();
            foreach (var pair in spikes)
            {
                BurstDetectorAlgorithm parameters = ChannelBurstParameters;
                var detector = new BurstDetectorAlgorithm
                {
                    MaxIntervalToStart = parameters.MaxIntervalToStart,
                    MaxIntervalToEnd = parameters.MaxIntervalToEnd,
                    MinIntervalBetweenBursts = parameters.MinIntervalBetweenBursts,
                    MinBurstDuration = parameters.MinBurstDuration,
                    MinSpikesInBurst = parameters.MinSpikesInBurst
                };
                detector.AddSpikes(pair.Value);
                channelBursts.AddRange(detector.Finish().Select(b => new ChannelBurst { Channel = pair.Key, Start = b.Start, End = b.Start + b.Duration, Count = b.SpikeCount }));
            }

            var result = new List<NetworkBurst>();
            foreach (List<ChannelBurst> group in GroupParticipants(channelBursts))
            {
                List<int> channels = group.Select(b => b.Channel).Distinct().OrderBy(c => c).ToList();
                if (channels.Count < Math.Max(1, MinChannelsActive))
                {
                    continue;
                }
                long start = group.Min(b => b.Start);
                long end = group.Max(b => b.End);
                int count = 0;
                if (SpikeCountMode == enSpikeCountMode.enOnlyInBursts)
                {
                    count = group.Sum(b => b.Count);
                }
                else if (SpikeCountMode == enSpikeCountMode.enAllInDuration)
                {
                    count = spikes.Values.Sum(l => l.Count(t => t >= start && t <= end));
                }
                result.Add(new NetworkBurst { Start = start, Duration = end - start, SpikeCount = count, Channels = channels });
            }
            return result;
        }

        /// <summary>
        /// The channel bursts taking part in each network burst, in time order: the bursts
        /// overlapping a time with enough simultaneous channels, joined while they overlap.
        /// </summary>
        private List<List<ChannelBurst>> GroupParticipants(List<ChannelBurst> bursts)
        {
            // Starts before ends at the same time: touching bursts count as simultaneous.
            var edges = bursts.SelectMany(b => new[] { (Time: b.Start, Step: 1), (Time: b.End, Step: -1) })
                .OrderBy(e => e.Time).ThenByDescending(e => e.Step).ToList();
            int needed = Math.Max(1, MinSimultaneousChannels);
            var cores = new List<(long From, long To)>();
            int active = 0;
            long coreStart = 0;
            foreach (var edge in edges)
            {
                int before = active;
                active += edge.Step;
                if (before < needed && active >= needed)
                {
                    coreStart = edge.Time;
                }
                else if (before >= needed && active < needed)
                {
                    cores.Add((coreStart, edge.Time));
                }
            }

            var groups = new List<List<ChannelBurst>>();
            long groupEnd = long.MinValue;
            foreach (var core in cores)
            {
                List<ChannelBurst> participants = bursts.Where(b => b.Start <= core.To && b.End >= core.From).ToList();
                long start = participants.Min(b => b.Start);
                if (groups.Count > 0 && start <= groupEnd)
                {
                    groups[groups.Count - 1] = groups[groups.Count - 1].Union(participants).ToList();
                }
                else
                {
                    groups.Add(participants);
                }
                groupEnd = Math.Max(groupEnd, participants.Max(b => b.End));
            }
            return groups;
        }
    }
}
