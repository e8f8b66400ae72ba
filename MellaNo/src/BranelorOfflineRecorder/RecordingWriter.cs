using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using CaldaNor;
using CommonInstruments.CommonRecorder;

namespace MellaNo.BranelorOfflineRecorder
{
    /// <summary>
    /// What the offline recorder does, without its window: it keeps the settings of the streams
    /// connected to the recorder, and while recording writes the data packets of those streams
    /// through the recording-file writer into a new recording (settings file and data file) in the
    /// recorder data folder, which the explorers open like any other recording. Times and samples
    /// are written as they arrive. It reports when recording starts and stops, and errors: a
    /// recording that cannot start, a packet that cannot be written, and too little free disk space
    /// (checked at the start and then at every DiskSpaceCheckInterval while writing). After a
    /// failed write or on low disk space the file is closed, so what was written stays readable.
    /// </summary>
    public class RecordingWriter
    {
        private const long BytesPerMegaByte = 1048576L;

        private readonly object sync = new object();
        private readonly Dictionary<Guid, StreamSettings> streams = new Dictionary<Guid, StreamSettings>();
        private Writer writer;
        private DataFileInfo fileInfo;
        private Dictionary<Guid, InfoStreamBase> recordedStreams;
        private DateTime lastDiskCheck;

        /// <summary>
        /// Folder the recordings are written to.
        /// </summary>
        public string RecorderDataPath { get; set; }

        /// <summary>
        /// Program version written into the recordings.
        /// </summary>
        public string SoftwareVersion { get; set; } = string.Empty;

        /// <summary>
        /// Free disk space below which the recorder does not start or stops recording (the shell
        /// stops the analysis at the same limit).
        /// </summary>
        public long MinimumFreeMegaBytes { get; set; } = 1024;

        public TimeSpan DiskSpaceCheckInterval { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Path and name without extension of the recording being written or written last.
        /// </summary>
        public string BaseFileName { get; private set; }

        public bool IsRecording
        {
            get
            {
                lock (sync)
                {
                    return writer != null;
                }
            }
        }

        public event Action<RecorderIsRecordingEventArgs> EvtRecorderIsRecording;

        public event Action<RecorderErrorEventArgs> EvtRecorderError;

        /// <summary>
        /// Adds a stream connected to the recorder or takes its changed settings. A recording
        /// already running keeps the settings it started with.
        /// </summary>
        public void SetStream(StreamSettings streamSettings)
        {
            lock (sync)
            {
                streams[streamSettings.StreamID.Guid] = streamSettings;
            }
        }

        public void RemoveStream(Guid stream)
        {
            lock (sync)
            {
                streams.Remove(stream);
            }
        }

        /// <summary>
        /// Opens a new recording of the streams that have stream information. Its name is the
        /// <paramref name="namePrefix"/> (the name of the recording the data come from, if any) and
        /// the start time, e.g. "rec01_2021-03-04T09-15-00", with "_2", "_3", ... when that name is
        /// taken. <paramref name="fileInfo"/> describes where the data come from (device, data
        /// source, re-recording history); the version and the times are filled in here. A failure
        /// is reported as recorder error too.
        /// </summary>
        public ResultTuple Start(string namePrefix, DataFileInfo fileInfo)
        {
            ResultTuple result;
            lock (sync)
            {
                if (writer != null)
                {
                    return ResultTuple.CreateOkTuple();
                }
                result = Open(namePrefix, fileInfo ?? new DataFileInfo());
            }

            if (result.IsOK())
            {
                EvtRecorderIsRecording?.Invoke(new RecorderIsRecordingEventArgs(true));
            }
            else
            {
                EvtRecorderError?.Invoke(new RecorderErrorEventArgs(result.Message));
            }
            return result;
        }

        /// <summary>
        /// Writes a data packet of a recorded stream; packets of other streams and packets while
        /// not recording are left out. Trigger timestamps are the event timestamps sent a second
        /// time (for triggered instruments), so only the event timestamps are written.
        /// </summary>
        public void Write(DataEventArgs args)
        {
            string error = null;
            bool stopped = false;
            lock (sync)
            {
                if (writer == null || args?.StreamID == null || !recordedStreams.TryGetValue(args.StreamID.Guid, out InfoStreamBase info))
                {
                    return;
                }

                try
                {
                    WritePacket(args.StreamID.Guid, info, args);
                    error = CheckDiskSpace(false);
                }
                catch (Exception e)
                {
                    error = "Writing " + args.StreamID.Name + " failed: " + e.Message;
                }

                if (error != null)
                {
                    ResultTuple closed = Close();
                    stopped = true;
                    if (!closed.IsOK())
                    {
                        error += Environment.NewLine + closed.Message;
                    }
                }
            }

            if (stopped)
            {
                EvtRecorderIsRecording?.Invoke(new RecorderIsRecordingEventArgs(false));
                EvtRecorderError?.Invoke(new RecorderErrorEventArgs(error));
            }
        }

        /// <summary>
        /// Ends the recording and writes its settings file; nothing happens when not recording.
        /// </summary>
        public ResultTuple Stop()
        {
            ResultTuple result;
            lock (sync)
            {
                if (writer == null)
                {
                    return ResultTuple.CreateOkTuple();
                }
                result = Close();
            }

            EvtRecorderIsRecording?.Invoke(new RecorderIsRecordingEventArgs(false));
            if (!result.IsOK())
            {
                EvtRecorderError?.Invoke(new RecorderErrorEventArgs(result.Message));
            }
            return result;
        }

        /// <summary>
        /// Path and name without extension for a new recording in <paramref name="folder"/>, see Start.
        /// </summary>
        public static string MakeBaseFileName(string folder, string namePrefix, DateTime time)
        {
            string name = time.ToString("yyyy-MM-ddTHH-mm-ss", CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(namePrefix))
            {
                name = namePrefix + "_" + name;
            }
            foreach (char invalid in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalid, '_');
            }

            string baseName = Path.Combine(folder, name);
            for (int n = 2; File.Exists(baseName + "." + SettingsFileHandler.SettingsExtension)
                || File.Exists(baseName + "." + StreamSettingsPersistent.SampledDataFileExtension); n++)
            {
                baseName = Path.Combine(folder, name + "_" + n);
            }
            return baseName;
        }

