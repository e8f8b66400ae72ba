// Stand-in for the missing Branelor.DataStream library: only the members this program calls.
using System.Collections.Generic;
using System.Linq;

namespace Branelor.DataStream
{
    /// <summary>
    /// Samples of one channel starting at TimeStamp (µs); Last marks the final chunk of the channel.
    /// </summary>
    public class DataChunk<T>
    {
        public int ID { get; private set; }
        public long TimeStamp { get; private set; }
        public bool Last { get; private set; }
        public T[] Data { get; private set; }

        public DataChunk(int id, long timeStamp, bool last, T[] data)
        {
            ID = id;
            TimeStamp = timeStamp;
            Last = last;
            Data = data ?? new T[0];
        }
    }

    /// <summary>
    /// Data of several channels for the time range From..To, one chunk per channel ID.
    /// </summary>
    public class RawDataPacket<T>
    {
        public long From { get; private set; }
        public long To { get; private set; }
        public Dictionary<int, DataChunk<T>> Data { get; private set; }

        public RawDataPacket(long from, long to, Dictionary<int, DataChunk<T>> data)
        {
            From = from;
            To = to;
            Data = data ?? new Dictionary<int, DataChunk<T>>();
        }
    }

    /// <summary>
    /// Samples of a segment per source channel ID.
    /// </summary>
    public class SegmentSamples<T> : Dictionary<int, T[]>
    {
        public SegmentSamples()
        {
        }

        public SegmentSamples(IDictionary<int, T[]> samples)
            : base(samples ?? new Dictionary<int, T[]>())
        {
        }

        /// <summary>
        /// Copy with copied sample arrays, so changing one leaves the other as it was.
        /// </summary>
        public SegmentSamples<T> GetDeepClone()
        {
            var clone = new SegmentSamples<T>();
            foreach (var entry in this)
                clone[entry.Key] = entry.Value == null ? null : (T[])entry.Value.Clone();
            return clone;
        }
    }

    /// <summary>
    /// One cut-out segment (spike cutout or sweep) at TimeStamp, with its samples per channel and a tag (e.g. unit).
    /// </summary>
    public class DataSegment<T>
    {
        public int SegmentID { get; private set; }
        public long TimeStamp { get; private set; }
        public bool Last { get; private set; }
        public SegmentSamples<T> Segments { get; private set; }
        public int Tag { get; private set; }

        public DataSegment(int segmentID, long timeStamp, bool last, Dictionary<int, T[]> segments)
            : this(segmentID, timeStamp, last, segments, 0)
        {
        }

        public DataSegment(int segmentID, long timeStamp, bool last, Dictionary<int, T[]> segments, int tag)
        {
            SegmentID = segmentID;
            TimeStamp = timeStamp;
            Last = last;
            Segments = segments as SegmentSamples<T> ?? new SegmentSamples<T>(segments);
            Tag = tag;
        }
    }

    /// <summary>
    /// Average of Samples segments over From..To: mean and standard deviation per sample.
    /// </summary>
    public class DataAverage<T>
    {
        public int SegmentID { get; private set; }
        public long From { get; private set; }
        public long To { get; private set; }
        public bool Last { get; private set; }
        public T[] Mean { get; private set; }
        public T[] StdDev { get; private set; }
        public int Samples { get; private set; }

        public DataAverage(int segmentID, long from, long to, bool last, T[] mean, T[] stdDev, int samples)
        {
            SegmentID = segmentID;
            From = from;
            To = to;
            Last = last;
            Mean = mean ?? new T[0];
            StdDev = stdDev ?? new T[0];
            Samples = samples;
        }
    }

    /// <summary>
    /// One timestamp (µs) with a tag (e.g. the unit of a sorted spike).
    /// </summary>
    public class TimeStamp
    {
        public long Timestamp { get; private set; }
        public int Tag { get; private set; }

        public TimeStamp(long timestamp, int tag)
        {
            Timestamp = timestamp;
            Tag = tag;
        }
    }

    /// <summary>
    /// The timestamps of one entity in the range From..To.
    /// </summary>
    public class DataTimeStamp
    {
        public int ID { get; private set; }
        public long From { get; private set; }
        public long To { get; private set; }
        public bool Last { get; private set; }
        public TimeStamp[] TimeStamps { get; private set; }

        public DataTimeStamp(int id, long from, long to, bool last, IEnumerable<TimeStamp> timeStamps)
        {
            ID = id;
            From = from;
            To = to;
            Last = last;
            TimeStamps = timeStamps == null ? new TimeStamp[0] : timeStamps.ToArray();
        }
    }

    /// <summary>
    /// One event of an event entity at TimeStamp (µs) with its duration.
    /// </summary>
    public class DataEvent<T>
    {
        public int EventID { get; private set; }
        public long TimeStamp { get; private set; }
        public T Duration { get; private set; }

        public DataEvent(int eventID, long timeStamp, T duration)
        {
            EventID = eventID;
            TimeStamp = timeStamp;
            Duration = duration;
        }
    }
}
