/*
 * Writes small recordings with the file writer and reopens them with the reader. It checks the
 * text the event related export writes for windows around events, between events and between
 * paired events, plus the event timestamp export and the IOException when the target folder is
 * missing. It also round-trips a selection of video and event files stored next to a recording.
 * Each test gets a fresh temp folder from the constructor, and Dispose removes it. OpenRecording
 * also fills the electrodes field that every export call needs, so it runs first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Streams;
using CaldaNor;
using ExplorerPlugins.Common.ExplorerEvents;
using ExplorerPlugins.Common.Panlab;
using ExplorerPlugins.ValreMex;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The raw data explorer's event related export (around, between and between paired events, and
    /// the event timestamps) of a recording the recording-file writer makes, and the Panlab SMART
    /// selection kept next to a recording.
    /// </summary>
    public class EventRelatedExportTests : IDisposable
    {
        /// <summary>
        /// Every export file starts with these two lines. The asserts compare exact text, so a
        /// change to the header changes the expected output.
        /// </summary>
        private const string Header = "#Multi Channel Analyzer Event related Export\n#Version: 1.0\n";

        private readonly string folder;
        /// <summary>
        /// OpenRecording sets this, and every export call receives it. It is null until a recording
        /// is opened.
        /// </summary>
        private SampledDataStreamSettings electrodes;

        public EventRelatedExportTests()
        {
            folder = Path.Combine(Path.GetTempPath(), "eventexport_" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // xUnit creates a new instance for each test and disposes it afterwards, so each
            // test's recordings and exports are removed.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AroundEventsExportsEachEventWithItsPreAndPostTimeClampedToTheRecording()
        {
            Reader reader = OpenRecording("rec01");
            string file = Path.Combine(folder, "around.txt");

            // Times in ns, as the export dialog sends them: 2 ms before, 3 ms after each event (µs).
            var args = new ExplorerExportEventArgs(EnExportMethod.AroundEvents, 2000000, 3000000, 0,
                new ExportEventData("Stim", new List<ExportEvent> { new ExportEvent(10000, 12000), new ExportEvent(48500, 49000) }), null);
            // The first event's rows cover 8 to 14 ms, shown as -2 to 4 ms from its 10 ms start.
            // At 8 ms electrode 11 reads (1000 + 8) × 0.5 = 504 µV and electrode 12 reads (2000 +
            // 8) × 0.5 = 1004 µV. E13 is missing because it is not selected.
            EventRelatedExport.ExportToFile(reader, args, electrodes, file);
            reader.FileClose();

            // The second event is snapped to the 1 ms sample grid and its window ends with the recording.
            Assert.Equal(Header +
                         "#Event: Stim; Pre: 2 ms; Post: 3 ms; Sample Rate: 1000 Hz\n" +
                         "#Ev Start\tEv Dur\tTime\tE11\tE12\t\n" +
                         "#[s]\t[s]\t[ms]\t[µV]\t[µV]\t\n" +
                         "0.010000\t0.002000\t-2.000\t504.000\t1004.000\t\n" +
                         "\t\t-1.000\t504.500\t1004.500\t\n" +
                         "\t\t0.000\t505.000\t1005.000\t\n" +
                         "\t\t1.000\t505.500\t1005.500\t\n" +
                         "\t\t2.000\t506.000\t1006.000\t\n" +
                         "\t\t3.000\t506.500\t1006.500\t\n" +
                         "\t\t4.000\t507.000\t1007.000\t\n" +
                         "\n" +
                         "0.049000\t0.001000\t-2.000\t523.500\t1023.500\t\n" +
                         "\t\t-1.000\t524.000\t1024.000\t\n" +
                         "\t\t0.000\t524.500\t1024.500\t\n" +
                         "\n", File.ReadAllText(file).Replace("\r\n", "\n"));
        }

        [Fact]
        public void BetweenEventsExportsFromTheRecordingStartOverEachEventToTheRecordingEnd()
        {
            Reader reader = OpenRecording("rec02");
            string file = Path.Combine(folder, "between.txt");

            var args = new ExplorerExportEventArgs(EnExportMethod.BetweenEvents, 0, 0, 0,
                new ExportEventData("Pulse", new List<ExportEvent> { new ExportEvent(10000, 10000), new ExportEvent(30000, 31000) }), null);
            EventRelatedExport.ExportToFile(reader, args, electrodes, file);
            reader.FileClose();

            // In the export, index 0–1 is the fixed header, 2 the event settings, 3 the column
            // names and 4 the units, so data starts at index 5.
            List<string> lines = File.ReadAllLines(file).ToList();
            Assert.Equal(new[]
            {
                "#Event: Pulse; Pre: 0 ms; Post: 0 ms; Sample Rate: 1000 Hz",
                "#Ev Start\tEv Stop\tTime\tE11\tE12\t"
            }, lines.Skip(2).Take(2));

            // Two events give three pieces: 0 to the first event, the first to the end of the
            // second, the second to the end of the recording.
            List<List<string>> pieces = Pieces(lines.Skip(5));
            // Piece 0 covers 0–9 ms (10 rows). Piece 1 covers 10–30 ms (21 rows). Piece 2 starts
            // again at 30 ms and runs to 49 ms (20 rows), so the 30 ms sample appears in two
            // pieces. At 30 ms electrode 11 reads 1030 × 0.5 = 515 µV.
            Assert.Equal(new[] { 10, 21, 20 }, pieces.Select(p => p.Count));
            Assert.Equal("0.000000\t0.010000\t0.000\t500.000\t1000.000\t", pieces[0][0]);
            Assert.Equal("0.010000\t0.030000\t0.000\t505.000\t1005.000\t", pieces[1][0]);
            Assert.Equal("\t\t20.000\t515.000\t1015.000\t", pieces[1][20]);
            Assert.Equal("0.030000\t0.050000\t0.000\t515.000\t1015.000\t", pieces[2][0]);
        }

        [Fact]
        public void PairedEventsExportFromAStartToItsFirstStopWithinTheTimeout()
        {
            Reader reader = OpenRecording("rec03");
            string file = Path.Combine(folder, "paired.txt");

            // The first start finds its stop at 22 ms (the one at 5 ms lies before it); the second
            // start has none after it and is left out.
            var args = new ExplorerExportEventArgs(EnExportMethod.BetweenPairedEvents, 1000000, 2000000, 15000000,
                new ExportEventData("Start", new List<ExportEvent> { new ExportEvent(10000, 10000), new ExportEvent(40000, 40000) }),
                new ExportEventData("Stop", new List<ExportEvent> { new ExportEvent(5000, 5000), new ExportEvent(22000, 22000), new ExportEvent(25000, 25000) }));
            EventRelatedExport.ExportToFile(reader, args, electrodes, file);
            reader.FileClose();

            List<string> lines = File.ReadAllLines(file).ToList();
            Assert.Equal("#Event 1: Start; Event 2: Stop; Pre: 1 ms; Post: 2 ms; Timeout: 15 ms; Sample Rate: 1000 Hz", lines[2]);
            List<List<string>> pieces = Pieces(lines.Skip(5));
            Assert.Single(pieces);
            // The stop at 22 ms lies 12 ms after the 10 ms start, inside the 15 ms timeout. Rows
            // run from 9 ms (start minus 1 ms) to 23 ms, shown as -1 to 13: 15 rows. The last one
            // reads 1023 × 0.5 = 511.5 µV.
            Assert.Equal(15, pieces[0].Count);
            Assert.Equal("0.010000\t0.022000\t-1.000\t504.500\t1004.500\t", pieces[0][0]);
            Assert.Equal("\t\t13.000\t511.500\t1011.500\t", pieces[0][14]);
        }

        [Fact]
        public void EventExportIntoAMissingFolderFailsWithAnIOErrorTheExplorerReports()
        {
            Reader reader = OpenRecording("rec04");
            string file = Path.Combine(folder, "missing", "around.txt");

            var args = new ExplorerExportEventArgs(EnExportMethod.AroundEvents, 0, 0, 0,
                new ExportEventData("Stim", new List<ExportEvent> { new ExportEvent(10000, 12000) }), null);
            // The missing subfolder is not created for the export. The IOException reaches the
            // caller, and no file is left behind.
            Assert.ThrowsAny<IOException>(() => EventRelatedExport.ExportToFile(reader, args, electrodes, file));
            reader.FileClose();
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void EventTimestampsExportWritesOneColumnOfStartsAndDurationsPerEventRow()
        {
            string file = Path.Combine(folder, "events.txt");

            // Each event name becomes a column, and each row holds one event as start;duration in
            // µs. Stim gives 3000 − 1000 = 2000 and 7500 − 7000 = 500, and Light's event gives 0.
            // Empty keeps its column with blank cells, and rows run as long as the longest list.
            EventRelatedExport.ExportEventsToFile(file, new List<ExportEventData>
            {
                new ExportEventData("Stim", new List<ExportEvent> { new ExportEvent(1000, 3000), new ExportEvent(7000, 7500) }),
                new ExportEventData("Light", new List<ExportEvent> { new ExportEvent(2000, 2000) }),
                new ExportEventData("Empty", new List<ExportEvent>())
            });

            Assert.Equal("Multi Channel Analyzer Event Export\nVersion: 1.0\nTime Unit: µs\n" +
                         "Stim\tLight\tEmpty\n" +
                         "1000;2000\t2000;0\t\t\n" +
                         "7000;500\t\t\t\n", File.ReadAllText(file).Replace("\r\n", "\n"));
        }

        [Fact]
        public void EventTimestampsExportIntoAMissingFolderFailsWithAnIOError()
        {
            string file = Path.Combine(folder, "missing", "events.txt");

            Assert.ThrowsAny<IOException>(() => EventRelatedExport.ExportEventsToFile(file, new List<ExportEventData>
            {
                new ExportEventData("Stim", new List<ExportEvent> { new ExportEvent(1000, 3000) })
            }));
        }

        [Fact]
        public void PanlabSelectionIsKeptNextToTheRecordingAndReadBack()
        {
            // An empty file is enough, because the check below only needs the video to exist.
            string video = Path.Combine(folder, "rat1.avi");
            File.WriteAllText(video, string.Empty);
            Guid recording = Guid.NewGuid();
            // DataFileGuid ties the selection to one recording. Reading it with another GUID
            // fails, as the next test shows.
            var selection = new PanlabSmartEventFiles { DataFileGuid = recording, VideoFilePath = folder, EventDataFilePath = "reports" };
            selection.SmartEventFiles["HS1234"] = new PanlabSmartEventFile
            {
                VideoFilename = "rat1.avi",
                FileInfos = { new PanlabSmartEventFileInfo { Filename = "zones.csv", FilePath = "reports", TrialID = 2, IsValid = true } }
            };
            selection.SmartEventFiles["HS5678"] = new PanlabSmartEventFile { VideoFilename = "missing.avi" };
            string file = Path.Combine(folder, "rec05.msrs.msrp");
            PanlabSmartFileHandling.Write(file, selection);

            var read = new PanlabSmartEventFiles();
            ResultTuple result = PanlabSmartFileHandling.Read(file, recording, read);

            Assert.True(result.IsOK(), result.Message);
            Assert.Equal(new[] { "HS1234", "HS5678" }, read.SmartEventFiles.Keys);
            PanlabSmartEventFileInfo info = read.SmartEventFiles["HS1234"].FileInfos.Single();
            // AllTrials was never set and reads back false. The other fields come back as written.
            Assert.Equal(("zones.csv", "reports", 2, false, true), (info.Filename, info.FilePath, info.TrialID, info.AllTrials, info.IsValid));
            Assert.True(read.HasValidEventFiles("HS1234"));
            // HS5678 has no file entries, so it has no valid event files.
            Assert.False(read.HasValidEventFiles("HS5678"));
            // Only videos that exist count.
            Assert.Equal(new[] { video }, read.GetValidVideoFilenames());
        }

        [Fact]
        public void PanlabSelectionOfAnotherRecordingIsNotTaken()
        {
            var selection = new PanlabSmartEventFiles { DataFileGuid = Guid.NewGuid() };
            selection.SmartEventFiles["HS1234"] = new PanlabSmartEventFile();
            string file = Path.Combine(folder, "rec06.msrs.msrp");
            PanlabSmartFileHandling.Write(file, selection);

            var read = new PanlabSmartEventFiles { VideoFilePath = "videos" };
            // A GUID that differs from the stored one fails the read and leaves the target
            // untouched: it has no entries, and its VideoFilePath is still "videos".
            ResultTuple result = PanlabSmartFileHandling.Read(file, Guid.NewGuid(), read);

            Assert.False(result.IsOK());
            Assert.Empty(read.SmartEventFiles);
            Assert.Equal("videos", read.VideoFilePath);
        }

        /// <summary>
        /// The data lines of an export, split at the empty line that ends each piece.
        /// </summary>
        private static List<List<string>> Pieces(IEnumerable<string> dataLines)
        {
            // Starts with one open piece. Each empty line closes it and opens the next.
            var pieces = new List<List<string>> { new List<string>() };
            foreach (string line in dataLines)
            {
                if (line.Length == 0)
                {
                    pieces.Add(new List<string>());
                }
                else
                {
                    pieces.Last().Add(line);
                }
            }
            // Every piece, the last included, is followed by an empty line, so the final list is
            // always empty and is dropped. With no data lines the result is an empty list.
            pieces.RemoveAt(pieces.Count - 1);
            return pieces;
        }

        /// <summary>
        /// A recording of 50 ms sampled at 1 kHz on electrodes 11 to 13 (11 and 12 selected): sample k
        /// of electrode 11 is 1000 + k, of electrode 12 2000 + k, at 0.5 µV per step.
        /// </summary>
        private Reader OpenRecording(string name)
        {
            // The writer records a source instrument for the stream, and this call gives it a
            // fresh GUID.
            var source = new InstrumentID(new BranelorExtensionMetadataAttribute
            {
                Guid = Guid.NewGuid().ToString(),
                UniqueName = "RawDataRecorder",
                DisplayName = "Recorder"
            }, 1);

            var layout = new MeaLayout();
            layout.Header.MeaID = "4E";
            layout.Header.MeaName = "4-electrode test array";
            layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Add(new ElectrodeArrayInfo(0, "A", "A", 2, 2));

            // A sample rate of 1000 Hz gives one sample per millisecond. The channels use the same
            // conversion factor, so a step is 0.5 µV as the summary states.
            electrodes = new SampledDataStreamSettings(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Electrode Raw Data")
            {
                PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler { SampleRate = 1000, ConversionFactor = 500000 }
            };
            var analog = new InfoStreamAnalog { Stream = electrodes.StreamID.Guid, Label = "Electrode Raw Data", DataSubType = enAnalogSubType.Signal };
            // Electrodes 11, 12 and 13 go to grid cells (0,0), (0,1) and (1,0) through i / 2 and i
            // % 2.
            for (int i = 0; i < 3; i++)
            {
                analog.Entities.Add(new InfoChannel { ID = 11 + i, Label = "E" + (11 + i), Tick = 1000, ConversionFactor = 500000 });
                layout.electrodes.Add(new MeaElectrode(i, 11 + i, "E" + (11 + i), 0, i / 2, i % 2, MeaElectrode.EnElectrodeType.Recording));
            }
            electrodes.InfoStream = analog;
            electrodes.MeaLayout = layout;
            electrodes.CascadedMeaLayout = layout;
            // Only 11 and 12 are selected, and 13 is merely available, so the exports show just
            // the E11 and E12 columns.
            electrodes.ChannelStateMap = new ChannelStateMap(new[] { 11, 12 }, ChannelStateMap.EnChannelState.Selected);
            electrodes.ChannelStateMap.ChannelIDs[13] = ChannelStateMap.EnChannelState.Available;
            electrodes.StreamID.SetSourceInstrument(source);

            var settings = new StreamSettingsPersistent(new List<StreamSettings> { electrodes },
                new DataFileInfo { SoftwareVersion = "2.0.1", DataSource = "Test amplifier", DateTimeRecorderStart = new DateTime(2021, 3, 4, 9, 15, 0) });
            var writer = new Writer();
            string baseName = Path.Combine(folder, name);
            // The writer gets a base name, and the reader later turns it into the actual file name
            // through GetDataFileName.
            Assert.True(writer.FileOpen(baseName, settings, new ExperimentSettingsInfo()).IsOK());
            // Five packets of 10 samples at 10000 µs each make 50 ms. For channel c the sample at
            // index k holds (c − 10) × 1000 + k, so channel 11 holds 1000 + k and channel 12 holds
            // 2000 + k.
            for (int packet = 0; packet < 5; packet++)
            {
                long start = packet * 10000L;
                var chunks = new Dictionary<int, DataChunk<int>>();
                for (int channel = 11; channel < 14; channel++)
                {
                    chunks[channel] = new DataChunk<int>(channel, start, false,
                        Enumerable.Range(packet * 10, 10).Select(k => (channel - 10) * 1000 + k).ToArray());
                }
                writer.WriteRawData(electrodes.StreamID.Guid, new RawDataPacket<int>(start, start + 10000, chunks));
            }
            // The recording must be closed successfully before it is read. On failure the writer's
            // message is shown.
            ResultTuple closed = writer.FileClose();
            Assert.True(closed.IsOK(), closed.Message);

            var reader = new Reader();
            reader.FileOpen(settings.GetDataFileName(baseName, null, null));
            // A duration of 50000 µs confirms that all five packets reached the file.
            Assert.Equal(50000, reader.RecordingHdr[0].Duration);
            return reader;
        }
    }
}
