/*
 * Immutable timestamp with an optional duration defaulting to 0, plus a comparer that orders
 * instances by Timestamp alone and ignores Duration.
 */
using System;
using System.Collections.Generic;

namespace ExplorerPlugins.EvraNo.Export
{
    internal class TimestampInfo
    {
        public TimestampInfo(long timestamp, long duration = 0)
        {
            this.Timestamp = timestamp;
            this.Duration = duration;
        }

        public long Timestamp { get; }

        public long Duration { get; }
    }

    internal class TimestampInfoComparer : IComparer<TimestampInfo>
    {
        public int Compare(TimestampInfo x, TimestampInfo y)
        {
            return x.Timestamp.CompareTo(y.Timestamp);
        }
    }
}
