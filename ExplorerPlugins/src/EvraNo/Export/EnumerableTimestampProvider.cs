/*
 * Holds an in-memory list of timestamp events and hands them out one at a time through TryGetNext
 * until IsFinished. The list is sorted once, at construction, by TimestampInfoComparer. HasFailed
 * is always false and ErrorMessage is always empty. StreamEntityID pairs a stream Guid with an
 * entity ID.
 */
using System.Collections.Generic;
using System.Linq;

namespace ExplorerPlugins.EvraNo.Export
{
    internal class EnumerableTimestampProvider : ITimestampProvider
    {
        public string Name { get; }

        private List<TimestampInfo> sortedTimestamps;
        /// <summary>
        /// Index of the entry TryGetNext returns next. IsFinished becomes true once it reaches the
        /// list count, so an empty input is finished at once.
        /// </summary>
        private int nextIndex;

        public bool IsFinished => nextIndex >= sortedTimestamps.Count;

        public bool HasFailed => false;

        public string ErrorMessage => string.Empty;

        public bool EventsHaveDuration { get; }

        /// <summary>
        /// Plain timestamps get duration 0, so EventsHaveDuration is false for providers built this
        /// way.
        /// </summary>
        public EnumerableTimestampProvider(string name, IEnumerable<long> aTimestamps)
            : this(name, aTimestamps.Select(aTimestamp => new TimestampInfo(aTimestamp, 0)))
        { }

        public EnumerableTimestampProvider(string name, IEnumerable<TimestampInfo> aTimestamps)
        {
            Name = name;
            sortedTimestamps = new List<TimestampInfo>(aTimestamps);
            sortedTimestamps.Sort(new TimestampInfoComparer());
            nextIndex = 0;
            this.EventsHaveDuration = sortedTimestamps.Any((info) => info.Duration > 0);
        }

        public bool TryGetNext(out TimestampInfo nextTimestamp)
        {
            nextTimestamp = null;
            if (IsFinished)
            {
                return false;
            }
            nextTimestamp = sortedTimestamps[nextIndex++];
            return true;
        }
    }

    internal struct StreamEntityID
    {
        public System.Guid Stream { get; }

        public int ID { get; }

        public StreamEntityID(System.Guid stream, int entityID)
        {
            Stream = stream;
            ID = entityID;
        }
    }
}
