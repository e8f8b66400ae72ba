// Stand-in for the missing Branelor.DataInterface library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.Streams;

namespace Branelor.DataInterface
{
    /// <summary>
    /// The content of a settings file: the settings of every recorded stream (ID, layout, channel
    /// states, stream description) and the recorder's data-file settings.
    /// </summary>
    public class StreamSettingsPersistent
    {
        /// <summary>
        /// Extension of the binary data file (without dot).
        /// </summary>
        public static string SampledDataFileExtension
        {
            get { return "msrd"; }
        }

        public StreamSettingsPersistent(List<StreamSettings> allSettings, DataFileInfo recorderDataFileSettings)
        {
            AllSettings = allSettings ?? new List<StreamSettings>();
            RecorderDataFileSettings = recorderDataFileSettings ?? new DataFileInfo();
        }

        public List<StreamSettings> AllSettings { get; }

        public DataFileInfo RecorderDataFileSettings { get; }

        /// <summary>
        /// Full path of the settings file these settings were read from or written to.
        /// </summary>
        internal string SettingsFilePath { get; set; }

        internal ExperimentSettingsInfo ExperimentSettingsInfo { get; set; }

        /// <summary>
        /// The sampled stream (raw data, cutouts, sweeps, averages) with this ID, or null.
        /// </summary>
        public SampledDataStreamSettings GetSampledDataStreamSettings(StreamID streamID)
        {
            return AllSettings.OfType<SampledDataStreamSettings>().FirstOrDefault(s => s.StreamID.Equals(streamID));
        }

        /// <summary>
        /// The timestamp stream with this ID, or null.
        /// </summary>
        public StreamSettings GetTimestampSettings(StreamID streamID)
        {
            return AllSettings.FirstOrDefault(s => s.StreamID.StreamType == EnStreamType.Timestamp && s.StreamID.Equals(streamID));
        }

        /// <summary>
        /// The first stream of analog (auxiliary) input data, or null.
        /// </summary>
        public SampledDataStreamSettings GetAnalogRawDataSettings()
        {
            return AllSettings.OfType<SampledDataStreamSettings>()
                .FirstOrDefault(s => s.StreamID.StreamType == EnStreamType.Analog && s.StreamID.SpecificType == EnStreamSpecificType.Auxiliary);
        }

        /// <summary>
        /// The event (trigger) streams, in file order.
        /// </summary>
        public List<StreamSettings> GetTriggerEventSettings()
        {
            return AllSettings.Where(s => s.StreamID.StreamType == EnStreamType.Events).ToList();
        }

        public bool HasTriggerEvents()
        {
            return AllSettings.Any(s => s.StreamID.StreamType == EnStreamType.Events);
        }

        /// <summary>
        /// Name of the data file of a recording: the base name (path and name without extension) with
        /// "_" + array name when each array has its own file, and the extension (the data-file
        /// extension when null).
        /// </summary>
        public string GetDataFileName(string baseFileName, string arrayName, string extension)
        {
            string name = baseFileName ?? string.Empty;
            if (name.EndsWith("." + SettingsFileHandler.SettingsExtension, StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - SettingsFileHandler.SettingsExtension.Length - 1);
            }

            if (!RecorderDataFileSettings.AllInOneFile && !string.IsNullOrEmpty(arrayName))
            {
                name += "_" + arrayName;
            }

            return name + "." + (extension ?? SampledDataFileExtension).TrimStart('.');
        }

