/*
 * Offline spike explorer that loads a recorded file's stream settings, picks a cutout stream, a
 * timestamp stream and a trigger event stream, and rebuilds the data out ports to match.
 * OpenSelectedDataFile then opens the raw data with a Reader, builds exploration caches over it
 * and wires a Dispatcher whose callbacks forward batches to the out ports. Windowed requests from
 * the view model, from sync messages or from panel clicks go through ExploreSpikes, which reads
 * the caches and feeds the display, the ports or both. StartDataAcquisition streams the whole file
 * or a chosen time window through the Dispatcher. Initialize must run first because most members
 * use the view model it creates; OpenFile must run next so that the reader, dispatcher and caches
 * exist. The selected settings fields, the array index in the settings, reader, dispatcher and the
 * caches are shared by all of these paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using CampdenDataHandling;
using ExplorerPlugins.Common;
using ExplorerPlugins.Common.ExplorationCache;
using ExplorerPlugins.Common.ExplorerEvents;
using ExplorerPlugins.Common.Panlab;
using ExplorerPlugins.EvraNo.Export;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.Dispatcher;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using CaldaNor;
using AlvaLio.EventExplorerDisplay;
using GalteLio;
using GalteLio.InstrumentManagement;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using BranelorUserControls;
using BranelorVideoAnnotationHandling;
using SciChart.Core.Extensions;
using WpfTools;
using EventCoordinateComparer = AlvaLio.EventExplorerDisplay.EventCoordinateComparer;
using String = System.String;
using VideoAnnotation = BranelorVideoAnnotationHandling.VideoAnnotation;
using Window = System.Windows.Window;

namespace ExplorerPlugins.EvraNo
{
    /// <summary>
    /// Implements an Explorer for analyzing spike data.
    /// </summary>
    [BranelorExtensionMetadata(UniqueName = "SpikeExplorer", Description = "Spike timestamp and cutout Explorer", DisplayName = "Spike Explorer", DeviceCategory = "DataSource", PaletteCategory = "Data Sources", Guid = "18FD89A3-1316-49A7-ABDC-F226CE643F5D", OperationMode = "Analyzer", VersionMajor = 1, VersionMinor = 6, VersionPatchLevel = 0, VersionBuild = "0", ReleaseTag = "Public", StatusTag = "Standard", Cardinality = "Single", BundleName = "BranelorExplorerPlugins", Author = "Sample Vendor", Copyright = "(c) 2014-2016 Sample Vendor. All rights reserved.", Url = "http://www.vendor.example", IconImagePath = "Resources/Images/EvraNoIcon.png")]
    public class SpikeExplorer : ExplorerWithEvents, IDataAcquisition
    {
        #region Constants

        /// <summary>
        /// Passed as the first argument of GetTsHistogramsAsync when RenderPreviewPlot builds the
        /// timestamp overview of the whole recording.
        /// </summary>
        private const int PreviewSampleNumber = 1000;

        #endregion

        #region Events and delegates

        /// <summary>
        /// Raised by InvokeDispatcher just before dispatcher.Start, carrying the start and stop of
        /// the analysed range in µs and whether a user time window is in use.
        /// </summary>
        public event Action<StartDataProcessingEventArgs> EvtStartDataProcessing;
        /// <summary>
        /// Raised after each timestamp batch is forwarded to the ports, both for a real timestamp
        /// stream and for timestamps derived from cutout batches.
        /// </summary>
        public event Action<DispatcherSpikeDataEventArgs> EvtDispatcherTimeStamp;
        /// <summary>
        /// Raised after each cutout batch from the dispatcher has been forwarded to the cutout
        /// port.
        /// </summary>
        public event Action<DispatcherSpikeDataEventArgs> EvtDispatcherCutout;
        /// <summary>
        /// Raised when the dispatcher reports end of stream; the UI reset in
        /// ShowDataLoadingFinished is queued only when this event has a subscriber.
        /// </summary>
        public event Action EvtDispatcherFinished;

        #endregion

        #region Properties

        /// <summary>
        /// Casts the view model field of the base class; it is null until Initialize has run, so
        /// members that use it need Initialize to have been called first.
        /// </summary>
        private SpikeExplorerViewModel ViewModel => (SpikeExplorerViewModel)explorerWithEventsViewModel;

        /// <summary>
        /// Gets or sets the settings in an SpikeExplorerSettings instance.
        /// </summary>
        public SpikeExplorerSettings SpikeExplorerSettings
        {
            // Assumes Settings holds a SpikeExplorerSettings, which the constructor and
            // SetSettingsFromXmlString both put there.
            get { return (SpikeExplorerSettings)Settings; }

            private set { Settings = value; }
        }

        /// <summary>
        /// Checks if timestamp data is available.
        /// </summary>
        private bool HasTimestampData
        {
            get
            {
                // True with cutouts alone as well, because the timestamps can then be read from
                // the cutout cache or sent through the virtual timestamp settings.
                return selectedTimestampSettings != null || selectedCutoutSettings != null;
            }
        }

        /// <summary>
        /// Checks if cutout data is avaibable.
        /// </summary>
        private bool HasCutoutData
        {
            get
            {
                return selectedCutoutSettings != null;
            }
        }

        /// <summary>
        /// Checks if event data is available.
        /// </summary>
        private bool HasEventData
        {
            get
            {
                return selectedEventSettings != null;
            }
        }

        #endregion

        #region Fields

        #region Private Fields

        /// <summary>
        /// Explorer cache for timestamps.
        /// </summary>
        private ITimestampExplorationCache spikeTimestampExplorationCache;

        /// <summary>
        /// Explorer cache for cutouts.
        /// </summary>
        private ISegmentExplorationCache<int> spikeCutoutExplorationCache;

        /// <summary>
        /// Used to cancel preview task if a new one is started and the other one is not yet finished.
        /// </summary>
        private CancellationTokenSource previewRenderTaskCancellationTokenSource;

        /// <summary>
        /// Original file name without path.
        /// </summary>
        private String originalFileName;

        /// <summary>
        /// Timestamp settings.
        /// </summary>
        private StreamSettings selectedTimestampSettings;

        /// <summary>
        /// Cutout settings.
        /// </summary>
        private SampledDataStreamSettings selectedCutoutSettings;

        /// <summary>
        /// Timestamp settings (virtual, if selectedCutoutSettings has no selectedTimestampSettings).
        /// </summary>
        private StreamSettings virtualSelectedTimestampSettings;

        /// <summary>
        /// Event settings.
        /// </summary>
        private StreamSettings selectedEventSettings;

        /// <summary>
        /// Base path of the opened recording, used to find its settings file, to build the data
        /// file name per array and to derive the default annotation file path.
        /// </summary>
        private string currentDataFileWithoutExtension;

        /// <summary>
        /// Related camppden session
        /// </summary>
        private CampdenSessionIdentifier currentSid;

        /// <summary>
        /// Only checked when building outgoing video sync messages, where it decides whether a
        /// video time code is computed.
        /// </summary>
        private bool currentFileIsFromCampdenDevice;

        /// <summary>
        /// When true, InvokeDispatcher takes every electrode hardware ID and every event entity,
        /// not only those of the selected array.
        /// </summary>
        private bool currentAllInOneFile;
        #endregion

        #endregion

        #region Interface implementations

        #region ICollectExperimentalInformation

        /// <inheritdoc />
        public override (EnStreamType, EnStreamSpecificType) GetSelectedStreamType()
        {
            // The cutout type is what this explorer reports as its selected stream type.
            return (EnStreamType.Cutout, EnStreamSpecificType.Any);
        }

        public override (EnStreamType, EnStreamSpecificType) GetSelectedTriggerStreamType()
        {
            // Event streams are reported as the trigger stream type.
            return (EnStreamType.Events, EnStreamSpecificType.Any);
        }

        #endregion ICollectExperimentalInformation

        #region IInstrument

        /// <inheritdoc />
        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            // Copies the new instrument name to the view model so the UI label follows the rename.
            ViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        #endregion IInstrument
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SpikeExplorer class.
        /// </summary>
        public SpikeExplorer()
        {
            // Settings must be assigned first, because the SpikeExplorerSettings getter casts it
            // and later steps read from it.
            Settings = new SpikeExplorerSettings();

            // create cutout out port
            selectedCutoutSettings = new SampledDataStreamSettings(EnStreamType.Cutout, EnStreamSpecificType.ExtractedCutout, "Spike Cutouts", false)
            {
                InfoStream = new InfoStreamSegment()
            };

            // Before any file is opened, the explorer already has a cutout port and the matching
            // settings object in selectedCutoutSettings, so HasCutoutData is true until
            // DisplaySelectedStreamData replaces the field.
            AddDataOutPort(selectedCutoutSettings);

            // create timestamp out port
            selectedTimestampSettings = new StreamSettings(EnStreamType.Timestamp, EnStreamSpecificType.RelativeSpikes, "Spike Timestamps", false)
            {
                InfoStream = new InfoStreamTimeStamp()
            };
            // The default timestamp port; selectedTimestampSettings holds these placeholder
            // settings until a file is opened.
            AddDataOutPort(selectedTimestampSettings);

            // create event outport
            StreamSettings eventOutPortSettings = new StreamSettings(EnStreamType.Events, EnStreamSpecificType.Filtered, "Events", false)
            {
                InfoStream = new InfoStreamEvent()
            };
            // The default event settings stay in a local variable and not in
            // selectedEventSettings, so HasEventData is false until a file with a trigger stream
            // is opened.
            AddDataOutPort(eventOutPortSettings);

            // create sync out port
            SyncChannelSettings syncSettings = new SyncChannelSettings();
            // One sync out port of video type is created so that video navigation messages can be
            // sent from here.
            AddSyncOutPort(syncSettings);

            // Maps between recording time and video time codes; used when sending and receiving
            // video sync messages.
            videoSyncNavigator = new Common.VideoSyncToTimeMapper.VideoSyncToTimeMapper();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the Explorer.
        /// </summary>
        /// <param name="pathToConfigFiles">Path to Configuration files.</param>
        /// <param name="dataPaths">Paths where acuired data is placed.</param>
        /// <param name="options">Options to choose which type of data will be loaded.</param>
        /// <param name="dataFileToOpen">Contains the filename of the datafile to open or null if no file should be opened on startup.</param>
        /// <param name="userCfgPath">The user configuration path for accessing the statistics configurations</param>
        /// <param name="applicationSettingsEventDisplayShowEmptyEventChannels"></param>
        /// <param name="recorderDataFilePath">The recorder data file path</param>
        public void Initialize(string pathToConfigFiles, OfflineEplorerDataPaths dataPaths, OfflineExplorerOptions options,
            string dataFileToOpen, string userCfgPath, bool applicationSettingsEventDisplayShowEmptyEventChannels, string recorderDataFilePath)
        {
            // Runs before the view model exists, so SetDataPath only stores the paths in the
            // settings and skips its view model branch.
            SetDataPath(dataPaths, options);

            SpikeExplorerSettings.PathToConfigFiles = pathToConfigFiles;
            SpikeExplorerSettings.PathToUserConfig = userCfgPath;

            // The view model gets this explorer, the options and the recorder path; from here on
            // the ViewModel property is usable.
            explorerWithEventsViewModel = new SpikeExplorerViewModel(this, options, recorderDataFilePath);
            explorerWithEventsViewModel = new SpikeExplorerViewModel(this, options, recorderDataFilePath);
            // Stored for the base class's event display, which decides whether channels without
            // events are shown.
            eventDisplayShowEmptyEventChannels = applicationSettingsEventDisplayShowEmptyEventChannels;
        }

        /// <summary>
        /// Adds the sync out port for the given settings.
        /// </summary>
        /// <param name="syncSettings">The sync channel settings.</param>
        private void AddSyncOutPort(SyncChannelSettings syncSettings)
        {
            // The port is registered first, because GetSyncOutPort looks up the port that this
            // call creates for these settings.
            SyncPorts.AddSyncOutPort(this, syncSettings, SyncPort.EnSyncChannelType.Video, SyncPort.EnSyncPortType.Out);
            // Gives the settings a reference to their own out port.
            syncSettings.SetOwnPort(SyncPorts.GetSyncOutPort(syncSettings));
        }

        /// <summary>
        /// Loads a recording: stores the session, video and array choices, loads the selected
        /// streams, then the event data, video sync and annotations. The returned pair holds the
        /// stream result and the event result; the event result is null when stream loading failed,
        /// because events are then skipped.
        /// </summary>
        public Tuple<ResultTuple, ResultTuple> OpenFile(string dataFileWithoutExtension, CampdenSessionIdentifier sid, string abetFile, string annotationFile, List<String> videoFiles, StreamID selectedStreamIDCutouts, StreamID selectedStreamIDTimestamps, StreamID selectedTriggerEventStreamID, int selectedArrayIndex, bool fileIsFromCampdenDevice, PanlabSmartEventFiles smartEventFiles, bool allInOneFile)
        {
            currentDataFileWithoutExtension = dataFileWithoutExtension;
            // A null or invalid session identifier is turned into null, so later code only has to
            // test for null.
            if (sid != null && sid.IsValid)
            {
                currentSid = sid;
            }
            else
            {
                currentSid = null;
            }

            currentAllInOneFile = allInOneFile;

            currentVideoFiles = videoFiles;
            // The array index is stored before loading, because DisplaySelectedStreamData reads it
            // to build the layout and choose the data file.
            SpikeExplorerSettings.SelectedArrayIndex = selectedArrayIndex;
            currentFileIsFromCampdenDevice = fileIsFromCampdenDevice;

            // Any video synchronised to the previous recording is closed before the new data is
            // loaded.
            SendSyncVideoClose();

            ResultTuple result = DisplaySelectedStreamData(true, selectedStreamIDCutouts, selectedStreamIDTimestamps, selectedTriggerEventStreamID);
            ResultTuple resultEvents = null;
            // Event files and video state are handled only when the stream data opened
            // successfully.
            if (result.IsOK())
            {
                currentAbetFile = abetFile;
                (resultEvents, bool isPanlab) = DisplayEventData(abetFile, smartEventFiles);
                // The flag returned by DisplayEventData is combined with two checks on the
                // original device ID, so the view model option is enabled only for those device
                // kinds.
                ViewModel?.SetPanlabActive((GetOriginalDeviceID().IsW2100Device() || GetOriginalDeviceID().IsMe2100Device()) && isPanlab);

                // GetSelectedSettings is null when neither a timestamp nor a cutout stream is
                // selected; video and annotations are then skipped.
                if (GetSelectedSettings() != null)
                {
                    // && binds tighter than ||, so video sync starts when there is a session
                    // identifier or when at least one video file was passed.
                    if (currentSid != null || currentVideoFiles != null && currentVideoFiles.Count >= 1)
                    {
                        SendSyncVideoFilename();
                    }

                    // The parameterless overload empties the annotation plot of the previous
                    // recording before any new annotations are read.
                    LoadVideoAnnotations();
                    // A valid annotation file is read asynchronously and becomes the save target
                    // for new notes.
                    if (AnnotationFileHandling.IsValidAnnotationFile(annotationFile))
                    {
                        SpikeExplorerSettings.PathToAnnotationFile = annotationFile;
                        LoadVideoAnnotations(SpikeExplorerSettings.PathToAnnotationFile);
                    }
                    else
                    {
                        // Without a valid annotation file, new notes go next to the data file; for
                        // example "rec1" gives "rec1.msra".
                        SpikeExplorerSettings.PathToAnnotationFile = currentDataFileWithoutExtension + ".msra";
                    }
                }
            }
            return Tuple.Create(result, resultEvents);
        }

        /// <summary>
        /// Switches the trigger event stream without reloading the spike streams; if the settings
        /// file can't be opened, nothing changes. An ID that matches no trigger stream leaves
        /// selectedEventSettings null, so the event port is removed.
        /// </summary>
        public void SetSelectedTriggerEventStream(StreamID streamID)
        {
            SettingsFileHandler settingsHandler = new SettingsFileHandler(SpikeExplorerSettings.PathToDataFiles, SpikeExplorerSettings.PathToConfigFiles);
            if (settingsHandler.OpenSettingsFile(currentDataFileWithoutExtension, out streamSettingsPersistent, false, out _).IsOK())
            {
                // Instruments are disconnected before the ports are rebuilt and reconnected
                // afterwards, so nothing stays attached to a removed port.
                OnEvtDisconnectInstrumentsFromExplorer();
                selectedEventSettings = streamSettingsPersistent.GetTriggerEventSettings().FirstOrDefault(s => s.StreamID.Equals(streamID));
                PrepareOutPorts();
                OnEvtReconnectInstrumentsToExplorer();
            }
        }

        /// <summary>
        /// Sets Spikes, Cutouts and Events Outports or removes them if the empty settings are null 
        /// </summary>
        private void PrepareOutPorts()
        {
            // Rebuilds the ports from the current selection: every cutout, timestamp and event
            // port found is removed, then one port is added for each non-null settings object.
            // Because the virtual timestamp settings exist only when there is no real timestamp
            // stream, at most one timestamp port results.
            DataOutPort cutoutPort = Ports.GetDataOutPort(EnStreamType.Cutout);
            DataOutPort timestampPort = Ports.GetDataOutPort(EnStreamType.Timestamp);

            if (cutoutPort != null)
            {
                RemoveOutPort(EnStreamType.Cutout);
            }

            if (timestampPort != null)
            {
                RemoveOutPort(EnStreamType.Timestamp);
            }

            if (Ports.GetDataOutPort(EnStreamType.Events) != null)
            {
                RemoveOutPort(EnStreamType.Events);
            }

            if (selectedCutoutSettings != null)
            {
                AddDataOutPort(selectedCutoutSettings);
            }

            if (selectedTimestampSettings != null)
            {
                AddDataOutPort(selectedTimestampSettings);
            }

            if (virtualSelectedTimestampSettings != null)
            {
                AddDataOutPort(virtualSelectedTimestampSettings);
            }

            if (selectedEventSettings != null)
            {
                AddDataOutPort(selectedEventSettings);
            }
        }

        /// <summary>
        /// Loads and displays the data of the streams selected in the file settings.
        /// </summary>
        /// <param name="fromOpenFile">True if this is called in OpenFile().</param>
        /// <param name="selectedStreamIDCutouts">Cutout stream ID.</param>
        /// <param name="selectedStreamIDTimestamps">Timestamp stream ID.</param>
        /// <param name="selectedTriggerEventStreamID">Trigger event stream ID.</param>
        public ResultTuple DisplaySelectedStreamData(bool fromOpenFile, StreamID selectedStreamIDCutouts, StreamID selectedStreamIDTimestamps, StreamID selectedTriggerEventStreamID)
        {
            // Reads the settings file of the current recording, chooses the streams by the given
            // IDs, rebuilds the ports, fills the layout display and the headstage or well
            // selector, and opens the data file. Multi-well and multi-linear recordings open their
            // per-array file through HandleSelectedArrayChanged; others open the single data file
            // directly. Returns the settings or file result; a settings failure is also shown to
            // the user.
            SettingsFileHandler settingsHandler = new SettingsFileHandler(SpikeExplorerSettings.PathToDataFiles, SpikeExplorerSettings.PathToConfigFiles);
            // Fills originalFileName, which GetOriginalFileName later returns.
            settingsHandler.GetOriginalFileName(currentDataFileWithoutExtension, ref originalFileName);

            ResultTuple result = settingsHandler.OpenSettingsFile(currentDataFileWithoutExtension, out streamSettingsPersistent, false, out ExperimentSettingsInfo settingsInfo);
            if (result.IsOK())
            {
                // Builds the re-recording history now, so that InvokeDispatcher can later write
                // the time window into its last entry.
                SaveReRecordingInfos();

                ViewModel.HasTriggerEvents = streamSettingsPersistent.HasTriggerEvents();

                // Each lookup may return null when the file has no stream with the given ID; the
                // Has* properties and the port setup then leave that stream out.
                selectedCutoutSettings = streamSettingsPersistent.GetSampledDataStreamSettings(selectedStreamIDCutouts);
                selectedTimestampSettings = streamSettingsPersistent.GetTimestampSettings(selectedStreamIDTimestamps);
                selectedEventSettings = streamSettingsPersistent.GetTriggerEventSettings().FirstOrDefault(s => s.StreamID.Equals(selectedTriggerEventStreamID));

                // A cutout stream without a timestamp stream gets virtual timestamp settings built
                // from the cutout metadata; in every other case the virtual settings are cleared
                // so stale ones don't produce a second timestamp port.
                if (selectedCutoutSettings != null && selectedTimestampSettings == null)
                {
                    AddVirtualTimestampSourceForCutoutsData();
                }
                else
                {
                    virtualSelectedTimestampSettings = null;
                }

                // For multi-linear recordings, each stream whose layout is not already a
                // multi-well layout gets a multi-linear layout built from its own multi-linear
                // info.
                if (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
                {
                    if (selectedTimestampSettings != null && !selectedTimestampSettings.MeaLayout.IsW2100Multiwell)
                    {
                        selectedTimestampSettings.MeaLayout = MeaLayout.CreateMultiLinearLayout(true, selectedTimestampSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo, "Wireless", "Timestamps", "Linear", 8, true);
                    }

                    if (selectedCutoutSettings != null && !selectedCutoutSettings.MeaLayout.IsW2100Multiwell)
                    {
                        selectedCutoutSettings.MeaLayout = MeaLayout.CreateMultiLinearLayout(true, selectedCutoutSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo, "Wireless", "Cutouts", "Linear", 8, true);
                    }

                    if (virtualSelectedTimestampSettings != null && !virtualSelectedTimestampSettings.MeaLayout.IsW2100Multiwell)
                    {
                        virtualSelectedTimestampSettings.MeaLayout = MeaLayout.CreateMultiLinearLayout(true, virtualSelectedTimestampSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo, "Wireless", "VirtualTimestamps", "Linear", 8, true);
                    }
                }

                // Instruments are disconnected here and reconnected only after the new data file
                // was opened, or in the multi-array branch before the per-array file is opened.
                OnEvtDisconnectInstrumentsFromExplorer();
                PrepareOutPorts();
                ViewModel.AvailableTriggerEventStreams.Clear();

                // The headstage selector is enabled for multi-linear and multi-well recordings
                // only.
                ViewModel.AllowHeadstageSelection = streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout() || streamSettingsPersistent.RecorderDataFileSettings.W2100MultiWell;

                //if data file is multi headstage, fill headstage selector
                if (streamSettingsPersistent.RecorderDataFileSettings.W2100MultiWell)
                {
                    List<Tuple<string, int>> wellSerialNumbers = GetWellSerialNumbers();
                    // The initial entry pairs the array name with the stored array index, so the
                    // selector shows the array chosen when the file was opened.
                    Tuple<string, int> initialSelection = Tuple.Create(GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(SpikeExplorerSettings.SelectedArrayIndex), SpikeExplorerSettings.SelectedArrayIndex);

                    ViewModel.InitMultiLinearSerialNumbers(wellSerialNumbers, initialSelection);
                }
                else if (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
                {
                    List<Tuple<string, int>> serialNumbers = GetHeadstageSerialNumbers();
                    // First throws when the layout lists no serial numbers; the first headstage,
                    // index 0, is preselected.
                    Tuple<string, int> intitSelection = serialNumbers.First();
                    ViewModel.InitMultiLinearSerialNumbers(serialNumbers, intitSelection);
                }

                // A copy of the map is filled with the selection states of the original map; the
                // button states below are set from this copy.
                ChannelStateMap channelStateMap = GetSelectedSettings().ChannelStateMap.Copy();
                channelStateMap.GenerateMapWithSelection(GetSelectedSettings().ChannelStateMap);

                //for multi-element layouts only the first element layout is displayed
                int elements = GetSelectedSettings().MeaLayout.GetNumberOfArrays();
                // With one array, the plain layout is shown and every channel in the map sets its
                // electrode button, but only when the recording is not multi-linear; a
                // single-array multi-linear recording leaves the layout display as it is.
                if (elements == 1)
                {
                    //single element layout
                    if (!streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
                    {
                        ViewModel.MeaLayoutDisplayCtrlViewModel.IsMultiwellLayout = false;
                        ViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellSelectorVisible = false;
                        ViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellSelectorVisible = false;
                        ViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(GetSelectedSettings().MeaLayout, true);
                        foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channelID in channelStateMap.ChannelIDs)
                        {
                            MeaElectrode electrode = GetSelectedSettings().MeaLayout.GetElectrodeFromHardwareID(channelID.Key);
                            ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, channelID.Value);
                        }
                    }
                }
                else
                {
                    //multi-element editor layout
                    ViewModel.MeaLayoutDisplayCtrlViewModel.IsMultiwellLayout = true;
                    // MultiwellType 6 or 9 selects which well selector is visible; any other value
                    // hides both.
                    ViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellSelectorVisible = streamSettingsPersistent.RecorderDataFileSettings.MultiwellType == 6;
                    ViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellSelectorVisible = streamSettingsPersistent.RecorderDataFileSettings.MultiwellType == 9;
                    MultiwellLayoutSettings wellSettings = new MultiwellLayoutSettings()
                    {
                        SelecteArrayColumn = 0,
                        SelecteArrayRow = 0,
                        SelectedArrayIndex = 0
                    };
                    // The layout of the selected array alone is shown, so its hardware IDs are
                    // read with array index 0.
                    MeaLayout layout = MeaLayout.GetMeaLayoutForArray(SpikeExplorerSettings.SelectedArrayIndex, GetSelectedSettings().MeaLayout);
                    wellSettings.InitButtonStates(layout, null, ButtonPanelItem.EnMeaButtonState.HasData);

                    ViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(layout, true);
                    ViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellArraySelectorViewModel.InitSelectedArrayIndex(SpikeExplorerSettings.SelectedArrayIndex);
                    ViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellArraySelectorViewModel.InitSelectedArrayIndex(SpikeExplorerSettings.SelectedArrayIndex);
                    foreach (int hardwareId in layout.GetHardwareIDsForArray(0))
                    {
                        MeaElectrode electrode = layout.GetElectrodeFromHardwareID(hardwareId);
                        // The indexer requires every hardware ID of the shown array to have an
                        // entry in the channel map; a missing one throws.
                        ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, channelStateMap.ChannelIDs[hardwareId]);
                    }
                }

                ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.IsEnabled = true;

                // Refreshes the view model's list of available channels for the selected array;
                // the returned list is not needed here.
                HandleSelectionChanged(SpikeExplorerSettings.SelectedArrayIndex);

                // A newly opened file starts at time 0; the zoom range is given in seconds, so
                // with a 10 000 ms interval it runs from 0 s to 10 s.
                if (fromOpenFile)
                {
                    ViewModel.SpikeExplorerDisplayVm.TimeOffsetInMilliSec = 0;
                    ViewModel.SpikeExplorerDisplayVm.SpikeTsZoomDisplayViewModel.SetXAxisRange(ViewModel.SpikeExplorerDisplayVm.TimeOffsetInMilliSec / 1000.0, (ViewModel.SpikeExplorerDisplayVm.TimeOffsetInMilliSec + ViewModel.SpikeExplorerDisplayVm.TimeIntervalInMilliSec) / 1000.0);
                }

                // The stored array index is copied into each stream settings object so that ports
                // and downstream instruments see the same array.
                if (selectedTimestampSettings != null)
                {
                    selectedTimestampSettings.SelectedArrayIndex = SpikeExplorerSettings.SelectedArrayIndex;
                }

                if (selectedCutoutSettings != null)
                {
                    selectedCutoutSettings.SelectedArrayIndex = SpikeExplorerSettings.SelectedArrayIndex;
                }

                if (virtualSelectedTimestampSettings != null)
                {
                    virtualSelectedTimestampSettings.SelectedArrayIndex = SpikeExplorerSettings.SelectedArrayIndex;
                }

                // Recordings with several arrays open the file of the selected array through
                // HandleSelectedArrayChanged; the others build the single data file name and open
                // it here.
                if (streamSettingsPersistent.RecorderDataFileSettings.MultiwellType > 0 || streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
                    // handle multi layout
                {
                    OnEvtExplorerFileOpened(new ExplorerFileOpenedEventArgs(this));
                    OnEvtReconnectInstrumentsToExplorer();
                    result = HandleSelectedArrayChanged(fromOpenFile, SpikeExplorerSettings.SelectedArrayIndex);
                }
                else
                {
                    // Both nulls ask for the data file name that belongs to no particular
                    // headstage.
                    string dataFileName = streamSettingsPersistent.GetDataFileName(currentDataFileWithoutExtension, null, null);
                    string filePath = Path.Combine(SpikeExplorerSettings.PathToDataFiles, dataFileName);
                
                    result = OpenSelectedDataFile(filePath);

                    if (result.IsOK())
                    {
                        // Listeners hear about the opened file, and instruments are reconnected,
                        // only when the data file opened successfully.
                        OnEvtExplorerFileOpened(new ExplorerFileOpenedEventArgs(this));
                        OnEvtReconnectInstrumentsToExplorer();
                    }
                }
            }
            else
            {
                // The settings failure is shown here and also returned to the caller.
                StandardMessageBoxes.DisplayStandardErrorMessage("Could not load settings file " + currentDataFileWithoutExtension + ": " + result.Message);
            }

            return result;
        }

        /// <summary>
        /// Gets a list of tuples, containing the serial number of the headstage and its index. 
        /// </summary>
        /// <returns></returns>
        private List<Tuple<string, int>> GetHeadstageSerialNumbers()
        {
            // Pairs each serial number with its position in the layout's list; serials "A" and "B"
            // give (A,0) and (B,1).
            List<Tuple<string, int>> serialNumbers = new List<Tuple<string, int>>();
            var serials = GetSelectedSettings().MeaLayout.GetSerialNumbers();
            int index = 0;
            foreach (var serial in serials)
            {
                serialNumbers.Add(Tuple.Create(serial, index));
                index++;
            }

            return serialNumbers;
        }

        /// <summary>
        /// Gets a list of tuples, containing the array name and its index.
        /// </summary>
        /// <returns></returns>
        private List<Tuple<string, int>> GetWellSerialNumbers()
        {
            List<Tuple<string, int>> serialNumbers = new List<Tuple<string, int>>();

            // Pairs each array name with its array index. For devices that pass IsScuDevice, only
            // arrays whose names are valid headstage serial numbers are kept, so the indexes can
            // have gaps, for example 0 and 2.
            for (int i = 0; i < GetSelectedSettings().MeaLayout.MultiWellInfo.NumberOfArrays; i++)
            {
                if (!GetOriginalDeviceID().IsScuDevice()
                    || Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(GetSelectedSettings().MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[i].ArrayName))
                {
                    serialNumbers.Add(Tuple.Create(GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(i), i));
                }
            }

            return serialNumbers;
        }

        /// <summary>
        /// Builds ReRecordingInfos from copies of the history stored in the recording, then appends
        /// one entry for this explorer. The new entry has to be last, because InvokeDispatcher
        /// writes the analysis window into ReRecordingInfos.Last().
        /// </summary>
        private void SaveReRecordingInfos()
        {
            ReRecordingInfo reRecordingInfo = new ReRecordingInfo();
            // The new entry records this explorer's name, the file name without folder and the
            // recorder's start, stop and data offsets.
            reRecordingInfo.ExplorerName = ID.UniqueName;
            reRecordingInfo.OriginalFileName = Path.GetFileName(currentDataFileWithoutExtension);
            reRecordingInfo.DateTimeRecorderStart = streamSettingsPersistent.RecorderDataFileSettings.DateTimeRecorderStart;
            reRecordingInfo.DateTimeRecorderStop = streamSettingsPersistent.RecorderDataFileSettings.DateTimeRecorderStop;
            reRecordingInfo.TimeOffsetFirstRecordedData = streamSettingsPersistent.RecorderDataFileSettings.TimeOffsetFirstRecordedData;
            reRecordingInfo.TimeOffsetLastRecordedData = streamSettingsPersistent.RecorderDataFileSettings.TimeOffsetLastRecordedData;
            reRecordingInfo.SoftwareVersion = GlobalEnvironment.ProgramVersion.ToString();

            ReRecordingInfos = new List<ReRecordingInfo>();
            if (streamSettingsPersistent.RecorderDataFileSettings.ReRecordingInfos != null)
            {
                foreach (ReRecordingInfo recordingInfo in streamSettingsPersistent.RecorderDataFileSettings.ReRecordingInfos)
                {
                    ReRecordingInfos.Add(recordingInfo.Copy());
                }
            }

            if (ReRecordingInfos == null)
            {
                ReRecordingInfos = new List<ReRecordingInfo>();
            }

            ReRecordingInfos.Add(reRecordingInfo);
        }

        /// <summary>
        /// Creates timestamp stream settings for a recording that has cutouts only. They take the
        /// cutout stream's origin port, device, layouts, array index, channel map and source
        /// instrument, and get a timestamp info stream with one entity per cutout segment entity,
        /// with the same group ID, ID and source channels. The label is that of the first source
        /// channel, so each segment entity needs at least one source channel.
        /// </summary>
        private void AddVirtualTimestampSourceForCutoutsData()
        {
            // The stream ID built here is what the virtual timestamp port and the derived
            // timestamp packets in OnDispatcherEvtDataSweeps carry.
            virtualSelectedTimestampSettings = new StreamSettings(EnStreamType.Timestamp, EnStreamSpecificType.RelativeSpikes, "Spike Timestamps", selectedCutoutSettings.OriginPortID)
            {
                DeviceID = selectedCutoutSettings.DeviceID,
                DisplayMeaLayout = selectedCutoutSettings.DisplayMeaLayout,
                DoesNotSendProgress = selectedCutoutSettings.DoesNotSendProgress,
                MeaLayout = selectedCutoutSettings.MeaLayout,
                SelectedArrayIndex = selectedCutoutSettings.SelectedArrayIndex,
                ChannelStateMap = selectedCutoutSettings.ChannelStateMap,
                CascadedMeaLayout = selectedCutoutSettings.CascadedMeaLayout
            };
            virtualSelectedTimestampSettings.StreamID.SetSourceInstrument(selectedCutoutSettings.StreamID.SourceInstrumentID);
            InfoStreamSegment selectedCutoutInfoStream = (InfoStreamSegment)selectedCutoutSettings.InfoStream;
            // The info stream points at the same source stream as the cutouts and at the new
            // stream's own GUID.
            virtualSelectedTimestampSettings.InfoStream = new InfoStreamTimeStamp()
            {
                DataSubType = enTimeStampSubType.Spike,
                SourceStream = selectedCutoutInfoStream.SourceStream,
                Stream = virtualSelectedTimestampSettings.StreamID.Guid,
                StreamType = enStreamType.Timestamps
            };
            SetInfoStreamLabel(virtualSelectedTimestampSettings);

            foreach (InfoSegment infoSegment in selectedCutoutInfoStream.Entities)
            {
                InfoTimeStamp infoTimeStamp =
                    new InfoTimeStamp()
                    {
                        GroupID = infoSegment.GroupID,
                        ID = infoSegment.ID,
                        SourceChannels = infoSegment.SourceChannels,
                        Label = infoSegment.SourceChannels.Values.First().Label,
                        Unit = new Unit(enUnit.AD, -6)
                    };

                ((InfoStreamTimeStamp)virtualSelectedTimestampSettings.InfoStream).Entities.Add(infoTimeStamp);
            }
        }

        /// <summary>
        /// Opens a data file for the selected array: new reader, exploration caches and dispatcher,
        /// then the time axis, layout, preview and scaling factors, and a first exploration of the
        /// current window. When no selected channel lies on the selected array, nothing is opened
        /// and OK is returned. A failure clears reader and dispatcher, so ReaderIsNull and
        /// DispatcherIsNull then report true and Explore returns without work.
        /// </summary>
        private ResultTuple OpenSelectedDataFile(string dataFilePath)
        {
            ResultTuple result = ResultTuple.CreateOkTuple();

            List<int> availableChannelIdsInFile = HandleSelectionChanged(SpikeExplorerSettings.SelectedArrayIndex);
            if (availableChannelIdsInFile.Count > 0)
            {
                reader = new Reader();

                // Cancel running preview generation process.
                previewRenderTaskCancellationTokenSource?.Cancel();

                try
                {
                    reader.FileOpen(dataFilePath);

                    // Each cache reads through the shared reader and is bound to the GUID of its
                    // stream.
                    if (selectedCutoutSettings != null)
                    {
                        spikeCutoutExplorationCache = new SegmentExplorationCache<int>(reader, dataFilePath, selectedCutoutSettings.StreamID.Guid);
                    }
                    if (selectedTimestampSettings != null)
                    {
                        spikeTimestampExplorationCache = new TimestampExplorationCache(reader, dataFilePath, selectedTimestampSettings.StreamID.Guid);
                    }
                    else if (spikeCutoutExplorationCache != null)
                    {
                        spikeTimestampExplorationCache = (ITimestampExplorationCache)spikeCutoutExplorationCache;
                    }

                    // Handlers are attached before FileOpen so that no dispatcher event is missed;
                    // the dispatcher only delivers data once InvokeDispatcher starts it.
                    dispatcher = new Dispatcher()
                    {
                        FileMagic = "MULTI_CHANNEL_SUITE"
                    };

                    dispatcher.EvtTimestamp += OnDispatcherEvtTimeStamp;
                    dispatcher.EvtSegments += OnDispatcherEvtDataSweeps;
                    dispatcher.EvtDataEvents += OnDispatcherEvtEvents;
                    dispatcher.EvtStreamFinished += OnDispatcherEvtStreamFinished;
                    dispatcher.EvtState += OnDispatcherEvtState;

                    dispatcher.FileOpen(dataFilePath);

                    // A file without recording headers gives a failed result, but the layout and
                    // the cleared display are still set up below; preview and exploration skip
                    // themselves when the header count is 0.
                    if (reader.RecordingHdr.Count == 0)
                    {
                        result = ResultTuple.CreateFailTuple("Error: File contains no data");
                    }
                    else
                    {
                        // The view starts at the first recording's timestamp, with negative values
                        // clamped to 0: -500 gives 0, 2000 gives 2000.
                        KeyValuePair<int, RecordingHeader> firstRecording = reader.RecordingHdr.First();
                        long recordingStartTimeStamp = firstRecording.Value.TimeStamp;
                        long timeOffset = 0;
                        if (recordingStartTimeStamp < 0)
                        {
                            timeOffset = 0;
                        }
                        else
                        {
                            timeOffset = reader.RecordingHdr.First().Value.TimeStamp;
                        }
                        
                        //Sets the View to the start position of the first recording
                        ViewModel.SetDuration(timeOffset, firstRecording.Value.Duration);
                    }

                    // Cutout windows take their pre and post intervals from the first segment
                    // entity, with the pre interval negated: PreInterval 1000 gives -1000. Files
                    // with no entities, and timestamp-only files, use -1000 and 3000 µs.
                    if (selectedCutoutSettings != null)
                    {
                        List<InfoSegment> infoSegments = ((InfoStreamSegment)selectedCutoutSettings.InfoStream).Entities.GetItems().Values.ToList();
                        long preInterval = infoSegments.Any() ? -infoSegments.First().PreInterval : -1000;
                        long postInterval = infoSegments.Any() ? infoSegments.First().PostInterval : 3000;
                        ViewModel.SetLayout(selectedCutoutSettings.MeaLayout.GetDisplayElectrodeArrayLayout(SpikeExplorerSettings.SelectedArrayIndex), SpikeExplorerSettings.SelectedArrayIndex, preInterval, postInterval);
                    }
                    else if (selectedTimestampSettings != null)
                    {
                        ViewModel.SetLayout(selectedTimestampSettings.MeaLayout.GetDisplayElectrodeArrayLayout(SpikeExplorerSettings.SelectedArrayIndex), SpikeExplorerSettings.SelectedArrayIndex,
                            preIntervalInMicroSec: -1000, postIntervalInMicroSec: 3000);
                    }

                    // The display is cleared before the preview starts; RenderPreviewPlot returns
                    // at its first await, so scaling factors and the first exploration run while
                    // the preview loads.
                    ViewModel.SpikeExplorerDisplayVm.ClearAllData();
                    ViewModel.SpikeExplorerDisplayVm.ResetFocusedChannel();
                    RenderPreviewPlot();
                    InitializeScalingFactors();

                    if (reader.RecordingHdr.Count > 0)
                    {
                        try
                        {
                            // Explores the window held by the view model with the endless display
                            // flag off; the display is redrawn but the ports get no packets.
                            ViewModel.SpikeExplorerDisplayVm.SetXRange();
                            ExploreSpikes(availableChannelIdsInFile, false);
                        }
                        catch (ChannelNotFoundException exception)
                        {
                            // A missing channel throws; dropping reader and dispatcher makes later
                            // Explore calls and StartDataAcquisition do nothing until another file
                            // is opened.
                            reader = null;
                            dispatcher = null;

                            result = ResultTuple.CreateFailTuple(exception.Message);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any other failure is shown in a message box, and then the reader and
                    // dispatcher are dropped in the same way.
                    MessageBox.Show(exception.Message);
                    reader = null;
                    dispatcher = null;

                    result = ResultTuple.CreateFailTuple(exception.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Sends a stop packet on the port of each selected stream whose GUID finished. When the
        /// cutout stream finishes and there is no timestamp stream, the virtual timestamp port is
        /// stopped too, because OnDispatcherEvtDataSweeps fed it from the cutouts.
        /// </summary>
        private void OnDispatcherEvtStreamFinished(Guid streamGuid)
        {
            if ((selectedTimestampSettings != null && selectedTimestampSettings.StreamID.Guid == streamGuid))
            {
                Ports
                    .GetDataOutPort(selectedTimestampSettings.StreamID.StreamType)
                    .SendEvtStopPacket(new StopPacketEventsArgs(selectedTimestampSettings.StreamID));
            }

            if ((selectedCutoutSettings != null && selectedCutoutSettings.StreamID.Guid == streamGuid))
            {
                Ports
                    .GetDataOutPort(selectedCutoutSettings.StreamID.StreamType)
                    .SendEvtStopPacket(new StopPacketEventsArgs(selectedCutoutSettings.StreamID));

                // send stop packet only if there is only cutout data available (i.e. timestamps are created on the fly)
                if (selectedTimestampSettings == null)
                {
                    Ports
                        .GetDataOutPort(virtualSelectedTimestampSettings.StreamID.StreamType)
                        .SendEvtStopPacket(new StopPacketEventsArgs(virtualSelectedTimestampSettings.StreamID));
                }
            }

            if ((selectedEventSettings != null && selectedEventSettings.StreamID.Guid == streamGuid))
            {
                // Event ports are looked up by stream type and specific type, matching how
                // SendEvents resolves them.
                Ports
                    .GetDataOutPort(selectedEventSettings.StreamID.StreamType, selectedEventSettings.StreamID.SpecificType)
                    .SendEvtStopPacket(new StopPacketEventsArgs(selectedEventSettings.StreamID));
            }
        }

        /// <summary>
        /// Forwards a timestamp batch from the dispatcher; the batch's stream GUID is not compared
        /// here, so every batch is sent on the timestamp stream's ID.
        /// </summary>
        private void OnDispatcherEvtTimeStamp(Guid streamGuid, long start, long end, Dictionary<int, DataTimeStamp> data)
        {
            if (selectedTimestampSettings.StreamID != null)
            {
                SendTimestamps(selectedTimestampSettings.StreamID, end, data);

                DispatcherSpikeDataEventArgs eventArgs = new DispatcherSpikeDataEventArgs(start, end);
                EvtDispatcherTimeStamp?.Invoke(eventArgs);
            }
        }

        /// <summary>
        /// Forwards a cutout batch and, when there is no timestamp stream, derives one timestamp
        /// list per entity from the segment timestamps and tags and sends it under the virtual
        /// timestamp stream ID. For example, entity 5 with segments at 100 and 250 µs gives
        /// timestamps 100 and 250, the first segment's ID and the last segment's Last flag. Each
        /// entity's segment list must be non-empty, because First and Last are called on it.
        /// </summary>
        private void OnDispatcherEvtDataSweeps(Guid streamGuid, long start, long end, Dictionary<int, List<DataSegment<int>>> data)
        {
            if (selectedCutoutSettings.StreamID != null)
            {
                SendCutouts(selectedCutoutSettings.StreamID, start, end, data);

                DispatcherSpikeDataEventArgs eventArgs = new DispatcherSpikeDataEventArgs(start, end);
                EvtDispatcherCutout?.Invoke(eventArgs);
            }

            // handle timestamps
            // case 1: timestamps is the same stream as cutouts, therefore the timestamps can be extracted from cutouts (event connection does not exist on the side of ApiWorker)
            if (selectedTimestampSettings == null)
            {
                Dictionary<int, DataTimeStamp> spikeTimestamps = new Dictionary<int, DataTimeStamp>();
                foreach (KeyValuePair<int, List<DataSegment<int>>> entityData in data)
                {
                    List<DataSegment<int>> entityDataSegments = entityData.Value;
                    TimeStamp[] entityTimeStamps = entityDataSegments.Select(b => new TimeStamp(b.TimeStamp, b.Tag)).ToArray();
                    DataTimeStamp entityDataTimeStamp = new DataTimeStamp(entityDataSegments.First().SegmentID, start, end, entityDataSegments.Last().Last, entityTimeStamps);
                    spikeTimestamps.Add(entityData.Key, entityDataTimeStamp);
                }

                SendTimestamps(virtualSelectedTimestampSettings.StreamID, end, spikeTimestamps);

                DispatcherSpikeDataEventArgs eventArgs = new DispatcherSpikeDataEventArgs(start, end);
                EvtDispatcherTimeStamp?.Invoke(eventArgs);
            }
        }

        private void OnDispatcherEvtEvents(Guid streamGuid, long start, long end, Dictionary<int, List<DataEvent<int>>> data)
        {
            // Only batches of the selected trigger stream are forwarded; batches of other event
            // streams are dropped.
            if (selectedEventSettings != null && streamGuid == selectedEventSettings.StreamID.Guid)
            {
                SendEvents(selectedEventSettings.StreamID, end, data);
            }
        }

        private void OnDispatcherEvtState(object sender, DispatcherBase.StateEventArgs e)
        {
            // Only the end-of-stream state is handled. The UI flag is set through
            // UI.Dispatcher.BeginInvoke, so it changes on the UI thread after this callback
            // returns.
            if (DispatcherBase.enState.eoStream == e.State)
            {
                if (EvtDispatcherFinished != null)
                {
                    EvtDispatcherFinished();
                    UI.Dispatcher.BeginInvoke(new Action(ShowDataLoadingFinished));
                }
            }

        }

        /// <summary>
        /// Sends, in this order, a FirstData packet with the earliest timestamp, one packet per
        /// entity, and a progress packet at the batch end; the port is chosen by stream type alone.
        /// When no entity holds a timestamp, FirstData is skipped.
        /// </summary>
        private void SendTimestamps(StreamID streamID, long endTimestamp, Dictionary<int, DataTimeStamp> timestamps)
        {
            DataOutPort dataOutPort = Ports.GetDataOutPort(streamID.StreamType);

            // Calculate minimal timestamp
            long minTimeStamp = long.MaxValue;
            // When an entity holds any timestamp below the current minimum, its first timestamp is
            // taken, so each array is treated as if its smallest value came first: entity A
            // [300,400] then B [100,900] gives 300, then 100.
            foreach (DataTimeStamp dataTimeStamp in timestamps.Values)
            {
                if (dataTimeStamp.TimeStamps.Any(b => b.Timestamp < minTimeStamp))
                {
                    minTimeStamp = dataTimeStamp.TimeStamps.First().Timestamp;
                }
            }

            if (minTimeStamp < long.MaxValue)
            {
                dataOutPort.SendEvtFirstData(new ProgressEventArgs(minTimeStamp, streamID));
            }

            foreach (DataTimeStamp spikeTimestamp in timestamps.Values)
            {
                SpikeTimestampsEventArgs spikeTimestampsEventArgs = new SpikeTimestampsEventArgs(streamID, spikeTimestamp);
                dataOutPort.SendEvtNewSpikeTimestamps(spikeTimestampsEventArgs);
            }

            ProgressEventArgs progressEventArgs = new ProgressEventArgs(endTimestamp, streamID);
            dataOutPort.SendEvtProgress(progressEventArgs);
        }

        /// <summary>
        /// Finds the earliest segment timestamp across all entities, then sends FirstData, the
        /// whole batch as one data sweeps packet, and progress at the batch end. An empty batch
        /// still sends the sweeps and progress packets, without FirstData.
        /// </summary>
        private void SendCutouts(StreamID streamID, long start, long end, Dictionary<int, List<DataSegment<int>>> segments)
        {
            // Calculate minimal timestamp
            long minTimeStamp = long.MaxValue;
            foreach (List<DataSegment<int>> dataSegments in segments.Values)
            {
                foreach (DataSegment<int> dataSegment in dataSegments)
                {
                    if (dataSegment.TimeStamp < minTimeStamp)
                    {
                        minTimeStamp = dataSegment.TimeStamp;
                    }
                }
            }

            if (minTimeStamp < long.MaxValue)
            {
                // Send FirstData event before the first DataSweep event.
                ProgressEventArgs firstProgressEventArgs = new ProgressEventArgs(minTimeStamp, streamID);
                Ports.GetDataOutPort(streamID.StreamType).SendEvtFirstData(firstProgressEventArgs);
            }

            DataSweepsEventArgs dataSweepsEventArgs = new DataSweepsEventArgs(streamID, start, end, segments);
            Ports.GetDataOutPort(streamID.StreamType).SendEvtNewDataSweeps(dataSweepsEventArgs);

            ProgressEventArgs progressEventArgs = new ProgressEventArgs(end, streamID);
            Ports.GetDataOutPort(streamID.StreamType).SendEvtProgress(progressEventArgs);
        }

        /// <summary>
        /// Sends the earliest event time as FirstData, then each event twice, as an event timestamp
        /// and as a trigger timestamp, and finally progress at the batch end. The packets carry
        /// selectedEventSettings.StreamID, which is the same ID that OnDispatcherEvtEvents passes
        /// in as streamID.
        /// </summary>
        private void SendEvents(StreamID streamID, long endTimestamp, Dictionary<int, List<DataEvent<int>>> events)
        {
            DataOutPort dataOutPort = Ports.GetDataOutPort(streamID.StreamType, streamID.SpecificType);

            // set data offset
            long minTimeStamp = long.MaxValue;
            foreach (List<DataEvent<int>> eventDataList in events.Values)
            {
                foreach (DataEvent<int> ev in eventDataList)
                {
                    if (ev.TimeStamp < minTimeStamp)
                    {
                        minTimeStamp = ev.TimeStamp;
                    }
                }
            }

            if (minTimeStamp < long.MaxValue)
            {
                ProgressEventArgs firstProgressEventArgs = new ProgressEventArgs(minTimeStamp, streamID);
                dataOutPort.SendEvtFirstData(firstProgressEventArgs);
            }

            // send events as event timestamps
            foreach (List<DataEvent<int>> eventDataList in events.Values)
            {
                foreach (DataEvent<int> ev in eventDataList)
                {
                    EventTimestampsEventArgs eventTimestampsEventArgs = new EventTimestampsEventArgs(selectedEventSettings.StreamID, ev);
                    dataOutPort.SendEvtNewEventTimestamps(eventTimestampsEventArgs);
                    TriggerTimestampsEventArgs triggerTimestampsEventArgs = new TriggerTimestampsEventArgs(selectedEventSettings.StreamID, ev);
                    dataOutPort.SendEvtNewTriggerTimestamps(triggerTimestampsEventArgs);
                }
            }

            ProgressEventArgs progressEventArgs = new ProgressEventArgs(endTimestamp, streamID);
            dataOutPort.SendEvtProgress(progressEventArgs);
        }

        /// <summary>
        /// Renders preview by using the timestamp stream files.
        /// </summary>
        private async void RenderPreviewPlot()
        {
            if (reader.RecordingHdr.Count > 0)
            {
                long startTimeInMicroSec;
                KeyValuePair<int, RecordingHeader> firstRecording = reader.RecordingHdr.First();

                // A negative recording start is clamped to 0, the same way OpenSelectedDataFile
                // does it.
                if (firstRecording.Value.TimeStamp < 0)
                {
                    startTimeInMicroSec = 0;
                }
                else
                {
                    startTimeInMicroSec = firstRecording.Value.TimeStamp;
                }


                ViewModel.SpikeExplorerDisplayVm.ClearPreviewData();

                // Ranges are converted from µs to seconds: a start of 2 000 000 µs and a duration
                // of 60 000 000 µs give 2 s and 60 s.
                ViewModel.SpikeExplorerDisplayVm.SetXAxisTotalRangeInSec(startTimeInMicroSec / 1e6, reader.RecordingHdr[0].Duration / 1e6);
                ViewModel.SpikeExplorerDisplayVm.SpikeRangeDisplayViewModel.LeftAnnotationPos = startTimeInMicroSec / 1e6;

                previewRenderTaskCancellationTokenSource = new CancellationTokenSource();
                if (HasTimestampData || HasCutoutData)
                {
                    try
                    {
                        // In a cutout-only file this reads through the cutout cache, which
                        // OpenSelectedDataFile also stored as the timestamp cache.
                        IReadOnlyDictionary<int, TimeStamp[]> tsHistograms = await spikeTimestampExplorationCache.GetTsHistogramsAsync(PreviewSampleNumber, previewRenderTaskCancellationTokenSource.Token);
                        {
                            if (tsHistograms != null)
                            {
                                double durationInSec = reader.RecordingHdr[0].Duration / 1e6 / 1000;
                                ViewModel.SpikeExplorerDisplayVm.AddSpikeTimestampPreview(tsHistograms, durationInSec);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing before a data file has been opened, or after opening failed.
        /// </summary>
        protected override void ExploreInMuSec(long begin, long interval)
        {
            if (reader == null)
            {
                return;
            }

            ExploreSpikes(begin, interval);
        }

        /// <inheritdoc />
        public override void Explore(double xAxisMin, double xAxisMax)
        {
            if (reader == null)
            {
                return;
            }

            // The axis is given in seconds: 1.5 to 2.0 s gives begin 1 500 000 µs and interval 500
            // 000 µs, with fractions of a µs truncated.
            long beginMuSec = (long)(xAxisMin * 1e6);
            long intervalMuSec = (long)((xAxisMax - xAxisMin) * 1e6);

            ExploreSpikes(beginMuSec, intervalMuSec);
        }

        /// <summary>
        /// Loads cutouts/timestamps specified over a given interval.
        /// </summary>
        /// <param name="begin">The left border of the explore interval in µs.</param>
        /// <param name="interval">The width of explore interval in µs.</param>
        private void ExploreSpikes(long begin, long interval)
        {
            // Sends the window to the ports only; the view model display is not reset.
            List<int> availableChannelIdsInFile = HandleSelectionChanged(SpikeExplorerSettings.SelectedArrayIndex);
            ExploreSpikes(availableChannelIdsInFile, begin, begin + interval, false, true);
        }

        private void ExploreSpikes(IEnumerable<int> hardwareIds, bool isEndlessDisplay)
        {
            // The view model stores ms; an offset of 2000 ms and an interval of 500 ms give 2 000
            // 000 to 2 500 000 µs. This overload redraws the display and sends nothing to the
            // ports.
            long xAxisMin = ViewModel.SpikeExplorerDisplayVm.TimeOffsetInMilliSec * 1000;
            long xAxisMax = xAxisMin + ViewModel.SpikeExplorerDisplayVm.TimeIntervalInMilliSec * 1000;

            ExploreSpikes(hardwareIds, xAxisMin, xAxisMax, true, false, isEndlessDisplay);
        }

        /// <summary>
        /// Loads cutouts/timestamps specified over a given interval and sends those data to the ports of the explorer.
        /// <para>If the data is to be drawn in the spike cutout plots and/or the timestamp plot, enable endlessDisplayReset and isInfoStreamsPersistent.</para>
        /// </summary>
        /// <param name="channelIds">The IDs of channel to load data from.</param>
        /// <param name="begin">The left border of the explore interval in µs.</param>
        /// <param name="end">The right border of the explore interval in µs.</param>
        /// <param name="endlessDisplayReset">Should the data in the Spike Endless Plot and Spike Timestamp Plot get overwritten?</param>
        /// <param name="sendPortsUpdateEvent">Should the available exploration ports be updated?.</param>
        /// <param name="isEndlessDisplay">Only update Endless Display??</param>
        private void ExploreSpikes(IEnumerable<int> channelIds, long begin, long end, bool endlessDisplayReset, bool sendPortsUpdateEvent, bool isEndlessDisplay=false)
        {
            var channels = channelIds as IList<int> ?? channelIds.ToList(); // prevent multiple enumeration
            // Both caches are queried with the same channel list and window; a stream that is not
            // selected yields null.
            Dictionary<int, List<DataSegment<int>>> cutouts = HasCutoutData ? spikeCutoutExplorationCache.GetSegments(channels, begin, end) : null;
            Dictionary<int, TimeStamp[]> timestamps = HasTimestampData ? spikeTimestampExplorationCache.GetTimestamps(channels, begin, end) : null;

            //send primary data
            if (sendPortsUpdateEvent)
            {
                // Port packets are sent for cutouts, timestamps and events in turn; each helper
                // finishes with its own ExplorerFinished packet.
                if (HasCutoutData)
                {
                    SendCutoutDataExplorationEvent(begin, end, cutouts);
                }

                if (HasTimestampData)
                {
                    SendTimestampsExplorationEvent(begin, end, timestamps);
                }

                if (HasEventData)
                {
                    // Event data is read from the reader directly with all entity IDs of the event
                    // stream, not with the channel list used for the caches.
                    List<int> entityIds = ((InfoStreamEvent)selectedEventSettings.InfoStream).Entities.GetIDs();
                    Dictionary<int, List<DataEvent<int>>> events = reader.GetAllDataEvents(0, selectedEventSettings.StreamID.Guid, entityIds, begin, end, end, false);
                    SendEventDataExplorationEvent(events);
                }
            }

            // The whole display is cleared before the new window is added, so data outside the
            // window disappears.
            if (endlessDisplayReset)
            {
                ViewModel.SpikeExplorerDisplayVm.ClearAllData();

                if (HasCutoutData)
                {
                    ViewModel.SpikeExplorerDisplayVm.AddCutoutData(cutouts, isEndlessDisplay);
                }
                if (HasTimestampData)
                {
                    ViewModel.SpikeExplorerDisplayVm.AddTimestampData(timestamps);
                }
            }
        }

        /// <summary>
        /// Fires an event containing the cutout data.
        /// </summary>
        /// <param name="begin">The start time point of the time frame in µs.</param>
        /// <param name="end">The end time point of the time frame in µs.</param>
        /// <param name="cutouts"></param>
        private void SendCutoutDataExplorationEvent(long begin, long end, Dictionary<int, List<DataSegment<int>>> cutouts)
        {
            // Sends the window's cutouts as one packet on the cutout port and then
            // ExplorerFinished; the finished packet has to follow the data packets of the window.
            if (selectedCutoutSettings == null)
            {
                return;
            }

            EnStreamType streamType = selectedCutoutSettings.StreamID.StreamType;
            EnStreamSpecificType specificStreamType = selectedCutoutSettings.StreamID.SpecificType;

            DataSweepsEventArgs eventData = new DataSweepsEventArgs(selectedCutoutSettings.StreamID, begin, end, cutouts);
            Ports.GetDataOutPort(EnStreamType.Cutout).SendEvtExplorerDatapacket(eventData);

            Ports.GetDataOutPort(streamType, specificStreamType).SendEvtExplorerFinished(); // send finished event after all datapackets for a certain time window are transmitted
        }

        /// <summary>
        /// Fires an event containing the timestamp data.
        /// </summary>
        /// <param name="begin">The start time point of the time frame in µs.</param>
        /// <param name="end">The end time point of the time frame in µs.</param>
        /// <param name="timestamps"></param>
        private void SendTimestampsExplorationEvent(long begin, long end, Dictionary<int, TimeStamp[]> timestamps)
        {
            // The real timestamp stream is used when present, otherwise the virtual one; with
            // neither there is nothing to send.
            if (selectedTimestampSettings == null && virtualSelectedTimestampSettings == null)
            {
                return;
            }

            StreamSettings timestampSource = selectedTimestampSettings ?? virtualSelectedTimestampSettings;

            EnStreamType streamType = (selectedTimestampSettings ?? virtualSelectedTimestampSettings).StreamID.StreamType;
            EnStreamSpecificType specificStreamType = (selectedTimestampSettings ?? virtualSelectedTimestampSettings).StreamID.SpecificType;

            // Receivers first get the window position and the start of exploration, then one
            // packet per entity, then the finished packet.
            ExplorerXAxisPositionEventArgs positionArgs = new ExplorerXAxisPositionEventArgs(begin, end - begin);
            Ports.GetDataOutPort(streamType).SendEvtExplorerXAxisPosition(positionArgs);
            Ports.GetDataOutPort(streamType).SendEvtExplorerStarted(begin);

            // The file duration caps the window. With a duration of 10 000 000 µs, the window 2
            // 000 000 to 3 000 000 is sent as is, 9 000 000 to 11 000 000 is cut to end at 10 000
            // 000 with the flag set, and a window starting after 10 000 000 is sent with
            // long.MinValue as both bounds.
            long maxTimestampOfFile = reader.RecordingHdr[0].Duration;

            // send timestamps
            foreach (KeyValuePair<int, TimeStamp[]> spikeTimestamps in timestamps)
            {
                // Channels that the cache can't map to a timestamp entity are skipped and get no
                // packet.
                int? timestampEntityId = spikeTimestampExplorationCache.MapChannelIdToEntityId(spikeTimestamps.Key);
                if (timestampEntityId != null)
                {
                    // adapt begin to inside the available data
                    DataTimeStamp dataTimestamps;
                    if (begin <= maxTimestampOfFile)
                    {
                        if (end <= maxTimestampOfFile)
                        {
                            dataTimestamps = new DataTimeStamp(timestampEntityId.Value, begin, end, false, spikeTimestamps.Value);
                        }
                        else
                        {
                            dataTimestamps = new DataTimeStamp(timestampEntityId.Value, begin, maxTimestampOfFile, true, spikeTimestamps.Value);
                        }
                    }
                    else
                    {
                        // no timestamps available
                        dataTimestamps = new DataTimeStamp(timestampEntityId.Value, long.MinValue, long.MinValue, true, spikeTimestamps.Value);
                    }

                    SpikeTimestampsEventArgs dataTimestampsEventArgs = new SpikeTimestampsEventArgs(timestampSource.StreamID, dataTimestamps);
                    Ports.GetDataOutPort(streamType).SendEvtExplorerDatapacket(dataTimestampsEventArgs);
                }
            }

            Ports.GetDataOutPort(streamType, specificStreamType).SendEvtExplorerFinished();
            // send finished event after all datapackets for a certain time window are transmitted
        }

        /// <summary>
        /// Fires an event containing the event timestamp data.
        /// </summary>
        /// <param name="events"></param>
        private void SendEventDataExplorationEvent(Dictionary<int, List<DataEvent<int>>> events)
        {
            // Events go out as one packet for the whole window, followed by the finished packet,
            // both on the port chosen by type and specific type.
            if (selectedEventSettings == null)
            {
                return;
            }

            EnStreamType streamType = selectedEventSettings.StreamID.StreamType;
            EnStreamSpecificType specificStreamType = selectedEventSettings.StreamID.SpecificType;

            DictionaryEventTimestampsEventArgs eventData = new DictionaryEventTimestampsEventArgs(selectedEventSettings.StreamID, events);
            Ports.GetDataOutPort(streamType, specificStreamType).SendEvtExplorerDatapacket(eventData);

            Ports.GetDataOutPort(streamType, specificStreamType).SendEvtExplorerFinished();
        }

        /// <summary>
        /// Is called if x-range change in view model occurs, loads cutout/timestamp data (for primary data handling).
        /// </summary>
        /// <param name="leftPos">Left x-axis position in ms.</param>
        /// <param name="rightPos">Right x-axis position in ms.</param>
        public void SetNewXAxisPosition(long leftPos, long rightPos)
        {
            // Called with ms: 1500 to 2500 ms is explored as 1 500 000 to 2 500 000 µs and redraws
            // the display only. The explore interval is given in seconds, start 1.5 and width 1.0,
            // and the video is synchronised to the left edge in ms.
            List<int> availableChannelIdsInFile = HandleSelectionChanged(SpikeExplorerSettings.SelectedArrayIndex);

            ExploreSpikes(availableChannelIdsInFile, leftPos * 1000, rightPos * 1000, true, false);

            SetExploreInterval(leftPos / 1000.0, (rightPos - leftPos) / 1000.0);

            SendSyncVideoMessage(leftPos);
        }

        /// <summary>
        /// Initializes <see cref="ViewModel.ElectrodeSampleRate"/> and
        /// <see cref="ViewModel.ElectrodeAdcStepFactor"/> with values from the PhysicalUnitInfoHandler of the cutout data.
        /// </summary>
        private void InitializeScalingFactors()
        {
            // Sample rate and ADC step come from cutout data only; timestamp-only files keep the
            // previous values. The conversion factor is divided by 1e6 before it is stored.
            if (selectedCutoutSettings?.PhysicalUnitInfoHandler == null)
            {
                return;
            }

            ViewModel.SpikeExplorerDisplayVm.ElectrodeSampleRate = selectedCutoutSettings.PhysicalUnitInfoHandler.GetSampleRate();
            ViewModel.SpikeExplorerDisplayVm.ElectrodeAdcStepFactor = selectedCutoutSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;

            ReadGainValues();
        }

        /// <summary>
        /// For each selected channel, the first cutout segment entity that lists it as a source
        /// channel supplies its conversion factor, divided by 1e6, and its offset. Selected
        /// channels that no segment lists get no calibration entry.
        /// </summary>
        private void ReadGainValues()
        {
            InfoStreamSegment segments = (InfoStreamSegment)selectedCutoutSettings.InfoStream;

            ViewModel.SpikeExplorerDisplayVm.GainValues = new ElectrodeGains();
            foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channelID in selectedCutoutSettings.ChannelStateMap.ChannelIDs)
            {
                if (channelID.Value == ChannelStateMap.EnChannelState.Selected)
                {
                    InfoSegment info = null;
                    foreach (KeyValuePair<int, InfoSegment> infoSegment in segments.Entities.GetItems())
                    {
                        if (infoSegment.Value.SourceChannels.Keys.Contains(channelID.Key))
                        {
                            info = infoSegment.Value;
                            break;
                        }

                    }

                    if (info != null)
                    {
                        ViewModel.SpikeExplorerDisplayVm.GainValues.CalibrationData[channelID.Key] = new ChannelCalibrationData(info.SourceChannels[channelID.Key].ConversionFactor / 1e6,
                            info.SourceChannels[channelID.Key].Offset);
                    }
                }
            }
        }

        /// <summary>
        /// Gets called, when the selection (serial number, array index) changes.
        /// <para>Gets the available channels of the currently selected array, initializes the channel selector and returns the
        /// channel ids.</para>
        /// </summary>
        /// <param name="arrayIndex">The array index to get the available channels from.</param>
        /// <returns>
        /// The ids of available channels IDs if there is a data file, otherwise null.
        /// </returns>
        private List<int> HandleSelectionChanged(int arrayIndex)
        {
            // Returns the selected channels that lie on the given array, in the order of the
            // selection list, and fills the view model's channel list with the same IDs. For
            // example, selected 1, 2, 40 with array IDs 1 to 32 gives 1 and 2. Returns null when
            // no stream is selected.
            if (GetSelectedSettings() != null)
            {
                //In the given SelectedChannelStateMap not all (available) selected channels are necessarily selected
                //e.g. ReRecording with Timestamp-Stream that contain less channels than the Cutout-Stream
                List<int> selectedChannels = GetSelectedSettings().ChannelStateMap.GetSelectedChannelIDs();

                //available channels together with selection states
                List<int> availableSelectedChannels = new List<int>();
                ViewModel.AvailableChannels.Clear();

                List<int> arrayHardwareIds = GetSelectedSettings().MeaLayout.GetHardwareIDsForArray(arrayIndex);
                foreach (int selectedChannel in selectedChannels)
                {
                    if (arrayHardwareIds.Contains(selectedChannel))
                    {
                        ViewModel.AvailableChannels.Add(selectedChannel);
                        availableSelectedChannels.Add(selectedChannel);
                    }
                }

                return availableSelectedChannels;
            }

            return null;
        }

        public override ResultTuple SetSettingsFromXmlString(String xmlSettingsNodeString, String pathToConfigFiles, String pathToCustomLayouts)
        {
            SpikeExplorerSettings settings;
            // The root element is parsed and its first child node is handed on, so the string must
            // wrap the settings element in exactly one outer element.
            ResultTuple result = EvraNo.SpikeExplorerSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out settings);
            SpikeExplorerSettings = settings;
            // The stored user name is copied to the base instrument name so the rest of the
            // application sees it.
            base.UserDefinedInstrumentName = this.SpikeExplorerSettings.UserDefinedName;
            return result;
        }

        /// <summary>
        /// Called when the data context has to be set.
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            // The UI is bound to the main view model, the plot area to the display view model, and
            // the layout control to its view model together with both well selectors.
            SpikeExplorerUI SpikeExplorerUI = new SpikeExplorerUI()
            {
                DataContext = ViewModel
            };

            SpikeExplorerUI.Display.DataContext = ViewModel.SpikeExplorerDisplayVm;
            SpikeExplorerUI.MeaLayoutDisplayCtrl.SetDataContext(ViewModel.MeaLayoutDisplayCtrlViewModel, SpikeExplorerUI.MeaLayoutDisplayCtrl.Mea6WellArraySelector, SpikeExplorerUI.MeaLayoutDisplayCtrl.Mea9WellArraySelector);
            ViewModel.SetView(SpikeExplorerUI);

            return SpikeExplorerUI;
        }

        /// <summary>
        /// Called when data acquisition should start.
        /// </summary>
        public ResultTuple StartDataAcquisition()
        {
            // Fails when no file is open, because then there is no dispatcher to start.
            return InvokeDispatcher();
        }

        /// <summary>
        /// Called when data acquisition should stop.
        /// </summary>
        public void StopDataAcquisition()
        {
        }

        /// <summary>
        /// Called when the application will shutdown.
        /// </summary>
        public void HandleShutdown()
        {
        }

        /// <inheritdoc />
        public override bool DispatcherIsNull()
        {
            return dispatcher == null;
        }

        /// <inheritdoc />
        public override bool ReaderIsNull()
        {
            return reader == null;
        }

        /// <inheritdoc />
        public override void SetDataPath(OfflineEplorerDataPaths dataPaths, OfflineExplorerOptions options)
        {
            // The paths are always stored in the settings; the view model is updated only once it
            // exists, which is not the case during Initialize.
            SpikeExplorerSettings.PathToDataFiles = dataPaths.RawDataFilePath;
            SpikeExplorerSettings.PathToCampdenAbetFiles = dataPaths.CampdenAbetDataPath;
            SpikeExplorerSettings.PathToCampdenVideoFiles = dataPaths.CampdenVideoDataPath;
            SpikeExplorerSettings.PathToPanlabSmartEventFiles = dataPaths.PanlabSmartEventsPath;
            SpikeExplorerSettings.PathToPanlabVideoFiles = dataPaths.PanlabVideoPath;
            if (ViewModel != null)
            {
                ViewModel.HandleOptionsChanged(options);
                ViewModel.SetDataPath(dataPaths);
            }
        }

        /// <inheritdoc />
        public override String GetOriginalFileName()
        {
            return originalFileName;
        }

        /// <summary>
        /// Invokes the dispatcher.
        /// </summary>
        private ResultTuple InvokeDispatcher()
        {
            // Starts a full pass of the dispatcher over the first recording. It marks analysis as
            // running, collects the GUIDs of the real cutout and timestamp streams, maps the
            // selected channels to timestamp entity IDs, picks the time range, updates the last
            // re-recording entry, raises EvtStartDataProcessing and starts the dispatcher. Early
            // failures clear the running flag again; otherwise ShowDataLoadingFinished clears it
            // when the stream ends.
            if (dispatcher == null)
            {
                return ResultTuple.CreateFailTuple("Dispatcher is null");
            }

            ViewModel.IsAnalysisNotRunning = false;

            List<int> recordingIds = new List<int>(dispatcher.RecordingHeader.Keys);
            if (!recordingIds.Any())
            {
                ViewModel.IsAnalysisNotRunning = true;
                return ResultTuple.CreateFailTuple("The File doesn't contain a recording header");
            }

            // The virtual timestamp stream is not listed, because its data is derived from the
            // cutout batches of the same pass.
            List<Guid> validStreamGuids = new List<Guid>();

            if (selectedCutoutSettings != null)
            {
                validStreamGuids.Add(selectedCutoutSettings.StreamID.Guid);
            }

            if (selectedTimestampSettings != null)
            {
                validStreamGuids.Add(selectedTimestampSettings.StreamID.Guid);
            }

            if (!validStreamGuids.Any())
            {
                ViewModel.IsAnalysisNotRunning = true;
                return ResultTuple.CreateFailTuple("No stream selected");
            }

            // All-in-one files use every electrode; otherwise only the electrodes of the selected
            // array are used. Of these, only channels marked Selected in the map are kept.
            List<int> availableEntityIds = currentAllInOneFile ? GetSelectedSettings().MeaLayout.GetAvailableElectrodeHardwareIDs() : GetSelectedSettings().MeaLayout.GetHardwareIDsForArray(SpikeExplorerSettings.SelectedArrayIndex);
            List<int> selectedAvailableChannelIds = new List<int>();
            foreach(int availableEntityId in availableEntityIds)
            {
                if (GetSelectedSettings().ChannelStateMap.ChannelIDs.TryGetValue(availableEntityId, out ChannelStateMap.EnChannelState state))
                {
                    if (state == ChannelStateMap.EnChannelState.Selected)
                    {
                        selectedAvailableChannelIds.Add(availableEntityId);
                    }
                }
            }

            List<int> availableEntityIdsInTimeStamps = new List<int>();
            foreach (int availableEntityId in selectedAvailableChannelIds)
            {
                // Channel IDs are converted to timestamp entity IDs; channels the cache can't map
                // are left out.
                int? entityId=spikeTimestampExplorationCache.MapChannelIdToEntityId(availableEntityId);
                if (entityId != null)
                {
                    availableEntityIdsInTimeStamps.Add(entityId.Value);
                }
            }

            long startDataRecordingTimeStampInMicroSec, stopDataRecordingTimeStampInMicroSec;
            if (ViewModel.UseTimeWindow)
            {
                // The window is given as TimeSpan: 1.5 s is 1500 ms and 1 500 000 µs. The cast is
                // applied to the milliseconds before multiplying, so 1.2345 ms becomes 1000 µs.
                startDataRecordingTimeStampInMicroSec = (long)ViewModel.AnalysisStartTime.TotalMilliseconds * 1000;
                stopDataRecordingTimeStampInMicroSec = (long)ViewModel.AnalysisStopTime.TotalMilliseconds * 1000;
            }
            else
            {
                // Without a user window, the pass runs from 0 to the duration of the first
                // recording.
                startDataRecordingTimeStampInMicroSec = 0;
                stopDataRecordingTimeStampInMicroSec = reader.RecordingHdr.First().Value.Duration;
            }

            List<(Guid, List<int>)> streamsAndEntities = new List<(Guid, List<int>)>();
            foreach (Guid validStreamGuid in validStreamGuids)
            {
                // Every spike stream gets the same list of entity IDs.
                streamsAndEntities.Add((validStreamGuid, availableEntityIdsInTimeStamps));
            }

            if (selectedEventSettings != null)
            {
                // The event stream gets its own entity IDs: all of them for all-in-one files,
                // otherwise those of its selected array.
                availableEntityIdsInTimeStamps = currentAllInOneFile ? ((InfoStreamEvent)selectedEventSettings.InfoStream).Entities.GetIDs() : ((InfoStreamEvent)selectedEventSettings.InfoStream).Entities.GetIDs(selectedEventSettings.SelectedArrayIndex);
                streamsAndEntities.Add((selectedEventSettings.StreamID.Guid, availableEntityIdsInTimeStamps));
            }
            List<DispatcherBase.RegionOfInterest> customRegionsOfInterests = new List<DispatcherBase.RegionOfInterest>
            {
                new DispatcherBase.RegionOfInterest { From = startDataRecordingTimeStampInMicroSec, To = stopDataRecordingTimeStampInMicroSec }
            };

            // Adapt times in reRecordingInfos to selected timewindow
            if (ReRecordingInfos?.Count > 0)
            {
                // The appended entry is the one for this explorer, so the chosen window is
                // recorded there.
                ReRecordingInfos.Last().ExplorerStartTime = startDataRecordingTimeStampInMicroSec;
                ReRecordingInfos.Last().ExplorerStopTime = stopDataRecordingTimeStampInMicroSec;
                ReRecordingInfos.Last().ExplorerTimeWindowStart = startDataRecordingTimeStampInMicroSec;
                ReRecordingInfos.Last().ExplorerTimeWindowStop = stopDataRecordingTimeStampInMicroSec;
                ReRecordingInfos.Last().IsExplorerTimeWindowUsed = ViewModel.UseTimeWindow;
            }

            EvtStartDataProcessing?.Invoke(new StartDataProcessingEventArgs(startDataRecordingTimeStampInMicroSec, stopDataRecordingTimeStampInMicroSec, true, ViewModel.UseTimeWindow));

            // The first recording header's key selects the recording; a single region of interest
            // limits the pass to the chosen range.
            dispatcher.Start(recordingIds.First(), streamsAndEntities, customRegionsOfInterests, ViewModel.UseTimeWindow);

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Switches to another array: the streams are tied to this explorer as their source
        /// instrument, the index is stored everywhere, and the data file named after the array is
        /// opened. On success, downstream instruments on the extracted-cutout and relative-spike
        /// ports are told the new index, the layout buttons are rebuilt and the event panel is
        /// deselected. Event data is reloaded only when not called from OpenFile, which loads it
        /// itself afterwards.
        /// </summary>
        public override ResultTuple HandleSelectedArrayChanged(bool fromOpenFile, int arrayIndex)
        {
            selectedTimestampSettings?.StreamID.SetSourceInstrument(ID);
            selectedCutoutSettings?.StreamID.SetSourceInstrument(ID);
            virtualSelectedTimestampSettings?.StreamID.SetSourceInstrument(ID);

            SpikeExplorerSettings.SelectedArrayIndex = arrayIndex;

            if (selectedCutoutSettings != null)
            {
                selectedCutoutSettings.SelectedArrayIndex = arrayIndex;
            }
            if (selectedTimestampSettings != null)
            {
                selectedTimestampSettings.SelectedArrayIndex = arrayIndex;
            }
            if (virtualSelectedTimestampSettings != null)
            {
                virtualSelectedTimestampSettings.SelectedArrayIndex = arrayIndex;
            }
            if (selectedEventSettings != null)
            {
                selectedEventSettings.SelectedArrayIndex = arrayIndex;
            }

            // The array name, such as a headstage serial, is part of the per-array data file name.
            string newHeadstageSerial = GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
            string newDataFileName = streamSettingsPersistent.GetDataFileName(currentDataFileWithoutExtension, newHeadstageSerial, null);
            string newFilePath = Path.Combine(SpikeExplorerSettings.PathToDataFiles, newDataFileName);
            ResultTuple result = OpenSelectedDataFile(newFilePath);

            if (result.IsOK())
            {
                foreach (DataOutPort dataOutPort in Ports.GetDataOutPorts())
                {
                    StreamID outPortStreamID = dataOutPort.OutPortStreamSettings.StreamID;
                    if (outPortStreamID.StreamType == EnStreamType.Cutout && outPortStreamID.SpecificType == EnStreamSpecificType.ExtractedCutout
                        || outPortStreamID.StreamType == EnStreamType.Timestamp && outPortStreamID.SpecificType == EnStreamSpecificType.RelativeSpikes)
                    {
                        // The initializer writes the new index into the settings carried by the
                        // event.
                        StreamSettingsChangedEventArgs streamSettingsChangedEventArgs = new StreamSettingsChangedEventArgs(dataOutPort.OutPortStreamSettings, dataOutPort, EnStreamSettingsChangedAction.SelectedArrayIndex) { StreamSettings = { SelectedArrayIndex = arrayIndex } };
                        streamSettingsChangedEventArgs.SourcePort.SendEvtStreamSettingsChanged(streamSettingsChangedEventArgs);
                    }
                }

                // As in DisplaySelectedStreamData, only the chosen array's layout is shown, so its
                // hardware IDs are read with index 0, and each one needs an entry in the channel
                // map.
                MeaLayout layout = MeaLayout.GetMeaLayoutForArray(arrayIndex, GetSelectedSettings().MeaLayout);
                MultiwellLayoutSettings wellSettings = new MultiwellLayoutSettings()
                {
                    SelecteArrayColumn = 0,
                    SelecteArrayRow = 0,
                    SelectedArrayIndex = 0
                };
                wellSettings.InitButtonStates(layout, null, ButtonPanelItem.EnMeaButtonState.HasData);

                ViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(layout, true);
                List<int> availableChannelIds = layout.GetHardwareIDsForArray(0);

                ChannelStateMap channelStateMap = GetSelectedSettings().ChannelStateMap.Copy();
                channelStateMap.GenerateMapWithSelection(GetSelectedSettings().ChannelStateMap);

                foreach (int channelId in availableChannelIds)
                {
                    MeaElectrode electrode = layout.GetElectrodeFromHardwareID(channelId);
                    ViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, channelStateMap.ChannelIDs[channelId]);
                }

                ViewModel.ExplorerEventsViewModel.DeselectEventsPanel();

                if (!fromOpenFile)
                {
                    DisplayEventData(currentAbetFile, CurrentSmartEventFiles);
                }
            }

            return result;
        }

        /// <summary>
        /// A newly selected channel is explored alone over the current view window and added to the
        /// display; a deselected one has only its own data cleared. The states of both stream maps
        /// are then updated, and every out port announces the changed channel map to connected
        /// instruments.
        /// </summary>
        public override void HandlePanelButtonClicked(int hwid, bool selected)
        {
            if (selected)
            {
                //create list containing only selected channel
                List<int> availableSelectedChannels = new List<int>();
                availableSelectedChannels.Add(hwid);

                ExploreSpikes(availableSelectedChannels, true);
            }
            else
            {
                ViewModel.SpikeExplorerDisplayVm.ClearAllData(hwid);
            }

            //update internal map
            if (selectedCutoutSettings != null)
            {
                // Deselected channels return to Available rather than being removed from the map.
                selectedCutoutSettings.ChannelStateMap.ChannelIDs[hwid] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.Available;
            }

            if (selectedTimestampSettings != null)
            {
                selectedTimestampSettings.ChannelStateMap.ChannelIDs[hwid] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.Available;
            }

            //Send "Device changed" message to other connected explorers 
            foreach (DataOutPort dataOutPort in Ports.GetDataOutPorts())
            {
                StreamSettingsChangedEventArgs evt = new StreamSettingsChangedEventArgs(dataOutPort.OutPortStreamSettings, dataOutPort, EnStreamSettingsChangedAction.SelectedChannelMap);
                evt.SourcePort.SendEvtStreamSettingsChanged(evt);
            }
        }

        /// <summary>
        /// Sends the video file names first, then a navigate message. A session identifier takes
        /// priority and is used only when both its video file name and its video folder are
        /// non-empty; otherwise the first of the passed video files is used. A file load failure is
        /// shown to the user.
        /// </summary>
        public override void SendSyncVideoFilename()
        {
            //Send file name on load
            OnEvtSendVideoFilenames(new ExplorerVideoFilenamesEventArgs(this, currentVideoFiles));

            try
            {
                var outPort = SyncPorts.GetSyncOutPort();
                var eventArgs = new SyncMessageEventArgs(outPort, EnSyncMessageAction.NavigateToFilename);

                if (currentSid != null)
                {

                    if (!string.IsNullOrEmpty(currentSid.VideoFilename))
                    {
                        if (!string.IsNullOrEmpty(currentSid.PathToVideoFiles))
                        {
                            // Only the file name of the stored video path is kept and joined with
                            // the session's video folder.
                            eventArgs.Filename = Path.Combine(currentSid.PathToVideoFiles, Path.GetFileName(currentSid.VideoFilename));
                            eventArgs.TimeRelative = videoSyncNavigator.ExperimentDuration;
                            eventArgs.MessageName = "Sync Video";
                            outPort.OnEvtOutPortMessage(eventArgs);
                        }
                    }
                }
                else if (currentVideoFiles != null && currentVideoFiles.Count > 0)
                {
                    Trace.TraceInformation("Synchronizing to video without ABET file");
                    eventArgs.Filename = currentVideoFiles[0];
                    eventArgs.TimeRelative = videoSyncNavigator.ExperimentDuration;
                    eventArgs.MessageName = "Sync Video";
                    outPort.OnEvtOutPortMessage(eventArgs);
                }
            }
            catch (System.IO.FileLoadException ex)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Sync with Campden Video
        /// </summary>
        /// <param name="timestamp"></param>
        private void SendSyncVideoMessage(long timestamp)
        {
            //Send sync signal to follower explorers
            var outPort = SyncPorts.GetSyncOutPort();
            // TimeRelative is sent in ms. A time code is computed only when the third-party vendor
            // setting, the device flag and a session with an ABET file name all apply; the ms
            // value is then multiplied by 1000, so 1500 ms looks up 1 500 000 µs. Otherwise -1 is
            // sent, which HandleSyncInportMessage also ignores as a time code.
            var eventArgs = new SyncMessageEventArgs(SyncPorts.GetSyncOutPort(), EnSyncMessageAction.NavigateToTimestamp)
            {
                Filename = null,
                TimeRelative = timestamp,
                TimeCode = GlobalEnvironment.ThirdPartyVendor.IsCampden() && currentFileIsFromCampdenDevice && currentSid != null && !currentSid.AbetFilename.IsNullOrEmpty() ? videoSyncNavigator.GetNearestTCForTimeStampInMicroSec(timestamp * 1000) : -1,  // position videoplayer by time code when dealing with campden files
                MessageName = "Sync Video"
            };

            outPort.OnEvtOutPortMessage(eventArgs);
        }

        /// <inheritdoc />
        public override void HandleSyncInportMessage(SyncMessageEventArgs args)
        {
            long timeStampMuSec;

            int timeCode = args.TimeCode;
            // A time code other than 0 or the -1 sentinel takes priority over the relative time,
            // which arrives in ms and becomes µs.
            if (timeCode != 0 && timeCode != -1)
            {
                timeStampMuSec = videoSyncNavigator.GetTimeStampForTCinMicroSecs(args.TimeCode);
            }
            else
            {
                timeStampMuSec = args.TimeRelative * 1000;
            }

            // Incoming note annotations are added to the annotation plot instead of moving the
            // view. When there are no event plots yet, the borders are first set to the whole
            // recording so the new plot covers it.
            if (args.SyncMessageAction == EnSyncMessageAction.AddNoteAnnotation)
            {
                if (ViewModel.ExplorerEventsViewModel.EventPlotItems.Count == 0)
                {
                    ViewModel.ExplorerEventsViewModel.LeftBorderTime = 0;
                    ViewModel.ExplorerEventsViewModel.RightBorderTime = reader.RecordingHdr[0].Duration;
                }

                AddNoteAnnotationToPlotAsync(timeStampMuSec, args.MessageName);
                ViewModel.HasTriggerEvents = true;
                return;
            }
            long xAxisDuration = ViewModel.SpikeExplorerDisplayVm.TimeIntervalInMilliSec;

            // convert micro to milliseconds by dividing by 1000
            timeStampMuSec = timeStampMuSec / 1000;
            long xAxisMin = timeStampMuSec;
            if (xAxisMin < 0)
            {
                xAxisMin = 0;
            }

            long xAxisMax = xAxisMin + xAxisDuration;

            // SetXRange takes µs and the annotation position takes seconds, so the same ms value
            // is scaled both ways.
            ViewModel.SpikeExplorerDisplayVm.SetXRange(xAxisMin * 1000, true);
            ViewModel.SpikeExplorerDisplayVm.SpikeRangeDisplayViewModel.LeftAnnotationPos = xAxisMin / 1000.0;

            List<int> availableChannelIdsInFile = HandleSelectionChanged(SpikeExplorerSettings.SelectedArrayIndex);
            // Nothing is explored when no stream is selected, because HandleSelectionChanged then
            // returns null.
            if (availableChannelIdsInFile != null)
            {
                ExploreSpikes(availableChannelIdsInFile, xAxisMin * 1000, xAxisMax * 1000, true, false);
            }

        }

        #region Video annotation handling

        /// <summary>
        /// Add annotation to plot and store them in the annotation file.
        /// </summary>
        /// <param name="timeRelative">The annotation's time.</param>
        private async void AddNoteAnnotationToPlotAsync(long timeRelative, string annotation)
        {
            // Inserts the note before the first annotation whose X1 is later, keeping the list
            // sorted; notes with equal times go after the ones already there. With X1 values 100
            // and 300, a note at 200 goes to index 1. The whole list is then written, tagged with
            // the dispatcher's file header GUID; after each failed write the user picks a new
            // path, and an empty choice stops the retries.
            EventPlotData annotationPlotData = EnsureVideoAnnotationChannel();
            EventCoordinateAnnotation eventCoordinateAnnotation = new EventCoordinateAnnotation(timeRelative, timeRelative, annotation);

            int index = 0;
            for (; index < annotationPlotData.EventCoordinatesList.Count; index++)
            {
                if (annotationPlotData.EventCoordinatesList[index].X1 > timeRelative)
                {
                    break;
                }
            }

            annotationPlotData.EventCoordinatesList.Insert(index, eventCoordinateAnnotation);
            ForceAnnotationLineRedraw(annotationPlotData);

            bool isSaved = false;
            string saveFilePath = SpikeExplorerSettings.PathToAnnotationFile;
            while (!isSaved)
            {
                List<VideoAnnotation> videoAnnotations = GetVideoAnnotationPlotAsList(annotationPlotData);
                ResultTuple result = await AnnotationFileHandling.WriteAsync(saveFilePath, dispatcher.FileHeader.Guid, videoAnnotations);

                isSaved = result.IsOK();
                if (!isSaved)
                {
                    StandardMessageBoxes.DisplayStandardErrorMessage(("An error occurred while writing the video annotation file.\r\n\r\n" +
                                                                      "Please select new location for annotation file."));
                    saveFilePath = ViewModel.SaveAnnotationFile(SpikeExplorerSettings.PathToAnnotationFile);
                    // The chosen path is stored at once, so later notes are saved there too.
                    SpikeExplorerSettings.PathToAnnotationFile = saveFilePath;

                    if (string.IsNullOrEmpty(saveFilePath))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Transform annotation plot to a list of video annotations.
        /// </summary>
        /// <param name="annotationPlotData">The plot data containing the annotations.</param>
        /// <returns></returns>
        private static List<VideoAnnotation> GetVideoAnnotationPlotAsList(EventPlotData annotationPlotData)
        {
            List<VideoAnnotation> videoAnnotations = new List<VideoAnnotation>();
            foreach (EventCoordinateAnnotation annotation in annotationPlotData.EventCoordinatesList)
            {
                // Annotation coordinates are cast to long for the file.
                videoAnnotations.Add(new VideoAnnotation((long)annotation.X1, (long)annotation.X2, annotation.Annotation));
            }

            return videoAnnotations;
        }

        /// <summary>
        /// Clears the annotations shown in the plot.
        /// </summary>
        private void LoadVideoAnnotations()
        {
            // The plot is found by its name, the same one EnsureVideoAnnotationChannel uses when
            // it creates it.
            EventPlotData annotationPlotData = ViewModel.ExplorerEventsViewModel.EventPlotItems.FirstOrDefault(d => d.EventName.Equals("Video Annotations"));
            if (annotationPlotData != null)
            {
                annotationPlotData.EventCoordinatesList.Clear();
                ForceAnnotationLineRedraw(annotationPlotData);
            }
        }

        /// <summary>
        /// Gets Plot containing the video instrument annotations or initializes a new plot, if the current events plot have none.
        /// </summary>
        /// <returns></returns>
        private EventPlotData EnsureVideoAnnotationChannel()
        {
            // A new annotation plot gets the next plot index, an empty coordinate list, Guid.Empty
            // as its stream GUID and the current borders of the event view.
            EventPlotData annotationPlotData = ViewModel.ExplorerEventsViewModel.EventPlotItems.FirstOrDefault(d => d.EventName.Equals("Video Annotations"));

            if (annotationPlotData == null)
            {
                annotationPlotData = new EventPlotData(ViewModel.ExplorerEventsViewModel.EventPlotItems.Count, "Video Annotations", new List<EventCoordinate>(), Guid.Empty)
                {
                    LeftBorderTime = ViewModel.ExplorerEventsViewModel.LeftBorderTime,
                    RightBorderTime = ViewModel.ExplorerEventsViewModel.RightBorderTime
                };

                ViewModel.ExplorerEventsViewModel.EventPlotItems.Add(annotationPlotData);
            }

            return annotationPlotData;
        }

        /// <summary>
        /// Loads annotations into plot
        /// </summary>
        /// <param name="fileName">Annotation file</param>
        private async void LoadVideoAnnotations(string fileName)
        {
            // Reads the file, sorts the annotations with the coordinate comparer and replaces the
            // plot's whole list. When no event plots exist, the borders come from the first
            // recording, so the reader must be open. A failed read leaves the plot as it is, with
            // no message.
            Tuple<ResultTuple, List<VideoAnnotation>> resultAnnotationsTuple = await AnnotationFileHandling.ReadAsync(fileName);
            if (resultAnnotationsTuple.Item1.IsOK())
            {
                List<EventCoordinate> annotations = ConvertAnnotationsToEventCoordinateAnnotations(resultAnnotationsTuple.Item2);
                annotations.Sort(new EventCoordinateComparer());

                if (ViewModel.ExplorerEventsViewModel.EventPlotItems.Count == 0)
                {
                    ViewModel.ExplorerEventsViewModel.LeftBorderTime = 0;
                    ViewModel.ExplorerEventsViewModel.RightBorderTime = reader.RecordingHdr[0].Duration;
                }

                EventPlotData annotationPlotData = EnsureVideoAnnotationChannel();
                annotationPlotData.EventCoordinatesList = annotations;

                ForceAnnotationLineRedraw(annotationPlotData);
                ViewModel.HasTriggerEvents = true;
            }
        }

        private static List<EventCoordinate> ConvertAnnotationsToEventCoordinateAnnotations(List<VideoAnnotation> videoAnnotations)
        {
            List<EventCoordinate> eventCoordinates = new List<EventCoordinate>();
            foreach (VideoAnnotation annotation in videoAnnotations)
            {
                eventCoordinates.Add(new EventCoordinateAnnotation(annotation.From, annotation.To, annotation.Annotation));
            }

            return eventCoordinates;
        }

        /// <summary>
        /// Force redraw of data in event plot.
        /// </summary>
        /// <param name="annotationPlotData"></param>
        private static void ForceAnnotationLineRedraw(EventPlotData annotationPlotData)
        {
            // Changing LeftBorderTime and setting it back leaves the value unchanged, but each
            // assignment goes through the property setter, which is what makes the plot draw its
            // annotation lines again.
            annotationPlotData.LeftBorderTime += 1;
            annotationPlotData.LeftBorderTime -= 1;
        }

        #endregion

        #region EventDisplayHandling

        /// <inheritdoc />
        public override void HandleEventPanelSelection(EventPanelSelectionEventArgs args, ObservableCollection<EventPlotData> eventPlotItems)
        {
            bool selected = args.Selected;
        }

        /// <summary>
        /// Timestamp settings take priority over cutout settings; the virtual timestamp settings
        /// are never returned, so cutout-only files yield the cutout settings.
        /// </summary>
        protected internal override StreamSettings GetSelectedSettings()
        {
            if (selectedTimestampSettings != null)
            {
                return selectedTimestampSettings;
            }

            if (selectedCutoutSettings != null)
            {
                return selectedCutoutSettings;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Export spike data to a file.
        /// </summary>
        /// <param name="fileName">The path to the export file.</param>
        /// <param name="exportSettings">The export settings.</param>
        public async Task ExportAsync(String fileName, ExportSettings exportSettings)
        {
            // Export needs an open file; the job queue reads timestamps through the current reader
            // and is disposed once the writer has been closed. Export errors are shown and not
            // rethrown.
            if (reader != null)
            {
                //in a file settings wrapper
                FileReaderJobQueue jobqueue = new FileReaderJobQueue(new TimestampFileReader(reader));

                //collect all data sources
                List<ITimestampProvider> timestampSources = GetAvailableTimestampSources(exportSettings, jobqueue);

                using (StreamWriter streamWriter = new StreamWriter(fileName))
                {
                    ResultTuple result = await ExportHandler.ExportFiles(streamWriter, exportSettings, timestampSources);
                    if (!result.IsOK())
                    {
                        StandardMessageBoxes.DisplayStandardErrorMessage(result.Message);
                    }
                }

                jobqueue.Dispose();
            }
        }

        /// <summary>
        /// Event plot timestamps are always included. Spike timestamps come from the timestamp
        /// stream when there is one, otherwise waveform timestamps come from the cutout stream, so
        /// at most one spike source is added.
        /// </summary>
        private List<ITimestampProvider> GetAvailableTimestampSources(ExportSettings settings, IJobQueue jobQueue)
        {
            //event timestamps of the event plots
            List<ITimestampProvider> eventTSOut = ExportHandler.GetTimeStampProvidersgForEventDisplays(ViewModel.ExplorerEventsViewModel.EventPlotItems.Select(e => new EventDataWrapper(e)), settings);

            if (selectedTimestampSettings != null)
            {
                //all timestamp sources
                eventTSOut.AddRange(ExportHandler.GetTimeStampProvidersForSpikeStreams(jobQueue, new StreamSettingsWrapper(this.selectedTimestampSettings)));
                return eventTSOut;
            }

            if (selectedCutoutSettings != null)
            {
                eventTSOut.AddRange(ExportHandler.GetTimeStampProvidersForWaveformStreams(jobQueue, new StreamSettingsWrapper(this.selectedCutoutSettings)));
                return eventTSOut;
            }

            return eventTSOut;
        }

        #endregion

        #region Event Handling

        #region Private Event methods

        /// <summary>
        /// This one is used for BeginInvoke to show the DataLoadingSuccess event in the UI.
        /// </summary>
        private void ShowDataLoadingFinished()
        {
            // Runs on the UI thread through BeginInvoke from OnDispatcherEvtState and re-enables
            // the controls that were disabled when InvokeDispatcher started.
            ViewModel.IsAnalysisNotRunning = true;
        }
        #endregion

        #endregion
    }
}
