/*
 * Opens a recorded raw-data file and drives both its display and its replay to connected
 * instruments. A settings file next to the data file is read first. From it the sampled electrode
 * stream, an optional trigger event stream and an optional auxiliary stream are chosen. The output
 * ports are rebuilt from those choices and the MEA layout buttons and displays are filled in. A
 * Reader, two exploration caches and a Dispatcher are then opened on the data file: the caches
 * serve on-demand display and exploration, and the dispatcher replays the whole file when
 * acquisition starts. Initialize must run before LoadUI or OpenFile, because it creates the view
 * model that almost every other method dereferences.
 */
using ExplorerPlugins.Common;
using ExplorerPlugins.Common.EventDisplay;
using ExplorerPlugins.Common.ExplorationCache;
using ExplorerPlugins.Common.ExplorerEvents;
using ExplorerPlugins.Common.Panlab;
using ExplorerPlugins.Common.VideoSyncToTimeMapper;
using Branelor.DeviceTools;
using AlvaLio.ExplorerDisplay;
using GalteLio.InstrumentManagement;
using Branelor.RawDataFileIO;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using SciChart.Core.Extensions;
using AlvaLio.Common;
using AlvaLio.EventExplorerDisplay;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorVideoAnnotationHandling;

using System.Windows;
using Branelor.MeaConfigurations;
using BranelorUserControls;
using Branelor.Dispatcher;
using CaldaNor;

using ExplorerWithEvents = ExplorerPlugins.Common.ExplorerWithEvents;
using ExplorerSettingsWithEvents = ExplorerPlugins.ValreMex.ExplorerSettingsWithEvents;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CampdenDataHandling;
using Branelor.DataInterface;
using WpfTools;
using BranelorSDK.Core.ExtensionDefinitions;
using Branelor.DataStream;
using GalteLio;
using YAXLib;

namespace ExplorerPlugins.ValreMex
{
    /// <summary>
    /// Extension metadata the host reads to list this explorer as a single-instance data source.
    /// The class implements IDataAcquisition, so StartDataAcquisition turns an opened file into a
    /// replay through the dispatcher.
    /// </summary>
    [BranelorExtensionMetadata(UniqueName = "RawDataExplorer",
        Description = "Electrode raw data Explorer", DisplayName = "Raw Data Explorer",
        DeviceCategory = "DataSource",
        PaletteCategory = "Data Sources",
        Guid = "1BACC09C-E694-4950-9498-1EA1019D7F49",
        OperationMode = "Analyzer",
        VersionMajor = 1,
        VersionMinor = 6,
        VersionPatchLevel = 0,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "Standard",
        Cardinality = "Single",
        BundleName = "BranelorExplorerPlugins",
        Author = "Example Instruments GmbH",
        Copyright = "(c) 2014 - 2017 Example Instruments GmbH. All rights reserved.",
        Url = "http://www.instruments.example",
        IconImagePath = "Resources/DataSourceIcon.png")]
    public class RawDataExplorer : ExplorerWithEvents, IDataAcquisition
    {
        /// <summary>
        /// Event is used to enable/disable a  given instrument
        /// </summary>
        public event Action<string, bool> EvtEnableSingleInstrument;

        /// <summary>
        /// Event is sent to start calculations
        /// </summary>
        public event Action<StartDataProcessingEventArgs> EvtStartDataProcessing;

        /// <summary>
        /// Event is sent for each raw data packet of the dispatcher
        /// </summary>
        public event Action<DispatcherRawDataEventArgs> EvtDispatcherRawDataInt32;

        /// <summary>
        /// Event is sent to stop calculations
        /// </summary>
        public event Action EvtDispatcherFinished;

        /// <summary>
        /// Created by OpenReader for each opened data file, keyed on the selected sampled stream's
        /// Guid. ExploreChunk reads display and packet data from it, and ReloadData reads the
        /// subsampled overview for the range displays from it.
        /// </summary>
        private IRawDataExplorationCache<int> rawDataExplorationCache;
        /// <summary>
        /// Null when the settings file has no auxiliary layout. ExploreChunk skips all auxiliary
        /// work while it is null.
        /// </summary>
        private IRawDataExplorationCache<int> auxiliaryDataExplorationCache;
        /// <summary>
        /// OpenReader cancels and replaces this source for every file it opens. A range-display
        /// load still running for the previous file is therefore stopped by the cancellation that
        /// ReloadData catches.
        /// </summary>
        private CancellationTokenSource previewRenderTaskCancellationTokenSource;
        /// <summary>
        /// Set by Initialize, handed once to the view model in LoadUI and then set to null, so a
        /// later LoadUI passes null instead of the same file again.
        /// </summary>
        private string explorerDataFileToOpen;
        /// <summary>
        /// Sampled stream chosen from the settings file. It is the source for the raw-data out
        /// port, the channel state map behind every channel filter, and the layout used for array
        /// indices.
        /// </summary>
        private SampledDataStreamSettings selectedSettings;
        /// <summary>
        /// Auxiliary analog settings from the settings file. A non-null MeaLayout on them is what
        /// enables the auxiliary cache and display.
        /// </summary>
        private SampledDataStreamSettings selectedAuxiliarySettings;
        /// <summary>
        /// Trigger event stream matched by StreamID, or null when none matches. Null removes the
        /// event out port on the next rebuild and makes HasEventData false.
        /// </summary>
        private StreamSettings selectedEventSettings;
        /// <summary>
        /// Filled through a ref argument in DisplaySelectedStreamData and returned as is by
        /// GetOriginalFileName.
        /// </summary>
        private string originalFileName;
        /// <summary>
        /// Path of the opened recording without extension. It is the base for the settings lookup,
        /// the per-array data file names, the default annotation file and the name given to file
        /// event bundles.
        /// </summary>
        private string currentDataFileWithoutExtension;
        /// <summary>
        /// Holds the session only when it was valid at OpenFile, otherwise null. Null sends
        /// SendSyncVideoFilename down the plain video-list branch and turns time codes off in
        /// SendSyncVideoTriggerToRecording.
        /// </summary>
        private CampdenSessionIdentifier currentSid;
        /// <summary>
        /// One of the conditions SendSyncVideoTriggerToRecording requires before it computes a
        /// video time code instead of sending -1.
        /// </summary>
        private bool currentFileIsFromCampdenDevice;
        /// <summary>
        /// When true, Start replays every available electrode hardware ID and every event entity ID
        /// instead of only those of the selected array.
        /// </summary>
        private bool currentAllInOneFile;
        /// <summary>
        /// Events read from the reader at OpenFile, grouped into bundles. OpenFile resets the name
        /// to null and the Guid to empty first, and SendEventBundlesFromFile sends nothing until
        /// both are set again.
        /// </summary>
        private (string eventFilename, Guid guid, List<EventBundle> list) eventsFromFile;

        /// <summary>
        /// Is there an events file associated
        /// </summary>
        private bool HasEventData => selectedEventSettings != null;

        /// <summary>
        /// The base view model field holds a RawDataExplorerViewModel once Initialize has run.
        /// Before that this property is null, and only a few callers guard against that with ?. .
        /// </summary>
        private RawDataExplorerViewModel ViewModel => (RawDataExplorerViewModel)explorerWithEventsViewModel;

        /// <summary>
        /// Gets the RawDataExplorer settings.
        /// </summary>
        public RawDataExplorerSettings RawDataExplorerSettings
        {
            // The constructor stores a RawDataExplorerSettings in Settings, and
            // SetSettingsFromXmlString replaces it with the same type, so this cast holds for both
            // paths.
            get { return (RawDataExplorerSettings)Settings; }
            private set { Settings = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RawDataExplorer()
            : base()
        {
            // Settings are created before anything else because Initialize and SetDataPath write
            // their paths straight into them.
            Settings = new RawDataExplorerSettings();

            // Placeholder sampled raw-data port so the explorer has connectable outputs before any
            // file is opened. RecreateOutPortWithSelectedSettings later removes it and adds the
            // settings read from the file.
            var dataOutSettings = new SampledDataStreamSettings(
                streamType: EnStreamType.AnalogRawData,
                specificType: EnStreamSpecificType.AnalogRawData,
                displayedName: "Electrode Raw Data")
            {
                PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler(),
                InfoStream = new InfoStreamAnalog()
            };
            AddDataOutPort(dataOutSettings);

            // Placeholder event port, replaced in the same way once a trigger event stream is
            // chosen from the file.
            var eventDataOutSettings = new StreamSettings(
                streamType: EnStreamType.EventData,
                specificType: EnStreamSpecificType.EventData,
                displayedName: "Events",
                isFullyIntegrated: false)
            {
                InfoStream = new InfoStreamEvent()
            };
            AddDataOutPort(eventDataOutSettings);

            // Registers the internal sync out port that SendSyncVideoFilename and
            // SendSyncVideoTriggerToRecording later fetch through SyncPorts.GetSyncOutPort.
            var syncChannelSettings = new SyncChannelSettings();
            SetEnumeratorInChannelSettings(syncChannelSettings);

            // Stays empty until Initialize supplies the file to open.
            explorerDataFileToOpen = string.Empty;

            // Mapper between video time codes and raw-data microseconds. Its ExperimentDuration is
            // also sent as TimeRelative when a video is opened.
            videoSyncNavigator = new VideoSyncToTimeMapper();
        }

        /// <summary>
        /// Sets the settings of the instrument.
        /// </summary>
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles,
            string pathToCustomLayouts)
        {
            RawDataExplorerSettings newSettings;
            // The incoming XML wraps the settings in an outer element, so only its first child
            // node is handed to the parser. A string with no child node makes FirstNode null and
            // the ToString call throws.
            ResultTuple result = ExplorerSettingsWithEvents.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out newSettings);
            // The settings written by FromXmlString replace the current ones, and the user-defined
            // name is then copied out to the instrument.
            RawDataExplorerSettings = newSettings;
            UserDefinedInstrumentName = RawDataExplorerSettings.UserDefinedName;
            return result;
        }

        /// <summary>
        /// Loads the UI.
        /// </summary>
        protected override System.Windows.FrameworkElement LoadUI()
        {
            // The root UI gets the whole view model as data context. The lines below then bind
            // each sub-display to its own child view model, because these controls do not inherit
            // the data context they need.
            var ui = new RawDataExplorerUI
            {
                DataContext = explorerWithEventsViewModel
            };

            ui.Display.DataContext = ViewModel.ExplorerDataDisplayVm;
            ui.Display.RangeZoomDisplay.DataContext = ViewModel.ExplorerDataDisplayVm.ExplorerRangeZoomDisplayViewModel;
            ui.Display.RangeOverviewDisplay.DataContext = ViewModel.ExplorerDataDisplayVm.ExplorerRangeOverviewDisplayViewModel;
            ui.Display.SecondRangeZoomDisplay.DataContext =
                ViewModel.ExplorerDataDisplayVm.ExplorerSecondRangeZoomDisplayViewModel;

            // The layout control receives its view model together with both of its well-selector
            // controls, so that the 6-well and 9-well selectors are wired at the same time.
            ui.MeaLayoutDisplayCtrl.SetDataContext(ViewModel.MeaLayoutDisplayCtrlViewModel,
                ui.MeaLayoutDisplayCtrl.Mea6WellArraySelector, ui.MeaLayoutDisplayCtrl.Mea9WellArraySelector);

            // The view must be set on the view model before the file to open is passed on. The
            // field is then cleared so the same file is only handed over by this first load.
            ViewModel.SetView(ui);
            ViewModel.SetDataFileToOpen(explorerDataFileToOpen);
            explorerDataFileToOpen = null;
            return ui;
        }

