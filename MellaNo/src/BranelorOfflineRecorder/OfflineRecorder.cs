using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Branelor.DataInterface;
using Branelor.DeviceTools;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using CaldaNor;
using CommonInstruments.CommonRecorder;
using ExplorerPlugins.Common;
using GalteLio.InstrumentManagement;

namespace MellaNo.BranelorOfflineRecorder
{
    /// <summary>
    /// Records what its in-ports receive during an analysis run into a new recording in the
    /// recorder data folder (see RecordingWriter). The instrument control switches it on before
    /// the run (EnableRecorder) and off after it; the file is opened when the data processing
    /// starts and closed when it stops or the recorder is switched off. The recording takes the
    /// device, the name and the re-recording history of the explorer the data come from.
    /// </summary>
    [BranelorExtensionMetadata(
    UniqueName = "OfflineRecorder",
    Description = "Records the analysed data into a new recording",
    DisplayName = "Recorder",
    DeviceCategory = "None",
    PaletteCategory = "Recorder",
    Guid = "6C1E8F0B-3D52-4A7E-9B16-2F4D8A0C5E73",
    OperationMode = "Analyzer",
    VersionMajor = 1,
    VersionMinor = 0,
    VersionPatchLevel = 0,
    VersionBuild = "0",
    ReleaseTag = "Public",
    StatusTag = "Standard",
    Cardinality = "Single",
    BundleName = "MellaNo",
    Author = "Contoso Labs",
    Copyright = "(c) 2014 - 2018 Contoso Labs. All rights reserved.",
    Url = "http://www.contoso.example",
    IconImagePath = "Resources/OfflineRecorderIcon.png")]
    public class OfflineRecorder : DataProcessingInstrumentBase, IRecorderInstrument
    {
        /// <summary>
        /// The kinds of stream the recorder takes, one in-port each; every in-port takes any number
        /// of streams.
        /// </summary>
        private static readonly EnStreamType[] RecordedStreamTypes =
        {
            EnStreamType.Analog, EnStreamType.Timestamp, EnStreamType.Cutout, EnStreamType.Events,
            EnStreamType.MC_RawData, EnStreamType.MC_RawDataAverager
        };

        private readonly RecordingWriter recording = new RecordingWriter();
        private readonly OfflineRecorderViewModel viewModel = new OfflineRecorderViewModel();
        private volatile bool isEnabled;

        public OfflineRecorder()
        {
            Settings = new RecorderSettings();
            foreach (EnStreamType streamType in RecordedStreamTypes)
            {
                Ports.AddDataInPort(this, EnPortMultiplicity.Infinite, streamType);
            }

            recording.EvtRecorderIsRecording += HandleIsRecording;
            recording.EvtRecorderError += HandleError;
        }

        public event Action<RecorderIsRecordingEventArgs> EvtRecorderIsRecording;

        public event Action<RecorderErrorEventArgs> EvtRecorderError;

        /// <summary>
        /// Sets the folder to record into and the program version written into the recordings.
        /// The configuration file, the program instance and the manual experiment timer concern
        /// a recorder of a live acquisition; the offline recorder takes its times from the data and
        /// needs none of them. Always OK: the folder is checked when a recording starts.
        /// </summary>
        public ResultTuple Initialize(string pathToRecorderDataFiles, string softwareVersion, string configurationFilePath,
            int programInstance, bool isExperimentTimerManual)
        {
            recording.SoftwareVersion = softwareVersion;
            RecorderDataFilePathChanged(pathToRecorderDataFiles);
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Switching on lets the next data processing start record; switching off ends a
        /// recording.
        /// </summary>
        public void EnableRecorder(bool enable)
        {
            isEnabled = enable;
            if (!enable)
            {
                recording.Stop();
            }
        }

        /// <summary>
        /// The folder for the next recording; a running one goes on where it is.
        /// </summary>
        public void RecorderDataFilePathChanged(string recorderDataFilePath)
        {
            recording.RecorderDataPath = recorderDataFilePath;
            viewModel.RecorderDataPath = recorderDataFilePath;
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            var node = XElement.Parse(xmlSettingsNodeString);
            if (node.FirstNode == null)
            {
                return ResultTuple.CreateOkTuple();
            }

            ResultTuple result = RecorderSettings.FromXmlString(node.FirstNode.ToString(), out RecorderSettings settings);
            if (result.IsOK())
            {
                Settings = settings;
                UserDefinedInstrumentName = settings.UserDefinedName;
                viewModel.UserDefinedInstrumentName = settings.UserDefinedName;
            }
            return result;
        }

        /// <summary>
        /// Keeps the settings of the connected streams: a copy for every new or changed stream.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction,
            out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            notifyOutPort = false;
            if (args.StreamSettings == null)
            {
                return;
            }

            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.StreamRemoved:
                    recording.RemoveStream(args.StreamSettings.StreamID.Guid);
                    break;

                case EnStreamSettingsChangedAction.StreamRemovalRequested:
                    break;

                default:
                    recording.SetStream(args.StreamSettings.Copy());
                    break;
            }
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            if (isEnabled)
            {
                // A recording that cannot start is reported as recorder error; the analysis runs on.
                ExplorerBase explorer = FindExplorer();
                var fileInfo = new DataFileInfo
                {
                    DeviceID = explorer?.GetOriginalDeviceID(),
                    DataSource = explorer?.ID.DisplayName ?? string.Empty,
                    ReRecordingInfos = explorer?.ReRecordingInfos?.Select(r => r.Copy()).ToList() ?? new List<ReRecordingInfo>()
                };
                recording.Start(explorer?.GetOriginalFileName(), fileInfo);
            }
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            recording.Stop();
            return ResultTuple.CreateOkTuple();
        }

        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            if (!IsDataAcquisitionCanceled)
            {
                recording.Write(dataEventArgs);
            }
        }

        protected override FrameworkElement LoadUI()
        {
            return new OfflineRecorderUI { DataContext = viewModel };
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            viewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        /// <summary>
        /// The explorer upstream of the recorder: followed from the in-ports through the instruments
        /// in between (a filter, a spike detector, ...), or null.
        /// </summary>
        private ExplorerBase FindExplorer()
        {
            var seen = new HashSet<IMultichannelSuiteInstrument> { this };
            var pending = new Queue<IMultichannelSuiteInstrument>();
            pending.Enqueue(this);
            while (pending.Count > 0)
            {
                foreach (DataOutPort outPort in pending.Dequeue().Ports.GetDataInPorts().SelectMany(p => p.ConnectedOutPorts))
                {
                    IMultichannelSuiteInstrument source = outPort.ParentInstrument;
                    if (source is ExplorerBase explorer)
                    {
                        return explorer;
                    }
                    if (source != null && seen.Add(source))
                    {
                        pending.Enqueue(source);
                    }
                }
            }
            return null;
        }

        private void HandleIsRecording(RecorderIsRecordingEventArgs args)
        {
            viewModel.IsRecording = args.IsRecording;
            if (args.IsRecording)
            {
                viewModel.CurrentFile = recording.BaseFileName;
                viewModel.LastError = string.Empty;
            }
            EvtRecorderIsRecording?.Invoke(args);
        }

        private void HandleError(RecorderErrorEventArgs args)
        {
            viewModel.LastError = args.Message;
            EvtRecorderError?.Invoke(args);
        }
    }
}