        /// <summary>
        /// Fills <paramref name="info"/> from these settings: file names and size, times, device,
        /// layout and, per kind of data, whether it is there, its sample rate and channel counts. With
        /// <paramref name="withStreamIDs"/> the IDs of all streams are listed too.
        /// </summary>
        public void MakeSettingsFileInfo(SettingsFileInfo info, bool withStreamIDs)
        {
            DataFileInfo file = RecorderDataFileSettings;

            if (!string.IsNullOrEmpty(SettingsFilePath))
            {
                info.PathToDataFiles = Path.GetDirectoryName(SettingsFilePath);
                info.FileName = Path.GetFileNameWithoutExtension(SettingsFilePath);
                info.BaseFileName = info.FileName;
                info.FileSize = GetDataFileSize();
            }

            info.FileGuid = file.FileGuid;
            info.SoftwareVersion = file.SoftwareVersion;
            info.DataSource = file.DataSource;
            info.Description = file.Description;
            info.CultureName = file.CultureName;
            info.DeviceID = file.DeviceID;
            info.MultiwellType = file.MultiwellType;
            info.MultiLinearType = file.MultiLinearType;
            info.W2100MultiWell = file.W2100MultiWell;
            info.IsMultiwellLayout = file.MultiwellType > 0;
            info.AllInOneFile = file.AllInOneFile;
            info.IsMultiFile = !file.AllInOneFile;
            info.FileDate = file.DateTimeRecorderStart;
            info.TimeRecorderStart = file.DateTimeRecorderStart;
            info.TimeRecorderStop = file.DateTimeRecorderStop;
            info.TimeFirstRecordedData = file.DateTimeFirstRecordedData;
            info.RecordingDuration = file.TimeOffsetLastRecordedData;
            info.ExperimentSettingsInfo = ExperimentSettingsInfo;

            MeaLayout layout = StreamSettings.GetMeaLayout(AllSettings);
            info.MeaLayout = layout;
            info.MeaID = layout?.MeaID ?? string.Empty;
            info.MeaName = layout?.MeaName ?? string.Empty;
            info.MultiLinearLayoutInfo = file.IsMultiLinearLayout() ? layout?.MultiWellInfo?.MultiLinearLayoutInfo : null;
            info.ArrayNames = new List<string>();
            if (layout != null)
            {
                for (int i = 0; i < layout.GetNumberOfArrays(); i++)
                {
                    info.ArrayNames.Add(layout.GetArrayNameFromArrayIndex(i));
                }
            }

            info.StreamIDs = withStreamIDs ? AllSettings.Select(s => s.StreamID).ToList() : new List<StreamID>();

            foreach (StreamSettings stream in AllSettings)
            {
                AddStreamToInfo(info, stream);
            }
        }