        /// <summary>
        /// Initializes paths, options and the view model.
        /// </summary>
        public void Initialize(string pathToConfigFiles, string pathToCustomLayouts, OfflineEplorerDataPaths dataPaths, OfflineExplorerOptions options, string dataFileToOpen, string userCfgPath, bool applicationSettingsEventDisplayShowEmptyEventChannels, string recorderDataFilePath)
        {
            // SetDataPath is called while the view model does not yet exist, so its ViewModel?.
            // calls do nothing here and only the settings receive the paths.
            SetDataPath(dataPaths, options);
            RawDataExplorerSettings.PathToConfigFiles = pathToConfigFiles;
            RawDataExplorerSettings.PathToCustomLayouts = pathToCustomLayouts;
            explorerDataFileToOpen = dataFileToOpen;
            RawDataExplorerSettings.PathToUserConfig = userCfgPath;
            eventDisplayShowEmptyEventChannels = applicationSettingsEventDisplayShowEmptyEventChannels;
            // Created last, after every path and option has been stored. From here on ViewModel is
            // non-null for the rest of the explorer's lifetime.
            explorerWithEventsViewModel = new RawDataExplorerViewModel(this, options, recorderDataFilePath);
        }

        /// <summary>
        /// Handles the user defined instrument name changed.
        /// </summary>
        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            // Keeps the name shown in the view in step with the name set on the instrument.
            ViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        /// <summary>
        /// Opens the selected file.
        /// </summary>
        /// <param name="dataFileWithoutExtension">the file name without the extension.</param>
        /// <param name="selectedStreamID">Stream ID used to identify the electrode stream.</param>
        /// <param name="selectedTriggerEventStreamID">Stream ID used to identify the trigger events stream.</param>
        public Tuple<ResultTuple, ResultTuple> OpenFile(string dataFileWithoutExtension, CampdenSessionIdentifier sid, string abetFile,
            string annotationFile, List<string> videoFiles, StreamID selectedStreamID, StreamID selectedTriggerEventStreamID, int selectedArrayIndex,
            bool fileIsFromCampdenDevice, PanlabSmartEventFiles smartEventFiles, bool allInOneFile)
        {
            // These fields must be set before DisplaySelectedStreamData runs, because it reads the
            // file path, and the later video and event steps read the rest.
            currentDataFileWithoutExtension = dataFileWithoutExtension;
            currentVideoFiles = videoFiles;
            currentFileIsFromCampdenDevice = fileIsFromCampdenDevice;
            currentAllInOneFile = allInOneFile;

            // An invalid or missing session is stored as null, so later code only has to test
            // currentSid for null.
            if (sid != null && sid.IsValid)
            {
                currentSid = sid;
            }
            else
            {
                currentSid = null;
            }

            // Store select array index
            RawDataExplorerSettings.SelectedArrayIndex = selectedArrayIndex;

            // Notify instruments
            SendSyncVideoClose();

            // Clears the bundles of any previous file, so SendEventBundlesFromFile stays silent
            // unless this file's reader produces new ones.
            eventsFromFile.eventFilename = null;
            eventsFromFile.guid = Guid.Empty;
            eventsFromFile.list = new List<EventBundle>();

            // Stream settings and data are opened first. Event panel, video and annotation setup
            // only run when this succeeds; otherwise the second element of the returned tuple
            // stays null.
            ResultTuple result = DisplaySelectedStreamData(true, selectedStreamID, selectedTriggerEventStreamID);

            ResultTuple eventPanelResult = null;

            if (result.IsOK())
            {
                currentAbetFile = abetFile;

                // Returns the event panel result together with a flag telling whether the external
                // smart event files yielded data.
                var tuple = DisplayEventData(abetFile, smartEventFiles);
                eventPanelResult = tuple.Item1;
                var hasPanlabData = tuple.Item2;
                // The panel is enabled only when the original device ID passes one of the two
                // device checks and event data was found. A null view model skips the call.
                ViewModel?.SetPanlabActive((GetOriginalDeviceID().IsW2100Device() || GetOriginalDeviceID().IsMe2100Device()) && hasPanlabData);

                // wait till we have our settings
                if (selectedSettings != null)
                {
                    // A video filename is sent only for a valid session or when at least one plain
                    // video file was given.
                    if (currentSid != null || (currentVideoFiles != null && currentVideoFiles.Count >= 1))
                    {
                        SendSyncVideoFilename();
                    }

                    // clear previous video annotations, if any
                    ClearVideoAnnotations();

                    // default annotation file is data file (without extension) + ".msra"
                    if (AnnotationFileHandling.IsValidAnnotationFile(annotationFile))
                    {
                        // A valid annotation file is stored and read. HandleAnnotationFileChanged
                        // is async void, so OpenFile returns before those annotations are shown.
                        RawDataExplorerSettings.PathToAnnotationFile = annotationFile;
                        HandleAnnotationFileChanged(RawDataExplorerSettings.PathToAnnotationFile);
                    }
                    else
                    {
                        // Otherwise the path is only preset to the data file name plus ".msra" and
                        // nothing is read. SaveVideoTriggerEvent later writes to this path.
                        RawDataExplorerSettings.PathToAnnotationFile = currentDataFileWithoutExtension + ".msra";
                    }
                }

                // Create list of all events and converted them to an event bundle
                if (reader != null)
                {
                    // Bundles are tagged with the data file path and the file header Guid. Both
                    // values are needed for SendEventBundlesFromFile to send anything.
                    eventsFromFile.eventFilename = currentDataFileWithoutExtension;
                    eventsFromFile.guid = reader.FileHdr.Guid;

                    // read every event from every RecordingHeader into a EventBundle
                    foreach (var recordingHeader in reader.RecordingHdr.Values)
                    {
                        var recordingID = recordingHeader.RecordingID;

                        foreach (var eventStream in recordingHeader.EventStreams.Values)
                        {
                            var streamID = eventStream.Stream;
                            // One event list per entity of this stream, keyed by entity ID and
                            // read from the reader for this recording and stream.
                            Dictionary<int, List<DataEvent<int>>> dataEvents = new Dictionary<int, List<DataEvent<int>>>();
                            foreach (var ent in eventStream.Entities)
                            {
                                dataEvents.Add(ent.ID, reader.GetEvents<int>(recordingID, streamID, ent.ID));
                            }

                            // create an eventbundle out of the recordingID, the eventStream and the stream list per eentity/event
                            eventsFromFile.list.Add(new EventBundle(eventStream, recordingID, dataEvents));
                        }
                    }
                }

                // Runs even when no reader was opened. In that case the filename is still null and
                // nothing is sent.
                SendEventBundlesFromFile();
            }

            // Item1 is the stream-open result and Item2 the event panel result, which is null when
            // Item1 failed.
            return Tuple.Create(result, eventPanelResult);
        }

        /// <summary>
        /// Set the settings of another trigger.
        /// </summary>
        public void SetSelectedTriggerEventStream(StreamID streamID)
        {
            ExperimentSettingsInfo exptSettingsInfo;
            // Re-reads the settings file, which also refreshes streamSettingsPersistent.
            // Instruments are disconnected while the event port is swapped and reconnected
            // afterwards. If the file cannot be read, nothing changes. If no trigger stream
            // matches streamID, the event port is removed and not re-added.
            if (new SettingsFileHandler(RawDataExplorerSettings.PathToDataFiles, RawDataExplorerSettings.PathToConfigFiles).OpenSettingsFile(currentDataFileWithoutExtension, out streamSettingsPersistent, false, out exptSettingsInfo).IsOK())
            {
                OnEvtDisconnectInstrumentsFromExplorer();
                selectedEventSettings = streamSettingsPersistent.GetTriggerEventSettings().FirstOrDefault(ss => ss.StreamID.Equals(streamID));
                RecreateOutPortWithSelectedSettings();
                OnEvtReconnectInstrumentsToExplorer();
            }
        }

