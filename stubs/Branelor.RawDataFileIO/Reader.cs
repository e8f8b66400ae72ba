// Stand-in for the missing Branelor.RawDataFileIO library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Reads a data file (see DataFileFormat). FileOpen reads the headers and makes an index of
    /// the data blocks of every entity; the data itself is read when asked for. The ReadNext...
    /// methods go on from a read position per entity, which SetReaderPosition places; positions
    /// belong to the recording last chosen with SetReaderPosition (at first the first recording).
    /// Sample type sizes passed in are those of the requested type and only document the call.
    /// </summary>
    public class Reader
    {
        private const int DataPrefixLength = 4 + 16 + 4;

        private readonly object sync = new object();
        private readonly Dictionary<(Guid, int), int> positions = new Dictionary<(Guid, int), int>();
        private FileStream file;
        private int currentRecording;

        public FileHeader FileHdr { get; private set; }

        /// <summary>
        /// The recordings of the file by recording ID.
        /// </summary>
        public Dictionary<int, RecordingHeader> RecordingHdr { get; } = new Dictionary<int, RecordingHeader>();

        /// <summary>
        /// Opens a data file and reads its headers. Throws when the file is missing or is no data
        /// file of this format. A record cut off at the end (an interrupted recording) is ignored.
        /// </summary>
        public void FileOpen(string fileName)
        {
            lock (sync)
            {
                FileClose();
                var newFile = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                try
                {
                    ReadIndex(newFile);
                    file = newFile;
                }
                catch
                {
                    newFile.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Closes the file. The headers stay readable.
        /// </summary>
        public void FileClose()
        {
            lock (sync)
            {
                file?.Dispose();
                file = null;
                positions.Clear();
            }
        }

        #region positions and sequential reading

        /// <summary>
        /// Chooses the recording and puts every entity of the stream back to its first data.
        /// False when the recording or the stream does not exist.
        /// </summary>
        public bool SetReaderPosition(int recordingID, Guid stream)
        {
            lock (sync)
            {
                if (!RecordingHdr.TryGetValue(recordingID, out RecordingHeader header))
                {
                    return false;
                }

                currentRecording = recordingID;
                foreach ((Guid, int) key in positions.Keys.Where(k => k.Item1 == stream).ToList())
                {
                    positions.Remove(key);
                }
                return header.HasStream(stream);
            }
        }

        /// <summary>
        /// Puts the read position of one entity on its first data at or after
        /// <paramref name="timeStamp"/> (µs): the first block that ends after it or starts at or
        /// after it. False when there is no such data.
        /// </summary>
        public bool SetReaderPosition(int recordingID, Guid stream, int entity, long timeStamp)
        {
            return SetReaderPosition(recordingID, stream, entity, timeStamp, true);
        }

        /// <summary>
        /// As the four-argument form; with <paramref name="forward"/> false the position is the same,
        /// but the result tells whether there is data before it (to read backwards with
        /// ReadSegments / ReadAverages).
        /// </summary>
        public bool SetReaderPosition(int recordingID, Guid stream, int entity, long timeStamp, bool forward)
        {
            lock (sync)
            {
                if (!RecordingHdr.TryGetValue(recordingID, out RecordingHeader header))
                {
                    return false;
                }

                currentRecording = recordingID;
                List<DataBlock> blocks = header.GetBlocks(stream, entity);
                int index = blocks.FindIndex(b => b.End > timeStamp || b.Time >= timeStamp);
                if (index < 0)
                {
                    index = blocks.Count;
                }
                positions[(stream, entity)] = index;
                return forward ? index < blocks.Count : index > 0;
            }
        }

        /// <summary>
        /// The next chunk of samples of an analog entity, or null at its end.
        /// </summary>
        public DataChunk<T> ReadNextAnalog<T>(Guid stream, int entity, int typeSize)
        {
            lock (sync)
            {
                DataBlock block = NextBlock(stream, entity, DataFileFormat.Analog, out bool last);
                return block == null ? null : ReadAnalog<T>(block, entity, last);
            }
        }

        /// <summary>
        /// The next segment of a segment entity, or null at its end.
        /// </summary>
        public DataSegment<T> ReadNextSegment<T>(Guid stream, int entity, int typeSize)
        {
            lock (sync)
            {
                DataBlock block = NextBlock(stream, entity, DataFileFormat.Segment, out bool last);
                return block == null ? null : ReadSegment<T>(block, last);
            }
        }

        /// <summary>
        /// The next block of timestamps of a timestamp entity, or null at its end.
        /// </summary>
        public DataTimeStamp ReadNextTimeStamp(Guid stream, int entity)
        {
            lock (sync)
            {
                DataBlock block = NextBlock(stream, entity, DataFileFormat.TimeStamps, out bool last);
                return block == null ? null : ReadTimeStamps(block, last);
            }
        }

        /// <summary>
        /// Up to <paramref name="count"/> segments: forward, the next ones from the read position on;
        /// backwards, the ones just before it (in time order), and the position moves back to the
        /// first of them.
        /// </summary>
        public List<DataSegment<T>> ReadSegments<T>(Guid stream, int entity, int typeSize, int count, bool forward)
        {
            lock (sync)
            {
                return ReadMany(stream, entity, DataFileFormat.Segment, count, forward, (b, last) => ReadSegment<T>(b, last));
            }
        }

        /// <summary>
        /// Up to <paramref name="count"/> averages, read as ReadSegments reads segments.
        /// </summary>
        public List<DataAverage<T>> ReadAverages<T>(Guid stream, int entity, int typeSize, int count, bool forward)
        {
            lock (sync)
            {
                return ReadMany(stream, entity, DataFileFormat.Average, count, forward, (b, last) => ReadAverage<T>(b, last));
            }
        }

        #endregion

        #region random access

        /// <summary>
        /// Samples of analog channels (by channel ID) from <paramref name="from"/> up to, not
        /// including, <paramref name="to"/> (µs): per channel, one array per gap-free run of samples,
        /// keyed by the time of its first sample. Channels the stream does not have are left out.
        /// </summary>
        public Dictionary<int, Dictionary<long, T[]>> GetChannelData<T>(int recordingID, Guid stream, IEnumerable<int> channels, long from, long to)
        {
            lock (sync)
            {
                var result = new Dictionary<int, Dictionary<long, T[]>>();
                if (!RecordingHdr.TryGetValue(recordingID, out RecordingHeader header) || !header.AnalogStreams.TryGetValue(stream, out InfoStreamAnalog info))
                {
                    return result;
                }

                foreach (int channelID in channels.Distinct())
                {
                    InfoChannel channel = info.Entities.GetItem(channelID);
                    if (channel != null)
                    {
                        result[channelID] = ReadChannelRange<T>(header, stream, channel, from, to);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Timestamps of one entity from <paramref name="from"/> to <paramref name="to"/> (µs, both included).
        /// </summary>
        public TimeStamp[] GetTimeStamps(int recordingID, Guid stream, int entity, long from, long to)
        {
            lock (sync)
            {
                if (!RecordingHdr.TryGetValue(recordingID, out RecordingHeader header))
                {
                    return new TimeStamp[0];
                }

                return header.GetBlocks(stream, entity)
                    .Where(b => b.Kind == DataFileFormat.TimeStamps && b.End >= from && b.Time <= to)
                    .SelectMany(b => ReadTimeStamps(b, false).TimeStamps)
                    .Where(t => t.Timestamp >= from && t.Timestamp <= to)
                    .ToArray();
            }
        }

        /// <summary>
        /// All events of one entity.
        /// </summary>
        public List<DataEvent<T>> GetEvents<T>(int recordingID, Guid stream, int entity)
        {
            lock (sync)
            {
                if (!RecordingHdr.TryGetValue(recordingID, out RecordingHeader header))
                {
                    return new List<DataEvent<T>>();
                }

                return header.GetBlocks(stream, entity).Where(b => b.Kind == DataFileFormat.Event).Select(ReadEvent<T>).ToList();
            }
        }

        /// <summary>
        /// The events of the given entities that start from <paramref name="from"/> to
        /// <paramref name="to"/> (µs, both included); with <paramref name="includeStartedBefore"/>
        /// also those that started earlier and still last at <paramref name="from"/>. Durations are
        /// cut so that no event goes past <paramref name="endLimit"/>.
        /// </summary>
        public Dictionary<int, List<DataEvent<int>>> GetAllDataEvents(int recordingID, Guid stream, List<int> entities, long from, long to, long endLimit, bool includeStartedBefore)
        {
            lock (sync)
            {
                var result = new Dictionary<int, List<DataEvent<int>>>();
                if (!RecordingHdr.TryGetValue(recordingID, out RecordingHeader header))
                {
                    return result;
                }

                foreach (int entity in entities.Distinct())
                {
                    var events = new List<DataEvent<int>>();
                    foreach (DataBlock block in header.GetBlocks(stream, entity).Where(b => b.Kind == DataFileFormat.Event))
                    {
                        bool starts = block.Time >= from && block.Time <= to;
                        bool runs = includeStartedBefore && block.Time < from && block.End > from;
                        if (!starts && !runs)
                        {
                            continue;
                        }

                        DataEvent<int> dataEvent = ReadEvent<int>(block);
                        if (dataEvent.TimeStamp + dataEvent.Duration > endLimit)
                        {
                            dataEvent = new DataEvent<int>(dataEvent.EventID, dataEvent.TimeStamp, (int)Math.Max(0, endLimit - dataEvent.TimeStamp));
                        }
                        events.Add(dataEvent);
                    }
                    result[entity] = events;
                }
                return result;
            }
        }

        #endregion

        #region range reading for the dispatcher

        /// <summary>
        /// Segments of one entity with from &lt;= time &lt; to.
        /// </summary>
        internal List<DataSegment<int>> ReadSegmentRange(int recordingID, Guid stream, int entity, long from, long to)
        {
            lock (sync)
            {
                List<DataBlock> blocks = RecordingHdr[recordingID].GetBlocks(stream, entity);
                return blocks.Select((b, i) => (b, i)).Where(x => x.b.Kind == DataFileFormat.Segment && x.b.Time >= from && x.b.Time < to)
                    .Select(x => ReadSegment<int>(x.b, x.i == blocks.Count - 1)).ToList();
            }
        }

        /// <summary>
        /// Averages of one entity whose range starts with from &lt;= From &lt; to.
        /// </summary>
        internal List<DataAverage<int>> ReadAverageRange(int recordingID, Guid stream, int entity, long from, long to)
        {
            lock (sync)
            {
                List<DataBlock> blocks = RecordingHdr[recordingID].GetBlocks(stream, entity);
                return blocks.Select((b, i) => (b, i)).Where(x => x.b.Kind == DataFileFormat.Average && x.b.Time >= from && x.b.Time < to)
                    .Select(x => ReadAverage<int>(x.b, x.i == blocks.Count - 1)).ToList();
            }
        }

        /// <summary>
        /// Timestamps of one entity with from &lt;= time &lt; to, as one block; null when there are none.
        /// </summary>
        internal DataTimeStamp ReadTimeStampRange(int recordingID, Guid stream, int entity, long from, long to)
        {
            lock (sync)
            {
                List<DataBlock> blocks = RecordingHdr[recordingID].GetBlocks(stream, entity).Where(b => b.Kind == DataFileFormat.TimeStamps).ToList();
                TimeStamp[] stamps = blocks.Where(b => b.End >= from && b.Time < to)
                    .SelectMany(b => ReadTimeStamps(b, false).TimeStamps)
                    .Where(t => t.Timestamp >= from && t.Timestamp < to)
                    .ToArray();
                if (stamps.Length == 0)
                {
                    return null;
                }

                bool last = blocks.Count == 0 || blocks.Last().End < to;
                return new DataTimeStamp(entity, from, to, last, stamps);
            }
        }

        /// <summary>
        /// Events of one entity starting with from &lt;= time &lt; to.
        /// </summary>
        internal List<DataEvent<int>> ReadEventRange(int recordingID, Guid stream, int entity, long from, long to)
        {
            lock (sync)
            {
                return RecordingHdr[recordingID].GetBlocks(stream, entity)
                    .Where(b => b.Kind == DataFileFormat.Event && b.Time >= from && b.Time < to)
                    .Select(ReadEvent<int>).ToList();
            }
        }

        #endregion

        #region file access

        private void ReadIndex(FileStream source)
        {
            RecordingHdr.Clear();
            positions.Clear();
            var ends = new Dictionary<int, long>();
            var reader = new BinaryReader(source, Encoding.UTF8, true);
            FileHdr = DataFileFormat.ReadHeader(reader);

            while (source.Length - source.Position >= 5)
            {
                byte kind = reader.ReadByte();
                int length = reader.ReadInt32();
                long payload = source.Position;
                if (length < 0 || payload + length > source.Length)
                {
                    break;
                }

                switch (kind)
                {
                    case DataFileFormat.RecordingStart:
                    {
                        var header = new RecordingHeader(reader.ReadInt32(), reader.ReadInt64());
                        foreach (XElement info in XElement.Parse(reader.ReadString()).Elements("InfoStream"))
                        {
                            header.AddStream(SettingsXml.InfoStreamFromXml(info));
                        }
                        RecordingHdr[header.RecordingID] = header;
                        break;
                    }
                    case DataFileFormat.RecordingEnd:
                        ends[reader.ReadInt32()] = reader.ReadInt64();
                        break;
                    case DataFileFormat.Analog:
                    case DataFileFormat.Segment:
                    case DataFileFormat.Average:
                    case DataFileFormat.TimeStamps:
                    case DataFileFormat.Event:
                        IndexDataRecord(reader, kind, payload, length);
                        break;
                }
                source.Position = payload + length;
            }

            foreach (RecordingHeader header in RecordingHdr.Values)
            {
                header.Duration = ends.TryGetValue(header.RecordingID, out long end) ? end : header.GetLastDataTime();
            }
            currentRecording = RecordingHdr.Count > 0 ? RecordingHdr.Keys.Min() : 0;
        }

        private void IndexDataRecord(BinaryReader reader, byte kind, long payload, int length)
        {
            int recordingID = reader.ReadInt32();
            var stream = new Guid(reader.ReadBytes(16));
            int entity = reader.ReadInt32();
            if (!RecordingHdr.TryGetValue(recordingID, out RecordingHeader header))
            {
                throw new InvalidDataException("Data of recording " + recordingID + " before its start");
            }

            var block = new DataBlock { Kind = kind, Offset = payload, Length = length };
            switch (kind)
            {
                case DataFileFormat.Analog:
                    block.Time = reader.ReadInt64();
                    block.Count = reader.ReadInt32();
                    long tick = header.AnalogStreams.TryGetValue(stream, out InfoStreamAnalog analog) ? analog.Entities.GetItem(entity)?.Tick ?? 0 : 0;
                    block.End = block.Time + block.Count * tick;
                    break;
                case DataFileFormat.Segment:
                    reader.ReadInt32();
                    block.Time = block.End = reader.ReadInt64();
                    block.Count = 1;
                    break;
                case DataFileFormat.Average:
                    reader.ReadInt32();
                    block.Time = reader.ReadInt64();
                    block.End = reader.ReadInt64();
                    block.Count = 1;
                    break;
                case DataFileFormat.TimeStamps:
                    reader.ReadInt32();
                    block.Time = reader.ReadInt64();
                    block.End = reader.ReadInt64();
                    block.Count = reader.ReadInt32();
                    break;
                case DataFileFormat.Event:
                    reader.ReadInt32();
                    block.Time = reader.ReadInt64();
                    block.End = block.Time + reader.ReadInt32();
                    block.Count = 1;
                    break;
            }
            header.AddBlock(stream, entity, block);
        }

        /// <summary>
        /// A reader on the payload of a data block, past the recording, stream and entity.
        /// </summary>
        private BinaryReader OpenBlock(DataBlock block)
        {
            if (file == null)
            {
                throw new InvalidOperationException("The data file is not open");
            }

            file.Position = block.Offset;
            var bytes = new byte[block.Length];
            int read = 0;
            while (read < bytes.Length)
            {
                int n = file.Read(bytes, read, bytes.Length - read);
                if (n == 0)
                {
                    throw new EndOfStreamException("Data block cut off");
                }
                read += n;
            }

            var reader = new BinaryReader(new MemoryStream(bytes));
            reader.BaseStream.Position = DataPrefixLength;
            return reader;
        }

        private DataBlock NextBlock(Guid stream, int entity, byte kind, out bool last)
        {
            last = false;
            if (!RecordingHdr.TryGetValue(currentRecording, out RecordingHeader header))
            {
                return null;
            }

            List<DataBlock> blocks = header.GetBlocks(stream, entity);
            positions.TryGetValue((stream, entity), out int index);
            if (index >= blocks.Count)
            {
                return null;
            }

            DataBlock block = blocks[index];
            if (block.Kind != kind)
            {
                throw new InvalidOperationException("Entity " + entity + " of stream " + stream + " holds no data of this kind");
            }

            positions[(stream, entity)] = index + 1;
            last = index == blocks.Count - 1;
            return block;
        }

        private List<TItem> ReadMany<TItem>(Guid stream, int entity, byte kind, int count, bool forward, Func<DataBlock, bool, TItem> read)
        {
            var items = new List<TItem>();
            if (!RecordingHdr.TryGetValue(currentRecording, out RecordingHeader header))
            {
                return items;
            }

            List<DataBlock> blocks = header.GetBlocks(stream, entity);
            positions.TryGetValue((stream, entity), out int index);
            int first = forward ? index : Math.Max(0, index - count);
            int end = forward ? Math.Min(blocks.Count, index + count) : index;
            for (int i = first; i < end; i++)
            {
                if (blocks[i].Kind == kind)
                {
                    items.Add(read(blocks[i], i == blocks.Count - 1));
                }
            }
            positions[(stream, entity)] = forward ? Math.Max(index, end) : first;
            return items;
        }

        private Dictionary<long, T[]> ReadChannelRange<T>(RecordingHeader header, Guid stream, InfoChannel channel, long from, long to)
        {
            var runs = new Dictionary<long, T[]>();
            long tick = Math.Max(1, channel.Tick);
            long runStart = 0;
            long runEnd = long.MinValue;
            var run = new List<int>();

            foreach (DataBlock block in header.GetBlocks(stream, channel.ID).Where(b => b.Kind == DataFileFormat.Analog && b.End > from && b.Time < to))
            {
                int[] samples;
                using (BinaryReader reader = OpenBlock(block))
                {
                    reader.ReadInt64();
                    samples = DataFileFormat.ReadSamples(reader);
                }

                long first = Math.Max(0, (from - block.Time + tick - 1) / tick);
                long end = Math.Min(samples.Length, (to - block.Time + tick - 1) / tick);
                if (end <= first)
                {
                    continue;
                }

                long start = block.Time + first * tick;
                if (run.Count > 0 && start != runEnd)
                {
                    runs[runStart] = DataFileFormat.Convert<T>(run.ToArray());
                    run.Clear();
                }
                if (run.Count == 0)
                {
                    runStart = start;
                }
                run.AddRange(samples.Skip((int)first).Take((int)(end - first)));
                runEnd = block.Time + end * tick;
            }

            if (run.Count > 0)
            {
                runs[runStart] = DataFileFormat.Convert<T>(run.ToArray());
            }
            return runs;
        }

        private DataChunk<T> ReadAnalog<T>(DataBlock block, int entity, bool last)
        {
            using (BinaryReader reader = OpenBlock(block))
            {
                long timeStamp = reader.ReadInt64();
                return new DataChunk<T>(entity, timeStamp, last, DataFileFormat.Convert<T>(DataFileFormat.ReadSamples(reader)));
            }
        }

        private DataSegment<T> ReadSegment<T>(DataBlock block, bool last)
        {
            using (BinaryReader reader = OpenBlock(block))
            {
                int segmentID = reader.ReadInt32();
                long timeStamp = reader.ReadInt64();
                int tag = reader.ReadInt32();
                int sources = reader.ReadInt32();
                var samples = new Dictionary<int, T[]>();
                for (int i = 0; i < sources; i++)
                {
                    int channel = reader.ReadInt32();
                    samples[channel] = DataFileFormat.Convert<T>(DataFileFormat.ReadSamples(reader));
                }
                return new DataSegment<T>(segmentID, timeStamp, last, samples, tag);
            }
        }

        private DataAverage<T> ReadAverage<T>(DataBlock block, bool last)
        {
            using (BinaryReader reader = OpenBlock(block))
            {
                int segmentID = reader.ReadInt32();
                long from = reader.ReadInt64();
                long to = reader.ReadInt64();
                int samples = reader.ReadInt32();
                int count = reader.ReadInt32();
                var mean = new int[count];
                var stdDev = new int[count];
                for (int i = 0; i < count; i++)
                {
                    mean[i] = reader.ReadInt32();
                }
                for (int i = 0; i < count; i++)
                {
                    stdDev[i] = reader.ReadInt32();
                }
                return new DataAverage<T>(segmentID, from, to, last, DataFileFormat.Convert<T>(mean), DataFileFormat.Convert<T>(stdDev), samples);
            }
        }

        private DataTimeStamp ReadTimeStamps(DataBlock block, bool last)
        {
            using (BinaryReader reader = OpenBlock(block))
            {
                int id = reader.ReadInt32();
                long from = reader.ReadInt64();
                long to = reader.ReadInt64();
                int count = reader.ReadInt32();
                var stamps = new TimeStamp[count];
                for (int i = 0; i < count; i++)
                {
                    long timeStamp = reader.ReadInt64();
                    stamps[i] = new TimeStamp(timeStamp, reader.ReadInt32());
                }
                return new DataTimeStamp(id, from, to, last, stamps);
            }
        }

        private DataEvent<T> ReadEvent<T>(DataBlock block)
        {
            using (BinaryReader reader = OpenBlock(block))
            {
                int eventID = reader.ReadInt32();
                long timeStamp = reader.ReadInt64();
                return new DataEvent<T>(eventID, timeStamp, DataFileFormat.Convert<T>(reader.ReadInt32()));
            }
        }

        #endregion
    }
}