        private static void AddStreamToInfo(SettingsFileInfo info, StreamSettings stream)
        {
            StreamID id = stream.StreamID;
            int total = stream.InfoStream?.Entities.Count ?? 0;
            int selected = stream.ChannelStateMap == null ? total : stream.ChannelStateMap.GetSelectedChannelIDs().Count;
            double sampleRate = GetSampleRate(stream);

            switch (id.StreamType)
            {
                case EnStreamType.Analog:
                    switch (id.SpecificType)
                    {
                        case EnStreamSpecificType.ElectrodeData:
                            info.HasElectrodeRawData = info.IsElectrodeRawDataSelected = true;
                            info.ElectrodeDataSampleRate = sampleRate;
                            info.TotalElectrodeChannels += total;
                            info.SelectedElectrodeChannels += selected;
                            break;
                        case EnStreamSpecificType.Auxiliary:
                            info.HasAnalogRawData = info.IsAnalogRawDataSelected = true;
                            info.AnalogDataSampleRate = sampleRate;
                            info.TotalAnalogChannels += total;
                            info.SelectedAnalogChannels += selected;
                            break;
                        case EnStreamSpecificType.Digital:
                            info.HasDigitalRawData = info.IsDigitalRawDataSelected = true;
                            info.DigitalDataSampleRate = sampleRate;
                            info.TotalDigitalChannels += total;
                            info.SelectedDigitalChannels += selected;
                            break;
                        case EnStreamSpecificType.Sensor0:
                            info.HasAccelerationData = info.IsAccelerationDataSelected = true;
                            info.AccelerationDataSampleRate = sampleRate;
                            info.TotalAccelerationChannels += total;
                            info.SelectedAccelerationChannels += selected;
                            break;
                        case EnStreamSpecificType.Sensor1:
                            info.HasGyroscopeData = info.IsGyroscopeDataSelected = true;
                            info.GyroscopeDataSampleRate = sampleRate;
                            info.TotalGyroscopeChannels += total;
                            info.SelectedGyroscopeChannels += selected;
                            break;
                        case EnStreamSpecificType.Spike:
                            info.HasFilterData = info.IsFilterDataSelected = true;
                            info.FilterToolTip = AddLine(info.FilterToolTip, id.Name);
                            break;
                    }
                    break;
                case EnStreamType.AnalogHighPass:
                    info.HasFilterData = info.IsFilterDataSelected = true;
                    info.FilterToolTip = AddLine(info.FilterToolTip, id.Name);
                    break;
                case EnStreamType.Cutout:
                    info.HasSpikeCutouts = info.IsSpikeCutoutsSelected = true;
                    info.SpikeCutoutToolTip = AddLine(info.SpikeCutoutToolTip, id.Name);
                    info.TotalSpikeCutoutChannels += total;
                    info.SelectedSpikeCutoutChannels += selected;
                    break;
                case EnStreamType.Timestamp:
                    info.HasSpikeTimestamps = info.IsSpikeTimestampsSelected = true;
                    info.SpikeTimestampToolTip = AddLine(info.SpikeTimestampToolTip, id.Name);
                    info.TotalSpikeTimestampChannels += total;
                    info.SelectedSpikeTimestampChannels += selected;
                    break;
                case EnStreamType.MC_RawData:
                    info.HasSweeps = info.IsSweepsSelected = true;
                    info.SweepsToolTip = AddLine(info.SweepsToolTip, id.Name);
                    info.HasTriggeredDataStreams = true;
                    break;
                case EnStreamType.MC_RawDataAverager:
                    info.HasTriggeredDataStreams = true;
                    break;
                case EnStreamType.Events:
                    info.HasTriggerEvents = info.IsTriggerEventsSelected = true;
                    info.TriggerEventToolTip = AddLine(info.TriggerEventToolTip, id.Name);
                    break;
            }
        }

        /// <summary>
        /// Samples per second of a sampled stream: from the tick (µs) of its first channel, else from
        /// its physical unit settings; 0 when neither is known.
        /// </summary>
        private static double GetSampleRate(StreamSettings stream)
        {
            if (stream.InfoStream is InfoStreamAnalog analog)
            {
                InfoChannel first = analog.Entities.FirstOrDefault(c => c.Tick > 0);
                if (first != null)
                {
                    return 1000000.0 / first.Tick;
                }
            }

            if (stream is SampledDataStreamSettings sampled && sampled.PhysicalUnitInfoHandler != null)
            {
                return (double)sampled.PhysicalUnitInfoHandler.SampleRate;
            }
            return 0;
        }

        private static string AddLine(string text, string line)
        {
            return string.IsNullOrEmpty(text) ? line : text + Environment.NewLine + line;
        }

        /// <summary>
        /// Bytes of the data file(s) on disk next to the settings file.
        /// </summary>
        private long GetDataFileSize()
        {
            return GetDataFilePaths().Where(File.Exists).Sum(n => new FileInfo(n).Length);
        }

        /// <summary>
        /// The data files the settings name, next to the settings file.
        /// </summary>
        internal List<string> GetDataFilePaths()
        {
            string baseName = Path.Combine(Path.GetDirectoryName(SettingsFilePath), Path.GetFileNameWithoutExtension(SettingsFilePath));
            MeaLayout layout = StreamSettings.GetMeaLayout(AllSettings);
            if (!RecorderDataFileSettings.AllInOneFile && layout != null && layout.GetNumberOfArrays() > 0)
            {
                return Enumerable.Range(0, layout.GetNumberOfArrays()).Select(i => GetDataFileName(baseName, layout.GetArrayNameFromArrayIndex(i), null)).ToList();
            }
            return new List<string> { GetDataFileName(baseName, null, null) };
        }
    }
}
