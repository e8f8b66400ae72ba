using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.NeuroTools;
using Branelor.NeuroTools.Sorting;

namespace CommonInstruments.CommonSpikeSorter
{
    /// <summary>
    /// The computing of the spike sorter over all channels, with one <see cref="ChannelSpikeSorter"/>
    /// per channel. The spike cutouts of a channel are collected until there are enough of them;
    /// then the channel is sorted (clusters in its feature space become units 1, 2, ..., the
    /// largest first; 0 stands for an unsorted spike) and the collected spikes are released with
    /// their units. Later spikes of a sorted channel get the unit of the nearest unit template and
    /// are released at once. Finishing sorts every channel that is still collecting.
    /// </summary>
    public class SpikeSorterComputation
    {
        private class Channel
        {
            public readonly ChannelSpikeSorter Sorter = new ChannelSpikeSorter();
            public readonly List<Spike> Spikes = new List<Spike>();
            public bool IsSorted;
        }

        private readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();

        /// <summary>
        /// Most units a channel is sorted into.
        /// </summary>
        public int MaximalNumberOfUnits { get; set; } = 4;

        /// <summary>
        /// Spikes a channel collects before it is sorted.
        /// </summary>
        public int MinimumNumberOfSpikes { get; set; } = 100;

        /// <summary>
        /// The spikes of the cutouts of a channel (hardware ID <paramref name="hwid"/>): timestamps
        /// and samples of the segments, with the cutout window (µs).
        /// </summary>
        public static List<Spike> MakeSpikes(int hwid, IEnumerable<DataSegment<int>> segments, long preInterval, long postInterval)
        {
            return segments.Where(s => s.Segments.ContainsKey(hwid))
                .Select(s => new Spike { Timestamp = s.TimeStamp, Cutout = s.Segments[hwid], PreInterval = preInterval, PostInterval = postInterval })
                .ToList();
        }

        /// <summary>
        /// Adds spikes of a channel and gives the spikes that are released now, with their units.
        /// Cutouts of another length than the channel's first are not taken.
        /// </summary>
        public List<Spike> AddSpikes(int hwid, IEnumerable<Spike> spikes)
        {
            Channel channel = GetChannel(hwid);
            int length = channel.Spikes.Count > 0 ? channel.Spikes[0].Cutout.Length : -1;
            List<Spike> added = spikes.Where(s => s.Cutout != null && s.Cutout.Length > 0 && (length < 0 || s.Cutout.Length == length)).ToList();
            if (added.Count > 0 && length < 0)
            {
                length = added[0].Cutout.Length;
                added = added.Where(s => s.Cutout.Length == length).ToList();
            }
            channel.Spikes.AddRange(added);

            if (channel.IsSorted)
            {
                foreach (Spike spike in added)
                {
                    spike.UnitID = channel.Sorter.GetUnitByTemplateMatching(spike) + 1;
                }
                return added;
            }
            if (channel.Spikes.Count >= MinimumNumberOfSpikes)
            {
                Sort(channel);
                return channel.Spikes.ToList();
            }
            return new List<Spike>();
        }

        /// <summary>
        /// Sorts every channel that has spikes and is not sorted yet, and gives their spikes.
        /// </summary>
        public Dictionary<int, List<Spike>> Finish()
        {
            var released = new Dictionary<int, List<Spike>>();
            foreach (KeyValuePair<int, Channel> channel in channels.Where(c => !c.Value.IsSorted && c.Value.Spikes.Count > 0))
            {
                Sort(channel.Value);
                released[channel.Key] = channel.Value.Spikes.ToList();
            }
            return released;
        }

        public bool IsSorted(int hwid)
        {
            return channels.TryGetValue(hwid, out Channel channel) && channel.IsSorted;
        }

        /// <summary>
        /// The spikes of a channel so far.
        /// </summary>
        public IReadOnlyList<Spike> GetSpikes(int hwid)
        {
            return channels.TryGetValue(hwid, out Channel channel) ? channel.Spikes.AsReadOnly() : (IReadOnlyList<Spike>)new Spike[0];
        }

        /// <summary>
        /// The units of a sorted channel (empty before).
        /// </summary>
        public List<int> GetUnits(int hwid)
        {
            return IsSorted(hwid) ? channels[hwid].Spikes.Select(s => s.UnitID).Distinct().OrderBy(u => u).ToList() : new List<int>();
        }

        /// <summary>
        /// Position of a spike of a sorted channel in the three most discriminant directions of
        /// the channel's feature space (missing directions are 0).
        /// </summary>
        public double[] GetFeatureCoordinates(int hwid, Spike spike)
        {
            var coordinates = new double[3];
            if (IsSorted(hwid))
            {
                double[] features = channels[hwid].Sorter.GetFeatureCoordinates(spike, 3);
                Array.Copy(features, coordinates, Math.Min(3, features.Length));
            }
            return coordinates;
        }

        /// <summary>
        /// Forgets all spikes and units.
        /// </summary>
        public void Reset()
        {
            channels.Clear();
        }

        private Channel GetChannel(int hwid)
        {
            if (!channels.TryGetValue(hwid, out Channel channel))
            {
                channel = new Channel();
                channels[hwid] = channel;
            }
            return channel;
        }

        private void Sort(Channel channel)
        {
            channel.Sorter.Reset();
            // The sorter keeps the list it is given, so it gets its own.
            channel.Sorter.AddSpikes(channel.Spikes.ToList());
            channel.Sorter.Sort(Math.Max(1, MaximalNumberOfUnits));
            foreach (Spike spike in channel.Spikes)
            {
                spike.UnitID++;
            }
            channel.IsSorted = true;
        }
    }
}
