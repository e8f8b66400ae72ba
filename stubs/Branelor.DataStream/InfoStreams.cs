// Stand-in for the missing Branelor.DataStream library: only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.DataStream
{
    /// <summary>
    /// Kind of a stream description. Timestamps is the name the explorer uses for a timestamp stream
    /// it builds itself; it is the same value as DETECT_TIMESTAMPS, so the exporter treats both alike.
    /// </summary>
    public enum enStreamType
    {
        Unknown = 0,
        Analog,
        Event,
        DETECT_SEGMENTS,
        DETECT_TIMESTAMPS,
        Timestamps = DETECT_TIMESTAMPS
    }

    public enum enAnalogSubType { Unknown = 0, Signal, SignalWide, Digital }

    public enum enSegmentSubType { Unknown = 0, Spike }

    public enum enTimeStampSubType { Unknown = 0, Spike }

    public enum enEventSubType { Unknown = 0, Custom, Cascade, MEA21Pin, Tag, TagMultipleChannel, VPlexOpticalLink }

    public enum enUnit { AD }

    /// <summary>
    /// Physical unit with a decimal exponent, e.g. (AD, -6).
    /// </summary>
    public class Unit
    {
        public enUnit PhysicalUnit { get; private set; }
        public int Exponent { get; private set; }

        public Unit(enUnit physicalUnit, int exponent)
        {
            PhysicalUnit = physicalUnit;
            Exponent = exponent;
        }
    }

    /// <summary>
    /// One entity of a stream (channel, segment source, timestamp or event source).
    /// </summary>
    public class InfoBase
    {
        public int ID { get; set; }
        public int GroupID { get; set; }
        public string Label { get; set; } = string.Empty;
    }

    /// <summary>
    /// An analog channel: sample interval Tick (µs), conversion factor and offset of its AD values.
    /// </summary>
    public class InfoChannel : InfoBase
    {
        public long Tick { get; set; }
        public long ConversionFactor { get; set; }
        public int Offset { get; set; }
    }

    /// <summary>
    /// A segment entity: window before and after the trigger (ms) and its source channels by ID.
    /// </summary>
    public class InfoSegment : InfoBase
    {
        public long PreInterval { get; set; }
        public long PostInterval { get; set; }
        public Dictionary<int, InfoChannel> SourceChannels { get; set; } = new Dictionary<int, InfoChannel>();
    }

    /// <summary>
    /// A timestamp entity and the channels its timestamps come from.
    /// </summary>
    public class InfoTimeStamp : InfoBase
    {
        public Dictionary<int, InfoChannel> SourceChannels { get; set; } = new Dictionary<int, InfoChannel>();
        public Unit Unit { get; set; }
    }

    /// <summary>
    /// An event entity.
    /// </summary>
    public class InfoEvent : InfoBase
    {
    }

    /// <summary>
    /// Read view of the entities of any stream.
    /// </summary>
    public interface IStreamItems<out T> : IEnumerable<T>
    {
        int Count { get; }
        T GetItem(int id);
        List<int> GetIDs();
        List<int> GetIDs(int groupID);
    }

    /// <summary>
    /// The entities of a stream, by entity ID, in ascending ID order.
    /// </summary>
    public class StreamItems<T> : IStreamItems<T> where T : InfoBase
    {
        private readonly SortedDictionary<int, T> items = new SortedDictionary<int, T>();

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>Throws KeyNotFoundException for an unknown ID.</summary>
        public T this[int id]
        {
            get { return items[id]; }
        }

        /// <summary>Adds an entity under its ID; an ID may be added once.</summary>
        public void Add(T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            items.Add(item.ID, item);
        }

        /// <summary>The entity with this ID, or null.</summary>
        public T GetItem(int id)
        {
            T item;
            return items.TryGetValue(id, out item) ? item : null;
        }

        public Dictionary<int, T> GetItems()
        {
            return items.ToDictionary(e => e.Key, e => e.Value);
        }

        /// <summary>The entities of one group (GroupID).</summary>
        public List<T> GetItems(int groupID)
        {
            return items.Values.Where(e => e.GroupID == groupID).ToList();
        }

        public List<int> GetIDs()
        {
            return items.Keys.ToList();
        }

        public List<int> GetIDs(int groupID)
        {
            return items.Values.Where(e => e.GroupID == groupID).Select(e => e.ID).ToList();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Description of one stream of a recording: its ID (Stream), the stream it was derived from,
    /// label, type and entities.
    /// </summary>
    public abstract class InfoStreamBase
    {
        public Guid Stream { get; set; }
        public Guid SourceStream { get; set; }
        public string Label { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public int Version { get; set; }
        public enStreamType StreamType { get; set; }

        /// <summary>The entities, whatever their kind.</summary>
        public IStreamItems<InfoBase> Entities
        {
            get { return GetEntities(); }
        }

        protected abstract IStreamItems<InfoBase> GetEntities();
    }

    public class InfoStreamAnalog : InfoStreamBase
    {
        public enAnalogSubType DataSubType { get; set; }
        public new StreamItems<InfoChannel> Entities { get; } = new StreamItems<InfoChannel>();

        public InfoStreamAnalog()
        {
            StreamType = enStreamType.Analog;
        }

        protected override IStreamItems<InfoBase> GetEntities()
        {
            return Entities;
        }
    }

    public class InfoStreamSegment : InfoStreamBase
    {
        public enSegmentSubType DataSubType { get; set; }
        public new StreamItems<InfoSegment> Entities { get; } = new StreamItems<InfoSegment>();

        public InfoStreamSegment()
        {
            StreamType = enStreamType.DETECT_SEGMENTS;
        }

        protected override IStreamItems<InfoBase> GetEntities()
        {
            return Entities;
        }
    }

    public class InfoStreamTimeStamp : InfoStreamBase
    {
        public enTimeStampSubType DataSubType { get; set; }
        public new StreamItems<InfoTimeStamp> Entities { get; } = new StreamItems<InfoTimeStamp>();

        public InfoStreamTimeStamp()
        {
            StreamType = enStreamType.DETECT_TIMESTAMPS;
        }

        protected override IStreamItems<InfoBase> GetEntities()
        {
            return Entities;
        }
    }

    public class InfoStreamEvent : InfoStreamBase
    {
        public enEventSubType DataSubType { get; set; }
        public new StreamItems<InfoEvent> Entities { get; } = new StreamItems<InfoEvent>();

        public InfoStreamEvent()
        {
            StreamType = enStreamType.Event;
        }

        protected override IStreamItems<InfoBase> GetEntities()
        {
            return Entities;
        }
    }
}