        private ResultTuple Open(string namePrefix, DataFileInfo info)
        {
            if (string.IsNullOrEmpty(RecorderDataPath))
            {
                return ResultTuple.CreateFailTuple("No folder for the recordings is set");
            }

            List<StreamSettings> recorded = streams.Values.Where(s => s.InfoStream != null).Select(s => s.Copy()).ToList();
            if (recorded.Count == 0)
            {
                return ResultTuple.CreateFailTuple("No data stream is connected to the recorder");
            }

            try
            {
                Directory.CreateDirectory(RecorderDataPath);
            }
            catch (Exception e)
            {
                return ResultTuple.CreateFailTuple("The folder " + RecorderDataPath + " cannot be made: " + e.Message);
            }

            string lowSpace = CheckDiskSpace(true);
            if (lowSpace != null)
            {
                return ResultTuple.CreateFailTuple(lowSpace);
            }

            DateTime now = DateTime.Now;
            info.FileGuid = Guid.NewGuid();
            info.SoftwareVersion = SoftwareVersion ?? string.Empty;
            info.DateTimeRecorderStart = now;
            info.DateTimeRecorderStop = DateTime.MinValue;
            info.AllInOneFile = true;
            if (info.DeviceID == null)
            {
                info.DeviceID = recorded.Select(s => s.DeviceID).FirstOrDefault(d => d != null);
            }

            string baseName = MakeBaseFileName(RecorderDataPath, namePrefix, now);
            var newWriter = new Writer();
            ResultTuple opened = newWriter.FileOpen(baseName, new StreamSettingsPersistent(recorded, info), new ExperimentSettingsInfo());
            if (!opened.IsOK())
            {
                return ResultTuple.CreateFailTuple("The recording " + baseName + " cannot be opened: " + opened.Message);
            }

            writer = newWriter;
            fileInfo = info;
            recordedStreams = recorded.ToDictionary(s => s.StreamID.Guid, s => s.InfoStream);
            BaseFileName = baseName;
            lastDiskCheck = now;
            return ResultTuple.CreateOkTuple();
        }

        private ResultTuple Close()
        {
            fileInfo.DateTimeRecorderStop = DateTime.Now;
            ResultTuple result = writer.FileClose();
            writer = null;
            recordedStreams = null;
            return result.IsOK() ? result : ResultTuple.CreateFailTuple("The recording " + BaseFileName + " was not closed properly: " + result.Message);
        }