        /// <summary>
        /// Display data of the selected stream
        /// </summary>
        public ResultTuple DisplaySelectedStreamData(bool fromOpenFile, StreamID selectedStreamID, StreamID selectedTriggerEventStreamID)
        {
            // Called by OpenFile with fromOpenFile true. When another caller passes false, the
            // cursor keeps its current position.
            var sps = new SettingsFileHandler(RawDataExplorerSettings.PathToDataFiles, RawDataExplorerSettings.PathToConfigFiles);
            sps.GetOriginalFileName(currentDataFileWithoutExtension, ref originalFileName);
            ExperimentSettingsInfo exptSettingsInfo;
            // Everything below depends on streamSettingsPersistent, which this call fills in. A
            // failure skips straight to the error box.
            var result = sps.OpenSettingsFile(currentDataFileWithoutExtension, out streamSettingsPersistent, false, out exptSettingsInfo);
            if (result.IsOK())
            {
                // Must follow a successful settings load, because the re-recording entry copies
                // recorder start and stop times from the loaded settings.
                AddReRecordingInfo();
                ViewModel.HasTriggerEvents = streamSettingsPersistent.HasTriggerEvents();

                // Chooses the sampled stream by ID. Later steps of this method use the result
                // without a null check.
                selectedSettings = streamSettingsPersistent.GetSampledDataStreamSettings(selectedStreamID);

                // Must run before the channel state map is copied for the layout buttons, because
                // it rebuilds that map for one multiwell layout.
                FilterChannelStateMap(selectedSettings);

                // Null when no trigger event stream carries the requested ID.
                selectedEventSettings = streamSettingsPersistent.GetTriggerEventSettings().FirstOrDefault(ss => ss.StreamID.Equals(selectedTriggerEventStreamID));
                selectedAuxiliarySettings = streamSettingsPersistent.GetAnalogRawDataSettings();

                // Handle F2 MEA
                if (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout() && !selectedSettings.MeaLayout.IsW2100Multiwell)
                {
                    // Replaces the stored layout with a multi-linear layout built from the file's
                    // multi-linear info, laid out in 8 columns, unless the layout is already a
                    // multiwell layout of the device type that the check names.
                    selectedSettings.MeaLayout = MeaLayout.CreateMultiLinearLayout(true,
                        selectedSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo, hardwarePrefix: "Wireless",
                        elementNamePrefix: "MultiLinear", layoutName: "Linear", gridColumns: 8);
                }

                // Instruments are disconnected before the ports are rebuilt. They are reconnected
                // further down only once a file has been opened, or once the multiwell path
                // starts.
                OnEvtDisconnectInstrumentsFromExplorer();
                RecreateOutPortWithSelectedSettings();

                // The headstage selector is offered for multi-linear layouts and for the device's
                // multiwell recordings.
                ViewModel.AllowHeadstageSelection = streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout() ||
                                                    streamSettingsPersistent.RecorderDataFileSettings.W2100MultiWell;

                if (streamSettingsPersistent.RecorderDataFileSettings.W2100MultiWell) // this path is for W2100 4-SU only when this code is executed
                {
                    // Serial-number entries come from every array of the layout. The preselected
                    // entry is built from the stored array index, and for one device family it
                    // uses the multiwell array name as its display text.
                    var serialNumbers = GetMultiLinearSerialNumbers();

                    var arrayName = GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(RawDataExplorerSettings.SelectedArrayIndex);
                    var displayedName = arrayName;
                    if (GetOriginalDeviceID().IsW2100Device())
                    {
                        displayedName = GetSelectedSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(RawDataExplorerSettings.SelectedArrayIndex);
                    }

                    var firstSerialNumberInfo = new RawDataExplorerViewModel.SerialNumberInfo(
                        arrayName, RawDataExplorerSettings.SelectedArrayIndex, displayedName);
                    ViewModel.InitMultiLinearSerialNumbers(serialNumbers, firstSerialNumberInfo);
                }
                else if (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
                {
                    // One entry per serial number. Each entry's index is its position in the list,
                    // and the serial number serves as both name and display text. First() throws
                    // when the layout reports no serial numbers.
                    var serialNumberInfos = new List<RawDataExplorerViewModel.SerialNumberInfo>();
                    var serialNumbers = GetSelectedSettings().MeaLayout.GetSerialNumbers();
                    int index = 0;

                    foreach (var sn in serialNumbers)
                    {
                        serialNumberInfos.Add(new RawDataExplorerViewModel.SerialNumberInfo(sn, index, sn));
                        index++;
                    }

                    var firstSerialNumberInfo = serialNumberInfos.First();
                    ViewModel.InitMultiLinearSerialNumbers(serialNumberInfos, firstSerialNumberInfo);
                }

                // A copy is taken so that the selection state used for the buttons can be
                // generated without changing the settings' own map.
                var selectedStreamSettingsChannelStateMap = GetSelectedSettings().ChannelStateMap.Copy();
                selectedStreamSettingsChannelStateMap.GenerateMapWithSelection(GetSelectedSettings().ChannelStateMap);

                // A single-array layout only initializes the button panel when it is not
                // multi-linear. Single-array multi-linear layouts keep the panel state set
                // elsewhere.
                if (selectedSettings.MeaLayout.GetNumberOfArrays() == 1)
                {
                    if (!streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
                    {
                        ViewModel.MeaLayoutDisplayCtrlViewModel.IsMultiwellLayout = false;
                        ViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellSelectorVisible = false;
                        ViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellSelectorVisible = false;
                        ViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(selectedSettings.MeaLayout);

                        // Each channel's stored state selects or deselects the button of the
                        // electrode with that hardware ID.
                        foreach (var channelState in selectedStreamSettingsChannelStateMap.ChannelIDs)
                        {
                            var element = selectedSettings.MeaLayout.GetElectrodeFromHardwareID(channelState.Key);
                            ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(element, channelState.Value);
                        }
                    }
                }
                else
                {
                    // Multiwell layouts show the selector that matches the well count. Any count
                    // other than 6 or 9 hides both selectors.
                    ViewModel.MeaLayoutDisplayCtrlViewModel.IsMultiwellLayout = true;
                    ViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellSelectorVisible = streamSettingsPersistent.RecorderDataFileSettings.MultiwellType == 6;
                    ViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellSelectorVisible = streamSettingsPersistent.RecorderDataFileSettings.MultiwellType == 9;

                    // Only the selected array is shown. The buttons use array 0 of this
                    // single-array layout, and their states are looked up by hardware ID in the
                    // full map, which means that layout keeps the original hardware IDs.
                    var singleArrayMeaLayout = MeaLayout.GetMeaLayoutForArray(RawDataExplorerSettings.SelectedArrayIndex,
                        selectedSettings.MeaLayout);

                    var buttonPanelState = new MultiwellLayoutSettings
                    {
                        SelecteArrayColumn = 0,
                        SelecteArrayRow = 0,
                        SelectedArrayIndex = 0
                    };

                    // deselect the 'dead' electrodes
                    buttonPanelState.InitButtonStates(singleArrayMeaLayout, null, ButtonPanelItem.EnMeaButtonState.Selected);

                    ViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(singleArrayMeaLayout);

                    // Every selector starts on the stored array index, so the selected well
                    // matches the data file that is about to be opened.
                    ViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellArraySelectorViewModel.InitSelectedArrayIndex(RawDataExplorerSettings.SelectedArrayIndex);
                    ViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellArraySelectorViewModel.InitSelectedArrayIndex(RawDataExplorerSettings.SelectedArrayIndex);
                    ViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellArraySelectorViewModel.InitSelectedArrayIndex(RawDataExplorerSettings.SelectedArrayIndex);

                    var hardwareIDs = singleArrayMeaLayout.GetHardwareIDsForArray(0);
                    foreach (var hwid in hardwareIDs)
                    {
                        var electrode = singleArrayMeaLayout.GetElectrodeFromHardwareID(hwid);
                        ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, selectedStreamSettingsChannelStateMap.ChannelIDs[hwid]);
                    }
                }

                // The panel is enabled only after all button states have been set.
                ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.IsEnabled = true;
                FilterChannelIdsOfSelectedLayoutArray(RawDataExplorerSettings.SelectedArrayIndex);

                // if this operation is invoked by another module such as BatchProcessing, we want to get the data from the start of the file
                if (fromOpenFile)
                {
                    // Set start of cursor to start of view
                    ViewModel.ExplorerDataDisplayVm.TimeOffsetInMilliSec = 0;

                    // Converts milliseconds to seconds for the zoom axis. With the offset reset to
                    // 0 and a 100 ms interval, the axis runs from 0.0 to 0.1 s.
                    ViewModel.ExplorerDataDisplayVm.ExplorerZoomDisplayViewModel.SetXAxisRange(ViewModel.ExplorerDataDisplayVm.TimeOffsetInMilliSec / 1000.0,
                        (ViewModel.ExplorerDataDisplayVm.TimeOffsetInMilliSec + ViewModel.ExplorerDataDisplayVm.TimeIntervalInMilliSec) / 1000.0);
                }

                // The stored array index is copied onto the stream settings before any data file
                // is opened, so ports built from them carry the same index.
                selectedSettings.SelectedArrayIndex = RawDataExplorerSettings.SelectedArrayIndex;

                /*
                 * This IF is used to render the whole multiwell layout or the multiwell content of an SU
                 * for normal SU we only load the file specified in the .xset
                 */
                if (streamSettingsPersistent.RecorderDataFileSettings.MultiwellType > 0 ||
                    streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
                {
                    // In this path the file-opened event and the reconnection come before
                    // HandleSelectedArrayChanged opens the array's own data file. Its result
                    // becomes this method's result.
                    OnEvtExplorerFileOpened(new ExplorerFileOpenedEventArgs(this));
                    OnEvtReconnectInstrumentsToExplorer();
                    result = HandleSelectedArrayChanged(fromOpenFile, RawDataExplorerSettings.SelectedArrayIndex);
                }
                else
                {
                    // A single-array recording opens the one data file named by the settings,
                    // asked for with no array name. The opened event and reconnection follow only
                    // when the reader opens successfully.
                    string dataFileName = streamSettingsPersistent.GetDataFileName(currentDataFileWithoutExtension, null, null);
                    var pathToDataFile = Path.Combine(RawDataExplorerSettings.PathToDataFiles, dataFileName);
                    result = OpenReader(pathToDataFile);

                    if (result.IsOK())
                    {
                        OnEvtExplorerFileOpened(new ExplorerFileOpenedEventArgs(this));
                        OnEvtReconnectInstrumentsToExplorer();
                    }
                }
            }
            else
            {
                // A settings load failure is both shown to the user and returned. No ports or
                // displays are changed in that case.
                StandardMessageBoxes.DisplayStandardErrorMessage("Could not load settings file " + currentDataFileWithoutExtension + ": " + result.Message);
            }

            return result;
        }

        /// <summary>
        /// Restrict settings to current portion of mea layout w2100 on recording only
        /// </summary>
        /// <param name="settings">the settings to filter</param>
        private void FilterChannelStateMap(SampledDataStreamSettings settings)
        {
            // Acts only when the map holds 60 channels and the layout has that exact MeaID. Every
            // other map is left unchanged.
            if (settings != null)
            {
                MeaLayout meaLayout = settings.MeaLayout;

                // filter multiwell settings/settings list
                bool is6Well = meaLayout.MeaID == "6Well_60MEA_200_30";
                if (selectedSettings.ChannelStateMap.GetNumberOfChannels() == 60 && is6Well)
                {
                    // The keys are copied to a list first, because the map is cleared below while
                    // they are still needed.
                    var channelIDs = new List<int>(selectedSettings.ChannelStateMap.ChannelIDs.Keys);

                    var oldChannelStateMap = selectedSettings.ChannelStateMap.Copy();
                    // The map is cleared after its channel IDs and states are copied, so the states
                    // can be restored from the copy.
                    selectedSettings.ChannelStateMap.ChannelIDs.Clear();

                    // The map is rebuilt array by array, adding each array's channels in their
                    // original key order. For example, with array 0 holding {1,2}, array 1 holding
                    // {3} and the old keys {3,1,2}, the new order is 1, 2, 3. Channels in no array
                    // are dropped.
                    int arrayCount = meaLayout.GetNumberOfArrays();
                    for (int arrayIndex = 0; arrayIndex < arrayCount; arrayIndex++)
                    {
                        var hardwareIDsInArray = selectedSettings.MeaLayout.GetHardwareIDsForArray(arrayIndex);

                        foreach (int channelId in channelIDs)
                        {
                            if (hardwareIDsInArray.Contains(channelId))
                            {
                                settings.ChannelStateMap.ChannelIDs.Add(channelId, oldChannelStateMap.ChannelIDs[channelId]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the serial number infos of the arrays.
        /// </summary>
        /// <returns>a collection of serial number infos</returns>
        private List<RawDataExplorerViewModel.SerialNumberInfo> GetMultiLinearSerialNumbers()
        {
            // One entry per array index in MultiWellInfo. What is shown for each entry depends on
            // the original device ID.
            var serialNumbers = new List<RawDataExplorerViewModel.SerialNumberInfo>();

            // loop over arrays, extracting the serial number of the multilinear array
            for (int arrayIndex = 0; arrayIndex < selectedSettings.MeaLayout.MultiWellInfo.NumberOfArrays; ++arrayIndex)
            {
                var arrayName = GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);

                // For IsScuDevice recordings the headstage serial number is the array name stored
                // in the array info. Arrays whose name fails the serial number check are left out,
                // so the list's array indices can have gaps.
                if (GetOriginalDeviceID().IsScuDevice())
                {
                    var htsSerialNumber = selectedSettings.MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].ArrayName;

                    // only arrays with a valid headstage serial number are listed
                    if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(htsSerialNumber))
                    {
                        serialNumbers.Add(new RawDataExplorerViewModel.SerialNumberInfo(arrayName, arrayIndex, htsSerialNumber));
                    }
                }
                else if (GetOriginalDeviceID().IsW2100Device())
                {
                    // when the recording was made with W2100 multiwell headstages -> show the multiwell array name
                    var multiwellArrayName = GetSelectedSettings().MeaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex);
                    // For this device family the display text is the multiwell array name, while
                    // the plain array name is still passed as the entry name.
                    serialNumbers.Add(new RawDataExplorerViewModel.SerialNumberInfo(arrayName, arrayIndex, multiwellArrayName));
                }
                else
                {
                    // Other devices show the plain array name as both name and display text.
                    serialNumbers.Add(new RawDataExplorerViewModel.SerialNumberInfo(arrayName, arrayIndex, arrayName));
                }
            }

            return serialNumbers;
        }

        /// <summary>
        /// Configure output ports for selected settings
        /// </summary>
        private void RecreateOutPortWithSelectedSettings()
        {
            // Existing ports are removed before the new ones are added. When the selected settings
            // are null, the port for that stream type stays absent and GetDataOutPort returns null
            // for it afterwards.
            var outPort = Ports.GetDataOutPort(EnStreamType.AnalogRawData);
            if (outPort != null)
            {
                RemoveOutPort(EnStreamType.AnalogRawData);
            }

            var eventsOutPort = Ports.GetDataOutPort(EnStreamType.EventData);
            if (eventsOutPort != null)
            {
                RemoveOutPort(EnStreamType.EventData);
            }

            if (selectedSettings != null)
            {
                AddDataOutPort(selectedSettings);
            }

            if (selectedEventSettings != null)
            {
                AddDataOutPort(selectedEventSettings);
            }
        }

        /// <summary>
        /// Adds a re-recording entry for the current file
        /// </summary>
        private void AddReRecordingInfo()
        {
            // Builds the entry for this explorer pass. Start later writes the replay time window
            // into the last entry of the list, which is this one.
            var reRecordingInfo = new ReRecordingInfo();
            reRecordingInfo.ExplorerName = ID.UniqueName;
            reRecordingInfo.OriginalFileName = Path.GetFileName(currentDataFileWithoutExtension);
            reRecordingInfo.DateTimeRecorderStart = streamSettingsPersistent.RecorderDataFileSettings.DateTimeRecorderStart;
            reRecordingInfo.DateTimeRecorderStop = streamSettingsPersistent.RecorderDataFileSettings.DateTimeRecorderStop;
            reRecordingInfo.TimeOffsetFirstRecordedData = streamSettingsPersistent.RecorderDataFileSettings.TimeOffsetFirstRecordedData;
            reRecordingInfo.TimeOffsetLastRecordedData = streamSettingsPersistent.RecorderDataFileSettings.TimeOffsetLastRecordedData;
            // The running program's version is recorded as the software version of the pass.
            reRecordingInfo.SoftwareVersion = GlobalEnvironment.ProgramVersion.ToString();

            // The list is rebuilt on every settings load, so entries from an earlier open in this
            // session do not pile up.
            ReRecordingInfos = new List<ReRecordingInfo>();

            if (streamSettingsPersistent.RecorderDataFileSettings.ReRecordingInfos != null)
            {
                // Earlier passes stored in the file come first, as copies, so editing the list
                // cannot change the loaded settings.
                foreach (var reRecordingSetting in streamSettingsPersistent.RecorderDataFileSettings.ReRecordingInfos)
                {
                    ReRecordingInfos.Add(reRecordingSetting.Copy());
                }
            }

            if (ReRecordingInfos == null)
            {
                ReRecordingInfos = new List<ReRecordingInfo>();
            }

            ReRecordingInfos.Add(reRecordingInfo);
        }

        /// <summary>
        /// Open raw data file.
        /// </summary>
        private ResultTuple OpenReader(string filename)
        {
            // If the selected array has no selected channels, no reader is opened and OK is
            // returned, so the previous reader, dispatcher and caches stay in place.
            var result = ResultTuple.CreateOkTuple();
            var selectedChannelIds = FilterChannelIdsOfSelectedLayoutArray(RawDataExplorerSettings.SelectedArrayIndex);
            if (selectedChannelIds.Count > 0)
            {
                reader = new Reader();

                // The range-preview load for the previous file is cancelled before the new one is
                // prepared.
                previewRenderTaskCancellationTokenSource?.Cancel();
                previewRenderTaskCancellationTokenSource = new CancellationTokenSource();
                try
                {
                    reader.FileOpen(filename);
                    // The reader and the dispatcher each open the same file. The reader backs the
                    // exploration cache and the displays, while the dispatcher streams the file
                    // when acquisition starts.
                    rawDataExplorationCache = new ConcurrentRawDataExplorationCache<int>(reader, filename,
                        selectedSettings.StreamID.Guid);
                    // All four handlers are attached before FileOpen, so the dispatcher has its
                    // raw-data, event, stream-finished and state routes in place before the file
                    // is opened.
                    dispatcher = new Dispatcher {FileMagic = "MULTI_CHANNEL_SUITE"};

                    dispatcher.EvtRawDataInt32 += HandleRawDataInt32EventArgs;
                    dispatcher.EvtDataEvents += HandleDataEvents;
                    dispatcher.EvtStreamFinished += HandleEvtStreamFinished;
                    dispatcher.EvtState += HandleDispatcherStateChanged;
                    dispatcher.FileOpen(filename);

                    // A file without recordings gives a failing result, yet the layout and
                    // displays below are still set up. Only the X range and the first exploration
                    // are skipped, by the later check.
                    if (reader.RecordingHdr.Count == 0)
                    {
                        result = ResultTuple.CreateFailTuple("Error: File contains no data");
                    }
                    else
                    {
                        ShowFileOpenedInfo();
                    }

                    // Must follow reader.FileOpen, because the auxiliary cache is built on the
                    // same reader.
                    HandleAuxiliaryStream(filename);

                    // The layout and the channel state map are passed with the selected array
                    // index, so the overview shows only that array.
                    ViewModel.SetLayout(selectedSettings.MeaLayout,
                        selectedSettings.ChannelStateMap, RawDataExplorerSettings.SelectedArrayIndex);

                    ViewModel.ExplorerDataDisplayVm.ClearElectrodeData();
                    ViewModel.ExplorerDataDisplayVm.ResetFocusedChannel();

                    // The first selected channel becomes the focused one. Its display identity
                    // drives both the zoom and the range zoom display.
                    var displayIdent = ViewModel.ExplorerDataDisplayVm.ExplorerOverviewDisplayViewModel.SetChannelSelected(selectedChannelIds.First(), true);
                    ViewModel.ExplorerDataDisplayVm.ExplorerZoomDisplayViewModel.DisplayIdent = displayIdent.First();
                    ViewModel.ExplorerDataDisplayVm.ExplorerRangeZoomDisplayViewModel.DisplayIdent = displayIdent.First();

                    // Sample rates and gains must be known before data is loaded. ReloadData is
                    // async void and returns at its first await, so the steps below run while
                    // range data is still loading.
                    InitExplorationChart();
                    ReloadData();

                    if (displayIdent.Count > 0)
                    {
                        ViewModel.ExplorerDataDisplayVm.AddZoomDisplayData(displayIdent.First());
                    }

                    // An unknown channel raised during the first exploration drops the reader and
                    // the dispatcher and returns the exception text as the failure.
                    if (reader.RecordingHdr.Count > 0)
                    {
                        try
                        {
                            ViewModel.ExplorerDataDisplayVm.SetXRange();
                            Explore(selectedChannelIds);
                        }
                        catch (ChannelNotFoundException e)
                        {
                            reader = null;
                            dispatcher = null;
                            result = ResultTuple.CreateFailTuple(e.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any other error is shown to the user. Reader and dispatcher are set to null,
                    // so ReaderIsNull and DispatcherIsNull report true and Start fails with
                    // "Dispatcher is null".
                    MessageBox.Show(e.Message);
                    reader = null;
                    dispatcher = null;
                    result = ResultTuple.CreateFailTuple(e.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the first recording header only. A negative start time is shown as 0, so a
        /// TimeStamp of -500 becomes 0 while the duration is passed unchanged.
        /// </summary>
        private void ShowFileOpenedInfo()
        {
            // there might be multi recordings
            var firstElement = reader.RecordingHdr.First();
            
            long timeStamp = firstElement.Value.TimeStamp < 0 ? 0 : firstElement.Value.TimeStamp;
            var duration = firstElement.Value.Duration;

            ViewModel.SetDuration(timeStamp, duration);
        }

        /// <summary>
        /// Initialize aux data handling
        /// </summary>
        private void HandleAuxiliaryStream(string fileName)
        {
            // Maps each selected auxiliary hardware ID to (true, electrode name). With no
            // auxiliary layout the map stays empty and is still passed to
            // GetAuxiliaryChannelsLinearLayout.
            Dictionary<int, Tuple<bool, string>> selectedState = new Dictionary<int, Tuple<bool, string>>();
            if (selectedAuxiliarySettings?.MeaLayout != null)
            {
                foreach (MeaElectrode element in selectedAuxiliarySettings.MeaLayout.electrodes)
                {
                    if (selectedAuxiliarySettings.ChannelStateMap.ChannelIDs[element.HardwareID] == BranelorSDK.Core.Streams.ChannelStateMap.EnChannelState.Selected)
                    {
                        selectedState.Add(element.HardwareID, Tuple.Create(true, element.Name));
                    }
                }
                // The auxiliary cache shares the main reader but is keyed on the auxiliary
                // stream's Guid.
                auxiliaryDataExplorationCache = new ConcurrentRawDataExplorationCache<int>(reader, fileName, selectedAuxiliarySettings.StreamID.Guid);

                ViewModel.ExplorerDataDisplayVm.ShowAuxiliaryData = true;
                ViewModel.ExplorerDataDisplayVm.AnalogDisplayViewModel.AuxSampleRate = selectedAuxiliarySettings.PhysicalUnitInfoHandler.SampleRate;
                // The ADC conversion factor is divided by one million as a decimal. For example, a
                // factor of 59605 gives a step factor of 0.059605.
                ViewModel.ExplorerDataDisplayVm.AnalogDisplayViewModel.AuxAdcStepFactor = selectedAuxiliarySettings.PhysicalUnitInfoHandler.GetConversionFactor() / (decimal)1000000;
            }
            else
            {
                // Clearing the cache turns off the auxiliary branch in ExploreChunk.
                auxiliaryDataExplorationCache = null;
                ViewModel.ExplorerDataDisplayVm.ShowAuxiliaryData = false;
            }

            var linearLayout = MeaLayout.GetAuxiliaryChannelsLinearLayout(selectedState);
            ViewModel.SetAuxiliaryLayout(linearLayout);

            // Old auxiliary traces are cleared whether or not the new file has auxiliary data.
            ViewModel.ExplorerDataDisplayVm.ClearAuxiliaryData();
        }

        /// <summary>
        /// Loads the data form the reader and inserts it into the range displays.
        /// </summary>
        private async void ReloadData()
        {
            // Nothing is loaded without a reader or without recordings, and RangeDataCompleted
            // keeps its old value in that case.
            if (reader != null && reader.RecordingHdr.Count > 0)
            {
                // Stays false from here until the subsampled load finishes or is cancelled.
                ViewModel.ExplorerDataDisplayVm.RangeDataCompleted = false;

                ViewModel.ExplorerDataDisplayVm.ClearRangeData();

                // Same rule as ShowFileOpenedInfo: a negative first timestamp is treated as 0.
                long currentTimeAdjustedTimeStamp = reader.RecordingHdr.First().Value.TimeStamp < 0 ?
                    0 :
                    reader.RecordingHdr.First().Value.TimeStamp;

                // Set the x axis for the range displays, converting microseconds to seconds
                ViewModel.ExplorerDataDisplayVm.SetRangeDisplaysXAxis(currentTimeAdjustedTimeStamp / 1000000.0, reader.RecordingHdr[0].Duration / 1000000.0);

                // The left cursor of both range zoom displays starts at the recording start. A
                // timestamp of 2,000,000 µs gives 2.0 s.
                ViewModel.ExplorerDataDisplayVm.ExplorerRangeZoomDisplayViewModel.LeftAnnotationPos = currentTimeAdjustedTimeStamp / 1000000.0;
                ViewModel.ExplorerDataDisplayVm.ExplorerSecondRangeZoomDisplayViewModel.LeftAnnotationPos = currentTimeAdjustedTimeStamp / 1000000.0;

                // Subsampling can be start
                if (previewRenderTaskCancellationTokenSource == null)
                {
                    // OpenReader normally supplies the token source. This covers a call made while
                    // none exists.
                    previewRenderTaskCancellationTokenSource = new CancellationTokenSource();
                }

                // Load all data for the visualization
                int pixelsInScreen = (int)SystemParameters.VirtualScreenWidth;

                try
                {
                    // Subsamples every channel to about one point per screen pixel; a
                    // 1920-pixel-wide virtual screen asks for 1920 points. Each finished batch
                    // goes to AddRangeDisplayData. Cancellation ends the wait, and the flag below
                    // is set either way.
                    await rawDataExplorationCache.GetSubSampledDataOfAllChannelsAsync(pixelsInScreen, previewRenderTaskCancellationTokenSource.Token, AddRangeDisplayData);
                }
                catch (OperationCanceledException)
                {
                    // the GetSubSampledDataOfAllChannelsAsync might abort, this need to be handle
                }

                ViewModel.ExplorerDataDisplayVm.RangeDataCompleted = true;
            }
        }

        /// <summary>
        /// Performs data explore.
        /// </summary>
        private void Explore(IEnumerable<int> selectedChannelIDs)
        {
            // start  = position of the cursor
            // stop = position of the cursor + interval
            long wholeChunkIntervalStart = ViewModel.ExplorerDataDisplayVm.TimeOffsetInMilliSec * 1000;
            // Cursor offset and interval are converted from milliseconds to microseconds. An
            // offset of 250 ms with a 100 ms interval explores 250,000 to 350,000 µs, for display
            // only and without sending to instruments.
            long wholeChunkIntervalStop = wholeChunkIntervalStart + ViewModel.ExplorerDataDisplayVm.TimeIntervalInMilliSec * 1000;
            ExploreChunk(selectedChannelIDs, wholeChunkIntervalStart, wholeChunkIntervalStop, true, false);
        }

        /// <summary>
        /// Gets the selected stream type.
        /// </summary>
        public override (EnStreamType, EnStreamSpecificType) GetSelectedStreamType()
        {
            // With no stream selected, the default pair of enum values is returned instead of
            // throwing.
            return selectedSettings?.StreamID == null ? (default(EnStreamType), default(EnStreamSpecificType)) : (selectedSettings.StreamID.StreamType, selectedSettings.StreamID.SpecificType);
        }

        /// <summary>
        /// Gets the selected trigger stream type.
        /// </summary>
        public override (EnStreamType, EnStreamSpecificType) GetSelectedTriggerStreamType()
        {
            return selectedEventSettings?.StreamID == null ? (default(EnStreamType), default(EnStreamSpecificType)) : (selectedEventSettings.StreamID.StreamType, selectedEventSettings.StreamID.SpecificType);
        }

        /// <summary>
        /// Gets the selected stream settings.
        /// </summary>
        protected internal override StreamSettings GetSelectedSettings()
        {
            return selectedSettings;
        }

        /// <summary>
        /// Starts the acquisition.
        /// </summary>
        private ResultTuple Start()
        {
            // The running flag is cleared at once. Every failure return below sets it back, while
            // on success it stays cleared until the dispatcher reports RS_FINISHED.
            if (dispatcher != null)
            {
                ViewModel.IsAnalysisNotRunning = false;

                // Get the recorder header entry
                List<RecordingHeader> rhs = new List<RecordingHeader>(dispatcher.RecordingHeader.Values);

                // The recording headers come from the dispatcher, while the full-length case below
                // reads its duration from the reader's first header.
                if (rhs.Any())
                {
                    long from;
                    long to;
                    if (ViewModel.UseTimeWindow)
                    {
                        // Window times are truncated to whole milliseconds before conversion to
                        // microseconds. A start of 1.5 s gives 1,500,000 µs.
                        from = (long)ViewModel.AnalysisStartTime.TotalMilliseconds * 1000;
                        to = (long)ViewModel.AnalysisStopTime.TotalMilliseconds * 1000;
                    }
                    else
                    {
                        // Without a time window the whole first recording is replayed, from 0 to
                        // its duration.
                        from = 0;
                        var rh = reader.RecordingHdr.First();
                        to = rh.Value.Duration;
                    }

                    // At least one of the two streams must be selected, otherwise the replay is
                    // refused.
                    if (selectedSettings != null || selectedEventSettings != null)
                    {
                        // File event bundles are sent again before the replay, so instruments
                        // receive them even if they connected after OpenFile.
                        SendEventBundlesFromFile();

                        // Start exploration
                        long timeStart = ViewModel.ExplorerDataDisplayVm.TimeOffsetInMilliSec * 1000; // in MicroSeconds
                        // The display interval is set in seconds. For example, 0.1 s becomes
                        // 100,000 µs.
                        long timeInterval = (long)(RawDataExplorerSettings.ExplorerDataDisplaySettings.ExplorerTimeRangeInterval.ActualValueInSeconds * 1000000); // in MicroSeconds
                        long triggerStart = rhs.First().TimeStamp; // in MicroSeconds
                        long triggerDuration = rhs.First().Duration; // in MicroSeconds
                        var explorerXAxisPositionEventArgs = new ExplorerXAxisPositionEventArgs(timeStart, timeInterval, triggerStart, triggerDuration);
                        // ?. is used because either port may be missing after
                        // RecreateOutPortWithSelectedSettings.
                        Ports.GetDataOutPort(EnStreamType.AnalogRawData)?.SendEvtExplorerXAxisPosition(explorerXAxisPositionEventArgs);
                        Ports.GetDataOutPort(EnStreamType.EventData)?.SendEvtExplorerXAxisPosition(explorerXAxisPositionEventArgs);

                        List<(Guid, List<int>)> selectedStreamIds = new List<(Guid, List<int>)>();
                        List<DispatcherBase.RegionOfInterest> listRegOfInterest = new List<DispatcherBase.RegionOfInterest>();

                        if (selectedSettings != null)
                        {
                            // Hardware IDs come from the whole layout for an all-in-one file,
                            // otherwise from the selected array only. IDs missing from the channel
                            // state map or not Selected are left out.
                            var hwids = currentAllInOneFile ? selectedSettings.MeaLayout.GetAvailableElectrodeHardwareIDs() : selectedSettings.MeaLayout.GetHardwareIDsForArray(RawDataExplorerSettings.SelectedArrayIndex);
                            var hwidsToUse = new List<int>();

                            foreach (var hwid in hwids)
                            {
                                ChannelStateMap.EnChannelState state;
                                if (selectedSettings.ChannelStateMap.ChannelIDs.TryGetValue(hwid, out state))
                                {
                                    if (state == ChannelStateMap.EnChannelState.Selected)
                                    {
                                        hwidsToUse.Add(hwid);
                                    }
                                }
                            }

                            selectedStreamIds.Add((selectedSettings.StreamID.Guid, hwidsToUse));
                            // Only the sampled stream adds a region of interest. The event stream
                            // entry below contributes its ID list alone.
                            listRegOfInterest.Add(new DispatcherBase.RegionOfInterest { From = from, To = to });
                        }

                        if (selectedEventSettings != null)
                        {
                            // The same rule applies to events: all entity IDs for an all-in-one
                            // file, otherwise the IDs of the event stream's selected array.
                            var eventIds = currentAllInOneFile ? ((InfoStreamEvent)selectedEventSettings.InfoStream).Entities.GetIDs() : ((InfoStreamEvent)selectedEventSettings.InfoStream).Entities.GetIDs(selectedEventSettings.SelectedArrayIndex);
                            selectedStreamIds.Add((selectedEventSettings.StreamID.Guid, eventIds));
                        }

                        // The replay range is stored in the last re-recording entry, the one
                        // AddReRecordingInfo added for this pass. Start/stop and window start/stop
                        // receive the same values.
                        if (ReRecordingInfos != null && ReRecordingInfos.Count > 0)
                        {
                            ReRecordingInfos.Last().ExplorerStartTime = from;
                            ReRecordingInfos.Last().ExplorerStopTime = to;
                            ReRecordingInfos.Last().ExplorerTimeWindowStart = from;
                            ReRecordingInfos.Last().ExplorerTimeWindowStop = to;
                            ReRecordingInfos.Last().IsExplorerTimeWindowUsed = ViewModel.UseTimeWindow;
                        }
                        
                        // Listeners are told the range before the dispatcher starts, so they are
                        // ready before the first packet arrives.
                        EvtStartDataProcessing?.Invoke(new StartDataProcessingEventArgs(from, to, true, ViewModel.UseTimeWindow));
                        // The replay always uses the first recording of the dispatcher.
                        dispatcher.Start(rhs.First().RecordingID, selectedStreamIds, listRegOfInterest, ViewModel.UseTimeWindow);

                        return ResultTuple.CreateOkTuple();
                    }

                    // Neither stream is selected, so the running flag is restored and the start is
                    // refused.
                    ViewModel.IsAnalysisNotRunning = true;
                    return ResultTuple.CreateFailTuple("No stream selected");
                }
                else
                {
                    ViewModel.IsAnalysisNotRunning = true;
                    return ResultTuple.CreateFailTuple("The File doesn't contain a recording header");
                }
            }
            return ResultTuple.CreateFailTuple("Dispatcher is null");
        }

        /// <summary>
        /// Sets the EnumeratorPort in SyncChannelSettings to the right one.
        /// </summary>
        private void SetEnumeratorInChannelSettings(SyncChannelSettings settings)
        {
            // The port must be added first, because GetSyncOutPort(settings) looks up the port
            // this call has just registered before it is stored as the settings' own port.
            SyncPorts.AddSyncOutPort(this, settings, SyncPort.EnSyncChannelType.Internal, SyncPort.EnSyncPortType.MultiPort);
            settings.SetOwnPort(SyncPorts.GetSyncOutPort(settings));
        }

        /// <summary>
        /// Handles state change of dispatcher and resets the analysis state when it has finished
        /// </summary>
        private void HandleDispatcherStateChanged(object sender, DispatcherBase.StateEventArgs e)
        {
            // BeginInvoke queues ResetAnalysisState onto the UI thread, so the running flag is
            // changed there and not on the thread that raised the state event.
            if (e.State == DispatcherBase.enState.RS_FINISHED)
            {
                EvtDispatcherFinished?.Invoke();
                UI.Dispatcher.BeginInvoke(new Action(ResetAnalysisState), null);
            }
        }

        /// <summary>
        /// Informs connected instruments when a stream has finished.
        /// </summary>
        private void HandleEvtStreamFinished(Guid guid)
        {
            // A stream-finished notice becomes a stop packet on the port of the matching stream.
            // The raw-data port is looked up by stream type alone, the event port by type and
            // specific type.
            if (selectedSettings != null && selectedSettings.StreamID.Guid == guid)
            {
                // inform connected instruments
                Ports.GetDataOutPort(selectedSettings.StreamID.StreamType).SendEvtStopPacket(new StopPacketEventsArgs(selectedSettings.StreamID));
            }

            if (selectedEventSettings != null && selectedEventSettings.StreamID.Guid == guid)
            {
                // inform connected instruments
                Ports.GetDataOutPort(selectedEventSettings.StreamID.StreamType, selectedEventSettings.StreamID.SpecificType).SendEvtStopPacket(new StopPacketEventsArgs(selectedEventSettings.StreamID));
            }
        }

        /// <summary>
        /// Is needed to send the data at the correct location
        /// </summary>
        private void HandleRawDataInt32EventArgs(Guid guid, RawDataPacket<int> dataPacket)
        {
            // Packets of other streams in the file, such as auxiliary data, are ignored here.
            if (selectedSettings != null && guid == selectedSettings.StreamID.Guid)
            {
                var args = new DataPacketEventArgs(selectedSettings.StreamID, dataPacket);
                SendNewDataEvents(args);
                EvtDispatcherRawDataInt32?.Invoke(new DispatcherRawDataEventArgs(dataPacket.From,dataPacket.To));
            }
        }

        /// <summary>
        /// Send new data events to the port.
        /// </summary>
        private void SendNewDataEvents(DataPacketEventArgs dataPacketEvent)
        {
            // Every packet sends a first-data notice, the data itself and a progress notice. Both
            // notices carry the packet's To time.
            Ports.GetDataOutPort(dataPacketEvent.StreamID.StreamType).SendEvtFirstData(new ProgressEventArgs(dataPacketEvent.DataPacket.To, dataPacketEvent.StreamID));
            Ports.GetDataOutPort(dataPacketEvent.StreamID.StreamType).SendEvtNewData(dataPacketEvent);

            var progressEvent = new ProgressEventArgs(dataPacketEvent.DataPacket.To, dataPacketEvent.StreamID);
            Ports.GetDataOutPort(dataPacketEvent.StreamID.StreamType).SendEvtProgress(progressEvent);
        }

        /// <summary>
        /// Sends the data events
        /// </summary>
        private void HandleDataEvents(Guid guid, long from, long to, Dictionary<int, List<DataEvent<int>>> allEvents)
        {
            // Events of any stream other than the selected trigger stream are dropped.
            if (selectedEventSettings != null && guid == selectedEventSettings.StreamID.Guid)
            {
                SendNewBulkTimestampEvents(selectedEventSettings.StreamID, to, allEvents);
            }
        }

        /// <summary>
        /// Send new events that bulk data (to)
        /// </summary>
        private void SendNewBulkTimestampEvents(StreamID streamID, long to, Dictionary<int, List<DataEvent<int>>> allEvents)
        {
            // Finds the earliest timestamp over all entities. With events at 300 and 120 µs, 120
            // is sent as the first-data time.
            long minFirstData = long.MaxValue;
            foreach (var eventEntities in allEvents.Values)
            {
                foreach (var entity in eventEntities)
                {
                    if (entity.TimeStamp < minFirstData)
                    {
                        minFirstData = entity.TimeStamp;
                    }
                }
            }

            // send min first data only if at least one event was received
            var dataOutPort = Ports.GetDataOutPort(streamID.StreamType, streamID.SpecificType);
            // long.MaxValue left unchanged means no event arrived, so no first-data notice is
            // sent.
            if (minFirstData < long.MaxValue)
            {
                dataOutPort.SendEvtFirstData(new ProgressEventArgs(minFirstData, streamID));
            }

            foreach (var eventEntities in allEvents.Values)
            {
                foreach (var entity in eventEntities)
                {
                    // Each event goes out twice: once as an event timestamp and once as a trigger
                    // timestamp.
                    var eventTimestampsEventArgs = new EventTimestampsEventArgs(selectedEventSettings.StreamID, entity);
                    dataOutPort.SendEvtNewEventTimestamps(eventTimestampsEventArgs);
                    // same for trigger
                    var triggerEventsArgs = new TriggerTimestampsEventArgs(selectedEventSettings.StreamID, entity);
                    dataOutPort.SendEvtNewTriggerTimestamps(triggerEventsArgs);
                }
            }

            // send last progress event
            var progressEvent = new ProgressEventArgs(to, streamID);
            // The closing progress notice carries the end of the dispatcher's range, even when the
            // range held no events.
            dataOutPort.SendEvtProgress(progressEvent);
        }

        /// <summary>
        /// Initializes sample rates and conversion factors of the exploration chart.
        /// </summary>
        private void InitExplorationChart()
        {
            // Electrode sample rate, ADC step and gains are only set when the selected stream has
            // a physical unit handler.
            var electrodePhyUnitHandler = selectedSettings?.PhysicalUnitInfoHandler;
            if (electrodePhyUnitHandler != null)
            {
                ViewModel.ExplorerDataDisplayVm.ElectrodeSampleRate = selectedSettings.PhysicalUnitInfoHandler.GetSampleRate();
                // Same scaling as for the auxiliary stream: the conversion factor divided by one
                // million.
                ViewModel.ExplorerDataDisplayVm.ElectrodeAdcStepFactor = selectedSettings.PhysicalUnitInfoHandler.GetConversionFactor() / (decimal)1000000;

                SetGainValues();
            }

            if (selectedAuxiliarySettings?.PhysicalUnitInfoHandler != null)
            {
                // Repeats the auxiliary rate and step setup, this time using GetSampleRate,
                // whenever auxiliary settings carry a unit handler.
                ViewModel.ExplorerDataDisplayVm.AnalogDisplayViewModel.AuxSampleRate = selectedAuxiliarySettings.PhysicalUnitInfoHandler.GetSampleRate();
                ViewModel.ExplorerDataDisplayVm.AnalogDisplayViewModel.AuxAdcStepFactor = selectedAuxiliarySettings.PhysicalUnitInfoHandler.GetConversionFactor() / (decimal)1000000;
            }
        }

        /// <summary>
        /// Sets the calibration data of all selected electrodes.
        /// </summary>
        private void SetGainValues()
        {
            // The gain table is rebuilt from scratch, so deselected channels have no calibration
            // entry.
            var infoStreamElectrode = selectedSettings.InfoStream as InfoStreamAnalog;
            ViewModel.ExplorerDataDisplayVm.GainValues = new ElectrodeGains();

            foreach (var channelState in selectedSettings.ChannelStateMap.ChannelIDs)
            {
                if (channelState.Value == ChannelStateMap.EnChannelState.Selected)
                {
                    // Calibration is looked up by hardware ID. The factor is divided by one
                    // million and stored together with the entity's offset.
                    var entity = infoStreamElectrode.Entities[channelState.Key];
                    var conversionFactor = (double)entity.ConversionFactor / 1000000.0;

                    ViewModel.ExplorerDataDisplayVm.GainValues.CalibrationData[channelState.Key] = new ChannelCalibrationData(conversionFactor, entity.Offset);
                }
            }
        }

        /// <summary>
        /// Returns a list of all selected hardware ids of the scu with specified array index
        /// </summary>
        private List<int> FilterChannelIdsOfSelectedLayoutArray(int arrayIndex)
        {
            // Returns the selected channels that belong to the given array. With selected {1,5,9}
            // and array IDs 1 to 4 the result is {1}. Returns null when no stream is selected.
            if (selectedSettings != null)
            {
                var selectedHardwareIds = selectedSettings.ChannelStateMap.GetSelectedChannelIDs();
                var filteredSelectedHardwareIds = new List<int>();
                var hardwareIdsInArray = selectedSettings.MeaLayout.GetHardwareIDsForArray(arrayIndex);
                foreach (var id in selectedHardwareIds)
                {
                    if (hardwareIdsInArray.Contains(id))
                    {
                        filteredSelectedHardwareIds.Add(id);
                    }
                }

                return filteredSelectedHardwareIds;
            }

            return null;
        }

        /// <summary>
        /// Reads the data of the given channels and time range, displays it and/or sends it to the connected instruments.
        /// </summary>
        private void ExploreChunk(IEnumerable<int> channelIDs, long from, long to, bool updateDisplay, bool sendToInstruments)
        {
            // The instrument path always starts with one packet, so an empty packet is still sent
            // when no channel has data in the range.
            if (sendToInstruments)
            {
                var dataChunks = new List<Dictionary<int, DataChunk<int>>> { new Dictionary<int, DataChunk<int>>() };
                foreach (var channelData in rawDataExplorationCache.GetData(channelIDs, from, to))
                {
                    // Channels with no samples in the range are skipped. The n-th gap-free block
                    // of each channel, in time order, goes into the n-th packet.
                    if (channelData.Value.Count == 0)
                    {
                        continue;
                    }

                    int block = 0;
                    // Blocks are taken in time order. If channel 5 has blocks at 0 and 1000 and
                    // channel 7 has one block, packet 0 holds both channels and packet 1 holds
                    // only channel 5's second block.
                    foreach (var samples in channelData.Value.OrderBy(b => b.Key))
                    {
                        if (dataChunks.Count == block)
                        {
                            dataChunks.Add(new Dictionary<int, DataChunk<int>>());
                        }
                        // Each chunk carries its channel, the block's start time and the block's
                        // samples.
                        dataChunks[block++][channelData.Key] = new DataChunk<int>(channelData.Key, samples.Key, false, samples.Value);
                    }

                    if (updateDisplay)
                    {
                        // Every caller of the instrument path passes updateDisplay false, so there
                        // the display is only fed when that flag is set.
                        ViewModel.ExplorerDataDisplayVm.AddElectrodeRawData(channelData.Key, channelData.Value);
                    }
                }

                SendExplorerDataPacket(dataChunks, from, to);

                // Events of the selected trigger stream in the same range are read from recording
                // 0 for all entity IDs and sent after the data packets.
                if (HasEventData)
                {
                    var eventIds = ((InfoStreamEvent)selectedEventSettings.InfoStream).Entities.GetIDs();
                    var dataEvents = reader.GetAllDataEvents(0, selectedEventSettings.StreamID.Guid, eventIds, from, to, to, false);
                    SendExplorerEvents(dataEvents);
                }
            }
            else if (rawDataExplorationCache != null)
            {
                // Display-only path. Ranges starting after the first recording's end are skipped:
                // with a duration of 10,000,000 µs, a start of 12,000,000 adds nothing and the
                // shown data is not cleared.
                if (updateDisplay && from < reader.RecordingHdr[0].Duration)
                {
                    foreach (var channelData in rawDataExplorationCache.GetData(channelIDs, from, to))
                    {
                        ViewModel.ExplorerDataDisplayVm.AddElectrodeRawData(channelData.Key, channelData.Value);
                    }
                }
            }

            if (auxiliaryDataExplorationCache != null)
            {
                if (updateDisplay)
                {
                    // Auxiliary traces are cleared and then re-added one block at a time, each
                    // block as its own one-channel dictionary.
                    ViewModel.ExplorerDataDisplayVm.ClearAuxiliaryData();
                    var auxiliaryChannelIDs = selectedAuxiliarySettings.ChannelStateMap.GetSelectedChannelIDs();
                    if (from < reader.RecordingHdr[0].Duration)
                    {
                        foreach (var channelData in auxiliaryDataExplorationCache.GetData(auxiliaryChannelIDs, from, to))
                        {
                            int channelID = channelData.Key;
                            foreach (long timeStamp in channelData.Value.Keys.ToList())
                            {
                                var dataChunk = new DataChunk<int>(channelID, timeStamp, false, channelData.Value[timeStamp]);
                                var auxiliaryData = new Dictionary<int, DataChunk<int>>();
                                auxiliaryData.Add(channelID, dataChunk);
                                ViewModel.ExplorerDataDisplayVm.AddAuxiliaryRawData(auxiliaryData);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Explores the given interval (in microseconds) and sends the data to the connected instruments.
        /// </summary>
        protected override void ExploreInMuSec(long begin, long interval)
        {
            // Without an opened reader, exploration requests are ignored.
            if (reader == null)
            {
                return;
            }

            ExploreInterval(begin, interval);
        }

        /// <summary>
        /// Explores the given x axis range (in seconds) and sends the data to the connected instruments.
        /// </summary>
        public override void Explore(double xAxisMin, double xAxisMax)
        {
            if (reader == null)
            {
                return;
            }

            // Seconds become microseconds. An axis from 1.5 to 2.0 s gives begin 1,500,000 µs and
            // interval 500,000 µs.
            long begin = (long)(xAxisMin * 1000000.0);
            long interval = (long)((xAxisMax - xAxisMin) * 1000000.0);
            ExploreInterval(begin, interval);
        }

        /// <summary>
        /// Sends the file's event bundles and then the raw data of the selected array's channels to
        /// the instruments, without touching the display.
        /// </summary>
        private void ExploreInterval(long begin, long interval)
        {
            SendEventBundlesFromFile();
            var channelIDs = FilterChannelIdsOfSelectedLayoutArray(RawDataExplorerSettings.SelectedArrayIndex);
            ExploreChunk(channelIDs, begin, begin + interval, false, true);
        }

        /// <summary>
        /// Sends the explored raw data to the connected instruments.
        /// </summary>
        private void SendExplorerDataPacket(List<Dictionary<int, DataChunk<int>>> dataChunks, long from, long to)
        {
            // Sends in a fixed order: axis position, explorer started, one event per packet, then
            // finished. Nothing is sent when no sampled stream is selected.
            if (selectedSettings != null)
            {
                var streamType = selectedSettings.StreamID.StreamType;
                var specificType = selectedSettings.StreamID.SpecificType;

                // The position carries the start and the length of the range. For example,
                // 1,000,000 to 1,500,000 becomes start 1,000,000 and length 500,000.
                var xAxisPositionEventArgs = new ExplorerXAxisPositionEventArgs(from, to - from);
                Ports.GetDataOutPort(streamType).SendEvtExplorerXAxisPosition(xAxisPositionEventArgs);
                Ports.GetDataOutPort(streamType).SendEvtExplorerStarted(from);

                foreach (var packetChunks in dataChunks)
                {
                    var dataPacketEventArgs = new DataPacketEventArgs(selectedSettings.StreamID, new RawDataPacket<int>(from, to, packetChunks));
                    Ports.GetDataOutPort(streamType, specificType).SendEvtExplorerDatapacket(dataPacketEventArgs);
                }
                Ports.GetDataOutPort(streamType, specificType).SendEvtExplorerFinished();
            }
        }

        /// <summary>
        /// Sends the explored events to the connected instruments.
        /// </summary>
        private void SendExplorerEvents(Dictionary<int, List<DataEvent<int>>> dataEvents)
        {
            // All events go out in a single packet, followed by the finished notice.
            if (selectedEventSettings != null)
            {
                var streamType = selectedEventSettings.StreamID.StreamType;
                var specificType = selectedEventSettings.StreamID.SpecificType;

                var eventTimestampsEventArgs = new DictionaryEventTimestampsEventArgs(selectedEventSettings.StreamID, dataEvents);
                Ports.GetDataOutPort(streamType, specificType).SendEvtExplorerDatapacket(eventTimestampsEventArgs);
                Ports.GetDataOutPort(streamType, specificType).SendEvtExplorerFinished();
            }
        }

        /// <summary>
        /// Sends the event bundles read from the data file to the event port.
        /// </summary>
        private void SendEventBundlesFromFile()
        {
            if (eventsFromFile.eventFilename != null && eventsFromFile.guid != Guid.Empty)
            {
                // ?. is used because the event port is missing when no trigger stream was
                // selected.
                var eventOutPort = Ports.GetDataOutPort(EnStreamType.EventData, EnStreamSpecificType.EventData);
                var eventBundlesEventArgs = new EventBundlesFromFileEventArgs(eventsFromFile.eventFilename, eventsFromFile.guid, eventsFromFile.list);
                eventOutPort?.SendEvtExplorerEventDataFromFile(eventBundlesEventArgs);
            }
        }

        /// <summary>
        /// Moves the x axis to the given position (in milliseconds) and informs the video sync.
        /// </summary>
        public void SetNewXAxisPosition(long leftPos, long rightPos)
        {
            // Positions arrive in milliseconds. The display range is converted to microseconds and
            // the explore interval to seconds: 1200 to 1700 ms explores from 1.2 s for 0.5 s. The
            // video trigger gets the left position in milliseconds.
            var channelsToExplore = FilterChannelIdsOfSelectedLayoutArray(RawDataExplorerSettings.SelectedArrayIndex);
            ExploreChunk(channelsToExplore, leftPos * 1000, rightPos * 1000, true, false);
            SetExploreInterval(leftPos / 1000.0, (rightPos - leftPos) / 1000.0);
            SendSyncVideoTriggerToRecording(leftPos);
        }

        /// <summary>
        /// Opens the data file of the selected array and updates the layout.
        /// </summary>
        public override ResultTuple HandleSelectedArrayChanged(bool fromOpenFile, int arrayIndex)
        {
            // The array index is written to the explorer settings, the sampled settings and, when
            // present, the event settings, so ports and replay use the same array.
            selectedSettings.StreamID.SetSourceInstrument(ID);
            RawDataExplorerSettings.SelectedArrayIndex = arrayIndex;
            selectedSettings.SelectedArrayIndex = arrayIndex;

            if (selectedEventSettings != null)
            {
                selectedEventSettings.SelectedArrayIndex = arrayIndex;
            }

            // Each array has its own data file, and its name is derived from the array name.
            string arrayName = selectedSettings.MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
            string dataFileName = streamSettingsPersistent.GetDataFileName(currentDataFileWithoutExtension, arrayName, null);
            var pathToDataFile = Path.Combine(RawDataExplorerSettings.PathToDataFiles, dataFileName);
            // Replaces the reader, dispatcher and caches. The steps below run only when the new
            // file opened.
            var result = OpenReader(pathToDataFile);

            if (result.IsOK())
            {
                // Connected instruments are told about the array change. The nested initializer
                // sets SelectedArrayIndex on the existing StreamSettings object of the arguments
                // rather than creating a new one.
                var rawDataOutPort = Ports.GetDataOutPort(EnStreamType.AnalogRawData);
                var streamSettingsChangedEventArgs = new StreamSettingsChangedEventArgs(rawDataOutPort.OutPortStreamSettings,
                    rawDataOutPort, EnStreamSettingsChangedAction.SelectedArrayChanged)
                {
                    StreamSettings = { SelectedArrayIndex = arrayIndex }
                };
                streamSettingsChangedEventArgs.SourcePort.SendEvtStreamSettingsChanged(streamSettingsChangedEventArgs);

                // The layout buttons are rebuilt for the new array in the same way as in
                // DisplaySelectedStreamData.
                var singleArrayMeaLayout = MeaLayout.GetMeaLayoutForArray(arrayIndex, selectedSettings.MeaLayout);

                var buttonPanelState = new MultiwellLayoutSettings
                {
                    SelecteArrayColumn = 0,
                    SelecteArrayRow = 0,
                    SelectedArrayIndex = 0
                };
                buttonPanelState.InitButtonStates(singleArrayMeaLayout, null, ButtonPanelItem.EnMeaButtonState.Selected);

                ViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(singleArrayMeaLayout);

                var hardwareIDs = singleArrayMeaLayout.GetHardwareIDsForArray(0);
                var channelStateMap = selectedSettings.ChannelStateMap.Copy();
                channelStateMap.GenerateMapWithSelection(selectedSettings.ChannelStateMap);
                foreach (var hwid in hardwareIDs)
                {
                    var electrode = singleArrayMeaLayout.GetElectrodeFromHardwareID(hwid);
                    ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, channelStateMap.ChannelIDs[hwid]);
                }

                // The events panel is deselected. Events are reloaded only outside OpenFile,
                // because OpenFile calls DisplayEventData itself after this returns.
                ViewModel.ExplorerEventsViewModel.DeselectEventsPanel();

                if (!fromOpenFile)
                {
                    DisplayEventData(currentAbetFile, CurrentSmartEventFiles);
                }
            }

            return result;
        }

        /// <summary>
        /// Handles panel electrode clicks.
        /// </summary>
        /// <param name="hwid">the hardware id of the clicked electrode</param>
        public override void HandlePanelButtonClicked(int hwid, bool selected)
        {
            // A newly selected channel is loaded for the current cursor range and shown in the
            // range overview. The range zoom displays become visible only if this is the focused
            // channel.
            if (selected)
            {
                var channelsToExplore = new List<int> { hwid };
                Explore(channelsToExplore);
                ViewModel.ExplorerDataDisplayVm.ExplorerRangeOverviewDisplayViewModel.SetVisible(hwid, true);

                if (ViewModel.ExplorerDataDisplayVm.ExplorerRangeZoomDisplayViewModel.DisplayIdent != null && ViewModel.ExplorerDataDisplayVm.ExplorerRangeZoomDisplayViewModel.DisplayIdent.HardwareID == hwid)
                {
                    ViewModel.ExplorerDataDisplayVm.ExplorerRangeZoomDisplayViewModel.IsVisible = true;
                    ViewModel.ExplorerDataDisplayVm.ExplorerSecondRangeZoomDisplayViewModel.IsVisible = true;
                }
            }
            else
            {
                // A deselected channel only has its traces cleared.
                ViewModel.ExplorerDataDisplayVm.ClearElectrodeData(hwid);
            }

            //update channel set state so when layout is switched, the state is correct
            selectedSettings.ChannelStateMap.ChannelIDs[hwid] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.Deselected;

            // Instruments are told about the selection change. The state is updated first, so the
            // notice already reflects the new selection.
            var rawDataOutPort = Ports.GetDataOutPort(EnStreamType.AnalogRawData);
            var streamSettingsChangedEventArgs = new StreamSettingsChangedEventArgs(rawDataOutPort.OutPortStreamSettings,
                rawDataOutPort, EnStreamSettingsChangedAction.ChannelSelectionChanged);
            streamSettingsChangedEventArgs.SourcePort.SendEvtStreamSettingsChanged(streamSettingsChangedEventArgs);
        }

        /// <summary>
        /// Starts the data acquisition for offline analysis.
        /// </summary>
        public ResultTuple StartDataAcquisition()
        {
            // Start returns a failing result instead of throwing when no file is ready.
            return Start();
        }

        /// <summary>
        /// Stops the data acquisition for offline analysis.
        /// </summary>
        public void StopDataAcquisition()
        {
            
        }

        public void HandleShutdown()
        {
        }

        /// <summary>
        /// Returns whether the dispatcher is null
        /// </summary>
        public override bool DispatcherIsNull()
        {
            // True before any file is opened and after a failed open, because OpenReader sets the
            // dispatcher to null on errors.
            return dispatcher == null;
        }

        /// <summary>
        /// Returns whether the reader is null
        /// </summary>
        public override bool ReaderIsNull()
        {
            return reader == null;
        }

        /// <summary>
        /// Setting the data, abet and video path.
        /// </summary>
        public override void SetDataPath(OfflineEplorerDataPaths dataPaths, OfflineExplorerOptions options)
        {
            // Paths always reach the settings. The view model is updated only once Initialize has
            // created it.
            RawDataExplorerSettings.PathToDataFiles = dataPaths.RawDataFilePath;

            RawDataExplorerSettings.PathToCampdenAbetFiles = dataPaths.CampdenAbetDataPath;
            RawDataExplorerSettings.PathToCampdenVideoFiles = dataPaths.CampdenVideoDataPath;

            RawDataExplorerSettings.PathToPanlabSmartEventFiles = dataPaths.PanlabSmartEventsPath;
            RawDataExplorerSettings.PathToPanlabVideoFiles = dataPaths.PanlabVideoPath;

            ViewModel?.HandleOptionsChanged(options);

            ViewModel?.SetDataPath(dataPaths);
        }

        /// <summary>
        /// Getting the original file name.
        /// </summary>
        public override string GetOriginalFileName()
        {
            return originalFileName;
        }

        /// <summary>
        /// Sends filenames if any.
        /// </summary>
        public override void SendSyncVideoFilename()
        {
            // is Campden Video or just simple external video
            OnEvtSendVideoFilenames(new ExplorerVideoFilenamesEventArgs(this, currentVideoFiles));

            try
            {
                // Fetches the internal sync out port registered by the constructor. Only a
                // FileLoadException from the steps below is caught and shown.
                BranelorSDK.Core.Ports.SyncPort syncOutPort = SyncPorts.GetSyncOutPort();
                SyncMessageEventArgs syncMessageEventArgs = new SyncMessageEventArgs(syncOutPort, EnSyncMessageAction.Open);

                // With a valid session both the video name and the video path must be present.
                // Only the file-name part of the video name is joined with that path.
                if (currentSid != null)
                {
                    if (!string.IsNullOrEmpty(currentSid.VideoFilename) && !string.IsNullOrEmpty(currentSid.PathToVideoFiles))
                    {
                        syncMessageEventArgs.Filename = Path.Combine(currentSid.PathToVideoFiles, Path.GetFileName(currentSid.VideoFilename));
                        // The experiment duration from the sync mapper is sent as the relative
                        // time.
                        syncMessageEventArgs.TimeRelative = videoSyncNavigator.ExperimentDuration;
                        syncMessageEventArgs.MessageName = "Sync Video";
                        syncOutPort.OnEvtOutPortMessage(syncMessageEventArgs);
                    }
                }
                else
                {
                    // Without a session, the first file of the video list is opened.
                    if (currentVideoFiles != null && currentVideoFiles.Count > 0)
                    {
                        Trace.TraceInformation("Synchronizing to video without ABET file");
                        syncMessageEventArgs.Filename = currentVideoFiles[0];
                        syncMessageEventArgs.TimeRelative = videoSyncNavigator.ExperimentDuration;
                        syncMessageEventArgs.MessageName = "Sync Video";
                        syncOutPort.OnEvtOutPortMessage(syncMessageEventArgs);
                    }
                }
            }
            catch (FileLoadException fle)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(fle.Message);
            }
        }

        /// <summary>
        /// Send synchronized nearest (according to trigger point into raw data time) synchronized line cursor position
        /// </summary>
        private void SendSyncVideoTriggerToRecording(long artificialTimeRelative)
        {
            // TimeRelative is sent in milliseconds. A time code is computed from the same time in
            // microseconds only when the vendor flag, the device flag, a session and a non-empty
            // session event file name all hold; otherwise -1 is sent.
            SyncPort syncOutPort = SyncPorts.GetSyncOutPort();
            SyncMessageEventArgs syncMessageEventArgs = new SyncMessageEventArgs(SyncPorts.GetSyncOutPort(), EnSyncMessageAction.TriggerTimeStamp)
            {
                Filename = null,
                TimeRelative = artificialTimeRelative,
                TimeCode = GlobalEnvironment.ThirdPartyVendor.IsCampden() && currentFileIsFromCampdenDevice && currentSid != null && !currentSid.AbetFilename.IsNullOrEmpty() ?
                videoSyncNavigator.GetNearestTCForTimeStampInMicroSec(artificialTimeRelative * 1000) : -1,
                MessageName = "Sync Video"
            };
            syncOutPort.OnEvtOutPortMessage(syncMessageEventArgs);
        }

        /// <summary>
        /// Handle SyncInportMessage.
        /// </summary>
        public override void HandleSyncInportMessage(SyncMessageEventArgs args)
        {
            long timeRelative;
            // A time code other than 0 or the -1 sentinel is mapped to microseconds through the video
            // sync mapper. Otherwise TimeRelative is taken as milliseconds and multiplied by 1000 to
            // get microseconds.
            if (args.TimeCode != 0 && args.TimeCode != -1)
            {
                // RecordedEvents also need to be transformed; therefore longer conversion from TC-TR-time to raw-data-file-time
                timeRelative = videoSyncNavigator.GetTimeStampForTCinMicroSecs(args.TimeCode);
            }
            else
            {
                // For example, a TimeRelative of 2500 ms becomes 2,500,000 µs.
                timeRelative = args.TimeRelative * 1000;
            }

            // A line-cursor message adds a video annotation at that time instead of moving the
            // view. If the panel is empty, its borders are first set to the whole first recording.
            if (args.SyncMessageAction == EnSyncMessageAction.SetLineCursorPosition)
            {
                if (ViewModel.ExplorerEventsViewModel.EventPlotItems.Count == 0)
                {
                    ViewModel.ExplorerEventsViewModel.LeftBorderTime = 0;
                    ViewModel.ExplorerEventsViewModel.RightBorderTime = reader.RecordingHdr[0].Duration;
                }

                SaveVideoTriggerEvent(timeRelative, args.MessageName);
                ViewModel.HasTriggerEvents = true;
                return;
            }

            // The view moves so that its left edge sits at the message time. A time of -300,000 µs
            // is -300 ms and is raised to 0, so the range runs from 0 to the display interval.
            long timeInterval = this.ViewModel.ExplorerDataDisplayVm.TimeIntervalInMilliSec;
            long msecTimeRelative = timeRelative / 1000;
            long xAxisMinInMSec = msecTimeRelative;
            if (xAxisMinInMSec < 0)
            {
                xAxisMinInMSec = 0;
            }
            long xAxisMaxInMSec = xAxisMinInMSec + timeInterval;

            // SetXRange takes microseconds, while the annotation positions are in seconds.
            this.ViewModel.ExplorerDataDisplayVm.SetXRange(xAxisMinInMSec * 1000, false);
            this.ViewModel.ExplorerDataDisplayVm.ExplorerRangeZoomDisplayViewModel.LeftAnnotationPos = xAxisMinInMSec / 1000.0;
            this.ViewModel.ExplorerDataDisplayVm.ExplorerSecondRangeZoomDisplayViewModel.LeftAnnotationPos = xAxisMinInMSec / 1000.0;

            List<int> channelsToExplore = FilterChannelIdsOfSelectedLayoutArray(RawDataExplorerSettings.SelectedArrayIndex);
            // Data is loaded only when a sampled stream is selected, since the filter returns null
            // otherwise.
            if (channelsToExplore != null)
            {
                ExploreChunk(channelsToExplore, xAxisMinInMSec * 1000, xAxisMaxInMSec * 1000, true, false);
            }
        }

        /// <summary>
        /// Saves video trigger event in event annotation event
        /// </summary>
        /// <param name="timeRelative">trigger in timestamp basis</param>
        /// <param name="annotation">potential annotation for the trigger</param>
        private async void SaveVideoTriggerEvent(long timeRelative, string annotation)
        {
            var eventDisplay = CheckForVideoData();
            var eventCoordinate = new EventCoordinateAnnotation(timeRelative, timeRelative, annotation);

            // keep the annotations sorted by time
            int insertIndex = 0;
            // Inserts after every annotation whose X1 is not later than the new time. With X1
            // values {100, 300}, a time of 200 goes to index 1 and a time of 300 to index 2.
            for (; insertIndex < eventDisplay.EventCoordinatesList.Count; insertIndex++)
            {
                if (eventDisplay.EventCoordinatesList[insertIndex].X1 > timeRelative)
                {
                    break;
                }
            }
            eventDisplay.EventCoordinatesList.Insert(insertIndex, eventCoordinate);

            // force chart update
            RecalculateEventsPositionsInChart(eventDisplay);

            // Writing is retried until it succeeds. After each failure the user picks a new path,
            // which is stored even when empty, and an empty path ends the loop with nothing
            // written.
            bool annotationsWritten = false;
            while (!annotationsWritten)
            {
                // The file header Guid of the dispatcher is written into the annotation file, so
                // this needs an opened dispatcher.
                var writeResult = await AnnotationFileHandling.WriteAsync(RawDataExplorerSettings.PathToAnnotationFile, dispatcher.FileHeader.Guid, VideoAnnotationFromLocalEvents(eventDisplay));
                annotationsWritten = writeResult.IsOK();
                if (annotationsWritten)
                {
                    // With the flag now true, continue ends the loop.
                    continue;
                }

                // write failed, give the user a chance to select a new file name (and store it if success)
                StandardMessageBoxes.DisplayStandardErrorMessage("An error occurred while writing the video annotation file.\r\n\r\nPlease select new location for annotation file.");
                string fullname = ViewModel.SaveAnnotationFile(RawDataExplorerSettings.PathToAnnotationFile);
                RawDataExplorerSettings.PathToAnnotationFile = fullname;

                if (string.IsNullOrEmpty(fullname))
                {
                    break;
                }
            }
        }
        

        /// <summary>
        /// Converts the video annotation events into video annotations
        /// </summary>
        private static List<VideoAnnotation> VideoAnnotationFromLocalEvents(EventPlotData eventPlotData)
        {
            List<VideoAnnotation> annotations = new List<VideoAnnotation>();
            foreach (EventCoordinateAnnotation entry in eventPlotData.EventCoordinatesList)
            {
                // Annotation times are truncated from the plot's coordinates to whole numbers.
                annotations.Add(new VideoAnnotation((long)entry.X1, (long)entry.X2, entry.Annotation));
            }
            return annotations;
        }

        /// <summary>
        /// Clears the video annotation events, if any
        /// </summary>
        private void ClearVideoAnnotations()
        {
            // The video annotations are found by their plot name. If there is no such plot,
            // nothing happens.
            EventPlotData eventPlotData = ViewModel.ExplorerEventsViewModel.EventPlotItems.FirstOrDefault(p => p.EventName.Equals("Video Annotations"));
            if (eventPlotData != null)
            {
                eventPlotData.EventCoordinatesList.Clear();
                RecalculateEventsPositionsInChart(eventPlotData);
            }
        }

        /// <summary>
        /// Returns the video annotation events, creating and adding them if not present
        /// </summary>
        private EventPlotData CheckForVideoData()
        {
            // Created when missing, using the next plot index, an empty list, an empty Guid and
            // the panel's current borders.
            EventPlotData eventPlotData = ViewModel.ExplorerEventsViewModel.EventPlotItems.FirstOrDefault(p => p.EventName.Equals("Video Annotations"));
            if (eventPlotData == null)
            {
                eventPlotData = new EventPlotData(ViewModel.ExplorerEventsViewModel.EventPlotItems.Count, "Video Annotations", new List<EventCoordinate>(), Guid.Empty)
                {
                    LeftBorderTime = ViewModel.ExplorerEventsViewModel.LeftBorderTime,
                    RightBorderTime = ViewModel.ExplorerEventsViewModel.RightBorderTime
                };

                ViewModel.ExplorerEventsViewModel.EventPlotItems.Add(eventPlotData);
            }

            return eventPlotData;
        }

        /// <summary>
        /// Reads the annotation file and shows its annotations as video events
        /// </summary>
        private async void HandleAnnotationFileChanged(string fileName)
        {
            // Read failures are ignored and leave the current annotations in place.
            var (result, msraData) = await AnnotationFileHandling.ReadAsync(fileName);
            if (result.IsOK())
            {
                List<EventCoordinate> annotations = VideoAnnotationEventCoordinatesFromMsra(msraData);
                // Sorted by time, the same order that SaveVideoTriggerEvent keeps when it inserts.
                annotations.Sort(new EventCoordinateComparer());

                if (ViewModel.ExplorerEventsViewModel.EventPlotItems.Count == 0)
                {
                    ViewModel.ExplorerEventsViewModel.LeftBorderTime = 0;
                    // An empty panel gets borders spanning the whole first recording before the
                    // annotation plot is added.
                    ViewModel.ExplorerEventsViewModel.RightBorderTime = reader.RecordingHdr[0].Duration;
                }

                var eventPlotData = CheckForVideoData();
                // The loaded annotations replace any that are already shown.
                eventPlotData.EventCoordinatesList = annotations;

                RecalculateEventsPositionsInChart(eventPlotData);

                ViewModel.HasTriggerEvents = true;
            }
        }

        /// <summary>
        /// Converts a list of video annotations into a List of EventCoordinate.
        /// </summary>
        private static List<EventCoordinate> VideoAnnotationEventCoordinatesFromMsra(List<VideoAnnotation> list)
        {
            List<EventCoordinate> result = new List<EventCoordinate>();
            foreach (var entry in list)
            {
                // Each file annotation becomes an event coordinate with its From, To and text.
                result.Add(new EventCoordinateAnnotation(entry.From, entry.To, entry.Annotation));
            }

            return result;
        }

        /// <summary>
        /// Forces the chart to recalculate the positions of the events
        /// </summary>
        private static void RecalculateEventsPositionsInChart(EventPlotData eventPlotData)
        {
            // Raising the left border and lowering it again leaves its value unchanged but assigns
            // it twice, which this method uses to make the chart recompute event positions.
            eventPlotData.LeftBorderTime += 1;
            eventPlotData.LeftBorderTime -= 1;
        }

        /// <summary>
        /// Exports various types of files.
        /// </summary>
        public void Export(ExplorerExportEventArgs explorerExportEventArgs)
        {
            // Nothing is exported without a selected stream. The three event-range methods export
            // raw data through the reader, the timestamp method exports the panel's plots, and any
            // other method does nothing. Only IOException is caught and shown.
            if (selectedSettings != null)
            {
                try
                {
                    switch (explorerExportEventArgs.ExportMethod)
                    {
                        case EnExportMethod.AroundEvents:
                        case EnExportMethod.BetweenEvents:
                        case EnExportMethod.BetweenPairedEvents:
                            EventRelatedExport.Export(reader, explorerExportEventArgs, selectedSettings, RawDataExplorerSettings.PathToDataFiles);
                            break;
                        case EnExportMethod.EventTimestamps:
                            EventRelatedExport.ExportEvents(RawDataExplorerSettings.PathToDataFiles, ViewModel.ExplorerEventsViewModel.EventPlotItems.ToList());
                            break;
                    }
                }
                catch (IOException e)
                {
                    StandardMessageBoxes.DisplayStandardErrorMessage("Export failed: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Handles selection or deselection of a event panel
        /// </summary>
        public override void HandleEventPanelSelection(EventPanelSelectionEventArgs args, ObservableCollection<EventPlotData> eventPlotItems)
        {
            // Selecting a panel adds the named events to the data display. Deselecting clears all
            // event data, not just the named events.
            if (args.Selected)
            {
                ViewModel.ExplorerDataDisplayVm.AddEventData(args.EventName, eventPlotItems);
            }
            else
            {
                ViewModel.ExplorerDataDisplayVm.ClearEventData();
            }
        }

        /// <summary>
        /// Enables a single instrument.
        /// </summary>
        public void EnableSingleInstrument(string uniqueName, bool enable)
        {
            // Forwards the request to whatever listens on EvtEnableSingleInstrument.
            EvtEnableSingleInstrument?.Invoke(uniqueName, enable);
        }

        private void AddRangeDisplayData(Dictionary<int, List<ResampleMinMaxPoint<int>>> filteredData)
        {
            // Called once for each subsampled batch produced by ReloadData.
            ViewModel.ExplorerDataDisplayVm.AddRangeDisplayData(filteredData);
        }

        private void ResetAnalysisState()
        {
            // Queued onto the UI thread when the dispatcher finishes, so a new analysis can be
            // started.
            ViewModel.IsAnalysisNotRunning = true;
        }
    }
}
