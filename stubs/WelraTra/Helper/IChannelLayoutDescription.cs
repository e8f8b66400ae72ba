// Stand-in for the missing WelraTra library: only the members this program calls.
using System;
using System.Collections.Generic;

namespace WelraTra.Helper
{
    /// <summary>
    /// Grid of Rows x Cols display slots, each showing at most one channel (hardware ID); a
    /// channel may sit in several slots. Slots are (row, column), counted from 0.
    /// </summary>
    public interface IChannelLayoutDescription
    {
        int Rows { get; }

        int Cols { get; }

        /// <summary>
        /// The channels of the layout, ordered by their first slot (row by row).
        /// </summary>
        IReadOnlyList<int> Channels { get; }

        bool ContainsChannel(int channel);

        /// <summary>
        /// The channel shown in the slot, or null when the slot is empty.
        /// </summary>
        int? GetChannelForSlot(int row, int col);

        /// <summary>
        /// The slots (row, column) showing the channel, row by row; empty for an unknown channel.
        /// </summary>
        IEnumerable<Tuple<int, int>> GetSlotOfChannel(int channel);

        string GetDisplayNameOfChannel(int channel);
    }
}
