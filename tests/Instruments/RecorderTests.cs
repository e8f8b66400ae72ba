/*
 * Tests drive RecordingWriter through NewRecorder. It points the writer at a temp folder for each
 * test instance and collects its IsRecording and error events into two lists, which each test then
 * checks. A test calls Start, sends port event args through Write, then either calls Stop or lets
 * a failure end the recording. It reads the results back with Reader, SettingsFileHandler or the
 * exploration caches. xUnit creates a new instance per test and Dispose deletes the folder, so no
 * test sees another's files.
 */
using System;
using System.Collections.Generic;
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
using ExplorerPlugins.Common.ExplorationCache;
using MellaNo.BranelorOfflineRecorder;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The offline recorder's writing (RecordingWriter): packets as its in-ports receive them are
    /// written into a recording that the explorers' reading path reads back.
    /// </summary>
    public class RecorderTests : IDisposable
    {
        /// <summary>
        /// Only the path is set here; the folder is created on disk either by the recorder or by a
        /// test.
        /// </summary>
        private readonly string folder;
        /// <summary>
        /// IsRecording values in the order the recorder raised them. A full recording gives true
        /// then false, and a refused start gives none.
        /// </summary>
        private readonly List<bool> recordingStates = new List<bool>();
        /// <summary>
        /// Messages from EvtRecorderError. Every successful test expects this list to stay empty.
        /// </summary>
        private readonly List<string> errors = new List<string>();

        public RecorderTests()
        {
            folder = Path.Combine(Path.GetTempPath(), "recorder_" + Path.GetRandomFileName());
        }

        public void Dispose()
        {
            // Directory.Delete throws on a missing directory, so this check keeps Dispose from
            // failing when nothing was ever created.
            if (Directory.Exists(folder))
            {
                // Recursive, so the recording files inside the folder go with it.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RawDataAndEventsAreRecordedWithTheirSamplesTimesAndOrigin()
        {
            StreamSettings electrodes = ElectrodeStream();
            StreamSettings trigger = EventStream();
            RecordingWriter recorder = NewRecorder(electrodes, trigger);
            // The explorer start and stop times equal the span the two packets cover. This entry
            // must come back as the only ReRecordingInfo in the settings.
            var history = new ReRecordingInfo { ExplorerName = "RawDataExplorer", OriginalFileName = "rec01", ExplorerStartTime = 1000000, ExplorerStopTime = 1040000 };

            // The name passed here becomes the prefix of BaseFileName. The DataFileInfo supplies
            // the DataSource that is checked after reading back.
            ResultTuple started = recorder.Start("rec01", new DataFileInfo { DataSource = "Raw Data Explorer", ReRecordingInfos = { history } });
            Assert.True(started.IsOK(), started.Message);
            // Two packets of 20000 µs each, starting at 1000000 and 1020000. The recorded data
            // therefore spans 1000000 to 1040000, which are the first and last offsets checked
            // below.
            for (int packet = 0; packet < 2; packet++)
            {
                long from = 1000000 + packet * 20000L;
                recorder.Write(new DataPacketEventArgs(electrodes.StreamID, Packet(from, 11, 12)));
            }
            // The explorers send each event twice, as event and as trigger timestamp.
            var stimulus = new DataEvent<int>(2, 1010000, 500);
            // The same event, ID 2 at 1010000 µs lasting 500, is sent both ways. Reading back must
            // still find exactly one event.
            recorder.Write(new EventTimestampsEventArgs(trigger.StreamID, stimulus));
            recorder.Write(new TriggerTimestampsEventArgs(trigger.StreamID, stimulus));
            // The electrode stream's stop packet is sent before Stop is called on the recorder.
            recorder.Write(new StopPacketEventsArgs(electrodes.StreamID));
            Assert.True(recorder.Stop().IsOK());

            // One true from Start and one false from Stop, and nothing else.
            Assert.Equal(new[] { true, false }, recordingStates);
            Assert.Empty(errors);
            // BaseFileName is a full path. The file name alone starts with the recording name and
            // an underscore, and the name test below shows the time that follows.
            Assert.StartsWith("rec01_", Path.GetFileName(recorder.BaseFileName));

            // As an explorer opens it: the settings file, then the data file.
            ResultTuple opened = new SettingsFileHandler(folder, string.Empty).OpenSettingsFile(Path.GetFileName(recorder.BaseFileName), out StreamSettingsPersistent settings, true, out _);
            Assert.True(opened.IsOK(), opened.Message);
            DataFileInfo fileInfo = settings.RecorderDataFileSettings;
            // This value is the SoftwareVersion set in NewRecorder, which shows the recorder
            // copies it into the file info.
            Assert.Equal("2.1.0", fileInfo.SoftwareVersion);
            Assert.Equal("Raw Data Explorer", fileInfo.DataSource);
            Assert.Equal((1000000L, 1040000L), (fileInfo.TimeOffsetFirstRecordedData, fileInfo.TimeOffsetLastRecordedData));
            Assert.Equal("rec01", Assert.Single(fileInfo.ReRecordingInfos).OriginalFileName);
            // The analog info stream stored for the electrode stream must still list channel IDs
            // 11 and 12.
            Assert.Equal(new[] { 11, 12 }, ((InfoStreamAnalog)settings.GetSampledDataStreamSettings(electrodes.StreamID).InfoStream).Entities.GetIDs());

            var reader = new Reader();
            // Here the data file name comes from the settings; the other tests build it by hand as
            // BaseFileName plus ".msrd".
            reader.FileOpen(settings.GetDataFileName(recorder.BaseFileName, null, null));
            // The result maps each channel to its blocks, keyed by block start time. The query
            // covers the whole recorded span.
            Dictionary<int, Dictionary<long, int[]>> samples = reader.GetChannelData<int>(0, electrodes.StreamID.Guid, new[] { 11, 12 }, 1000000, 1040000);
            // Both packets come back as one block keyed at 1000000, with 400 samples: 12000 to
            // 12199 twice. Samples encode channel and position, so this proves the order and the
            // channel.
            Assert.Equal(Samples(12).Concat(Samples(12)), samples[12][1000000]);
            // Channel 11's block starts with 11000, 11001, 11002, so its samples were not mixed
            // with channel 12's.
            Assert.Equal(Samples(11).Take(3), samples[11][1000000].Take(3));
            // Entity 2 has exactly one event, although the event was written both as event and as
            // trigger timestamp.
            DataEvent<int> read = Assert.Single(reader.GetEvents<int>(0, trigger.StreamID.Guid, 2));
            Assert.Equal((2, 1010000L, 500), (read.EventID, read.TimeStamp, read.Duration));
            // Entity 1 exists in the event stream but never fired, so it reads back empty.
            Assert.Empty(reader.GetEvents<int>(0, trigger.StreamID.Guid, 1));
            reader.FileClose();
        }

        [Fact]
        public void SpikeTimestampsAndCutoutsKeyedByChannelAreReadBackThroughTheExplorationCaches()
        {
            (StreamSettings timestamps, StreamSettings cutouts) = SpikeStreams();
            RecordingWriter recorder = NewRecorder(timestamps, cutouts);

            // A null recording name and null file info are both accepted by Start.
            Assert.True(recorder.Start(null, null).IsOK());
            // Timestamp blocks carry the entity; an explorer's block past the end of its file is empty.
            recorder.Write(new SpikeTimestampsEventArgs(timestamps.StreamID, new DataTimeStamp(1, 0, 500000, false, new[] { new TimeStamp(100000, 0), new TimeStamp(250000, 0) })));
            recorder.Write(new SpikeTimestampsEventArgs(timestamps.StreamID, new DataTimeStamp(2, 0, 500000, false, new[] { new TimeStamp(50000, 0) })));
            // A block with long.MinValue bounds, the flag set and no timestamps. It must add
            // nothing and raise no error, since entity 1 still reads back exactly two spikes.
            recorder.Write(new SpikeTimestampsEventArgs(timestamps.StreamID, new DataTimeStamp(1, long.MinValue, long.MinValue, true, new TimeStamp[0])));
            // Cutouts come keyed by the channel they were cut from (11 and 12: entities 1 and 2).
            recorder.Write(new DataSweepsEventArgs(cutouts.StreamID, 0, 500000, new Dictionary<int, List<DataSegment<int>>>
            {
                { 11, new List<DataSegment<int>> { Cutout(1, 100000, 11), Cutout(1, 250000, 11) } },
                { 12, new List<DataSegment<int>> { Cutout(2, 50000, 12) } }
            }));
            Assert.True(recorder.Stop().IsOK());
            Assert.Empty(errors);

            // Data goes to BaseFileName plus ".msrd"; the settings go to ".msrs", as the failure
            // tests check.
            string dataFile = recorder.BaseFileName + ".msrd";
            var reader = new Reader();
            reader.FileOpen(dataFile);
            // The cache is queried by channel IDs 11 and 12, not by entity IDs 1 and 2. The spikes
            // written for entity 1 come back under channel 11 through the SourceChannels set in
            // SpikeStreams.
            var timestampCache = new TimestampExplorationCache(reader, dataFile, timestamps.StreamID.Guid);
            Dictionary<int, TimeStamp[]> spikes = timestampCache.GetTimestamps(new[] { 11, 12 }, 0, 500000);
            Assert.Equal(new long[] { 100000, 250000 }, spikes[11].Select(t => t.Timestamp));
            Assert.Equal(new long[] { 50000 }, spikes[12].Select(t => t.Timestamp));

            var segmentCache = new SegmentExplorationCache<int>(reader, dataFile, cutouts.StreamID.Guid);
            Dictionary<int, List<DataSegment<int>>> window = segmentCache.GetSegments(new[] { 11, 12 }, 0, 500000);
            Assert.Equal(new long[] { 100000, 250000 }, window[11].Select(s => s.TimeStamp));
            // The second cutout of channel 11 (at 250000) keeps its samples 11, 12, 13, 14 under
            // key 11.
            Assert.Equal(new[] { 11, 12, 13, 14 }, window[11][1].Segments[11]);
            Assert.Equal(new long[] { 50000 }, window[12].Select(s => s.TimeStamp));
            reader.FileClose();
        }

        [Fact]
        public void AFailedWriteStopsTheRecordingReportsItAndKeepsWhatWasWritten()
        {
            StreamSettings electrodes = ElectrodeStream();
            RecordingWriter recorder = NewRecorder(electrodes);
            // Null file info is enough to start a recording.
            Assert.True(recorder.Start("rec02", null).IsOK());

            // A valid packet, which is written before the failure.
            recorder.Write(new DataPacketEventArgs(electrodes.StreamID, Packet(0, 11, 12)));
            // Channel 99 is not in the stream.
            recorder.Write(new DataPacketEventArgs(electrodes.StreamID, Packet(20000, 11, 99)));
            // This packet is valid but comes after the failed write has ended the recording.
            recorder.Write(new DataPacketEventArgs(electrodes.StreamID, Packet(40000, 11, 12)));

            // Nothing calls Stop here: the failed write itself must end the recording.
            Assert.False(recorder.IsRecording);
            Assert.Equal(new[] { true, false }, recordingStates);
            // Exactly one error is raised, and its message names the unknown channel.
            Assert.Contains("99", Assert.Single(errors));
            var reader = new Reader();
            reader.FileOpen(recorder.BaseFileName + ".msrd");
            // Only the block at 0 exists for channel 12. Channel 12's part of the failing packet
            // is not stored, and neither is the later packet.
            Assert.Equal(new long[] { 0 }, reader.GetChannelData<int>(0, electrodes.StreamID.Guid, new[] { 12 }, 0, 100000)[12].Keys);
            reader.FileClose();
            // The settings file is still written although Stop was never called.
            Assert.True(File.Exists(recorder.BaseFileName + ".msrs"));
        }

        [Fact]
        public void TooLittleFreeDiskSpaceKeepsTheRecorderFromStartingAndStopsARunningRecording()
        {
            StreamSettings electrodes = ElectrodeStream();
            RecordingWriter recorder = NewRecorder(electrodes);
            // A free-space minimum that no disk can meet, so Start must refuse.
            recorder.MinimumFreeMegaBytes = long.MaxValue / 1048576;

            // A refused start raises one "Low disk space" error, no recording-state event, and
            // leaves no file in the folder.
            Assert.False(recorder.Start("rec03", null).IsOK());
            Assert.StartsWith("Low disk space", Assert.Single(errors));
            Assert.Empty(recordingStates);
            Assert.Empty(Directory.GetFiles(folder));

            // Zero turns the space requirement off again so the second Start succeeds.
            recorder.MinimumFreeMegaBytes = 0;
            Assert.True(recorder.Start("rec03", null).IsOK());
            recorder.Write(new DataPacketEventArgs(electrodes.StreamID, Packet(0, 11, 12)));
            // Raising the minimum while recording only matters once the recorder checks again.
            recorder.MinimumFreeMegaBytes = long.MaxValue / 1048576;
            // A zero interval makes the next Write check disk space at once instead of waiting.
            recorder.DiskSpaceCheckInterval = TimeSpan.Zero;
            // This write hits the low-space check and must stop the running recording.
            recorder.Write(new DataPacketEventArgs(electrodes.StreamID, Packet(20000, 11, 12)));

            Assert.False(recorder.IsRecording);
            // One error from the refused start and one from the stop during recording.
            Assert.Equal(2, errors.Count);
            // Only the second, successful start produced recording-state events.
            Assert.Equal(new[] { true, false }, recordingStates);
            // The stopped recording still leaves its settings file behind.
            Assert.True(File.Exists(recorder.BaseFileName + ".msrs"));
        }

        [Fact]
        public void ANewRecordingNeverTakesTheNameOfAnExistingOne()
        {
            // A fixed time makes the expected file name predictable.
            var time = new DateTime(2021, 3, 4, 9, 15, 0);
            Directory.CreateDirectory(folder);
            // The slash in "rec/01" becomes an underscore, and the time follows after an
            // underscore with dashes in place of colons.
            string first = RecordingWriter.MakeBaseFileName(folder, "rec/01", time);
            Assert.Equal(Path.Combine(folder, "rec_01_2021-03-04T09-15-00"), first);

            // An existing data file alone marks the first name as taken.
            File.WriteAllText(first + ".msrd", string.Empty);
            string second = RecordingWriter.MakeBaseFileName(folder, "rec/01", time);
            // A settings file marks the second name as taken too, so either extension blocks a
            // name.
            File.WriteAllText(second + ".msrs", string.Empty);
            Assert.Equal(first + "_2", second);
            // Numbering goes on counting up: "_3" once both the plain name and "_2" are taken.
            Assert.Equal(first + "_3", RecordingWriter.MakeBaseFileName(folder, "rec/01", time));
        }

        private RecordingWriter NewRecorder(params StreamSettings[] streams)
        {
            // MinimumFreeMegaBytes of 0 keeps the disk check from refusing; the disk space test
            // raises it itself. The version here is the one read back from the settings.
            var recorder = new RecordingWriter { RecorderDataPath = folder, SoftwareVersion = "2.1.0", MinimumFreeMegaBytes = 0 };
            // Handlers only append to the lists, so each test checks order and count afterwards.
            recorder.EvtRecorderIsRecording += e => recordingStates.Add(e.IsRecording);
            recorder.EvtRecorderError += e => errors.Add(e.Message);
            foreach (StreamSettings stream in streams)
            {
                // The recorder gets copies, while the test keeps the originals to address writes
                // and reads by StreamID.
                recorder.SetStream(stream.Copy());
            }
            return recorder;
        }

        private static int[] Samples(int channel)
        {
            // 200 values per channel, each channel*1000 plus its index. For example, channel 12
            // gives 12000 to 12199, so a read-back value shows both its channel and its position.
            return Enumerable.Range(0, 200).Select(s => channel * 1000 + s).ToArray();
        }

        /// <summary>
        /// 20 ms of two channels at 10 kHz.
        /// </summary>
        private static RawDataPacket<int> Packet(long from, int first, int second)
        {
            // Chunks are keyed by channel ID, and both start at the packet start time.
            var chunks = new Dictionary<int, DataChunk<int>>
            {
                { first, new DataChunk<int>(first, from, false, Samples(first)) },
                { second, new DataChunk<int>(second, from, false, Samples(second)) }
            };
            // 200 samples at the electrode tick of 100 µs span 20000 µs, which is the end time
            // given here.
            return new RawDataPacket<int>(from, from + 20000, chunks);
        }

        private static DataSegment<int> Cutout(int entity, long time, int channel)
        {
            // One channel holding four samples; the spike test reads them back as 11, 12, 13, 14.
            return new DataSegment<int>(entity, time, false, new Dictionary<int, int[]> { { channel, new[] { 11, 12, 13, 14 } } });
        }

        private static StreamSettings ElectrodeStream()
        {
            // Tick 100 µs on both channels matches the 200 samples per 20000 µs packet.
            var electrodes = new SampledDataStreamSettings(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Electrode Raw Data");
            var info = new InfoStreamAnalog { Stream = electrodes.StreamID.Guid, Label = "Electrode Raw Data", DataSubType = enAnalogSubType.Signal };
            info.Entities.Add(new InfoChannel { ID = 11, Label = "E11", Tick = 100, ConversionFactor = 59605 });
            info.Entities.Add(new InfoChannel { ID = 12, Label = "E12", Tick = 100, ConversionFactor = 59605 });
            electrodes.InfoStream = info;
            // Both channels are marked selected in the channel state map.
            electrodes.ChannelStateMap = new ChannelStateMap(new[] { 11, 12 }, ChannelStateMap.EnChannelState.Selected);
            return electrodes;
        }

        private static StreamSettings EventStream()
        {
            // The event stream has entities 1 and 2; only entity 2 is written in the first test.
            var trigger = new StreamSettings(EnStreamType.Events, EnStreamSpecificType.EventData, "Event Data", false);
            var info = new InfoStreamEvent { Stream = trigger.StreamID.Guid, Label = "Digital Events", DataSubType = enEventSubType.Custom };
            info.Entities.Add(new InfoEvent { ID = 1, Label = "Bit 0" });
            info.Entities.Add(new InfoEvent { ID = 2, Label = "Bit 1" });
            trigger.InfoStream = info;
            return trigger;
        }

        /// <summary>
        /// A spike detector's streams for electrodes 11 and 12 (entities 1 and 2).
        /// </summary>
        private static (StreamSettings, StreamSettings) SpikeStreams()
        {
            var timestamps = new StreamSettings(EnStreamType.Timestamp, EnStreamSpecificType.RelativeSpikes, "Spike Timestamps", false);
            var timestampInfo = new InfoStreamTimeStamp { Stream = timestamps.StreamID.Guid, Label = "Spike Timestamps", DataSubType = enTimeStampSubType.Spike };
            var cutouts = new SampledDataStreamSettings(EnStreamType.Cutout, EnStreamSpecificType.ExtractedCutout, "Spike Cutouts");
            var cutoutInfo = new InfoStreamSegment { Stream = cutouts.StreamID.Guid, Label = "Spike Cutouts", DataSubType = enSegmentSubType.Spike };
            for (int i = 0; i < 2; i++)
            {
                // Tick 40 µs; the channel exists only as a source of the two entities.
                var channel = new InfoChannel { ID = 11 + i, Label = "E" + (11 + i), Tick = 40 };
                // Timestamp entity i+1 is sourced from channel 11+i. This is the mapping that lets
                // the caches answer queries by channel.
                timestampInfo.Entities.Add(new InfoTimeStamp { ID = i + 1, Label = channel.Label, SourceChannels = { { channel.ID, channel } } });
                // Cutout entities use the same channel mapping, with pre and post intervals of
                // 1000 and 2000.
                cutoutInfo.Entities.Add(new InfoSegment { ID = i + 1, Label = channel.Label, PreInterval = 1000, PostInterval = 2000, SourceChannels = { { channel.ID, channel } } });
            }
            timestamps.InfoStream = timestampInfo;
            cutouts.InfoStream = cutoutInfo;
            return (timestamps, cutouts);
        }
    }
}
