// Stand-in for the missing Branelor.RawDataFileIO library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.Streams;
using CaldaNor;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Writes a recording: the data file (base name + ".msrd", see DataFileFormat) while data comes
    /// in, and at FileClose the settings file (base name + ".msrs") with the stream settings and
    /// the recorder's data-file settings, times filled in. A recorder opens it with the settings of
    /// the streams it records (each with its InfoStream), hands over what its in-ports receive, per
    /// stream GUID, and closes it. Times are µs from the start of the recording.
    /// </summary>
    public class Writer
    {
        private const int RecordingID = 0;

        private readonly object sync = new object();
        private BinaryWriter writer;
        private string baseFileName;
        private StreamSettingsPersistent settings;
        private ExperimentSettingsInfo experiment;
        private Dictionary<Guid, InfoStreamBase> streams;
        private long firstDataTime;
        private long lastDataTime;

        /// <summary>
        /// Creates the data file and writes its header and the start of the recording.
        /// <paramref name="baseFileName"/> is the path without extension. A FileGuid or recorder start
        /// time left empty in the settings is set here.
        /// </summary>
        public ResultTuple FileOpen(string baseFileName, StreamSettingsPersistent settings, ExperimentSettingsInfo experiment)
        {
            lock (sync)
            {
                if (writer != null)
                {
                    return ResultTuple.CreateFailTuple("A file is already open");
                }

                try
                {
                    DataFileInfo fileInfo = settings.RecorderDataFileSettings;
                    if (fileInfo.FileGuid == Guid.Empty)
                    {
                        fileInfo.FileGuid = Guid.NewGuid();
                    }
                    if (fileInfo.DateTimeRecorderStart == DateTime.MinValue)
                    {
                        fileInfo.DateTimeRecorderStart = DateTime.Now;
                    }
                    fileInfo.AllInOneFile = true;

                    this.baseFileName = baseFileName;
                    this.settings = settings;
                    this.experiment = experiment ?? new ExperimentSettingsInfo();
                    streams = settings.AllSettings.Where(s => s.InfoStream != null).ToDictionary(s => s.StreamID.Guid, s => s.InfoStream);
                    firstDataTime = long.MaxValue;
                    lastDataTime = 0;

                    MeaLayout layout = StreamSettings.GetMeaLayout(settings.AllSettings);
                    var header = new FileHeader
                    {
                        Magic = DataFileFormat.Magic,
                        Guid = fileInfo.FileGuid,
                        Date = fileInfo.DateTimeRecorderStart,
                        ProgramName = Assembly.GetEntryAssembly()?.GetName().Name ?? string.Empty,
                        ProgramVersion = fileInfo.SoftwareVersion ?? string.Empty,
                        MeaLayout = layout?.MeaID ?? string.Empty,
                        MeaName = layout?.MeaName ?? string.Empty,
                        MeaSN = layout?.Header?.SerialNumber ?? string.Empty
                    };

                    string dataFile = settings.GetDataFileName(baseFileName, null, null);
                    writer = new BinaryWriter(new FileStream(dataFile, FileMode.Create, FileAccess.Write, FileShare.Read), Encoding.UTF8);
                    DataFileFormat.WriteHeader(writer, header);

                    var streamsElement = new XElement("Streams", streams.Values.Select(SettingsXml.InfoStreamToXml));
                    DataFileFormat.WriteRecord(writer, DataFileFormat.RecordingStart, w =>
                    {
                        w.Write(RecordingID);
                        w.Write(0L);
                        w.Write(streamsElement.ToString(SaveOptions.DisableFormatting));
                    });
                    return ResultTuple.CreateOkTuple();
                }
                catch (Exception e)
                {
                    writer?.Dispose();
                    writer = null;
                    return ResultTuple.CreateFailTuple(e.Message);
                }
            }
        }

        /// <summary>
        /// Writes the sample chunks of a packet, one block per channel. The packet's keys are the
        /// channel IDs of the stream's entities.
        /// </summary>
        public void WriteRawData(Guid stream, RawDataPacket<int> packet)
        {
            lock (sync)
            {
                var info = GetStream<InfoStreamAnalog>(stream);
                foreach (KeyValuePair<int, DataChunk<int>> channel in packet.Data)
                {
                    InfoChannel entity = info.Entities.GetItem(channel.Key) ?? throw new ArgumentException("Stream " + stream + " has no channel " + channel.Key);
                    DataChunk<int> chunk = channel.Value;
                    DataFileFormat.WriteRecord(writer, DataFileFormat.Analog, w =>
                    {
                        DataFileFormat.WriteDataPrefix(w, RecordingID, stream, entity.ID);
                        w.Write(chunk.TimeStamp);
                        DataFileFormat.WriteSamples(w, chunk.Data);
                    });
                    NoteData(chunk.TimeStamp, chunk.TimeStamp + chunk.Data.Length * entity.Tick);
                }
            }
        }

        /// <summary>
        /// Writes segments (cutouts or sweeps) per entity ID of a segment stream.
        /// </summary>
        public void WriteSegments(Guid stream, Dictionary<int, List<DataSegment<int>>> segments)
        {
            lock (sync)
            {
                var info = GetStream<InfoStreamSegment>(stream);
                foreach (KeyValuePair<int, List<DataSegment<int>>> entity in segments)
                {
                    CheckEntity(info, stream, entity.Key);
                    foreach (DataSegment<int> segment in entity.Value)
                    {
                        DataFileFormat.WriteRecord(writer, DataFileFormat.Segment, w =>
                        {
                            DataFileFormat.WriteDataPrefix(w, RecordingID, stream, entity.Key);
                            w.Write(segment.SegmentID);
                            w.Write(segment.TimeStamp);
                            w.Write(segment.Tag);
                            w.Write(segment.Segments.Count);
                            foreach (KeyValuePair<int, int[]> source in segment.Segments)
                            {
                                w.Write(source.Key);
                                DataFileFormat.WriteSamples(w, source.Value);
                            }
                        });
                        NoteData(segment.TimeStamp, segment.TimeStamp);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one average of an entity of a segment stream.
        /// </summary>
        public void WriteAverage(Guid stream, int entity, DataAverage<int> average)
        {
            lock (sync)
            {
                CheckEntity(GetStream<InfoStreamSegment>(stream), stream, entity);
                DataFileFormat.WriteRecord(writer, DataFileFormat.Average, w =>
                {
                    DataFileFormat.WriteDataPrefix(w, RecordingID, stream, entity);
                    w.Write(average.SegmentID);
                    w.Write(average.From);
                    w.Write(average.To);
                    w.Write(average.Samples);
                    int count = Math.Min(average.Mean.Length, average.StdDev.Length);
                    w.Write(count);
                    for (int i = 0; i < count; i++)
                    {
                        w.Write(average.Mean[i]);
                    }
                    for (int i = 0; i < count; i++)
                    {
                        w.Write(average.StdDev[i]);
                    }
                });
                NoteData(average.From, average.To);
            }
        }

        /// <summary>
        /// Writes timestamp blocks per entity ID of a timestamp stream.
        /// </summary>
        public void WriteTimeStamps(Guid stream, Dictionary<int, DataTimeStamp> timeStamps)
        {
            lock (sync)
            {
                var info = GetStream<InfoStreamTimeStamp>(stream);
                foreach (KeyValuePair<int, DataTimeStamp> entity in timeStamps)
                {
                    CheckEntity(info, stream, entity.Key);
                    DataTimeStamp block = entity.Value;
                    DataFileFormat.WriteRecord(writer, DataFileFormat.TimeStamps, w =>
                    {
                        DataFileFormat.WriteDataPrefix(w, RecordingID, stream, entity.Key);
                        w.Write(block.ID);
                        w.Write(block.From);
                        w.Write(block.To);
                        w.Write(block.TimeStamps.Length);
                        foreach (TimeStamp stamp in block.TimeStamps)
                        {
                            w.Write(stamp.Timestamp);
                            w.Write(stamp.Tag);
                        }
                    });
                    foreach (TimeStamp stamp in block.TimeStamps)
                    {
                        NoteData(stamp.Timestamp, stamp.Timestamp);
                    }
                }
            }
        }

        /// <summary>
        /// Writes events per entity ID of an event stream.
        /// </summary>
        public void WriteEvents(Guid stream, Dictionary<int, List<DataEvent<int>>> events)
        {
            lock (sync)
            {
                var info = GetStream<InfoStreamEvent>(stream);
                foreach (KeyValuePair<int, List<DataEvent<int>>> entity in events)
                {
                    CheckEntity(info, stream, entity.Key);
                    foreach (DataEvent<int> dataEvent in entity.Value)
                    {
                        DataFileFormat.WriteRecord(writer, DataFileFormat.Event, w =>
                        {
                            DataFileFormat.WriteDataPrefix(w, RecordingID, stream, entity.Key);
                            w.Write(dataEvent.EventID);
                            w.Write(dataEvent.TimeStamp);
                            w.Write(dataEvent.Duration);
                        });
                        NoteData(dataEvent.TimeStamp, dataEvent.TimeStamp + dataEvent.Duration);
                    }
                }
            }
        }

        /// <summary>
        /// Ends the recording, closes the data file and writes the settings file. The recorder stop
        /// time, the times of the first and last data and their offsets are set in the settings.
        /// </summary>
        public ResultTuple FileClose()
        {
            lock (sync)
            {
                if (writer == null)
                {
                    return ResultTuple.CreateFailTuple("No file is open");
                }

                try
                {
                    long first = firstDataTime == long.MaxValue ? 0 : firstDataTime;
                    DataFileFormat.WriteRecord(writer, DataFileFormat.RecordingEnd, w =>
                    {
                        w.Write(RecordingID);
                        w.Write(lastDataTime);
                    });
                    writer.Dispose();
                    writer = null;

                    DataFileInfo fileInfo = settings.RecorderDataFileSettings;
                    fileInfo.TimeOffsetFirstRecordedData = first;
                    fileInfo.TimeOffsetLastRecordedData = lastDataTime;
                    fileInfo.DateTimeFirstRecordedData = fileInfo.DateTimeRecorderStart.AddTicks(first * 10);
                    fileInfo.DateTimeLastRecordedData = fileInfo.DateTimeRecorderStart.AddTicks(lastDataTime * 10);
                    if (fileInfo.DateTimeRecorderStop < fileInfo.DateTimeLastRecordedData)
                    {
                        fileInfo.DateTimeRecorderStop = fileInfo.DateTimeLastRecordedData;
                    }

                    SettingsFileHandler.WriteSettingsFile(baseFileName + "." + SettingsFileHandler.SettingsExtension, settings, experiment);
                    return ResultTuple.CreateOkTuple();
                }
                catch (Exception e)
                {
                    writer?.Dispose();
                    writer = null;
                    return ResultTuple.CreateFailTuple(e.Message);
                }
            }
        }

        private T GetStream<T>(Guid stream) where T : InfoStreamBase
        {
            if (writer == null)
            {
                throw new InvalidOperationException("No file is open");
            }
            if (!streams.TryGetValue(stream, out InfoStreamBase info) || !(info is T typed))
            {
                throw new ArgumentException("The recording has no " + typeof(T).Name + " stream " + stream);
            }
            return typed;
        }

        private static void CheckEntity(InfoStreamBase info, Guid stream, int entity)
        {
            if (info.Entities.GetItem(entity) == null)
            {
                throw new ArgumentException("Stream " + stream + " has no entity " + entity);
            }
        }

        private void NoteData(long start, long end)
        {
            firstDataTime = Math.Min(firstDataTime, start);
            lastDataTime = Math.Max(lastDataTime, end);
        }
    }
}
