/*
 * Writes a two-second recording holding an electrode raw data stream and an event stream, then
 * reads it back through the file-info opener and reader. The readback follows three paths: the
 * settings file, the data file header, and the multiwell-style header. Other tests check how files
 * to inspect are chosen from a folder and what a missing settings file yields. The constructor
 * switches the process-wide current directory into a temporary root and creates the required
 * config folder there, and Dispose restores the old directory before deleting both temporary
 * folders. Because the current directory is shared by the whole process, the collection at the end
 * runs these tests without parallelism.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Ports.PortTypes;
using BranelorSDK.Core.Streams;
using CaldaNor;
using FileInfoIO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The file-info reader of FileInfoIO on recordings the recording-file writer makes. The tests
    /// change the current directory, so they run alone.
    /// </summary>
    [Collection(nameof(FileInfoTests))]
    public class FileInfoTests : IDisposable
    {
        // InfoOpener insists on this folder; on Linux the Windows path is one folder name below the
        // current directory, here a temporary one.
        private const string ConfigDir = @"c:\Program Files\Multi Channel Analyzer\ConfigFiles\";

        /// <summary>
        /// Holds the recordings; configRoot is the temporary current directory under which the
        /// config folder is created.
        /// </summary>
        private readonly string folder;
        private readonly string configRoot;
        /// <summary>
        /// Saved so Dispose can restore the current directory before deleting the folders.
        /// </summary>
        private readonly string workingDirectory;

        public FileInfoTests()
        {
            folder = Path.Combine(Path.GetTempPath(), "fileinfo_" + Path.GetRandomFileName());
            configRoot = Path.Combine(Path.GetTempPath(), "fileinfo_cfg_" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(configRoot);
            workingDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(configRoot);
            // Created after the directory change, so on a non-Windows system the path lands inside
            // configRoot.
            Directory.CreateDirectory(ConfigDir);
        }

        public void Dispose()
        {
            // The directory is restored first, because configRoot cannot sit as the current
            // directory while it is deleted.
            Directory.SetCurrentDirectory(workingDirectory);
            Directory.Delete(folder, true);
            Directory.Delete(configRoot, true);
        }

        [Fact]
        public void InfoOfAWrittenRecordingShowsWhatTheFileInfoWindowsFilter()
        {
            // The returned guid is later compared with the FileGuid line of the info.
            Guid fileGuid = WriteRecording("rec01");
            var opener = new InfoOpener();
            var options = opener.GetDataPath(new FileInfoReaderOptions { DataPath = folder });
            // As the file-info windows of the explorers set them.
            options.Information = 4;
            options.Directory = false;
            options.FileExtension = ".msrs";

            (ResultTuple opened, (StreamSettingsPersistent settings, SettingsFileInfo info)) = opener.OpenMsrsFile(Path.Combine(folder, "rec01.msrs"), options);
            Assert.True(opened.IsOK(), opened.Message);
            Assert.Equal("rec01", info.FileName);
            Assert.True(info.HasElectrodeRawData);
            Assert.True(info.HasTriggerEvents);
            // 2000 samples per 200000 µs packet give 100 µs per sample, that is 10000 Hz.
            Assert.Equal(10000.0, info.ElectrodeDataSampleRate);
            Assert.Equal(2, settings.AllSettings.Count);

            (ResultTuple read, (List<string> lines, List<List<string>> blocks)) = new InfoReader(info, settings).ReadAllMsrsInfo(options);
            Assert.True(read.IsOK());

            // Split turns the separator-joined lines into a label-to-value lookup.
            Dictionary<string, string> values = Split(lines);
            Assert.Equal("2.0.1", values["SoftwareVersion: "]);
            Assert.Equal("Test amplifier", values["DataSource: "]);
            Assert.Equal("4-electrode test array", values["MeaName: "]);
            Assert.Equal("4E", values["MeaID: "]);
            // Ten packets of 200000 µs give 2000000 µs, shown as two seconds.
            Assert.Equal("00:00:02", values["Duration: "]);
            Assert.Equal("4", values["TotalElectrodeChannels: "]);
            // Of the four electrodes, the state map selects 11, 12 and 13.
            Assert.Equal("3", values["SelectedElectrodeChannels: "]);
            // The file date follows the recorder start in the file settings, and the last recorded
            // data lies two seconds after it.
            Assert.Equal("2021-03-04T09:15:00", values["FileDate: "]);
            Assert.Equal("Amplifier-4", values["DeviceId.DeviceName: "]);
            Assert.Equal("SN1234", values["DeviceId.SerialNumber: "]);
            Assert.Equal("B", values["DeviceId.HwVersion: "]);
            Assert.Equal("rec01", values["BaseFileName: "]);
            Assert.Equal("False", values["IsMultiFile: "]);
            Assert.Equal(fileGuid.ToString(), values["FileGuid: "]);
            Assert.Equal("2021-03-04T09:15:00", values["DateTimeFirstRecordedData: "]);
            Assert.Equal("2021-03-04T09:15:02", values["DateTimeLastRecordedData: "]);
            Assert.NotEqual("0 B", values["FileSize: "]);

            // The file part gives the array names; the stream part an empty block, then one block
            // per recorded stream.
            Assert.Equal(new[] { "ArrayNames: " + InfoReader.sep + " ", " -Arrayname: " + InfoReader.sep + "A" }, blocks[0]);
            Assert.Equal(4, blocks.Count);
            Assert.Empty(blocks[1]);
            Dictionary<string, string> electrode = Split(blocks[2]);
            Assert.Equal("Electrode Raw Data", electrode[" *InfoStream Label: "]);
            Assert.Equal("Recorder", electrode[" *InstrumentName: "]);
            Assert.Equal("4", electrode[" *Number of Entities: "]);
            Assert.Equal("4", electrode[" *Electrodes: "]);
            Assert.Equal("4", electrode[" *ChannelIDs Count: "]);
            // Joins the major, minor, patch and build fields set on the source instrument.
            Assert.Equal("1.2.3.4", electrode[" *Combined Version: "]);
            Dictionary<string, string> events = Split(blocks[3]);
            Assert.Equal("Digital Events", events[" *InfoStream Label: "]);
            // The event stream's block has no entity count line.
            Assert.False(events.ContainsKey(" *Number of Entities: "));
        }

        [Fact]
        public void OpeningAMissingSettingsFileFails()
        {
            var opener = new InfoOpener();
            var options = new FileInfoReaderOptions { DataPath = folder, Information = 4 };

            (ResultTuple opened, (StreamSettingsPersistent settings, SettingsFileInfo info)) = opener.OpenMsrsFile(Path.Combine(folder, "missing.msrs"), options);

            // A missing file fails with a "Could not find…" message and returns null for both the
            // settings and the info.
            Assert.False(opened.IsOK());
            Assert.StartsWith("Could not find", opened.Message);
            Assert.Null(settings);
            Assert.Null(info);
        }

        [Fact]
        public void WhatFileToUseListsRecordingsByExtension()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.msrs"), "");
            File.WriteAllText(Path.Combine(folder, "b.mcd"), "");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
            File.WriteAllText(Path.Combine(folder, "sub", "c.mwd"), "");
            var opener = new InfoOpener();

            // With PrintAll, files with the three recording extensions are listed, including one
            // in a subfolder, while the .txt file is skipped.
            var all = opener.WhatFileToUse(new FileInfoReaderOptions { DataPath = folder, PrintAll = true });
            Assert.All(all, r => Assert.True(r.Item1.IsOK()));
            Assert.Equal(new[] { ".mcd", ".msrs", ".mwd" }, all.Select(r => r.Item2.fileExt).OrderBy(e => e));
            // A file in a subfolder keeps its folder in fileName, without the extension, while
            // filePath stays the searched folder.
            Assert.Contains(all, r => r.Item2.fileName == Path.Combine(folder, "sub", "c") && r.Item2.filePath == folder);

            var unknown = opener.WhatFileToUse(new FileInfoReaderOptions { DataPath = folder, PrintAll = true, FileExtension = ".xyz" });
            // Every result carries the unknown-extension error.
            Assert.All(unknown, r => Assert.Equal("Error: Unknown Extension: .xyz", r.Item1.Message));

            var single = opener.WhatFileToUse(new FileInfoReaderOptions { DataPath = folder, FileName = "rec.01.msrs" });
            // The name is split at its last dot, so "rec.01.msrs" becomes "rec.01" and ".msrs".
            Assert.Equal(("rec.01", folder, ".msrs"), single.Single().Item2);

            var extensionOnly = opener.WhatFileToUse(new FileInfoReaderOptions { DataPath = folder, FileExtension = ".msrs" });
            // An extension without PrintAll gives a single error result.
            Assert.Equal("\"-e\" can only be combined with \"-a\"", extensionOnly.Single().Item1.Message);
        }

        [Fact]
        public void McdAndMultiwellReadersTakeTheDataFileHeaders()
        {
            WriteRecording("rec02");
            var opener = new InfoOpener();
            var options = new FileInfoReaderOptions { DataPath = folder, Information = 3 };

            // The test expects the writer to have made rec02.msrd as the data file, and points the
            // header reader at it.
            var fileInfo = new ExperimentFileInfo { FileDirectory = folder, FileName = "rec02.msrd" };
            (ResultTuple opened, (List<string> _, SettingsFileInfo info)) = opener.OpenMcdFile(fileInfo, true, options);
            Assert.True(opened.IsOK(), opened.Message);
            (ResultTuple read, (List<string> lines, List<List<string>> _)) = new InfoReader(info).ReadAllMcdInfo(options);
            Assert.True(read.IsOK());
            Dictionary<string, string> values = Split(lines);
            // Keys here keep the reader's "Separator" and "*" prefixes, because Split cuts only at
            // the separator.
            Assert.Equal("True", values["Separator*HasElectrodeRawData: "]);
            Assert.Equal("10000", values["*ElectrodeDataSampleRate: "]);
            Assert.Equal("4", values["*TotalElectrodeChannels: "]);
            Assert.Equal("True", values["Separator*HasTriggerEvents: "]);
            Assert.Equal("4-electrode test array", values["MeaName: "]);
            Assert.Equal("00:00:02", values["Duration: "]);

            (ResultTuple multiwell, (List<string> header, SettingsFileInfo mwInfo)) = opener.OpenMw_C2DFile(options, "rec02", ".msrd");
            Assert.True(multiwell.IsOK(), multiwell.Message);
            Assert.Contains("FileID: " + InfoReader.sep + "MULTI_CHANNEL_SUITE", header);
            Assert.Equal(new[] { "Electrode Raw Data", "Event Data" }, mwInfo.StreamIDs.Select(s => s.Name));
            Assert.Equal("4E", mwInfo.MeaID);

            // With sweeps selected the event stream is still listed as events.
            mwInfo.IsSweepsSelected = true;
            (ResultTuple _, (List<string> mwLines, List<List<string>> _)) = new InfoReader(mwInfo, header).ReadAllMw_C2DInfo(new FileInfoReaderOptions { DataPath = folder, Information = 1 });
            // Finds the line naming the event stream; the line after it must still report trigger
            // events.
            int eventLine = mwLines.FindIndex(l => l.EndsWith(InfoReader.sep + "Event Data"));
            Assert.StartsWith(" -HasTriggerEvents", mwLines[eventLine + 1]);
        }

        /// <summary>
        /// Splits each line at the separator, keeping the first two parts. A line without a
        /// separator maps to an empty value, and a repeated label keeps its last value.
        /// </summary>
        private static Dictionary<string, string> Split(IEnumerable<string> lines)
        {
            var values = new Dictionary<string, string>();
            foreach (string line in lines)
            {
                string[] parts = line.Split(InfoReader.sep);
                values[parts[0]] = parts.Length > 1 ? parts[1] : string.Empty;
            }
            return values;
        }

        /// <summary>
        /// A recording of 2 s: 4 electrodes at 10 kHz (3 selected) and one event stream with one event.
        /// </summary>
        private Guid WriteRecording(string name)
        {
            // The four version fields reappear as the combined version in the stream info.
            var source = new InstrumentID(new BranelorExtensionMetadataAttribute
            {
                Guid = Guid.NewGuid().ToString(),
                UniqueName = "Recorder",
                DisplayName = "Recorder",
                VersionMajor = 1,
                VersionMinor = 2,
                VersionPatchLevel = 3,
                VersionBuild = "4"
            }, 1);

            var layout = new MeaLayout();
            layout.Header.MeaID = "4E";
            layout.Header.MeaName = "4-electrode test array";
            layout.Header.ArrayTypeName = "MEA";
            layout.Header.FileDate = "2020-01-01";
            layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Add(new ElectrodeArrayInfo(0, "A", "A", 2, 2));

            var electrodes = new StreamSettings(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Electrode Raw Data",
                new PortID(null, EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, EnPortType.DataOut));
            var analog = new InfoStreamAnalog { Stream = electrodes.StreamID.Guid, Label = "Electrode Raw Data", DataSubType = enAnalogSubType.Signal };
            for (int i = 0; i < 4; i++)
            {
                // Tick 100 matches the 100 µs sample spacing of the packets written below.
                analog.Entities.Add(new InfoChannel { ID = 11 + i, Label = "E" + (11 + i), Tick = 100, ConversionFactor = 59605 });
                layout.electrodes.Add(new MeaElectrode(i, 11 + i, "E" + (11 + i), 0, i / 2, i % 2, MeaElectrode.EnElectrodeType.Recording));
            }
            electrodes.InfoStream = analog;
            electrodes.MeaLayout = layout;
            electrodes.CascadedMeaLayout = layout;
            // Three of the four electrodes are selected and 14 is only available, so the total and
            // selected counts differ.
            electrodes.ChannelStateMap = new ChannelStateMap(new[] { 11, 12, 13 }, ChannelStateMap.EnChannelState.Selected);
            electrodes.ChannelStateMap.ChannelIDs[14] = ChannelStateMap.EnChannelState.Available;
            electrodes.StreamID.SetSourceInstrument(source);

            var trigger = new StreamSettings(EnStreamType.Events, EnStreamSpecificType.EventData, "Event Data",
                new PortID(null, EnStreamType.Events, EnStreamSpecificType.EventData, EnPortType.DataOut));
            var eventInfo = new InfoStreamEvent { Stream = trigger.StreamID.Guid, Label = "Digital Events", DataSubType = enEventSubType.Custom };
            eventInfo.Entities.Add(new InfoEvent { ID = 0, Label = "Bit 0" });
            trigger.InfoStream = eventInfo;
            trigger.MeaLayout = layout;
            trigger.CascadedMeaLayout = layout;
            // The event stream has the single entity 0, which is the one selected.
            trigger.ChannelStateMap = new ChannelStateMap(new[] { 0 }, ChannelStateMap.EnChannelState.Selected);
            trigger.StreamID.SetSourceInstrument(source);

            var fileSettings = new DataFileInfo
            {
                SoftwareVersion = "2.0.1",
                DataSource = "Test amplifier",
                DateTimeRecorderStart = new DateTime(2021, 3, 4, 9, 15, 0),
                DeviceID = new DeviceID { DeviceName = "Amplifier-4", SerialNumber = "SN1234", HwVersion = "B" }
            };
            var settings = new StreamSettingsPersistent(new List<StreamSettings> { electrodes, trigger }, fileSettings);

            var writer = new Writer();
            Assert.True(writer.FileOpen(Path.Combine(folder, name), settings, new ExperimentSettingsInfo()).IsOK());
            // Ten packets cover 0 to 2000000 µs, starting 200000 apart.
            for (int packet = 0; packet < 10; packet++)
            {
                long start = packet * 200000L;
                var chunks = new Dictionary<int, DataChunk<int>>();
                for (int channel = 11; channel < 15; channel++)
                {
                    // Samples are channel·1000 plus their index, so channel 12 holds 12000 to
                    // 13999.
                    chunks[channel] = new DataChunk<int>(channel, start, false, Enumerable.Range(0, 2000).Select(s => channel * 1000 + s).ToArray());
                }
                writer.WriteRawData(electrodes.StreamID.Guid, new RawDataPacket<int>(start, start + 200000, chunks));
            }
            // One event on entity 0, placed within the recording's span.
            writer.WriteEvents(trigger.StreamID.Guid, new Dictionary<int, List<DataEvent<int>>> { { 0, new List<DataEvent<int>> { new DataEvent<int>(1, 500000, 1000) } } });
            ResultTuple closed = writer.FileClose();
            Assert.True(closed.IsOK(), closed.Message);
            // The file guid is read back from the settings after the file is closed.
            return settings.RecorderDataFileSettings.FileGuid;
        }
    }

    /// <summary>
    /// Disables parallel running for this collection, because its tests change the current
    /// directory.
    /// </summary>
    [CollectionDefinition(nameof(FileInfoTests), DisableParallelization = true)]
    public class FileInfoTestsCollection
    {
    }
}
