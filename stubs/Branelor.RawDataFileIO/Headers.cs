// Stand-in for the missing Branelor.RawDataFileIO library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Header of a data file: format magic, file GUID (the recording's GUID), date of the recording,
    /// the program that wrote it and the MEA it was recorded with.
    /// </summary>
    public class FileHeader
    {
        public string Magic { get; internal set; } = string.Empty;

        public Guid Guid { get; internal set; }

        public DateTime Date { get; internal set; }

        public string ProgramName { get; internal set; } = string.Empty;

        public string ProgramVersion { get; internal set; } = string.Empty;

        /// <summary>
        /// ID of the MEA layout.
        /// </summary>
        public string MeaLayout { get; internal set; } = string.Empty;

        public string MeaName { get; internal set; } = string.Empty;

        public string MeaSN { get; internal set; } = string.Empty;
    }

    /// <summary>
    /// One recording of a data file: its ID, start time and duration (µs) and the description of
    /// each stream, by stream GUID and kind.
    /// </summary>
    public class RecordingHeader
    {
        private readonly Dictionary<Guid, Dictionary<int, List<DataBlock>>> blocks = new Dictionary<Guid, Dictionary<int, List<DataBlock>>>();

        internal RecordingHeader(int recordingID, long timeStamp)
        {
            RecordingID = recordingID;
            TimeStamp = timeStamp;
        }

        public int RecordingID { get; }

        /// <summary>
        /// Time of the start of the recording in µs.
        /// </summary>
        public long TimeStamp { get; }

        /// <summary>
        /// Time of the end of the recording in µs (its length when it starts at 0).
        /// </summary>
        public long Duration { get; internal set; }

        public Dictionary<Guid, InfoStreamAnalog> AnalogStreams { get; } = new Dictionary<Guid, InfoStreamAnalog>();

        public Dictionary<Guid, InfoStreamSegment> SegmentStreams { get; } = new Dictionary<Guid, InfoStreamSegment>();

        public Dictionary<Guid, InfoStreamTimeStamp> TimeStampStreams { get; } = new Dictionary<Guid, InfoStreamTimeStamp>();

        public Dictionary<Guid, InfoStreamEvent> EventStreams { get; } = new Dictionary<Guid, InfoStreamEvent>();

        /// <summary>
        /// Bytes of data the file holds for one entity of a stream; 0 when it has none.
        /// </summary>
        public long GetSize(Guid stream, int entity)
        {
            return GetBlocks(stream, entity).Sum(b => (long)b.Length);
        }

        internal void AddStream(InfoStreamBase info)
        {
            switch (info)
            {
                case InfoStreamAnalog analog:
                    AnalogStreams[info.Stream] = analog;
                    break;
                case InfoStreamSegment segment:
                    SegmentStreams[info.Stream] = segment;
                    break;
                case InfoStreamTimeStamp timeStamp:
                    TimeStampStreams[info.Stream] = timeStamp;
                    break;
                case InfoStreamEvent dataEvent:
                    EventStreams[info.Stream] = dataEvent;
                    break;
            }
        }

        internal bool HasStream(Guid stream)
        {
            return AnalogStreams.ContainsKey(stream) || SegmentStreams.ContainsKey(stream) || TimeStampStreams.ContainsKey(stream) || EventStreams.ContainsKey(stream);
        }

        internal void AddBlock(Guid stream, int entity, DataBlock block)
        {
            if (!blocks.TryGetValue(stream, out Dictionary<int, List<DataBlock>> entities))
            {
                entities = new Dictionary<int, List<DataBlock>>();
                blocks[stream] = entities;
            }
            if (!entities.TryGetValue(entity, out List<DataBlock> list))
            {
                list = new List<DataBlock>();
                entities[entity] = list;
            }
            list.Add(block);
        }

        /// <summary>
        /// The blocks of one entity in file order (the writer writes them in time order).
        /// </summary>
        internal List<DataBlock> GetBlocks(Guid stream, int entity)
        {
            if (blocks.TryGetValue(stream, out Dictionary<int, List<DataBlock>> entities) && entities.TryGetValue(entity, out List<DataBlock> list))
            {
                return list;
            }
            return new List<DataBlock>();
        }

        internal IEnumerable<int> GetEntitiesWithData(Guid stream)
        {
            return blocks.TryGetValue(stream, out Dictionary<int, List<DataBlock>> entities) ? entities.Keys : Enumerable.Empty<int>();
        }

        /// <summary>
        /// True when the segment stream holds averages rather than single segments.
        /// </summary>
        internal bool HoldsAverages(Guid stream)
        {
            return blocks.TryGetValue(stream, out Dictionary<int, List<DataBlock>> entities)
                && entities.Values.Any(l => l.Any(b => b.Kind == DataFileFormat.Average));
        }

        /// <summary>
        /// End of the latest data block of the recording; the duration when the file has no end record.
        /// </summary>
        internal long GetLastDataTime()
        {
            long last = TimeStamp;
            foreach (Dictionary<int, List<DataBlock>> entities in blocks.Values)
            {
                foreach (List<DataBlock> list in entities.Values)
                {
                    foreach (DataBlock block in list)
                    {
                        last = Math.Max(last, block.End);
                    }
                }
            }
            return last;
        }
    }

    /// <summary>
    /// Where one data record of an entity lies in the file and the time range it covers.
    /// </summary>
    internal class DataBlock
    {
        public byte Kind;
        public long Offset;
        public int Length;
        public long Time;
        public long End;
        public int Count;
    }
}
