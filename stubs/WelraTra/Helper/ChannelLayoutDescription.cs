// Stand-in for the missing WelraTra library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace WelraTra.Helper
{
    /// <summary>
    /// Channel layout built from the slots and display names of an electrode array layout.
    /// </summary>
    public class ChannelLayoutDescription : IChannelLayoutDescription
    {
        private readonly Dictionary<Tuple<int, int>, int> channelOfSlot = new Dictionary<Tuple<int, int>, int>();
        private readonly Dictionary<int, List<Tuple<int, int>>> slotsOfChannel = new Dictionary<int, List<Tuple<int, int>>>();
        private readonly Dictionary<int, string> displayNames = new Dictionary<int, string>();
        private readonly List<int> channels = new List<int>();

        public int Rows { get; private set; }

        public int Cols { get; private set; }

        public IReadOnlyList<int> Channels => channels.AsReadOnly();

        /// <summary>
        /// Replaces the whole layout: a grid of rows x cols slots, the slots (row, column) of each
        /// channel and the channels' display names. Slots outside the grid are left out; when two
        /// channels name the same slot, the first one keeps it.
        /// </summary>
        public void SetAllData(int rows, int cols, IDictionary<int, List<Tuple<int, int>>> channelSlots, IDictionary<int, string> channelDisplayNames)
        {
            Rows = Math.Max(0, rows);
            Cols = Math.Max(0, cols);
            channelOfSlot.Clear();
            slotsOfChannel.Clear();
            displayNames.Clear();
            channels.Clear();

            if (channelSlots != null)
            {
                foreach (var entry in channelSlots.OrderBy(e => e.Key))
                {
                    if (entry.Value == null)
                        continue;

                    foreach (var slot in entry.Value)
                    {
                        if (slot == null || slot.Item1 < 0 || slot.Item1 >= Rows || slot.Item2 < 0 || slot.Item2 >= Cols)
                            continue;

                        var key = Tuple.Create(slot.Item1, slot.Item2);
                        if (channelOfSlot.ContainsKey(key))
                            continue;

                        channelOfSlot[key] = entry.Key;
                        if (!slotsOfChannel.TryGetValue(entry.Key, out var slots))
                        {
                            slots = new List<Tuple<int, int>>();
                            slotsOfChannel[entry.Key] = slots;
                        }
                        slots.Add(key);
                    }
                }
            }

            foreach (var slots in slotsOfChannel.Values)
                slots.Sort(CompareSlots);

            channels.AddRange(slotsOfChannel.Keys);
            channels.Sort((a, b) => CompareSlots(slotsOfChannel[a][0], slotsOfChannel[b][0]));

            if (channelDisplayNames != null)
            {
                foreach (var entry in channelDisplayNames)
                    displayNames[entry.Key] = entry.Value;
            }
        }

        public bool ContainsChannel(int channel)
        {
            return slotsOfChannel.ContainsKey(channel);
        }

        public int? GetChannelForSlot(int row, int col)
        {
            if (channelOfSlot.TryGetValue(Tuple.Create(row, col), out int channel))
                return channel;

            return null;
        }

        public IEnumerable<Tuple<int, int>> GetSlotOfChannel(int channel)
        {
            if (slotsOfChannel.TryGetValue(channel, out var slots))
                return slots.ToList();

            return Enumerable.Empty<Tuple<int, int>>();
        }

        /// <summary>
        /// The display name given for the channel, or its number when it has none.
        /// </summary>
        public string GetDisplayNameOfChannel(int channel)
        {
            if (displayNames.TryGetValue(channel, out string name) && name != null)
                return name;

            return channel.ToString(CultureInfo.InvariantCulture);
        }

        private static int CompareSlots(Tuple<int, int> a, Tuple<int, int> b)
        {
            int byRow = a.Item1.CompareTo(b.Item1);
            return byRow != 0 ? byRow : a.Item2.CompareTo(b.Item2);
        }
    }
}
