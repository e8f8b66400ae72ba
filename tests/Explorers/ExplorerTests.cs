/*
 * Builds a small one-second recording with the file writer, holding a spike timestamp stream and a
 * cutout stream, and reads it back to check three things. The first is the spike export in its
 * single-column and grouped layouts. The second is the timestamp and segment exploration caches
 * answering time-window queries. The third is the video sync mapper converting between microsecond
 * times and time codes. WriteRecording must run before any use of timestampSettings or
 * cutoutSettings, because it assigns both fields and the tests then address streams through their
 * StreamID guids. Each instance gets its own temporary folder, created in the constructor and
 * removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Ports.PortTypes;
using BranelorSDK.Core.Streams;
using CaldaNor;
using ExplorerPlugins.Common.ExplorationCache;
using ExplorerPlugins.Common.VideoSyncToTimeMapper;
using ExplorerPlugins.EvraNo.Export;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The spike explorer's timestamp export and exploration caches on a recording the recording-file
    /// writer makes, and the video sync mapping of the explorers.
    /// </summary>
    public class ExplorerTests : IDisposable
    {
        /// <summary>
        /// Fixed header lines the export writes ahead of its column line; the expected strings use
        /// "\n" so they match the writer's NewLine.
        /// </summary>
        private const string Header = "#Multi Channel Analyzer Event Export\n#Version: 1\n#Time Unit: µs\n";

        /// <summary>
        /// Random temporary folder; xUnit creates a fresh instance for every test, so each test
        /// writes its recordings to its own folder.
        /// </summary>
        private readonly string folder;
        /// <summary>
        /// Both settings fields stay null until WriteRecording assigns them, and the tests read
        /// their StreamID guids after writing.
        /// </summary>
        private StreamSettings timestampSettings;
        private SampledDataStreamSettings cutoutSettings;

        public ExplorerTests()
        {
            folder = Path.Combine(Path.GetTempPath(), "explorer_" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Recursive delete removes the recording files written into the folder as well.
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task SingleColumnExportMergesSpikeTimestampsAndEventStartsAndStopsInTimeOrder()
        {
            string dataFile = WriteRecording("rec01");
            var reader = new Reader();
            reader.FileOpen(dataFile);
            // The job queue is built over the open reader, so below it is disposed before the
            // reader closes.
            var jobQueue = new FileReaderJobQueue(new TimestampFileReader(reader));
            // Single column with start/stop rows gives one Timestamp/Event Name column, with each
            // event range split into a Start row and a Stop row.
            var settings = new ExportSettings(enExportColumnLayout.SingleColumn, enExportEventDuration.StartStop);

            // As SpikeExplorer.ExportAsync collects them: the event displays first, then the spike stream.
            List<ITimestampProvider> providers = ExportHandler.GetTimeStampProvidersgForEventDisplays(new[]
            {
                new EventDisplay("Stim", false, new TimeRange(200000, 300000), new TimeRange(700000, 750000)),
                new EventDisplay("Hidden", true, new TimeRange(10, 20))
            }, settings);
            // Adds one provider per spike source; only electrodes 11 and 12 have spikes, so no
            // rows for E13 or E14 appear.
            providers.AddRange(ExportHandler.GetTimeStampProvidersForSpikeStreams(jobQueue, new StreamSettingsWrapper(timestampSettings)));
            // The "\n" newline and the Replace on the result keep the comparison independent of
            // the platform's line ending.
            var text = new StringWriter { NewLine = "\n" };
            ResultTuple result = await ExportHandler.ExportFiles(text, settings, providers);
            jobQueue.Dispose();
            reader.FileClose();

            Assert.True(result.IsOK(), result.Message);
            // Rows from all providers are merged by time: 50000 (E12), 100000 (E11), 200000 (Stim
            // Start), and so on up to 900000 (E11). The hidden display's range 10–20 produces no
            // rows at all.
            Assert.Equal(Header + "Timestamp\tEvent Name\n" +
                         "50000\tSpike El. E12\n" +
                         "100000\tSpike El. E11\n" +
                         "200000\tStim Start\n" +
                         "250000\tSpike El. E11\n" +
                         "300000\tStim Stop\n" +
                         "600000\tSpike El. E12\n" +
                         "700000\tStim Start\n" +
                         "750000\tStim Stop\n" +
                         "900000\tSpike El. E11\n", text.ToString().Replace("\r\n", "\n"));
        }

        [Fact]
        public async Task GroupedExportWritesOneColumnPerSourceWithDurationsAndCutoutTimes()
        {
            string dataFile = WriteRecording("rec02");
            var reader = new Reader();
            reader.FileOpen(dataFile);
            var jobQueue = new FileReaderJobQueue(new TimestampFileReader(reader));
            // Grouped layout with durations gives one column per source, and an extra duration
            // column for events.
            var settings = new ExportSettings(enExportColumnLayout.GroupedByEvent, enExportEventDuration.Duration);

            // A recording without a timestamp stream exports the times of its cutouts.
            List<ITimestampProvider> providers = ExportHandler.GetTimeStampProvidersgForEventDisplays(new[]
            {
                new EventDisplay("Stim", false, new TimeRange(700000, 750000), new TimeRange(200000, 300000)),
                new EventDisplay("Light", false, new TimeRange(400000, 400000))
            }, settings);
            // The waveform providers take their times from the cutout stream, which holds the same
            // spike times as the timestamp stream.
            providers.AddRange(ExportHandler.GetTimeStampProvidersForWaveformStreams(jobQueue, new StreamSettingsWrapper(cutoutSettings)));
            var text = new StringWriter { NewLine = "\n" };
            ResultTuple result = await ExportHandler.ExportFiles(text, settings, providers);
            jobQueue.Dispose();
            reader.FileClose();

            Assert.True(result.IsOK(), result.Message);
            // Stim's ranges were passed out of order but come out as 200000 then 700000, with
            // durations 300000−200000=100000 and 750000−700000=50000. Light's zero-length range
            // gets no duration column. Shorter columns leave empty cells, so the last row carries
            // only E11's 900000.
            Assert.Equal(Header + "Light\tStim\tStim Duration\tSpike El. E11\tSpike El. E12\n" +
                         "400000\t200000\t100000\t100000\t50000\n" +
                         "\t700000\t50000\t250000\t600000\n" +
                         "\t\t\t900000\t\n", text.ToString().Replace("\r\n", "\n"));
        }

        [Fact]
        public void TimestampCacheReturnsTheTimestampsOfTheAskedWindow()
        {
            var reader = new Reader();
            string dataFile = WriteRecording("rec03");
            reader.FileOpen(dataFile);
            // The cache reads the timestamp stream of the written file through the open reader,
            // chosen by the stream's guid.
            var cache = new TimestampExplorationCache(reader, dataFile, timestampSettings.StreamID.Guid);

            // In the window 90000–600000, E11 keeps 100000 and 250000 but drops 900000. E12 drops
            // 50000 and keeps 600000, so the upper bound counts as inside.
            Dictionary<int, TimeStamp[]> window = cache.GetTimestamps(new[] { 11, 12 }, 90000, 600000);
            Assert.Equal(new long[] { 100000, 250000 }, window[11].Select(t => t.Timestamp));
            Assert.Equal(new long[] { 600000 }, window[12].Select(t => t.Timestamp));
            // WriteRecording gives channel 11+i the entity i+1, so channel 12 maps to entity 2.
            Assert.Equal(2, cache.MapChannelIdToEntityId(12));

            // Another window replaces the cached one; a channel without data gives an empty array.
            window = cache.GetTimestamps(new[] { 11, 13 }, 0, 200000);
            Assert.Equal(new long[] { 100000 }, window[11].Select(t => t.Timestamp));
            Assert.Empty(window[13]);
            // From and To now report the second window, 0–200000.
            Assert.Equal((0L, 200000L), (cache.From, cache.To));

            // A channel the stream has no entity for.
            Assert.Throws<ChannelNotFoundException>(() => cache.GetTimestamps(new[] { 11, 99 }, 0, 200000));
            // Asking for a channel without an entity throws, while the mapping lookup for the same
            // channel returns null instead.
            Assert.Null(cache.MapChannelIdToEntityId(99));
            reader.FileClose();
        }

        [Fact]
        public void SegmentCacheReturnsTheCutoutsOfTheAskedWindowAndServesAsTimestampCache()
        {
            var reader = new Reader();
            string dataFile = WriteRecording("rec04");
            reader.FileOpen(dataFile);
            // The segment cache reads the cutout stream, with int sample values.
            var cache = new SegmentExplorationCache<int>(reader, dataFile, cutoutSettings.StreamID.Guid);

            Dictionary<int, List<DataSegment<int>>> window = cache.GetSegments(new[] { 11, 12 }, 200000, 700000);
            // In the window 200000–700000, only E11's 250000 falls inside; 100000 and 900000 are
            // outside.
            Assert.Equal(new long[] { 250000 }, window[11].Select(s => s.TimeStamp));
            // Each cutout carries the samples written for its source channel, 11 to 14.
            Assert.Equal(new[] { 11, 12, 13, 14 }, window[11][0].Segments[11]);
            Assert.Equal(new long[] { 600000 }, window[12].Select(s => s.TimeStamp));

            // Without a timestamp stream the spike explorer takes the cutout cache as timestamp cache.
            var timestamps = (ITimestampExplorationCache)cache;
            // Through the timestamp interface, the window 0–1000000 yields all three of E11's
            // cutout times.
            Assert.Equal(new long[] { 100000, 250000, 900000 }, timestamps.GetTimestamps(new[] { 11 }, 0, 1000000)[11].Select(t => t.Timestamp));
            reader.FileClose();
        }

        [Fact]
        public void VideoSyncMapperMapsTimestampsToTimeCodesAndBack()
        {
            // The four sync pulses are 400 µs apart, and the duration equals the last pulse.
            var mapper = new VideoSyncToTimeMapper { ExperimentDuration = 2200 };
            mapper.SetSyncSignal(new long[] { 1000, 1400, 1800, 2200 });

            // Two time codes per sync interval: near a sync pulse 2n+1, in the middle of its interval 2n+2.
            Assert.Equal(-1, mapper.GetNearestTCForTimeStampInMicroSec(-5));
            // 500 lies before the first pulse, index 0, giving 2·0+1=1. 1400 is pulse index 1,
            // giving 3. 1600 is the middle of 1400–1800, giving 4. 1750 is near pulse 1800 (index
            // 2), giving 5. 2250 is near pulse 2200 (index 3), giving 7. 2400 is 200 µs past the
            // last pulse, giving 8.
            Assert.Equal(1, mapper.GetNearestTCForTimeStampInMicroSec(500));
            Assert.Equal(3, mapper.GetNearestTCForTimeStampInMicroSec(1400));
            Assert.Equal(4, mapper.GetNearestTCForTimeStampInMicroSec(1600));
            Assert.Equal(5, mapper.GetNearestTCForTimeStampInMicroSec(1750));
            Assert.Equal(7, mapper.GetNearestTCForTimeStampInMicroSec(2250));
            Assert.Equal(8, mapper.GetNearestTCForTimeStampInMicroSec(2400));

            // Odd time codes map back to their pulse: 1 to 1000 and 5 to 1800 (index 2). A code
            // beyond the pulses, such as 40, gives 2200, and a negative code gives 0.
            Assert.Equal(1000, mapper.GetTimeStampForTCinMicroSecs(1));
            Assert.Equal(1800, mapper.GetTimeStampForTCinMicroSecs(5));
            Assert.Equal(2200, mapper.GetTimeStampForTCinMicroSecs(40));
            Assert.Equal(0, mapper.GetTimeStampForTCinMicroSecs(-3));
            Assert.Equal(2200, mapper.LastSyncTimeStamp);
        }

        [Fact]
        public void VideoSyncMapperCopesWithAnUnknownDurationAndAMissingSignal()
        {
            var mapper = new VideoSyncToTimeMapper();
            mapper.SetSyncSignal(new long[] { 1000, 1400, 1800, 2200 });

            // Without a set duration the property reads -1, and mapping still works: 1850 is
            // nearest pulse 1800, giving 5.
            Assert.Equal(-1, mapper.ExperimentDuration);
            Assert.Equal(5, mapper.GetNearestTCForTimeStampInMicroSec(1850));
            // A mapper that never got a sync signal maps any time code to 0.
            Assert.Equal(0, new VideoSyncToTimeMapper().GetTimeStampForTCinMicroSecs(3));

            var single = new VideoSyncToTimeMapper();
            single.SetSyncSignal(new long[] { 1000 });
            // With the single pulse 1000, the time 1500 is treated as the middle of interval 0,
            // giving 2.
            Assert.Equal(2, single.GetNearestTCForTimeStampInMicroSec(1500));
            var empty = new VideoSyncToTimeMapper();
            empty.SetSyncSignal(new long[0]);
            Assert.Equal(0, empty.GetTimeStampForTCinMicroSecs(3));
        }

        /// <summary>
        /// Minimal IEventDataWrapper for the export tests; it copies the given ranges into a new
        /// list.
        /// </summary>
        private class EventDisplay : IEventDataWrapper
        {
            public EventDisplay(string name, bool hidden, params TimeRange[] events)
            {
                Name = name;
                HiddenByUser = hidden;
                Events = events.ToList();
            }

            public string Name { get; }

            public bool HiddenByUser { get; }

            public List<TimeRange> Events { get; }
        }

        /// <summary>
        /// A recording of 1 s with 4 electrodes (11 to 14, 11 and 12 selected): a spike timestamp
        /// stream and a cutout stream, both with spikes at 100, 250 and 900 ms on electrode 11 and at
        /// 50 and 600 ms on electrode 12. Returns the data file.
        /// </summary>
        private string WriteRecording(string name)
        {
            // A new guid is made on each call, so every recording gets its own source instrument.
            var source = new InstrumentID(new BranelorExtensionMetadataAttribute
            {
                Guid = Guid.NewGuid().ToString(),
                UniqueName = "SpikeDetector",
                DisplayName = "Spike Detector"
            }, 1);

            var layout = new MeaLayout();
            layout.Header.MeaID = "4E";
            layout.Header.MeaName = "4-electrode test array";
            layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Add(new ElectrodeArrayInfo(0, "A", "A", 2, 2));
            for (int i = 0; i < 4; i++)
            {
                // i / 2 and i % 2 place the four electrodes with IDs 11 to 14 on the 2 by 2 array
                // declared above.
                layout.electrodes.Add(new MeaElectrode(i, 11 + i, "E" + (11 + i), 0, i / 2, i % 2, MeaElectrode.EnElectrodeType.Recording));
            }

            // Entity IDs differ from the channel IDs, as in recordings of a spike detector.
            timestampSettings = new StreamSettings(EnStreamType.Timestamp, EnStreamSpecificType.RelativeSpikes, "Spike Timestamps",
                new PortID(null, EnStreamType.Timestamp, EnStreamSpecificType.RelativeSpikes, EnPortType.DataOut));
            var timestampInfo = new InfoStreamTimeStamp { Stream = timestampSettings.StreamID.Guid, Label = "Spike Timestamps", DataSubType = enTimeStampSubType.Spike };
            cutoutSettings = new SampledDataStreamSettings(EnStreamType.Cutout, EnStreamSpecificType.ExtractedCutout, "Spike Cutouts", false);
            var cutoutInfo = new InfoStreamSegment { Stream = cutoutSettings.StreamID.Guid, Label = "Spike Cutouts", DataSubType = enSegmentSubType.Spike };
            for (int i = 0; i < 4; i++)
            {
                var channel = new InfoChannel { ID = 11 + i, Label = "E" + (11 + i), Tick = 40 };
                // Channel 11+i becomes entity i+1, so channel 11 is entity 1 and channel 14 is
                // entity 4.
                timestampInfo.Entities.Add(new InfoTimeStamp { ID = i + 1, Label = channel.Label, SourceChannels = { { channel.ID, channel } } });
                cutoutInfo.Entities.Add(new InfoSegment { ID = i + 1, Label = channel.Label, PreInterval = 1000, PostInterval = 2000, SourceChannels = { { channel.ID, channel } } });
            }

            // Both streams share the layout, the source instrument and a state map with 11 and 12
            // selected and 13 and 14 only available.
            foreach (StreamSettings stream in new[] { timestampSettings, cutoutSettings })
            {
                // The info object is chosen by comparing stream references.
                stream.InfoStream = stream == timestampSettings ? (InfoStreamBase)timestampInfo : cutoutInfo;
                stream.MeaLayout = layout;
                stream.CascadedMeaLayout = layout;
                stream.ChannelStateMap = new ChannelStateMap(new[] { 11, 12 }, ChannelStateMap.EnChannelState.Selected);
                stream.ChannelStateMap.ChannelIDs[13] = ChannelStateMap.EnChannelState.Available;
                stream.ChannelStateMap.ChannelIDs[14] = ChannelStateMap.EnChannelState.Available;
                stream.StreamID.SetSourceInstrument(source);
            }

            var fileSettings = new DataFileInfo { SoftwareVersion = "2.0.1", DataSource = "Test amplifier", DateTimeRecorderStart = new DateTime(2021, 3, 4, 9, 15, 0) };
            var settings = new StreamSettingsPersistent(new List<StreamSettings> { timestampSettings, cutoutSettings }, fileSettings);
            var spikes = new Dictionary<int, long[][]>
            {
                // channel ID -> blocks of spike times (µs)
                { 11, new[] { new long[] { 100000, 250000 }, new long[] { 900000 } } },
                { 12, new[] { new long[] { 50000 }, new long[] { 600000 } } }
            };

            var writer = new Writer();
            string baseName = Path.Combine(folder, name);
            Assert.True(writer.FileOpen(baseName, settings, new ExperimentSettingsInfo()).IsOK());
            // Two blocks of 500000 µs: block 0 covers 0–500000 and block 1 covers 500000–1000000.
            // Spikes at 600000 and 900000 are therefore written in block 1.
            for (int block = 0; block < 2; block++)
            {
                long from = block * 500000L;
                // Keys become entity IDs by subtracting 10 (channel 11 becomes 1), matching the
                // entity IDs set above. The flag passed is true only for the second and last
                // block.
                writer.WriteTimeStamps(timestampSettings.StreamID.Guid, spikes.ToDictionary(
                    s => s.Key - 10,
                    s => new DataTimeStamp(s.Key - 10, from, from + 500000, block == 1, s.Value[block].Select(t => new TimeStamp(t, 0)))));
                // Each cutout is numbered by its index within the block and holds the samples 11
                // to 14 under its source channel ID.
                writer.WriteSegments(cutoutSettings.StreamID.Guid, spikes.ToDictionary(
                    s => s.Key - 10,
                    s => s.Value[block].Select((t, i) => new DataSegment<int>(i, t, false, new Dictionary<int, int[]> { { s.Key, new[] { 11, 12, 13, 14 } } })).ToList()));
            }
            ResultTuple closed = writer.FileClose();
            Assert.True(closed.IsOK(), closed.Message);
            // The writer was given a base name, so the file name for the reader is derived from it
            // through the settings.
            return settings.GetDataFileName(baseName, null, null);
        }
    }
}
