/*
 * Loads a recorded file of sweeps and their averages, shows one page of them in a sweep display
 * and an averager display, and replays the file to whatever is attached to its output ports.
 * DisplaySelectedStreamData reads the stream settings, rebuilds the output ports, the array list
 * and the electrode layout, and then opens the data. It opens the data through OpenRows, either
 * directly or per array via HandleSelectedArrayChanged. OpenRows builds a reader for page-wise
 * browsing and a dispatcher for full replay. ProcessSweeps reads one page per channel and records
 * the shown timestamps, which SetPosition and GetPosition use for the next navigation step.
 * StartDataAcquisition runs the dispatcher over the whole recording, and its callbacks forward
 * each block to the ports and raise this class's events; Initialize must run before any call that
 * touches the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using ExplorerPlugins.Common;
using ExplorerPlugins.Common.ExplorationCache;
using ExplorerPlugins.Common.ExplorerEvents;
using Branelor.DeviceTools;
using Branelor.Dispatcher;
using Branelor.MeaConfigurations;
using Branelor.RawDataFileIO;
using CaldaNor;
using GalteLio;
using GalteLio.InstrumentManagement;
using AlvaLio.SweepExplorerDisplay;
using BranelorUserControls;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using WpfTools;
using Branelor.DataStream;
using DataSegment = Branelor.DataStream.DataSegment<System.Int32>;
using DataAverage = Branelor.DataStream.DataAverage<System.Int32>;
using Branelor.DataInterface;
using CampdenDataHandling;
using System.IO;

namespace ExplorerPlugins.SyreNor
{
    /// <summary>
    /// Pairs the explorer base with IDataAcquisition, so the host can start a full replay through
    /// StartDataAcquisition as well as the page-wise browsing driven from the view model.
    /// </summary>
    [BranelorExtensionMetadata(
            UniqueName = "SweepExplorer",
            Description = "Explore recorded sweeps",
            DisplayName = "Sweep Explorer",
            DeviceCategory = "DataSource",
            PaletteCategory = "Data Sources",
            Guid = "D459F28E-ED50-4FBE-9B90-2553FEAB0BD9",
            OperationMode = "Analyzer",
            VersionMajor = 1,
            VersionMinor = 0,
            VersionPatchLevel = 0,
            VersionBuild = "0",
            ReleaseTag = "Public",
            StatusTag = "Standard",
            Cardinality = "Single",
            BundleName = "BranelorExplorerPlugins",
            Author = "Example Instruments GmbH",
            Copyright = "(c) 2015-2023 Example Instruments GmbH. All rights reserved.",
            Url = "http://www.instruments.example",
            IconImagePath = "Resources/Images/SyreNorIcon.png"
        )]
    public class SweepExplorer : ExplorerBase, IDataAcquisition
    {
        #region Private Variables

        /// <summary>
        /// Timestamp and Last flag of each sweep on the current page, taken from the first channel
        /// read. It is rebuilt after every successful sweep read and used by GetPosition to choose
        /// the next start and by Explore for the x-axis range.
        /// </summary>
        private List<Tuple<long, bool>> sweepTimestampList = new List<Tuple<long, bool>>();
        /// <summary>
        /// Same for averages, except that each entry holds the average's From time plus the pre
        /// interval times 1000: for From 2,000,000 and a pre interval of 50 it holds 2,050,000.
        /// </summary>
        private List<Tuple<long, bool>> averageTimestampList = new List<Tuple<long, bool>>();
        /// <summary>
        /// Raised by StartSweepExplorerData just before the dispatcher starts, with the region from
        /// 0 to the recording duration.
        /// </summary>
        private Action<StartDataProcessingEventArgs> evtStartDataProcessing;
        /// <summary>
        /// Raised after each block the dispatcher hands to FillSegments or FillAverages, carrying
        /// that block's from and to times.
        /// </summary>
        private Action<DispatcherSweepDataEventArgs> evtDispatcherSegment;

        /// <summary>
        /// Invoked when the dispatcher reports Finished; DispatcherHandleStateEvent also resets the
        /// UI running flag, but only when this delegate has a subscriber.
        /// </summary>
        private Action evtDispatcherFinished;

        public event Action<StartDataProcessingEventArgs> EvtStartDataProcessing
        {
            add { this.evtStartDataProcessing += value; }
            remove { this.evtStartDataProcessing -= value; }
        }

        public event Action<DispatcherSweepDataEventArgs> EvtDispatcherSegment
        {
            add { this.evtDispatcherSegment += value; }
            remove { this.evtDispatcherSegment -= value; }
        }

        public event Action EvtDispatcherFinished
        {
            add { this.evtDispatcherFinished += value; }
            remove { this.evtDispatcherFinished -= value; }
        }

        /// <summary>
        /// Created only in Initialize, and every method that updates displays, the layout or the
        /// channel list dereferences it, so Initialize must run before files are opened or the UI
        /// is loaded.
        /// </summary>
        private SweepExplorerViewModel sweepExplorerViewModel;

        /// <summary>
        /// Built per opened data file in OpenRows and null when no sweep stream is selected; it
        /// maps hardware channel IDs to the entity IDs that the reader and the dispatcher work
        /// with.
        /// </summary>
        private SegmentExplorationCache<int> sweepExplorationCache;
        private AveragerExplorationCache<int> averagerExplorationCache;
        /// <summary>
        /// Settings of the chosen sweep and average streams, read from the settings file. Either
        /// may be null, and layout, channel state and port choice fall back from sweeps to averages
        /// with the ?? operator throughout the class.
        /// </summary>
        private SampledDataStreamSettings selectedSweepsSettings = null;
        private SampledDataStreamSettings selectedAveragesSettings = null;

        /// <summary>
        /// Filled by reference in DisplaySelectedStreamData and handed out by GetOriginalFileName.
        /// </summary>
        private string originalFileName;

        /// <summary>
        /// Kept from OpenFile so that DisplaySelectedStreamData and HandleSelectedArrayChanged can
        /// reload the settings and rebuild data file names later without the caller passing the
        /// name again.
        /// </summary>
        private string currentDataFileWithoutExtension;
        /// <summary>
        /// When true, GetHardwareIDs hands the dispatcher the selected electrodes of the whole
        /// layout instead of only those of the selected array.
        /// </summary>
        private bool currentAllInOneFile;

        #endregion

        /// <summary>
        /// Typed view of the base Settings. The getter yields null if Settings holds some other
        /// type, and SetSettingsFromXmlString replaces the whole object through the private setter.
        /// </summary>
        public SweepExplorerSettings SweepExplorerSettings
        {
            get { return this.Settings as SweepExplorerSettings; }
            private set { this.Settings = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SweepExplorer()
        {
            // Starts with default settings; Initialize fills in the paths, and
            // SetSettingsFromXmlString may later replace the object entirely.
            this.Settings = new SweepExplorerSettings();

            // Default sweep and average ports give the component outputs before any file is
            // opened. RemoveAllOutPorts later replaces them with ports built from the opened
            // file's own stream settings.
            var sweepSettings = new SampledDataStreamSettings(EnStreamType.MC_RawData, EnStreamSpecificType.MC_RawData_Sweep, "Sweeps", false)
            {
                InfoStream = new Branelor.DataStream.InfoStreamSegment()
            };
            AddDataOutPort(sweepSettings);

            var averageSettings = new SampledDataStreamSettings(EnStreamType.MC_RawDataAverager, EnStreamSpecificType.MC_RawData_Average, "Averages", true)
            {
                InfoStream = new Branelor.DataStream.InfoStreamSegment()
            };
            AddDataOutPort(averageSettings);

            // One time-type sync output port of the file-loop kind; incoming sync messages are
            // handled in HandleSyncInportMessage.
            var syncSettings = new SyncChannelSettings();
            AddSyncPort(syncSettings);
        }

        /// <summary>
        /// Initialize method
        /// </summary>
        /// <param name="dataFilePath"></param>
        /// <param name="pathToConfigFiles"></param>
        /// <param name="pathToCampdenAbetFiles"></param>
        /// <param name="pathToCampdenVideoFiles"></param>
        /// <param name="dataFileToOpen"></param>
        public void Initialize(string dataFilePath, string pathToConfigFiles, string pathToCampdenAbetFiles, string pathToCampdenVideoFiles, string dataFileToOpen, string userCfgPath)
        {
            // Only stores the paths. The view model is created last and is given this instance,
            // and every later step that touches displays or the layout depends on it existing.
            this.SweepExplorerSettings.PathToDataFiles = dataFilePath;
            this.SweepExplorerSettings.PathToConfigFiles = pathToConfigFiles;
            this.SweepExplorerSettings.PathToCampdenAbetFiles = pathToCampdenAbetFiles;
            this.SweepExplorerSettings.PathToCampdenVideoFiles = pathToCampdenVideoFiles;
            this.SweepExplorerSettings.PathToUserConfig = userCfgPath;

            this.sweepExplorerViewModel = new SweepExplorerViewModel(this);
        }

        /// <summary>
        /// Mirrors the renamed instrument into the view model, so this needs Initialize to have
        /// run.
        /// </summary>
        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            this.sweepExplorerViewModel.UserDefinedInstrumentName = this.UserDefinedInstrumentName;
        }
        /// <summary>
        /// Reports fixed stream types regardless of the opened file: segment sweeps for data and
        /// event triggers for triggers.
        /// </summary>
        public override (EnStreamType, EnStreamSpecificType) GetSelectedStreamType()
        {
            return (EnStreamType.MC_Segment, EnStreamSpecificType.MC_RawData_Sweep);
        }

        public override (EnStreamType, EnStreamSpecificType) GetSelectedTriggerStreamType()
        {
            return (EnStreamType.MC_Event, EnStreamSpecificType.MC_Event_Trigger);
        }

        /// <summary>
        /// Registers the port first and then looks it up again, so the settings object holds the
        /// very port instance that the sync port collection created.
        /// </summary>
        private void AddSyncPort(SyncChannelSettings syncSettings)
        {
            this.SyncPorts.AddSyncOutPort(this, syncSettings,
                SyncPort.EnSyncChannelType.Time, SyncPort.EnSyncPortType.SyncFileLoop);

            syncSettings.SetOwnPort(this.SyncPorts.GetSyncOutPort(syncSettings));
        }

        /// <summary> Open data file. </summary>
        /// <param name="dataFileWithoutExtension">The data file without extension.</param>
        /// <param name="sid">An identifier for the session. Like: Campden Session, SmartBRANELOR Session...</param>
        /// <param name="abetFile">The ABET file.</param>
        /// <param name="annotationFile">The annotation file.</param>
        /// <param name="videoFile">The video file.</param>
        /// <param name="selectedSweepsStreamID"></param>
        /// <param name="selectedAveragesStreamID"></param>
        /// <param name="allInOneFile"></param>
        public (ResultTuple Result, string ErrorMessage) OpenFile(string dataFileWithoutExtension, CampdenSessionIdentifier sid,
            string abetFile, string annotationFile, string videoFile, StreamID selectedSweepsStreamID, StreamID selectedAveragesStreamID, int selectedArrayIndex, bool allInOneFile)
        {
            // Stores the file name, the storage mode and the array index that later calls reuse,
            // then loads everything with fromOpenFile set to true.
            this.currentDataFileWithoutExtension = dataFileWithoutExtension;
            currentAllInOneFile = allInOneFile;

            this.SweepExplorerSettings.SelectedArrayIndex = selectedArrayIndex;

            return DisplaySelectedStreamData(true, selectedSweepsStreamID, selectedAveragesStreamID);
        }

        /// <summary>
        /// Reloads the settings file, rebuilds the ports, the array picker and the electrode layout
        /// for the two chosen streams, then opens the data. On success the returned message may
        /// carry a note from the data read, such as that no averages were found. On failure the
        /// message is empty, and a settings-file failure has already been shown in a message box.
        /// </summary>
        public (ResultTuple Result, string ErrorMessage) DisplaySelectedStreamData(bool fromOpenFile, StreamID selectedSweepsStreamID, StreamID selectedAveragesStreamID)
        {
            // Get the original file name. It is necessary because different data sources or generators change the file name.
            SettingsFileHandler settingsFileHandler = new SettingsFileHandler(this.SweepExplorerSettings.PathToDataFiles, this.SweepExplorerSettings.PathToConfigFiles);
            // The original name is looked up before the settings file is opened, so
            // GetOriginalFileName is current even when opening the settings then fails.
            settingsFileHandler.GetOriginalFileName(this.currentDataFileWithoutExtension, ref this.originalFileName);

            string error = string.Empty;
            // Later steps, including HandleSelectedArrayChanged and every data file name, read the
            // streamSettingsPersistent field filled here.
            ResultTuple resultTuple = settingsFileHandler.OpenSettingsFile(this.currentDataFileWithoutExtension, out streamSettingsPersistent, false, out _);
            if (resultTuple.IsOK())
            {
                this.sweepExplorerViewModel.HasTriggerEvents = streamSettingsPersistent.HasTriggerEvents();

                // Each lookup is treated as possibly null, for a file without that stream. The
                // code below checks each one before use and prefers the sweep stream over the
                // average stream for layout and channel state.
                this.selectedSweepsSettings = streamSettingsPersistent.GetSampledDataStreamSettings(selectedSweepsStreamID);
                this.selectedAveragesSettings = streamSettingsPersistent.GetSampledDataStreamSettings(selectedAveragesStreamID);

                // If multilinear tool layout, replace mapped sampling rates with sampling rates for the array serial numbers, because the presentation graphs use serial numbers for arrays instead of tool names
                if (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout() && this.selectedSweepsSettings != null && !this.selectedSweepsSettings.MeaLayout.IsW2100Multiwell)
                    this.selectedSweepsSettings.MeaLayout = MeaLayout.CreateMultiLinearLayout(true, this.selectedSweepsSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo, "Wireless", "MultiLinear", "Linear", 8, true);
                // The same layout replacement is applied independently to the average stream, so
                // both streams carry matching layouts.
                if (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout() && this.selectedAveragesSettings != null && !this.selectedAveragesSettings.MeaLayout.IsW2100Multiwell)
                    this.selectedAveragesSettings.MeaLayout = MeaLayout.CreateMultiLinearLayout(true, this.selectedAveragesSettings.MeaLayout.MultiWellInfo.MultiLinearLayoutInfo, "Wireless", "MultiLinear", "Linear", 8, true);

                // Disconnect so that no data are sent during initialisation of the plugin
                OnEvtDisconnectInstrumentsFromExplorer();

                // Drops both data ports and recreates them from the streams just read, so the
                // ports describe this file and not the previous one or the constructor defaults.
                this.RemoveAllOutPorts();

                this.sweepExplorerViewModel.AvailableTriggerEventStreams.Clear();

                // Fresh lists, so navigation cannot start from the timestamps of a previously
                // opened file.
                this.sweepTimestampList = new List<Tuple<long, bool>>();
                this.averageTimestampList = new List<Tuple<long, bool>>();
                // Headstage selection is offered only for multilinear layouts and for W2100
                // multiwell files.
                this.sweepExplorerViewModel.AllowHeadstageSelection = streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout() || 
                                                                      streamSettingsPersistent.RecorderDataFileSettings.W2100MultiWell;

                Tuple<string, int> selectedArray;
                // Layout and channel states come from the sweep stream, or from the average stream
                // when no sweep stream is selected.
                SampledDataStreamSettings streamForMeaLayout = this.selectedSweepsSettings ?? this.selectedAveragesSettings;
                ChannelStateMap channelStateMap;

                // Builds the array picker, where each entry pairs an array name with its array
                // index. With four arrays on an SCU device where only arrays 0 and 2 carry valid
                // ME2100 headstage serial numbers, the picker gets two entries with indices 0 and
                // 2. Indices are not renumbered.
                if (streamSettingsPersistent.RecorderDataFileSettings.W2100MultiWell)
                {
                    var arrayItems = new List<Tuple<string, int>>();
                    for (int i = 0; i < streamForMeaLayout.MeaLayout.MultiWellInfo.NumberOfArrays; i++)
                    {
                        if (this.GetOriginalDeviceID().IsScuDevice())
                        {
                            // Include only serial numbers of active headstages in ME2100 mode
                            if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(streamForMeaLayout.MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[i].ArrayName))
                                arrayItems.Add(Tuple.Create(streamForMeaLayout.MeaLayout.GetArrayNameFromArrayIndex(i), i));
                        }
                        else
                        {
                            // Always include serial numbers of headstages in old setups
                            arrayItems.Add(Tuple.Create(streamForMeaLayout.MeaLayout.GetArrayNameFromArrayIndex(i), i));
                        }
                    }

                    // The preselected entry is built from the stored SelectedArrayIndex rather
                    // than picked from the list above.
                    selectedArray = Tuple.Create(streamForMeaLayout.MeaLayout.GetArrayNameFromArrayIndex(this.SweepExplorerSettings.SelectedArrayIndex), this.SweepExplorerSettings.SelectedArrayIndex);
                    this.sweepExplorerViewModel.InitMultiLinearSerialNumbers(arrayItems, selectedArray);
                }
                else if (streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
                {
                    // Serial numbers are indexed in the order they are enumerated, so the third
                    // serial number gets index 2, and the first entry is always preselected.
                    var serialNumbersWithArrayIndex = new List<Tuple<string, int>>();
                    var allSerialNumbers = streamForMeaLayout.MeaLayout.GetSerialNumbers();
                    var index = 0;
                    foreach (var serialNumber in allSerialNumbers)
                    {
                        serialNumbersWithArrayIndex.Add(Tuple.Create(serialNumber, index));
                        index++;
                    }

                    selectedArray = serialNumbersWithArrayIndex.First();
                    this.sweepExplorerViewModel.InitMultiLinearSerialNumbers(serialNumbersWithArrayIndex, selectedArray);
                }

                // Works on a copy so the display setup does not alter the stream's own map; the
                // original map is passed to GenerateMapWithSelection.
                channelStateMap = streamForMeaLayout.ChannelStateMap.Copy();
                channelStateMap.GenerateMapWithSelection(streamForMeaLayout.ChannelStateMap);
                // Single-array files that are not multilinear get a plain layout with one button
                // per channel in the map. Single-array multilinear files skip this, and their
                // layout is set up later in HandleSelectedArrayChanged.
                if (streamForMeaLayout.MeaLayout.GetNumberOfArrays() == 1)
                {
                    if (!streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout())
                    {
                        this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.IsMultiwellLayout = false;
                        this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellSelectorVisible = false;
                        this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellSelectorVisible = false;
                        this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(streamForMeaLayout.MeaLayout, true);

                        foreach (var pair in channelStateMap.ChannelIDs)
                        {
                            MeaElectrode electrode = streamForMeaLayout.MeaLayout.GetElectrodeFromHardwareID(pair.Key);
                            this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, pair.Value);
                        }
                    }
                }
                else
                {
                    // Multi-array files show one array at a time. The 6-well or 9-well selector is
                    // made visible to match MultiwellType, and the layout for the stored array is
                    // cut out of the full layout.
                    this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.IsMultiwellLayout = true;
                    this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellSelectorVisible = (streamSettingsPersistent.RecorderDataFileSettings.MultiwellType == 6);
                    this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellSelectorVisible = (streamSettingsPersistent.RecorderDataFileSettings.MultiwellType == 9);
                    var multiwellLayoutSettings = new MultiwellLayoutSettings() { SelecteArrayColumn = 0, SelecteArrayRow = 0, SelectedArrayIndex = 0 };
                    MeaLayout multiwellLayout = MeaLayout.GetMeaLayoutForArray(this.SweepExplorerSettings.SelectedArrayIndex, streamForMeaLayout.MeaLayout);
                    multiwellLayoutSettings.InitButtonStates(multiwellLayout, null, ButtonPanelItem.EnMeaButtonState.ActiveSelected);
                    this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(multiwellLayout, true);
                    this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.Mea6WellArraySelectorViewModel.InitSelectedArrayIndex(this.SweepExplorerSettings.SelectedArrayIndex);
                    this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.Mea9WellArraySelectorViewModel.InitSelectedArrayIndex(this.SweepExplorerSettings.SelectedArrayIndex);
                    // The cut-out layout holds a single array, so its hardware IDs are requested
                    // for array 0. Each of these IDs is looked up in the channel state map by
                    // index.
                    var hwids = multiwellLayout.GetHardwareIDsForArray(0);
                    foreach (int hwid in hwids)
                    {
                        MeaElectrode electrode = multiwellLayout.GetElectrodeFromHardwareID(hwid);
                        this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, channelStateMap.ChannelIDs[hwid]);
                    }
                }

                // The button panel is enabled for every layout kind, including the multilinear one
                // that is built later.
                this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.IsEnabled = true;

                // Refreshes the view model's channel list for the stored array; OpenRows computes
                // the same list again for its own reads.
                this.SetAvailableChannels(this.SweepExplorerSettings.SelectedArrayIndex);

                // Both stream settings get the same array index as the explorer settings, so
                // either one reports the same array to the ports built from it.
                if (this.selectedSweepsSettings != null)
                    this.selectedSweepsSettings.SelectedArrayIndex = this.SweepExplorerSettings.SelectedArrayIndex;
                if (this.selectedAveragesSettings != null)
                    this.selectedAveragesSettings.SelectedArrayIndex = this.SweepExplorerSettings.SelectedArrayIndex;


                // Multiwell and multilinear recordings build the data file name with an array
                // name, so they open through HandleSelectedArrayChanged. Other recordings use a
                // single name built without an array.
                if ((streamSettingsPersistent.RecorderDataFileSettings.MultiwellType > 0 || streamSettingsPersistent.RecorderDataFileSettings.IsMultiLinearLayout()))
                {
                    resultTuple = this.HandleSelectedArrayChanged(fromOpenFile, this.SweepExplorerSettings.SelectedArrayIndex);
                }
                else
                {
                    string fileName = streamSettingsPersistent.GetDataFileName(this.currentDataFileWithoutExtension, null, null);
                    string completeFileName = Path.Combine(this.SweepExplorerSettings.PathToDataFiles, fileName);
                    (resultTuple, error) = OpenRows(completeFileName);
                }

                // Listeners learn of the opened file before the instruments are reconnected. Both
                // steps happen even when reading the data failed, because only the settings
                // outcome decides this branch.
                this.OnEvtExplorerFileOpened(new ExplorerFileOpenedEventArgs(this));

                // Reconnect instruments to explorer ports.
                this.OnEvtReconnectInstrumentsToExplorer();
            }
            else
            {
                // The user sees the failure here; the caller gets the fail tuple together with an
                // empty message.
                error = $"Could not load settings file {this.currentDataFileWithoutExtension}: {resultTuple.Message}";
                StandardMessageBoxes.DisplayStandardErrorMessage(error);
            }

            // Only a successful result carries the message, which can then be a note such as "no
            // averages found".
            if (resultTuple.IsOK())
            {
                return (resultTuple, error);
            }

            return (resultTuple, string.Empty);
        }

        /// <summary>
        /// Opens one data file twice, once in the reader used for paging and once in the dispatcher
        /// used for full replay, sets up both display layouts and reads the first page. When the
        /// selected array has no available channels, nothing is opened and the result stays OK.
        /// </summary>
        private (ResultTuple Result, string ErrorMessage) OpenRows(string fileName)
        {
            var result = ResultTuple.CreateOkTuple();
            string errorMessage = string.Empty;
            // Available channels depends on the current selected array
            var channels = this.SetAvailableChannels(this.SweepExplorerSettings.SelectedArrayIndex);
            if (channels.Count > 0)
            {
                reader = new Reader();
                try
                {
                    reader.FileOpen(fileName);

                    // Caches exist only for selected streams. ProcessSweeps, the event senders and
                    // GetHardwareIDs reach each cache only after checking the matching stream
                    // settings for null.
                    this.sweepExplorationCache = this.selectedSweepsSettings != null ? new SegmentExplorationCache<int>(reader, fileName, this.selectedSweepsSettings.StreamID.Guid, 0) : null;
                    this.averagerExplorationCache = this.selectedAveragesSettings != null ? new AveragerExplorationCache<int>(reader, fileName, this.selectedAveragesSettings.StreamID.Guid, 0) : null;

                    // The dispatcher's handlers are attached before it opens the file.
                    dispatcher = new Branelor.Dispatcher.Dispatcher { FileMagic = "MULTI_CHANNEL_SUITE" };

                    dispatcher.EvtSegments += this.FillSegments;
                    dispatcher.EvtAverages += this.FillAverages;
                    dispatcher.EvtStreamFinished += this.DispatcherHandleStreamFinished;
                    dispatcher.EvtState += this.DispatcherHandleStateEvent;

                    dispatcher.FileOpen(fileName);

                    // Each display layout uses the pre and post interval of the first entity of
                    // the selected array. Without a sweep stream the sweep display's layout is
                    // cleared instead.
                    if (this.selectedSweepsSettings != null)
                    {
                        var preInterval = ((InfoStreamSegment)this.selectedSweepsSettings.InfoStream).Entities.GetItems(this.SweepExplorerSettings.SelectedArrayIndex).First().PreInterval;
                        var postInterval = ((InfoStreamSegment)this.selectedSweepsSettings.InfoStream).Entities.GetItems(this.SweepExplorerSettings.SelectedArrayIndex).First().PostInterval;
                        this.sweepExplorerViewModel.SweepExplorerDisplayVm.SetLayout(this.selectedSweepsSettings.MeaLayout,
                            this.SweepExplorerSettings.SelectedArrayIndex, preInterval, postInterval);
                    }
                    else
                    {
                        this.sweepExplorerViewModel.SweepExplorerDisplayVm.SweepOverviewDisplayViewModel.ClearLayout();
                    }

                    // Old traces and the focused channel are cleared before the first read, which
                    // then adds the new data.
                    this.sweepExplorerViewModel.SweepExplorerDisplayVm.ClearAllData();
                    this.sweepExplorerViewModel.SweepExplorerDisplayVm.ResetFocusedChannel();

                    if (this.selectedAveragesSettings != null)
                    {
                        var preInterval = ((InfoStreamSegment)this.selectedAveragesSettings.InfoStream).Entities.GetItems(this.SweepExplorerSettings.SelectedArrayIndex).First().PreInterval;
                        var postInterval = ((InfoStreamSegment)this.selectedAveragesSettings.InfoStream).Entities.GetItems(this.SweepExplorerSettings.SelectedArrayIndex).First().PostInterval;
                        this.sweepExplorerViewModel.AveragerExplorerDisplayVm.SetLayout(this.selectedAveragesSettings.MeaLayout, this.SweepExplorerSettings.SelectedArrayIndex, preInterval, postInterval);
                    }
                    else
                    {
                        this.sweepExplorerViewModel.AveragerExplorerDisplayVm.SweepOverviewDisplayViewModel.ClearLayout();
                    }

                    this.sweepExplorerViewModel.AveragerExplorerDisplayVm.ClearAllData();
                    this.sweepExplorerViewModel.AveragerExplorerDisplayVm.ResetFocusedChannel();

                    // Range and sample-rate setup need the open reader and the selected settings,
                    // so they follow the file opens and precede the first read.
                    this.InitRecordingDurations(channels.First());
                    this.SetSampleRates();

                    // The first page is read from time 0 for both displays. A
                    // ChannelNotFoundException fails the open without a message box, while any
                    // other exception is shown in one. In both cases reader and dispatcher become
                    // null, so ReaderIsNull and DispatcherIsNull report it, Explore does nothing
                    // and StartSweepExplorerData fails.
                    try
                    {
                        (result, errorMessage) = this.ProcessFirstSweeps(channels, SweepNavigateEventArgs.EnDisplay.Both, SweepNavigateEventArgs.EnDirection.DoNotMove, true, false);
                    }
                    catch (ChannelNotFoundException x)
                    {
                        this.reader = null;
                        this.dispatcher = null;
                        result = ResultTuple.CreateFailTuple(x.Message);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    this.reader = null;
                    this.dispatcher = null;
                    result = ResultTuple.CreateFailTuple(ex.Message);
                }
            }

            // A failed result goes back with an empty message; the failure text travels inside the
            // tuple.
            if (result.IsOK())
            {
                return (result, errorMessage);
            }

            return (result, "");
        }

        /// <summary>
        /// Sets the total x range of both displays from 0 to the first recording header's duration
        /// in seconds, so a duration of 90,000,000 gives a range ending at 90. With no header, both
        /// ranges are left as they were.
        /// </summary>
        private void InitRecordingDurations(int arrayIndex)
        {
            var recordingDurationCountSweeps = reader.RecordingHdr.Count;
            if (recordingDurationCountSweeps > 0)
            {
                this.sweepExplorerViewModel.SweepExplorerDisplayVm.SweepRangeDisplayViewModel.Empty = false;
                this.sweepExplorerViewModel.SweepExplorerDisplayVm.SweepRangeDisplayViewModel.SetXAxisTotalRange(0,
                    reader.RecordingHdr[0].Duration / 1000000.0); // convert from µsec to sec

                this.sweepExplorerViewModel.AveragerExplorerDisplayVm.SweepRangeDisplayViewModel.Empty = false;
                this.sweepExplorerViewModel.AveragerExplorerDisplayVm.SweepRangeDisplayViewModel.SetXAxisTotalRange(0, reader.RecordingHdr[0].Duration / 1000000.0);
            }
        }

        /// <summary>
        /// Entry point for relative navigation: it turns a direction into start positions and reads
        /// one page. It fails without reading anything when neither stream is selected.
        /// </summary>
        private (ResultTuple Result, string ErrorMessage) ProcessFirstSweeps(List<int> channels, SweepNavigateEventArgs.EnDisplay display, SweepNavigateEventArgs.EnDirection direction, bool updateDisplay, bool sendExplorerEvents)
        {
            if (this.selectedSweepsSettings == null && this.selectedAveragesSettings == null)
                return (ResultTuple.CreateFailTuple("File does not have sweeps or averages"), "");

            var position = this.SetPosition(display, direction);
            // Only DoNotMove and Forward pass true. Backward reads with false, which enables the
            // shortfall top-up in ProcessSweeps.
            bool resetAverageMinMax = direction == SweepNavigateEventArgs.EnDirection.DoNotMove || direction == SweepNavigateEventArgs.EnDirection.Forward;

            return this.ProcessSweeps(channels, display, position, resetAverageMinMax, updateDisplay, sendExplorerEvents);
        }

        /// <summary>
        /// Both positions start at 0. Only the display named by display gets a computed position,
        /// and only when it already has a page; for Both, both stay 0, so a Both read always starts
        /// at the beginning of the recording.
        /// </summary>
        private (long SweepPos, long AveragePos) SetPosition(SweepNavigateEventArgs.EnDisplay display, SweepNavigateEventArgs.EnDirection direction)
        {
            var position = (SweepPos: 0L, AveragePos: 0L);

            if (display == SweepNavigateEventArgs.EnDisplay.SweepOnly)
            {
                if (this.sweepTimestampList != null && this.sweepTimestampList.Count > 0)
                    position.SweepPos = this.GetPosition(this.sweepTimestampList, this.selectedSweepsSettings, direction);
            }
            else if (display == SweepNavigateEventArgs.EnDisplay.AverageOnly)
            {
                if (this.averageTimestampList != null && this.averageTimestampList.Count > 0)
                    position.AveragePos = this.GetPosition(this.averageTimestampList, this.selectedAveragesSettings, direction);
            }

            return position;
        }

        /// <summary>
        /// Picks the read start from the current page's timestamps. The list must not be empty,
        /// which SetPosition checks before calling.
        /// </summary>
        private long GetPosition(List<Tuple<long, bool>> timestampList, SampledDataStreamSettings settings, SweepNavigateEventArgs.EnDirection direction)
        {
            switch (direction)
            {
                // DoNotMove and Backward both start from the first shown item. Backward differs only
                // in passing false as the reset flag to the read.
                case SweepNavigateEventArgs.EnDirection.DoNotMove:
                case SweepNavigateEventArgs.EnDirection.Backward:
                    return timestampList.First().Item1;
                case SweepNavigateEventArgs.EnDirection.Forward:
                    // A last item flagged Last is the end of the stream, so Forward stays on it
                    // instead of stepping past the end.
                    if (timestampList.Last().Item2)
                        return timestampList.Last().Item1;

                    // Forward starts just after the current page. With a last shown timestamp of
                    // 5,000,000, a pre interval of 100 and a post interval of 400, the next read
                    // starts at 5,000,000 + 500 × 1000 = 5,500,000. The intervals come from the
                    // first entity of the selected array.
                    var info = ((InfoStreamSegment)settings.InfoStream).Entities.GetItems(this.SweepExplorerSettings.SelectedArrayIndex).First();
                    return timestampList.Last().Item1 + (info.PreInterval + info.PostInterval) * 1000;
                default:
                    // Any other direction restarts at time 0.
                    return 0;
            }
        }

        /// <summary>
        /// Reads up to OverlayNumber items per channel from the given positions for the requested
        /// displays and records the page's timestamps. It then optionally sends the items as
        /// explorer packets and shows them. The result fails only when both reads failed; a single
        /// failure still returns OK with a note, and a stream that is not selected or not requested
        /// counts as OK.
        /// </summary>
        private (ResultTuple Result, string ErrorMessage) ProcessSweeps(List<int> channels, SweepNavigateEventArgs.EnDisplay display, (long SweepPos, long AveragePos) position,
            bool resetAverageMinMax, bool updateDisplay, bool sendExplorerEvents)
        {
            var sweepsResult = ResultTuple.CreateOkTuple();
            var averagesResult = ResultTuple.CreateOkTuple();

            if (display == SweepNavigateEventArgs.EnDisplay.SweepOnly || display == SweepNavigateEventArgs.EnDisplay.Both)
            {
                if (this.selectedSweepsSettings != null)
                {
                    // The overlay number is the page size per channel; each channel is positioned
                    // and read on its own.
                    var count = this.SweepExplorerSettings.SweepExplorerDisplaySettings.OverlayNumber;
                    var sweepSegments = new Dictionary<int, List<DataSegment>>();
                    foreach (var channelId in channels)
                    {
                        // Channels without an entity in this file are skipped without error.
                        var entityId = this.sweepExplorationCache.MapChannelIdToEntityId(channelId);
                        if (entityId.HasValue)
                        {
                            List<DataSegment> segments = null;
                            // After a successful positioning the page is read only if the stream
                            // really is a raw-data sweep stream. Any other stream type leaves
                            // segments null, and that channel is left out.
                            if (this.reader.SetReaderPosition(0, this.selectedSweepsSettings.StreamID.Guid,
                                    entityId.Value, position.SweepPos, resetAverageMinMax))
                            {
                                if (this.selectedSweepsSettings.StreamID.StreamType == EnStreamType.MC_RawData &&
                                    this.selectedSweepsSettings.StreamID.SpecificType ==
                                    EnStreamSpecificType.MC_RawData_Sweep)
                                {
                                    segments = this.reader.ReadSegments<int>(this.selectedSweepsSettings.StreamID.Guid,
                                        entityId.Value, TypeHelper.SizeOf(typeof(int)), count, resetAverageMinMax);

                                    // With the reset flag false, as on Backward, a short read is
                                    // completed by positioning again at the same time with the
                                    // flag true and reading the rest. With an overlay number of 10
                                    // and 6 segments returned, 4 more are requested and appended.
                                    if (!resetAverageMinMax && segments.Count < count)
                                    {
                                        if (this.reader.SetReaderPosition(0, this.selectedSweepsSettings.StreamID.Guid,
                                            entityId.Value, position.SweepPos, true))
                                        {
                                            segments.AddRange(this.reader.ReadSegments<int>(this.selectedSweepsSettings.StreamID.Guid,
                                                        entityId.Value, TypeHelper.SizeOf(typeof(int)), count - segments.Count, true));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // If positioning fails, a single segment is read from wherever the
                                // reader stands, but only when the first recording header lists
                                // data for this entity.
                                if (reader.RecordingHdr[0].GetSize(this.selectedSweepsSettings.StreamID.Guid, entityId.Value) > 0)
                                    segments = this.reader.ReadSegments<int>(this.selectedSweepsSettings.StreamID.Guid,
                                        entityId.Value, TypeHelper.SizeOf(typeof(int)), 1, false);
                            }

                            if (segments != null)
                                sweepSegments.Add(channelId, segments);
                        }
                    }

                    // Success is judged on the first dictionary entry alone, and that entry's
                    // segments also define the page's timestamps.
                    if (sweepSegments.Any() && sweepSegments.First().Value.Any())
                    {
                        var preInterval = ((InfoStreamSegment)this.selectedSweepsSettings.InfoStream).Entities.GetItems(this.SweepExplorerSettings.SelectedArrayIndex).First().PreInterval;
                        var postInterval = ((InfoStreamSegment)this.selectedSweepsSettings.InfoStream).Entities.GetItems(this.SweepExplorerSettings.SelectedArrayIndex).First().PostInterval;

                        if (this.sweepTimestampList != null)
                        {
                            this.sweepTimestampList.Clear();
                            foreach (var ds in sweepSegments.First().Value)
                            {
                                this.sweepTimestampList.Add(Tuple.Create(ds.TimeStamp, ds.Last));
                            }

                            // The range display's left annotation moves to the first sweep, in
                            // seconds: 2,500,000 becomes 2.5.
                            this.sweepExplorerViewModel.SweepExplorerDisplayVm.SweepRangeDisplayViewModel.LeftAnnotationPos = this.sweepTimestampList.First().Item1 / 1000000.0;
                        }

                        // Events are sent before the display update. Explore uses only the events,
                        // while navigation uses only the display.
                        if (sendExplorerEvents)
                            this.SendExplorerEventsSweeps(sweepSegments);
                        if (updateDisplay)
                            this.sweepExplorerViewModel.SweepExplorerDisplayVm.AddSweepData(sweepSegments, preInterval, postInterval);
                    }
                    else
                    {
                        sweepsResult = ResultTuple.CreateFailTuple("No sweeps found");
                    }
                }
            }

            if (display == SweepNavigateEventArgs.EnDisplay.Both || display == SweepNavigateEventArgs.EnDisplay.AverageOnly)
            {
                if (this.selectedAveragesSettings != null)
                {
                    // The averager path needs the intervals both for the display call and for
                    // shifting the stored timestamps below.
                    var preInterval = ((InfoStreamSegment)this.selectedAveragesSettings.InfoStream).Entities.GetItems(this.SweepExplorerSettings.SelectedArrayIndex).First().PreInterval;
                    var postInterval = ((InfoStreamSegment)this.selectedAveragesSettings.InfoStream).Entities.GetItems(this.SweepExplorerSettings.SelectedArrayIndex).First().PostInterval;
                    var count = this.SweepExplorerSettings.SweepExplorerAverageDisplaySettings.OverlayNumber;
                    var averageSegments = new Dictionary<int, List<DataAverage>>();
                    foreach (var channelId in channels)
                    {
                        var entityId = this.averagerExplorationCache.MapChannelIdToEntityId(channelId);
                        if (entityId.HasValue)
                        {
                            List<DataAverage> averages = null;
                            if (this.reader.SetReaderPosition(0, this.selectedAveragesSettings.StreamID.Guid,
                                    entityId.Value, position.AveragePos, resetAverageMinMax))
                            {
                                if (selectedAveragesSettings.StreamID.StreamType == EnStreamType.MC_RawDataAverager &&
                                    selectedAveragesSettings.StreamID.SpecificType ==
                                    EnStreamSpecificType.MC_RawData_Average)
                                {
                                    averages = this.reader.ReadAverages<int>(this.selectedAveragesSettings.StreamID.Guid,
                                        entityId.Value, TypeHelper.SizeOf(typeof(int)), count, resetAverageMinMax);

                                    // Same top-up as for sweeps: a short read made with the flag
                                    // false is completed from the same position with the flag
                                    // true.
                                    if (!resetAverageMinMax && averages.Count < count)
                                    {
                                        if (this.reader.SetReaderPosition(0, this.selectedAveragesSettings.StreamID.Guid,
                                                entityId.Value, position.AveragePos, true))
                                        {
                                            List<DataAverage> averagesTemp = this.reader.ReadAverages<int>(this.selectedAveragesSettings.StreamID.Guid,
                                                entityId.Value, TypeHelper.SizeOf(typeof(int)), count - averages.Count, true);
                                            averages.AddRange(averagesTemp);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (reader.RecordingHdr[0].GetSize(selectedAveragesSettings.StreamID.Guid, entityId.Value) > 0)
                                    averages = this.reader.ReadAverages<int>(this.selectedAveragesSettings.StreamID.Guid,
                                        entityId.Value, TypeHelper.SizeOf(typeof(int)), 1, false);
                            }

                            if (averages != null)
                                averageSegments.Add(channelId, averages);
                        }
                    }

                    if (averageSegments.Any() && averageSegments.First().Value.Any())
                    {
                        if (this.averageTimestampList != null)
                        {
                            this.averageTimestampList.Clear();
                            foreach (var ds in averageSegments.First().Value)
                            {
                                // Stored as From plus the pre interval × 1000. With From 2,000,000
                                // and a pre interval of 50 this gives 2,050,000, which GetPosition
                                // then uses as the page start.
                                this.averageTimestampList.Add(Tuple.Create(ds.From + preInterval * 1000, ds.Last));
                            }

                            this.sweepExplorerViewModel.AveragerExplorerDisplayVm.SweepRangeDisplayViewModel.LeftAnnotationPos = this.averageTimestampList.First().Item1 / 1000000.0;
                        }

                        if (sendExplorerEvents)
                            this.SendExplorerEventsAverages(averageSegments);
                        if (updateDisplay)
                            this.sweepExplorerViewModel.AveragerExplorerDisplayVm.AddAverageData(averageSegments, preInterval, postInterval);
                    }
                    else
                    {
                        averagesResult = ResultTuple.CreateFailTuple("No averages found");
                    }
                }
            }

            var resultTuple = ResultTuple.CreateOkTuple();
            // Both failed gives a fail tuple with an empty message. One failed gives an OK tuple
            // with a lower-case note naming the missing kind, and averages are checked before
            // sweeps.
            if (!averagesResult.IsOK() && !sweepsResult.IsOK())
            {
                resultTuple = ResultTuple.CreateFailTuple("No sweeps and no averages found");
                return (resultTuple, "");
            }

            if (!averagesResult.IsOK())
                return (resultTuple, "no averages found");
            if (!sweepsResult.IsOK())
                return (resultTuple, "no sweeps found");

            return (resultTuple, "");
        }

        /// <summary>
        /// Runs Explore only when a reader is open.
        /// </summary>
        protected override void ExploreInMuSec(long begin, long interval)
        {
            if (reader != null)
            {
                this.Explore();
            }
        }

        /// <summary>
        /// Re-sends the current page of each stream to its output port between started, x-axis
        /// position and finished events. The x range is the last minus the first timestamp, or
        /// 1,000,000 when the page holds one item. With timestamps 1,000,000 and 4,000,000, the
        /// event gets position 1,000,000 and range 3,000,000; both are taken before the re-read
        /// rebuilds the timestamp list.
        /// </summary>
        public void Explore()
        {
            if (this.reader != null)
            {
                var channels = this.SetAvailableChannels(this.SweepExplorerSettings.SelectedArrayIndex);
                if (this.sweepTimestampList.Any())
                {
                    var firstTimestamp = this.sweepTimestampList.First();
                    var lastTimestamp = this.sweepTimestampList.Last();
                    var sweepsXAxisPosition = firstTimestamp.Item1;
                    var sweepsXAxisRange = this.sweepTimestampList.Count == 1 ? 1000000 : lastTimestamp.Item1 - firstTimestamp.Item1;
                    this.Ports.GetDataOutPort(EnStreamType.MC_RawData).SendEvtExplorerStarted(firstTimestamp.Item1);
                    // Re-reads from the first shown sweep without touching the display and sends
                    // each segment as an explorer packet.
                    this.ProcessFirstSweeps(channels, SweepNavigateEventArgs.EnDisplay.SweepOnly, SweepNavigateEventArgs.EnDirection.DoNotMove, false, true);
                    var explorerXAxisPositionEventArgs = new ExplorerXAxisPositionEventArgs(sweepsXAxisPosition, sweepsXAxisRange);
                    this.Ports.GetDataOutPort(EnStreamType.MC_RawData).SendEvtExplorerXAxisPosition(explorerXAxisPositionEventArgs);
                    this.Ports.GetDataOutPort(EnStreamType.MC_RawData).SendEvtExplorerFinished();
                }

                if (this.averageTimestampList.Any())
                {
                    var firstTimestamp = this.averageTimestampList.First();
                    var lastTimestamp = this.averageTimestampList.Last();
                    var averagesXAxisPosition = firstTimestamp.Item1;
                    var averagesXAxisRange = this.averageTimestampList.Count == 1 ? 1000000 : lastTimestamp.Item1 - firstTimestamp.Item1;
                    this.Ports.GetDataOutPort(EnStreamType.MC_RawDataAverager).SendEvtExplorerStarted(firstTimestamp.Item1);
                    this.ProcessFirstSweeps(channels, SweepNavigateEventArgs.EnDisplay.AverageOnly, SweepNavigateEventArgs.EnDirection.DoNotMove, false, true);
                    var explorerXAxisPositionEventArgs = new ExplorerXAxisPositionEventArgs(averagesXAxisPosition, averagesXAxisRange);
                    this.Ports.GetDataOutPort(EnStreamType.MC_RawDataAverager).SendEvtExplorerXAxisPosition(explorerXAxisPositionEventArgs);
                    this.Ports.GetDataOutPort(EnStreamType.MC_RawDataAverager).SendEvtExplorerFinished();
                }
            }
        }

        /// <summary>
        /// Sends Evt New Data Sweeps
        /// </summary>
        /// <param name="segments">segments</param>
        private void SendExplorerEventsSweeps(Dictionary<int, List<DataSegment>> segments)
        {
            // Each segment goes out as its own packet. The packet is built anew from GetDeepClone
            // of its data plus the original ID, timestamp, Last flag and tag. Channels without an
            // entity are skipped.
            if (this.selectedSweepsSettings != null)
            {
                foreach (var kvp in segments)
                {
                    var entityId = this.sweepExplorationCache.MapChannelIdToEntityId(kvp.Key);
                    if (entityId.HasValue)
                    {
                        foreach (var ds in kvp.Value)
                        {
                            var segments1 = ds.Segments.GetDeepClone();
                            var ds1 = new DataSegment(ds.SegmentID, ds.TimeStamp,
                                ds.Last, segments1, ds.Tag);
                            var dataSegmentEventArgs = new DataSegmentEventArgs(this.selectedSweepsSettings.StreamID, ds1);
                            this.Ports.GetDataOutPort(EnStreamType.MC_RawData)
                                .SendEvtExplorerDatapacket(dataSegmentEventArgs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends Evt New Data Averages
        /// </summary>
        /// <param name="averages">averages</param>
        private void SendExplorerEventsAverages(Dictionary<int, List<DataAverage>> averages)
        {
            // Mean and standard deviation are copied into new arrays before each average is sent,
            // so receivers do not share the arrays held in the page that was read.
            if (this.selectedAveragesSettings != null)
            {
                foreach (var kvp in averages)
                {
                    var entityId = this.averagerExplorationCache.MapChannelIdToEntityId(kvp.Key);
                    if (entityId.HasValue)
                    {
                        foreach (var da in kvp.Value)
                        {
                            var mean = new int[da.Mean.Length];
                            da.Mean.CopyTo(mean, 0);
                            var stdDev = new int[da.StdDev.Length];
                            da.StdDev.CopyTo(stdDev, 0);

                            var da1 = new DataAverage(da.SegmentID, da.From, da.To,
                                da.Last, mean, stdDev, da.Samples);
                            var dataAverageEventArgs = new DataAverageEventArgs(this.selectedAveragesSettings.StreamID, da1);
                            this.Ports.GetDataOutPort(EnStreamType.MC_RawDataAverager)
                                .SendEvtExplorerDatapacket(dataAverageEventArgs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Jumps one or both displays to an absolute time and redraws without sending events.
        /// Unused slots stay at long.MinValue, which ProcessSweeps never reads, because it only
        /// uses the positions of the requested display.
        /// </summary>
        public void SetNewXAxisPosition(SweepNavigateEventArgs.EnDisplay display, long pos)
        {
            var channels = this.SetAvailableChannels(this.SweepExplorerSettings.SelectedArrayIndex);
            var (sweepsPos, averagesPos) = new ValueTuple<long, long>(long.MinValue, long.MinValue);
            switch (display)
            {
                case SweepNavigateEventArgs.EnDisplay.SweepOnly:
                    sweepsPos = pos;
                    break;
                case SweepNavigateEventArgs.EnDisplay.AverageOnly:
                    averagesPos = pos;
                    break;
                case SweepNavigateEventArgs.EnDisplay.Both:
                    sweepsPos = pos;
                    averagesPos = pos;
                    break;
            }

            this.ProcessSweeps(channels, display, (sweepsPos, averagesPos), true, true, false);
        }

        /// <summary>
        /// Relative navigation from the view; the direction decides the start position through
        /// GetPosition.
        /// </summary>
        public void SweepNavigate(SweepNavigateEventArgs sweepNavigateEventArgs)
        {
            var channels = this.SetAvailableChannels(this.SweepExplorerSettings.SelectedArrayIndex);
            this.ProcessFirstSweeps(channels, sweepNavigateEventArgs.Display, sweepNavigateEventArgs.Direction, true, false);
        }


        /// <summary>
        /// Sample rate and gains are set only for streams whose settings carry a physical unit
        /// handler.
        /// </summary>
        private void SetSampleRates()
        {
            if (this.selectedSweepsSettings != null)
            {
                var phys = this.selectedSweepsSettings.PhysicalUnitInfoHandler;
                if (phys != null)
                {
                    this.sweepExplorerViewModel.SweepExplorerDisplayVm.ElectrodeSampleRate = this.selectedSweepsSettings.PhysicalUnitInfoHandler.GetSampleRate();
                    this.SetGainValuesSweeps();
                }
            }
            if (this.selectedAveragesSettings != null)
            {
                var phys = this.selectedAveragesSettings.PhysicalUnitInfoHandler;
                if (phys != null)
                {
                    this.sweepExplorerViewModel.AveragerExplorerDisplayVm.ElectrodeSampleRate = this.selectedAveragesSettings.PhysicalUnitInfoHandler.GetSampleRate();
                    this.SetGainValuesAverages();
                }
            }
        }

        /// <summary>
        /// A fresh gain set is built on each call, so calibration entries from a previously opened
        /// file do not remain.
        /// </summary>
        private void SetGainValuesSweeps()
        {
            this.sweepExplorerViewModel.SweepExplorerDisplayVm.GainValues = new ElectrodeGains();
            SetGainValues(this.sweepExplorerViewModel.SweepExplorerDisplayVm.GainValues, this.selectedSweepsSettings);
        }

        private void SetGainValuesAverages()
        {
            this.sweepExplorerViewModel.AveragerExplorerDisplayVm.GainValues = new ElectrodeGains();
            SetGainValues(this.sweepExplorerViewModel.AveragerExplorerDisplayVm.GainValues, this.selectedAveragesSettings);
        }

        /// <summary>
        /// For each selected channel, takes the first info segment whose source channels list it
        /// and stores its conversion factor divided by 1,000,000 together with its offset. A factor
        /// of 59,605 becomes 0.059605. Channels found in no segment get no entry, and the stream's
        /// info must be an InfoStreamSegment.
        /// </summary>
        private static void SetGainValues(ElectrodeGains gainValues, SampledDataStreamSettings settings)
        {
            var segmentStreamSettings = settings.InfoStream as InfoStreamSegment;

            foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> selectedChannel in settings.ChannelStateMap.ChannelIDs)
            {
                if (selectedChannel.Value == ChannelStateMap.EnChannelState.Selected)
                {
                    InfoSegment selectedDataSource = null;
                    foreach (KeyValuePair<int, InfoSegment> info in segmentStreamSettings.Entities.GetItems())
                    {
                        if (info.Value.SourceChannels.Keys.Contains(selectedChannel.Key))
                        {
                            selectedDataSource = info.Value;
                            break;
                        }
                    }

                    if (selectedDataSource != null)
                        gainValues.CalibrationData[selectedChannel.Key] = new ChannelCalibrationData(selectedDataSource.SourceChannels[selectedChannel.Key].ConversionFactor / 1000000.0, selectedDataSource.SourceChannels[selectedChannel.Key].Offset);
                }
            }
        }

        /// <summary>
        /// Returns the selected channels that belong to the given array, in the map's order, and
        /// puts the same list into the view model. With selected channels 3, 12 and 75 and array
        /// hardware IDs 0 to 59, the result is 3 and 12. With neither stream selected it returns
        /// null and leaves the view model list untouched.
        /// </summary>
        public List<int> SetAvailableChannels(int selectedArrayIndex)
        {
            var states = this.selectedSweepsSettings ?? this.selectedAveragesSettings;
            if (states != null)
            {
                var selectedChannels = states.ChannelStateMap.GetSelectedChannelIDs();
                var availableChannels = new List<int>();
                this.sweepExplorerViewModel.AvailableChannels.Clear();
                var hwids = states.MeaLayout.GetHardwareIDsForArray(selectedArrayIndex);
                foreach (int hwid in selectedChannels)
                {
                    if (hwids.Contains(hwid))
                    {
                        this.sweepExplorerViewModel.AvailableChannels.Add(hwid);
                        availableChannels.Add(hwid);
                    }
                }
                return availableChannels;
            }

            return null;
        }

        /// <summary>
        /// The stored XML wraps the settings in an outer element, and only its first child node is
        /// parsed. The parsed settings and the user-defined name are taken over whatever result is
        /// returned.
        /// </summary>
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles,
            string pathToCustomLayouts)
        {
            SweepExplorerSettings settings;
            var res = SweepExplorerSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out settings);

            this.SweepExplorerSettings = settings;
            this.UserDefinedInstrumentName = this.SweepExplorerSettings.UserDefinedName;

            return res;
        }

        /// <summary>
        /// Binds the main view, both displays and the layout control to the view models created in
        /// Initialize, and then hands the view back to the view model.
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            var ui = new SweepExplorerUI();
            ui.DataContext = this.sweepExplorerViewModel;
            ui.SweepExplorerDisplay.DataContext = this.sweepExplorerViewModel.SweepExplorerDisplayVm;
            ui.AveragerExplorerDisplay.DataContext = this.sweepExplorerViewModel.AveragerExplorerDisplayVm;
            ui.MeaLayoutDisplayCtrl.SetDataContext(this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel,
                ui.MeaLayoutDisplayCtrl.Mea6WellArraySelector, ui.MeaLayoutDisplayCtrl.Mea9WellArraySelector);
            this.sweepExplorerViewModel.SetView(ui);
            return ui;
        }

        /// <summary>
        /// Starts a full replay of the opened file through the dispatcher.
        /// </summary>
        public ResultTuple StartDataAcquisition()
        {
            return this.StartSweepExplorerData();
        }

        public void StopDataAcquisition()
        {
        }

        #region Dispatcher

        #region EventHandler

        /// <summary>
        /// Send event if a stream is finished. The file is read to the end of the stream.
        /// </summary>
        /// <param name="guid">stream id</param>
        private void DispatcherHandleStreamFinished(Guid guid)
        {
            //Stop Analysis
            if (this.selectedSweepsSettings != null && this.selectedSweepsSettings.StreamID.Guid == guid)
            {
                // The sweep stream is matched first, so a GUID belonging to both streams only
                // stops the sweep port; a GUID matching neither stream is ignored.
                this.Ports.GetDataOutPort(this.selectedSweepsSettings.StreamID.StreamType)
                    .SendEvtStopPacket(new StopPacketEventsArgs(this.selectedSweepsSettings.StreamID));
            }
            else if (this.selectedAveragesSettings != null && this.selectedAveragesSettings.StreamID.Guid == guid)
            {
                this.Ports.GetDataOutPort(this.selectedAveragesSettings.StreamID.StreamType)
                    .SendEvtStopPacket(new StopPacketEventsArgs(this.selectedAveragesSettings.StreamID));
            }
        }

        /// <summary>
        /// Called by the dispatcher for each block during replay. It forwards the block to the
        /// sweep port, then raises EvtDispatcherSegment, and does nothing when no sweep stream is
        /// selected.
        /// </summary>
        private void FillSegments(Guid dispatcherStreamId, long from, long to,
            Dictionary<int, List<DataSegment>> segments)
        {
            var selectedSweepsStreamId = this.selectedSweepsSettings?.StreamID;
            if (selectedSweepsStreamId != null)
            {
                this.SendDataEvents(this.selectedSweepsSettings.StreamID, from, to, segments);

                var dispatchEventArgs = new DispatcherSweepDataEventArgs(from, to);
                evtDispatcherSegment?.Invoke(dispatchEventArgs);
            }
        }

        /// <summary>
        /// Average counterpart of FillSegments: it forwards the block to the averages port and
        /// raises the same segment event.
        /// </summary>
        private void FillAverages(Guid dispatcherStreamId, long from, long to,
            Dictionary<int, List<DataAverage>> averages)
        {
            var selectedAveragesStreamId = this.selectedAveragesSettings?.StreamID;
            if (selectedAveragesStreamId != null)
            {
                this.SendDataEvents(this.selectedAveragesSettings.StreamID, from, to, averages);

                var dispatchEventArgs = new DispatcherSweepDataEventArgs(from, to);
                evtDispatcherSegment?.Invoke(dispatchEventArgs);
            }
        }

        /// <summary>
        /// Sends, in order, a first-data event with the earliest timestamp of the block, the whole
        /// block as one sweeps event, and a progress event at to. With channel 5 holding timestamps
        /// 3,000 and 4,000 and channel 7 holding 2,500, the first-data event carries 2,500.
        /// </summary>
        private void SendDataEvents(StreamID streamID, long from, long to, Dictionary<int, List<DataSegment>> segments)
        {
            var dataFirstTimestamp = long.MaxValue;

            long firstSegmentTimestamp;
            if (segments.Any())
            {
                firstSegmentTimestamp = dataFirstTimestamp;
                foreach (var segmentsPerChannel in segments.Values)
                {
                    foreach (DataSegment ds in segmentsPerChannel)
                    {
                        if (ds.TimeStamp < firstSegmentTimestamp)
                            firstSegmentTimestamp = ds.TimeStamp;
                    }
                }

                // The value stays long.MaxValue only when every channel list is empty, and then no
                // first-data event is sent.
                if (firstSegmentTimestamp < long.MaxValue)
                {
                    this.Ports.GetDataOutPort(streamID.StreamType)
                        .SendEvtFirstData(new ProgressEventArgs(firstSegmentTimestamp, streamID));
                }
            }

            var dataSweepsEventArgs = new DataSweepsEventArgs(streamID, @from, to, segments);
            this.Ports.GetDataOutPort(streamID.StreamType).SendEvtNewDataSweeps(dataSweepsEventArgs);

            var progressEventArgs = new ProgressEventArgs(to, streamID);
            this.Ports.GetDataOutPort(streamID.StreamType).SendEvtProgress(progressEventArgs);
        }

        /// <summary>
        /// Average counterpart of the method above, using From as the timestamp.
        /// </summary>
        private void SendDataEvents(StreamID streamID, long from, long to, Dictionary<int, List<DataAverage>> averages)
        {
            var dataFirstTimestamp = long.MaxValue;

            long firstSegmentTimestamp;
            if (averages.Any())
            {
                firstSegmentTimestamp = dataFirstTimestamp;
                foreach (var averagesPerChannel in averages.Values)
                {
                    foreach (DataAverage da in averagesPerChannel)
                    {
                        if (da.From < firstSegmentTimestamp)
                            firstSegmentTimestamp = da.From;
                    }
                }

                if (firstSegmentTimestamp < long.MaxValue)
                {
                    this.Ports.GetDataOutPort(streamID.StreamType)
                        .SendEvtFirstData(new ProgressEventArgs(firstSegmentTimestamp, streamID));
                }
            }

            // Unlike sweeps, each average goes out as its own event, and the progress event
            // follows after all of them.
            foreach (var averagesPerChannel in averages.Values)
            {
                foreach (DataAverage da in averagesPerChannel)
                {
                    var dataAverageEventArgs = new DataAverageEventArgs(streamID, da);
                    this.Ports.GetDataOutPort(streamID.StreamType).SendEvtNewDataAverage(dataAverageEventArgs);
                }
            }

            var progressEventArgs = new ProgressEventArgs(to, streamID);
            this.Ports.GetDataOutPort(streamID.StreamType).SendEvtProgress(progressEventArgs);
        }

        /// <summary>
        /// Only the Finished state is acted on; every other state is ignored.
        /// </summary>
        private void DispatcherHandleStateEvent(object sender, DispatcherBase.StateEventArgs stateEventArgs)
        {
            var dispatcherState = stateEventArgs.State;

            // We are finished if we have reached the end or if operation was canceled
            if (dispatcherState == DispatcherBase.enState.Finished)
            {
                // Subscribers are told first, and then the running flag is reset through
                // BeginInvoke so that the view model is changed on the UI thread. Without a
                // subscriber, neither step happens.
                if (this.evtDispatcherFinished != null)
                {
                    this.evtDispatcherFinished();
                    this.UI.Dispatcher.BeginInvoke(new Action(this.SweepExplorerProcessed));
                }
            }
        }

        #endregion

        #endregion Dispatcher

        /// <summary>
        /// Shuts down the instrument
        /// </summary>
        public void HandleShutdown()
        {

        }

        /// <summary>
        /// True before any file has been opened or after opening the data failed.
        /// </summary>
        public override bool DispatcherIsNull()
        {
            return this.dispatcher == null;
        }

        /// <summary>
        /// True before any file has been opened or after opening the data failed; Explore and
        /// ExploreInMuSec check the reader directly for the same purpose.
        /// </summary>
        public override bool ReaderIsNull()
        {
            return this.reader == null;
        }

        /// <summary>
        /// Only the raw data path is taken over.
        /// </summary>
        public override void SetDataPath(OfflineEplorerDataPaths dataPaths, OfflineExplorerOptions options)
        {
            this.SweepExplorerSettings.PathToDataFiles = dataPaths.RawDataFilePath;
        }

        public override string GetOriginalFileName()
        {
            return originalFileName;
        }

        /// <summary>
        /// Uses the sweep settings, or the average settings when no sweeps are selected. The index is
        /// stored before OpenRows, because OpenRows and everything it calls read
        /// SelectedArrayIndex.
        /// </summary>
        public ResultTuple HandleSelectedArrayChanged(bool fromOpenFile, int arrayIndex)
        {
            // At least one stream must be selected, since arraySettings is used without a null
            // check.
            var arraySettings = this.selectedSweepsSettings ?? this.selectedAveragesSettings;
            var streamID = arraySettings.StreamID;
            var selectedInstumentIdentifier = this.ID;
            // The stream ID gets this instrument's ID as its source instrument.
            streamID.SetSourceInstrument(selectedInstumentIdentifier);

            this.SweepExplorerSettings.SelectedArrayIndex = arrayIndex;
            arraySettings.SelectedArrayIndex = arrayIndex;

            var arrayName = arraySettings.MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
            // The data file name is built with the array name of the new index.
            var fileName = streamSettingsPersistent.GetDataFileName(this.currentDataFileWithoutExtension, arrayName, null);
            var completeFileName = Path.Combine(this.SweepExplorerSettings.PathToDataFiles, fileName);
            var (resultTuple, _) = OpenRows(completeFileName);
            // On failure no event is sent, and the button layout stays as it was.
            if (!resultTuple.IsOK())
                return resultTuple;

            // For upper layers to subscribe
            var port = Ports.GetDataOutPort(this.selectedSweepsSettings != null ? EnStreamType.MC_RawData : EnStreamType.MC_RawDataAverager);
            // Tells subscribers of the sweep port (or the averages port without sweeps) that the
            // allowed electrodes now belong to the new array.
            var changeEvent = new StreamSettingsChangedEventArgs(port.OutPortStreamSettings, port,
                EnStreamSettingsChangedAction.AllowedElectrodesChanged);
            // The index is written into the port's settings object before sending, so subscribers
            // read the new array from the event.
            changeEvent.StreamSettings.SelectedArrayIndex = arrayIndex;
            changeEvent.SourcePort.SendEvtStreamSettingsChanged(changeEvent);

            // Rebuilds the button panel for the new array as the multiwell branch of
            // DisplaySelectedStreamData does. The array's layout is cut out, so its IDs are
            // requested for array 0, and each button takes its state from a copy of the channel
            // map.
            var multiwellLayoutSettings = new MultiwellLayoutSettings() { SelecteArrayColumn = 0, SelecteArrayRow = 0, SelectedArrayIndex = 0 };
            MeaLayout multiwellLayout = MeaLayout.GetMeaLayoutForArray(arrayIndex, arraySettings.MeaLayout);
            multiwellLayoutSettings.InitButtonStates(multiwellLayout, null, ButtonPanelItem.EnMeaButtonState.ActiveSelected);
            this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.InitializeLayout(multiwellLayout, true);
            var allowedHardwareIDs = multiwellLayout.GetHardwareIDsForArray(0);
            ChannelStateMap channelStateMap = arraySettings.ChannelStateMap.Copy();
            channelStateMap.GenerateMapWithSelection(arraySettings.ChannelStateMap);

            foreach (int hwid in allowedHardwareIDs)
            {
                MeaElectrode electrode = multiwellLayout.GetElectrodeFromHardwareID(hwid);
                this.sweepExplorerViewModel.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.SetButtonSelected(electrode, channelStateMap.ChannelIDs[hwid]);
            }

            return resultTuple;
        }

        /// <summary>
        /// Selecting reads only the clicked channel and adds it to the display. Deselecting just
        /// clears it. Only the sweep settings map (or the average settings map without sweeps)
        /// records the new state.
        /// </summary>
        public void HandlePanelButtonClicked(int hwid, bool selected)
        {
            if (selected)
            {
                List<int> availableChannelsIds = new List<int>();
                availableChannelsIds.Add(hwid);
                // Reads only this channel from time 0 for both displays, so the timestamp lists
                // are rebuilt from this one channel's page.
                this.ProcessFirstSweeps(availableChannelsIds, SweepNavigateEventArgs.EnDisplay.Both, SweepNavigateEventArgs.EnDirection.DoNotMove, true, false);
            }
            else
            {
                // The sweep display is cleared even without a sweep stream; the averager display
                // is cleared only when averages exist.
                this.sweepExplorerViewModel.SweepExplorerDisplayVm.ClearData(hwid);
                if (this.selectedAveragesSettings != null)
                    this.sweepExplorerViewModel.AveragerExplorerDisplayVm.ClearData(hwid);
            }

            (this.selectedSweepsSettings ?? this.selectedAveragesSettings).ChannelStateMap.ChannelIDs[hwid] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.NotSelected;

            // The change is announced on the sweep port, or on the averages port when there are no
            // sweeps, after the map has been updated.
            var port = this.Ports.GetDataOutPort(this.selectedSweepsSettings != null ? EnStreamType.MC_RawData : EnStreamType.MC_RawDataAverager);
            var changeEvent = new StreamSettingsChangedEventArgs(port.OutPortStreamSettings, port,
                EnStreamSettingsChangedAction.ChannelStateChanged);
            changeEvent.SourcePort.SendEvtStreamSettingsChanged(changeEvent);
        }

        /// <summary>
        /// Posted to the UI thread when the dispatcher finishes, to mark the analysis as no longer
        /// running.
        /// </summary>
        private void SweepExplorerProcessed()
        {
            this.sweepExplorerViewModel.IsAnalysisNotRunning = true;
        }

        # region start/stop sweep explorer

        /// <summary>
        /// Runs the dispatcher over the whole recording for the selected entities of both streams.
        /// The running flag is cleared before the checks and set again on each failure path after
        /// that. On success it is set back only when the dispatcher reports Finished.
        /// </summary>
        private ResultTuple StartSweepExplorerData()
        {
            if (this.dispatcher == null)
                return ResultTuple.CreateFailTuple("Dispatcher is null");

            this.sweepExplorerViewModel.IsAnalysisNotRunning = false;
            // Keys of the dispatcher's recording headers; only the first one is passed to Start.
            List<int> guids = new List<int>(this.dispatcher.RecordingHeader.Keys);
            if (guids.Any())
            {
                var sweepsHwids = GetHardwareIDs(this.selectedSweepsSettings, this.sweepExplorationCache);
                var averagesHwids = GetHardwareIDs(this.selectedAveragesSettings, this.averagerExplorationCache);
                long sweepsFrom = 0;
                // The region of interest spans from 0 to the duration of the first entry among the
                // reader's recording headers.
                var kvp = this.reader.RecordingHdr.First();
                var sweepsTo = kvp.Value.Duration;


                var streamIDs = new List<ValueTuple<Guid, List<int>>>();
                // A stream takes part only if at least one of its selected electrodes maps to an
                // entity. With neither stream taking part, the call fails with "No stream
                // selected".
                if (sweepsHwids.Any())
                    streamIDs.Add(new ValueTuple<Guid, List<int>>(this.selectedSweepsSettings.StreamID.Guid, sweepsHwids));
                if (averagesHwids.Any())
                    streamIDs.Add(new ValueTuple<Guid, List<int>>(this.selectedAveragesSettings.StreamID.Guid, averagesHwids));

                if (streamIDs.Any())
                {
                    var regionOfInterest =
                    new List<DispatcherBase.RegionOfInterest>
                    {
                        new DispatcherBase.RegionOfInterest() { From = sweepsFrom, To = sweepsTo }
                    };

                    // Listeners hear of the start before the dispatcher begins calling
                    // FillSegments and FillAverages.
                    this.evtStartDataProcessing?.Invoke(new StartDataProcessingEventArgs(sweepsFrom, sweepsTo, true, false));
                    dispatcher.Start(guids.First(), streamIDs, regionOfInterest, false);
                    return ResultTuple.CreateOkTuple();
                }

                this.sweepExplorerViewModel.IsAnalysisNotRunning = true;
                return ResultTuple.CreateFailTuple("No stream selected");
            }

            this.sweepExplorerViewModel.IsAnalysisNotRunning = true;
            return ResultTuple.CreateFailTuple("The File doesn't contain a recording header");
        }

        /// <summary>
        /// Returns entity IDs, not hardware IDs. It takes the selected electrodes of the whole
        /// layout for an all-in-one file, or of the selected array otherwise, maps each through the
        /// cache and drops those without an entity. With settings null the list is empty.
        /// </summary>
        private List<int> GetHardwareIDs(SampledDataStreamSettings settings, ExplorationCache cache)
        {
            var electrodeIds = new List<int>();
            var currentSettings = settings;
            if (currentSettings != null)
            {
                List<int> activeElectrodeIds;
                if (this.currentAllInOneFile)
                {
                    activeElectrodeIds = currentSettings.MeaLayout.GetAvailableElectrodeHardwareIDs();
                }
                else
                {
                    activeElectrodeIds = currentSettings.MeaLayout.GetHardwareIDsForArray(this.SweepExplorerSettings.SelectedArrayIndex);
                }
                var selectedElectrodes = new List<int>();
                foreach (var electrodeId in activeElectrodeIds)
                {
                    ChannelStateMap.EnChannelState state;
                    // Electrodes missing from the channel map count as not selected.
                    if (currentSettings.ChannelStateMap.ChannelIDs.TryGetValue(electrodeId, out state))
                    {
                        if (state == ChannelStateMap.EnChannelState.Selected)
                            selectedElectrodes.Add(electrodeId);
                    }
                }

                foreach (var hardwareId in selectedElectrodes)
                {
                    var entityId = cache.MapChannelIdToEntityId(hardwareId);
                    if (entityId != null)
                        electrodeIds.Add(entityId.Value);
                }
            }

            return electrodeIds;
        }

        #endregion

        /// <summary>
        /// A sync message moves both displays to its relative time and redraws them without sending
        /// events.
        /// </summary>
        public override void HandleSyncInportMessage(SyncMessageEventArgs segmentEventArgs)
        {
            var availableChannelIds = this.SetAvailableChannels(this.SweepExplorerSettings.SelectedArrayIndex);
            var xAxisPos = new ValueTuple<long, long>(segmentEventArgs.TimeRelative, segmentEventArgs.TimeRelative);
            this.ProcessSweeps(availableChannelIds, SweepNavigateEventArgs.EnDisplay.Both, xAxisPos, true, true, false);
        }

        /// <summary>
        /// Removes whichever data ports exist and adds ports only for the streams the opened file
        /// selects, so a file without averages ends up with no averages port.
        /// </summary>
        private void RemoveAllOutPorts()
        {
            var sweepOutPort = this.Ports.GetDataOutPort(EnStreamType.MC_RawData);
            if (sweepOutPort is not null)
            {
                this.RemoveOutPort(EnStreamType.MC_RawData);
            }

            var avgOutPort = this.Ports.GetDataOutPort(EnStreamType.MC_RawDataAverager);
            if (avgOutPort is not null)
            {
                this.RemoveOutPort(EnStreamType.MC_RawDataAverager);
            }

            if (this.selectedSweepsSettings is not null)
                this.AddDataOutPort(this.selectedSweepsSettings);
            if (this.selectedAveragesSettings is not null)
                this.AddDataOutPort(this.selectedAveragesSettings);
        }
    }
}