        /// <summary>
        /// A message when the recorder folder has less free space than the minimum, else null. The
        /// space is read when <paramref name="now"/> is set or the check interval has passed; a
        /// drive whose free space cannot be read is not checked.
        /// </summary>
        private string CheckDiskSpace(bool now)
        {
            if (!now && DateTime.Now - lastDiskCheck < DiskSpaceCheckInterval)
            {
                return null;
            }
            lastDiskCheck = DateTime.Now;

            long freeBytes = DiskFreeSpace.GetAvailableFreeSpace(Path.GetFullPath(RecorderDataPath));
            if (freeBytes < 0 || freeBytes / BytesPerMegaByte >= MinimumFreeMegaBytes)
            {
                return null;
            }
            return string.Format(CultureInfo.InvariantCulture, "Low disk space: {0} MB free in {1}, the recorder needs {2} MB",
                freeBytes / BytesPerMegaByte, RecorderDataPath, MinimumFreeMegaBytes);
        }

        private void WritePacket(Guid stream, InfoStreamBase info, DataEventArgs args)
        {
            switch (args)
            {
                case DataPacketEventArgs packet:
                    writer.WriteRawData(stream, packet.DataPacket);
                    break;

                case DataSweepsEventArgs sweeps:
                    // The senders key the segments by the channel they were cut from.
                    var segments = new Dictionary<int, List<DataSegment<int>>>();
                    foreach (KeyValuePair<int, List<DataSegment<int>>> channel in sweeps.Segments)
                    {
                        int entity = GetSegmentEntity(info, channel.Key);
                        if (!segments.TryGetValue(entity, out List<DataSegment<int>> list))
                        {
                            segments[entity] = list = new List<DataSegment<int>>();
                        }
                        list.AddRange(channel.Value);
                    }
                    writer.WriteSegments(stream, segments);
                    break;

                case DataSegmentEventArgs segment:
                    int segmentEntity = segment.Segment.Segments.Count > 0
                        ? GetSegmentEntity(info, segment.Segment.Segments.Keys.First())
                        : GetEntity(info, segment.Segment.SegmentID);
                    writer.WriteSegments(stream, new Dictionary<int, List<DataSegment<int>>> { { segmentEntity, new List<DataSegment<int>> { segment.Segment } } });
                    break;

                case DataAverageEventArgs average:
                    writer.WriteAverage(stream, GetEntity(info, average.Average.SegmentID), average.Average);
                    break;

                case SpikeTimestampsEventArgs spikes:
                    // A block without timestamps (the explorers send one for a window past the end
                    // of their file) holds nothing to read back.
                    if (spikes.Timestamp.TimeStamps.Length > 0)
                    {
                        writer.WriteTimeStamps(stream, new Dictionary<int, DataTimeStamp> { { spikes.Timestamp.ID, spikes.Timestamp } });
                    }
                    break;

                case EventTimestampsEventArgs dataEvent:
                    writer.WriteEvents(stream, new Dictionary<int, List<DataEvent<int>>> { { GetEntity(info, dataEvent.Event.EventID), new List<DataEvent<int>> { dataEvent.Event } } });
                    break;

                case DictionaryEventTimestampsEventArgs events:
                    writer.WriteEvents(stream, events.Events);
                    break;
            }
        }

        /// <summary>
        /// The entity of a segment stream that was cut from the channel; else the entity with that
        /// ID.
        /// </summary>
        private static int GetSegmentEntity(InfoStreamBase info, int channel)
        {
            if (info is InfoStreamSegment segments)
            {
                InfoSegment entity = segments.Entities.FirstOrDefault(e => e.SourceChannels.ContainsKey(channel));
                if (entity != null)
                {
                    return entity.ID;
                }
            }
            return channel;
        }

        /// <summary>
        /// The entity with the ID, else the only entity of the stream, else the ID as it is (the
        /// writer then refuses it).
        /// </summary>
        private static int GetEntity(InfoStreamBase info, int id)
        {
            if (info.Entities.GetItem(id) != null || info.Entities.Count != 1)
            {
                return id;
            }
            return info.Entities.First().ID;
        }
    }
}
