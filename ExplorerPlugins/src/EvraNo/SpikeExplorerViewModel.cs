using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CampdenDataHandling;
using CampdenUI;
using ExplorerPlugins.Common;
using ExplorerPlugins.Common.IniFileHandling;
using ExplorerPlugins.Common.OpenFileDlg;
using ExplorerPlugins.Common.Panlab;
using ExplorerPlugins.ValreMex;
using ExplorerPlugins.EvraNo.Export;
using LiEvent;
using Branelor.DataInterface;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using CaldaNor;
using Branelor.VideoControl.Sync;
using AlvaLio.EventExplorerDisplay;
using AlvaLio.ExplorerDisplay;
using AlvaLio.SpikeExplorerDisplay;
using GalteLio.InstrumentManagement;
using GalteLio.Persistence;
using BranelorSDK.Core.Streams;
using BranelorUserControls.MeaLayoutDisplay;
using WpfTools.MVVM;
using Microsoft.Win32;
using SciChart.Core.Extensions;
using DateTimePart = Xceed.Wpf.Toolkit.DateTimePart;

namespace ExplorerPlugins.EvraNo
{
    /// <summary>
    /// View model for Spike Explorer control.
    /// </summary>
    public class SpikeExplorerViewModel : ExplorerWithEventsViewModel
    {
        private string userDefinedInstrumentName;
        public ICommand OpenFileInfo { get; private set; }
        public ICommand CmdFileOpen { get; private set; }
        public ICommand CmdExplore { get; set; }
        public ICommand CmdSyncVideoFilename { get; set; }
        public ICommand CmdShowFileInfo { get; set; }
        public ICommand CmdEventExport { get; set; }

        public SpikeExplorerDisplayViewModel SpikeExplorerDisplayVm => explorerDisplayVm as SpikeExplorerDisplayViewModel;

        private ObservableCollection<ExtendedFileStreamInfo> selectedFileStreamInfos;
        private ExtendedFileStreamInfo selectedFileStreamInfo;

        private ObservableCollection<FileStreamInfo> selectedTriggerEventFileStreamInfos;
        private FileStreamInfo selectedTriggerEventFileStreamInfo;

        private ExplorerIniFile explorerIniFile;

        public ObservableCollection<int> AvailableChannels { get; private set; }
        public ObservableCollection<DataStreamInfo> AvailableTriggerEventStreams { get; set; }

        public ObservableCollection<Tuple<string, int>> AvailableMultiLinearSerialNumbers { get; set; }
        
        private Tuple<string, int> selectedMultiLinearSerialNumber;

        public Tuple<string, int> SelectedMultiLinearSerialNumber
        {
            get { return selectedMultiLinearSerialNumber; }
            set
            {
                // A null selection skips the array switch but still raises the change
                // notification.
                if (value != null)
                {
                    selectedMultiLinearSerialNumber = value;

                    // The index stays -1 if no serial number in the list matches. The last match
                    // wins because the loop does not break, and -1 is still passed on to the
                    // explorer and stored in the settings.
                    int arrayIndex = -1;
                    foreach (var item in ForeachHelper.WithIndex(AvailableMultiLinearSerialNumbers))
                    {
                        if (item.Value.Item1 == selectedMultiLinearSerialNumber.Item1)
                        {
                            arrayIndex = item.Value.Item2;
                        }
                    }

                    dataExplorer.HandleSelectedArrayChanged(false, arrayIndex);
                    settingsFileInfoOfSelectedFile.SelectedArrayIndex = arrayIndex;
                }

                OnChanged(nameof(SelectedMultiLinearSerialNumber));
            }
        }

        private bool allowHeadstageSelection;

        public bool AllowHeadstageSelection
        {
            get => allowHeadstageSelection;
            set
            {
                allowHeadstageSelection = value;
                OnChanged(nameof(AllowHeadstageSelection));
            }
        }

        /// <summary>
        /// Get or set display name of this instrument; this allows showing explorer data with user defined instrument name
        /// </summary>
        public string UserDefinedInstrumentName
        {
            get { return (userDefinedInstrumentName == null) ? "Spike Explorer" : userDefinedInstrumentName; }
            set { userDefinedInstrumentName = value; OnChanged(nameof(UserDefinedInstrumentName)); }
        }

        /// <summary>
        /// Get/set path to data files
        /// </summary>
        public string PathToDataFiles
        {
            get { return dataExplorerSettings.PathToDataFiles; }
            set
            {
                dataExplorerSettings.PathToDataFiles = value;
                OnChanged(nameof(PathToDataFiles));
            }
        }

        /// <summary>
        /// Return path which is cut down in length
        /// </summary>
        public string ShortenedPathToDataFiles => StringTools.ShortenPathname(dataExplorerSettings.PathToDataFiles, 60);

        /// <summary>
        /// Name of the currently loaded data file
        /// </summary>
        private string baseFileName;

        private String abetBaseFileName;
        private String videoBaseFileName;

        public string BaseFileName
        {
            get { return baseFileName; }
            set
            {
                baseFileName = value;
                OnChanged("BaseFileName");
            }
        }

        public string AbetBaseFileName
        {
            get { return abetBaseFileName; }
            set
            {
                abetBaseFileName = value;
                OnChanged(nameof(AbetBaseFileName));
                OnChanged(nameof(AbetBaseFileNameVisibility));
            }
        }

        public string VideoBaseFileName
        {
            get { return videoBaseFileName; }
            set
            {
                videoBaseFileName = value;
                OnChanged(nameof(VideoBaseFileName));
                OnChanged(nameof(VideoBaseFileNameVisibility));
            }
        }

        public Visibility AbetBaseFileNameVisibility => string.IsNullOrEmpty(AbetBaseFileName) ? Visibility.Collapsed : Visibility.Visible;

        public Visibility VideoBaseFileNameVisibility => string.IsNullOrEmpty(VideoBaseFileName) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Flag if automatic analysis is switched on while file browsing or zooming
        /// </summary>
        public bool AutoExploreOn { get; set; }

        public bool UseTimeWindow { get; set; }

        private TimeSpan analysisStartTime;
        public TimeSpan AnalysisStartTime
        {
            get { return analysisStartTime; }
            set
            {
                // The start time is the lower bound for the stop picker. Moving the start always
                // drags MinimalAnalysisStopTime along with it, so the stop picker cannot go below
                // the start.
                analysisStartTime = value;
                MinimalAnalysisStopTime = value;
                OnChanged(nameof(AnalysisStartTime));
            }
        }

        private TimeSpan minimalAnalysisStartTime;

        public TimeSpan MinimalAnalysisStartTime
        {
            get { return minimalAnalysisStartTime; }
            set { minimalAnalysisStartTime = value; OnChanged(nameof(MinimalAnalysisStartTime)); }
        }

        private TimeSpan maximalAnalysisStartTime;

        public TimeSpan MaximalAnalysisStartTime
        {
            get { return maximalAnalysisStartTime; }
            set { maximalAnalysisStartTime = value; OnChanged(nameof(MaximalAnalysisStartTime)); }
        }


        private TimeSpan analysisStopTime;
        public TimeSpan AnalysisStopTime
        {
            get { return analysisStopTime; }
            set
            {
                // This mirrors the start setter: the stop time becomes the upper bound for the
                // start picker.
                analysisStopTime = value;
                MaximalAnalysisStartTime = value;
                OnChanged(nameof(AnalysisStopTime));
            }
        }

        private TimeSpan minimalAnalysisStopTime;

        public TimeSpan MinimalAnalysisStopTime
        {
            get { return minimalAnalysisStopTime; }
            set { minimalAnalysisStopTime = value; OnChanged(nameof(MinimalAnalysisStopTime)); }
        }

        private TimeSpan maximalAnalysisStopTime;

        public TimeSpan MaximalAnalysisStopTime
        {
            get { return maximalAnalysisStopTime; }
            set { maximalAnalysisStopTime = value; OnChanged(nameof(MaximalAnalysisStopTime)); }
        }

        private DateTimePart currentDateTimePartStart;
        private DateTimePart currentDateTimePartStop;

        public DateTimePart CurrentDateTimePartStart
        {
            get { return currentDateTimePartStart; }
            set
            {
                currentDateTimePartStart = value;
                OnChanged(nameof(CurrentDateTimePartStart));
            }
        }

        public DateTimePart CurrentDateTimePartStop
        {
            get { return currentDateTimePartStop; }
            set
            {
                currentDateTimePartStop = value;
                OnChanged(nameof(CurrentDateTimePartStop));
            }
        }

        public bool AllowAnalysisStartStopTimeChanges => IsAnalysisNotRunning && !dataExplorer.ReaderIsNull();

        public bool IsTestMode => dataExplorer.GlobalEnvironment.TestMode;

        /// <summary>
        /// Holds the source that is currently selected in UI
        /// </summary>
        public ExtendedFileStreamInfo SelectedFileStreamInfo
        {
            get { return selectedFileStreamInfo; }
            set
            {
                selectedFileStreamInfo = value;
                OnChanged("SelectedFileStreamInfo");

                if (selectedFileStreamInfo != null)
                {
                    ((SpikeExplorer)this.dataExplorer).DisplaySelectedStreamData(false, selectedFileStreamInfo.StreamID, selectedFileStreamInfo.SecondStreamID, SelectedTriggerEventFileStreamInfo?.StreamID);
                }
            }
        }

        public ObservableCollection<ExtendedFileStreamInfo> SelectedFileStreamInfos
        {
            get { return selectedFileStreamInfos; }
            set
            {
                selectedFileStreamInfos = value;
                OnChanged("SelectedFileStreamInfos");
                OnChanged(nameof(FileStreamInfoVisibility));
            }
        }

        public Visibility FileStreamInfoVisibility => (selectedFileStreamInfos?.Any() == true) ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// This constructor creates no commands, explorer or ini file. Commands and file opening
        /// therefore depend on the other constructor.
        /// </summary>
        public SpikeExplorerViewModel()
            : base()
        {
            this.allowHeadstageSelection = true;

            explorerDisplayVm = new SpikeExplorerDisplayViewModel(new SpikeExplorerDisplaySettings());

            MeaLayoutDisplayCtrlViewModel = new MeaLayoutDisplayCtrlViewModel();

            explorerEventsViewModel = new EventsExplorerCtrlViewModel();

            dlgExportSettings = new ExportSettings();
        }

        /// <summary>
        /// Constructor; basic initialization
        /// </summary>
        public SpikeExplorerViewModel(SpikeExplorer spikeExplorer, OfflineExplorerOptions options, string recorderDataFilePath)
            : base()
        {
            this.dataExplorer = spikeExplorer;
            this.dataExplorerSettings = spikeExplorer.SpikeExplorerSettings;

            OpenFileInfo = new ActionCommand(ShowFileProperties, CanShowFileProperties);
            CmdFileOpen = new ActionCommand(FileOpen, CanFileOpen);
            CmdExplore = new ActionCommand(CmdExploreDo, CmdExploreCanDo);
            CmdSyncVideoFilename = new ActionCommand(CmdSyncVideoFilenameDo, CmdSyncVideoFilenameCanDo);
            CmdEventExport = new ActionCommand(CmdEventExportDo, CmdEventExportCanDo);

            AvailableChannels = new ObservableCollection<int>();
            AvailableTriggerEventStreams = new ObservableCollection<DataStreamInfo>();
            AvailableMultiLinearSerialNumbers = new ObservableCollection<Tuple<string, int>>();

            InitializeSpikeExplorerDisplay(((SpikeExplorerSettings)this.dataExplorerSettings).SpikeExplorerDisplaySettings);


            MeaLayoutDisplayCtrlViewModel = new MeaLayoutDisplayCtrlViewModel();
            MeaLayoutDisplayCtrlViewModel.EvtSelectedArrayChanged += MeaLayoutDisplayCtrl_OnSelectedArrayChanged;
            MeaLayoutDisplayCtrlViewModel.EvtPanelButtonClicked += MeaLayoutDisplayCtrl_OnPanelButtonClicked;

            dlgExportSettings = new ExportSettings();

            this.selectedFileStreamInfos = new ObservableCollection<ExtendedFileStreamInfo>();
            // This placeholder is assigned to the field, not the property, so no stream display is
            // triggered before a file is open.
            this.selectedFileStreamInfo = new ExtendedFileStreamInfo();

            this.isPanlabEnabled = options.IsPanlabEnabled;

            // add path to recorder data files
            explorerDisplayVm.DefaultExportDataDirectory = recorderDataFilePath;
            OpenWithFileDialog = dataExplorerSettings.OpenFileWithFileDialog;
        }

        /// <summary>
        /// Needed for adapting to new offline explorer mode
        /// </summary>
        /// <param name="dataPaths"></param>
        public void SetDataPath(OfflineEplorerDataPaths dataPaths)
        {
            explorerDisplayVm.DefaultExportDataDirectory = dataPaths.RecorderDataPath;
        }

        /// <summary>
        /// Repository of export settings.  This needs to be persisted between invocations of the export dialog.
        /// </summary>
        private readonly ExportSettings dlgExportSettings;

        #region Event handlers

        /// <summary>
        /// SyncVideoFilename command
        /// </summary>
        private void CmdSyncVideoFilenameDo(object args)
        {
            // send VideoSyncMessage to SC
            dataExplorer.SendSyncVideoFilename();
        }

        private bool CmdSyncVideoFilenameCanDo(object args)
        {
            return true;
        }

        /// <summary>
        /// EventExport command
        /// </summary>
        private void CmdEventExportDo(object args)
        {
            // The export settings object is shared across dialog instances, so choices made in one
            // dialog carry over to the next.
            var viewModel = new DlgExportViewModel(this.dlgExportSettings, this.PathToDataFiles);

            viewModel.EvtExport += OnExport;
            var dlg = new DlgExport { DataContext = viewModel };
            dlg.ProgressSpinnerCtrl.DataContext = viewModel;
            dlg.ShowDialog();
            // The handler is detached once the modal dialog closes, so the view model created for
            // each dialog does not stay subscribed.
            viewModel.EvtExport -= OnExport;
        }

        /// <summary>
        /// Export requested in the export dialog
        /// </summary>
        private async void OnExport(object sender, DlgExportViewModel.ExportEventArgs e)
        {
            var dlgVm = sender as DlgExportViewModel;
            // Open progress spinner dialog
            dlgVm?.ShowMessageExporting();
            // Execute the following in the background so that UI update in Spinner is possible
            await Task.Run(() => ((SpikeExplorer)this.dataExplorer).ExportAsync(e.FileName, e.ExportSettings));
            // Close progress spinner dialog
            dlgVm?.HideMessageExporting();
        }

        private bool CmdEventExportCanDo(object args)
        {
            return true;
        }


        /// <summary>
        /// Explore command
        /// </summary>
        private void CmdExploreDo(object args)
        {
            // The second argument is the end of the window, not its length.
            dataExplorer.Explore(SpikeExplorerDisplayVm.TimeOffsetInSec, SpikeExplorerDisplayVm.TimeIntervalInSec + SpikeExplorerDisplayVm.TimeOffsetInSec);
        }

        private bool CmdExploreCanDo(object args)
        {
            return true;
        }

        private bool CanFileOpen(object arg)
        {
            return true;
        }

        private (bool success, string filename) ExecuteFileOpenDialog()
        {
            string tmpFilename = string.Empty;
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = ".msrs",
                Filter = "Multichannel Suite Data Files (.msrs)|*.msrs|All files (*.*)|*.*",
                InitialDirectory = dataExplorerSettings.PathToDataFiles,
                CheckFileExists = true
            };

            if (openFileDialog.ShowDialog() == true)
            {
                tmpFilename = openFileDialog.FileName;
            }

            // The file name stays empty when the dialog is cancelled, and that empty name is what
            // signals failure to the caller.
            if (tmpFilename == string.Empty)
            {
                return (false, tmpFilename);
            }

            return (true, tmpFilename);
        }

        private bool CanShowFileProperties(object arg)
        {
            return true;
        }

        private void ShowFileProperties(object args)
        {
            try
            {
                if (settingsFileInfoOfSelectedFile != null)
                {
                    var fileInfoWindow = new FileInfoWindowUI(Path.Combine(settingsFileInfoOfSelectedFile.PathToDataFiles, this.BaseFileName));
                    // The window can decide while it is being built that it has nothing to show.
                    // In that case it is closed instead of shown.
                    if (fileInfoWindow.ShouldClose)
                    {
                        fileInfoWindow.Close();
                    }
                    else
                    {
                        fileInfoWindow.Show();
                    }
                }
                else
                {
                    MessageBox.Show("Please open a file first");
                }
            }
            catch (Exception fileInformationException)
            {
                MessageBox.Show("Error. " + fileInformationException.Message);
            }
        }

        private void FileOpen(object args)
        {
            if (this.OpenWithFileDialog)
            {
                var (success, filename) = ExecuteFileOpenDialog();
                if (success)
                {
                    string fileName = filename;
                    // The chosen folder becomes the default for the next open dialog.
                    this.dataExplorerSettings.PathToDataFiles = Path.GetDirectoryName(fileName);

                    if (SettingsFileInfo.GetSettingsFileInfoForFileList(fileName, this.dataExplorerSettings.PathToConfigFiles, out var newSettingsFileInfo, true).IsOK())
                    {
                        var newStreamInfos = CreateFileStreamInfos(newSettingsFileInfo.StreamIDs);
                        var newTriggerStreamInfos = ExplorerViewModelBase.GetFileStreamInfosForDataSources(newSettingsFileInfo.StreamIDs);
                        // A file is accepted only if it has at least one spike cutout or timestamp stream.
                        if (newStreamInfos.Count == 0)
                        {
                            MessageBox.Show("Could not open file " + fileName + ". No compatible stream found");
                            return;
                        }
                        OpenDataFile(newSettingsFileInfo, newStreamInfos, newTriggerStreamInfos, false, false, false);
                    }
                }
            }
            else
            {
                // Show open dialog box
                DlgOpenFile dlg = ShowOpenFileDialog();
                var vmDlgOpen = (SpikeExplorerDlgOpenFileViewModel)dlg.DataContext;

                bool? result = dlg.ShowDialog();

                if (result == true && vmDlgOpen.SelectedFileInfo != null)
                {
                    var selectedStreamInfos = new ObservableCollection<ExtendedFileStreamInfo>();
                    foreach (ExtendedFileStreamInfo streamInfo in vmDlgOpen.SelectedFileStreamInfos)
                    {
                        selectedStreamInfos.Add(streamInfo);
                    }

                    // Open the data file
                    OpenDataFile(vmDlgOpen.SelectedFileInfo.SettingsFileInfo, selectedStreamInfos, vmDlgOpen.SelectedTriggerEventFileStreamInfos, vmDlgOpen.ForceOpenAbetFileDialog, vmDlgOpen.ForceOpenAnnotationFileDialog, vmDlgOpen.ForceOpenPanlabSmartEventsFileDialog);

                    SaveFileOpenWindowSize(dlg);
                }
            }
        }

        /// <summary>
        /// Store the size of the file open window in the ini file
        /// </summary>
        private void SaveFileOpenWindowSize(DlgOpenFile dlg)
        {
            // The dialog size is stored in the ini file only after a successful open. A cancelled
            // dialog leaves the saved size unchanged.
            this.explorerIniFile.FileOpenWindowWidth = (int)dlg.Width;
            this.explorerIniFile.FileOpenWindowHeight = (int)dlg.Height;

            try
            {
                this.explorerIniFile.SaveGuiToIni();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not write ini file:" + ex.Message);
            }
        }

        private void OpenDataFile(SettingsFileInfo settingsFileInfo,
            IList<ExtendedFileStreamInfo> selectedFileStreamInfos,
            IList<FileStreamInfo> selectedTriggerEventFileStreamInfos,
            bool forceOpenAbetDialog,
            bool forceOpenAnnotationDialog,
            bool forceOpenPanlabDialog)
        {
            {
                // The selections must be assigned before OpenFile, because it reads the stream IDs
                // back from the selected properties.
                SelectedFileStreamInfos = new ObservableCollection<ExtendedFileStreamInfo>(selectedFileStreamInfos);
                SelectedTriggerEventFileStreamInfos = new ObservableCollection<FileStreamInfo>(selectedTriggerEventFileStreamInfos);
                // This throws if the list is empty. FileOpen rejects an empty stream list before
                // calling, but the dialog path passes its list through unchecked. The fields are
                // set directly so the setters do not display the streams of the file still open
                // (or of none) before OpenFile below has run; only the notifications are raised.
                selectedFileStreamInfo = selectedFileStreamInfos[0];
                OnChanged("SelectedFileStreamInfo");
                // With no trigger-event streams the selection is null, and OpenFile receives a
                // null trigger stream ID.
                selectedTriggerEventFileStreamInfo = selectedTriggerEventFileStreamInfos.Any() ? selectedTriggerEventFileStreamInfos[0] : null;
                OnChanged("SelectedTriggerEventFileStreamInfo");
                settingsFileInfoOfSelectedFile = settingsFileInfo;
            }

            // Remark: Error display is done in this method, so no need to display error from result
            OpenFile(settingsFileInfoOfSelectedFile,
                               SelectedFileStreamInfo.StreamID,
                               SelectedFileStreamInfo.SecondStreamID,
                               SelectedTriggerEventFileStreamInfo?.StreamID,
                               forceOpenAbetDialog,
                               forceOpenAnnotationDialog,
                               forceOpenPanlabDialog);
        }

        public ObservableCollection<FileStreamInfo> SelectedTriggerEventFileStreamInfos
        {
            get { return this.selectedTriggerEventFileStreamInfos; }
            set
            {
                this.selectedTriggerEventFileStreamInfos = value;
                OnChanged("SelectedTriggerEventFileStreamInfos");
                OnChanged(nameof(EventFileStreamInfoVisibility));
            }
        }

        public FileStreamInfo SelectedTriggerEventFileStreamInfo
        {
            get { return this.selectedTriggerEventFileStreamInfo; }
            set
            {
                this.selectedTriggerEventFileStreamInfo = value;
                OnChanged("SelectedTriggerEventFileStreamInfo");

                if (selectedTriggerEventFileStreamInfo != null)
                {
                    ((SpikeExplorer)this.dataExplorer).SetSelectedTriggerEventStream(SelectedTriggerEventFileStreamInfo.StreamID);
                }
            }
        }

        public Visibility EventFileStreamInfoVisibility => (selectedTriggerEventFileStreamInfos?.Any() == true) ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Create the file open window to select the desired data file to open for analysis
        /// </summary>
        private DlgOpenFile ShowOpenFileDialog()
        {
            var dlg = new DlgOpenFile();

            var vmDlgOpen = new SpikeExplorerDlgOpenFileViewModel(this.dataExplorerSettings.PathToDataFiles, dataExplorerSettings.PathToConfigFiles, dlg, dataExplorer.GlobalEnvironment.ThirdPartyVendor.IsCampden(), isPanlabEnabled) {ForceOpenPanlabSmartEventsFileDialog = isPanlabEnabled};

            var oldCursor = Mouse.OverrideCursor;

            try
            {
                // Loading the file list can take a while, so the wait cursor is shown during it.
                // The previous cursor is restored in finally even if loading throws.
                Mouse.OverrideCursor = Cursors.Wait;

                var failedFiles = vmDlgOpen.LoadDataFiles();
                if (failedFiles.Count > 0)
                {
                    string message = "The following file(s) could not be loaded:\n";
                    foreach (var failedFile in failedFiles)
                    {
                        message += failedFile;
                        message += "\n";
                    }
                    MessageBox.Show(message);
                }
            }
            finally
            {
                Mouse.OverrideCursor = oldCursor;
            }

            dlg.DataContext = vmDlgOpen;

            // Window size from ini settings
            if (this.explorerIniFile.FileOpenWindowWidth > 400)
            {
                dlg.Width = this.explorerIniFile.FileOpenWindowWidth;
            }
            if (this.explorerIniFile.FileOpenWindowHeight > 200)
            {
                dlg.Height = this.explorerIniFile.FileOpenWindowHeight;
            }

            return dlg;
        }
       
        /// <summary>
        /// Open the selected data file
        /// </summary>
        /// <param name="settingsFileInfo">Describes the opened data file.</param>
        /// <param name="streamID">Id of one stream that is collected from the opened data file to be analysed and displayed</param>
        /// <param name="triggerEventStreamID">If set, it provides the trigger event info that is used to align the displayed data by the corresponding events.</param>
        /// <param name="forceAbetDialog">If true, even if abet file is set, shows Abet file dialog</param>
        private void OpenFile(SettingsFileInfo settingsFileInfo,
            StreamID streamID,
            StreamID secondStreamId,
            StreamID triggerEventStreamID,
            bool forceAbetDialog,
            bool forceAnnotationDialog,
            bool forcePanlabDialog)
        {
            string dataFileName = Path.Combine(settingsFileInfo.PathToDataFiles, settingsFileInfo.FileName);
            string annotationFilename = CheckForAbetFile(forceAnnotationDialog, dataFileName);

            string abetFilename = string.Empty;
            var videoFilenames = new List<string>();
            CampdenSessionIdentifier campdenSessionIdentifier = null;
            var panlabSmartEventFilenames = new PanlabSmartEventFiles();

            // Campden devices take their Abet and video files from the Campden session handling.
            // They never use the Panlab marker files handled in the next branch.
            bool skipReadAbetAnnotationDialog = settingsFileInfo.DeviceID.IsCampdenDevice();

            if (skipReadAbetAnnotationDialog)
            {
                string campdenVideoFilename = string.Empty;
                HandleCampdenFileReading(settingsFileInfo, forceAbetDialog, ref campdenSessionIdentifier, dataFileName, ref abetFilename, ref campdenVideoFilename);
                videoFilenames.Add(campdenVideoFilename);
            }
            else if (settingsFileInfo.DeviceID.IsW2100Device() || settingsFileInfo.DeviceID.IsMe2100Device())
            {
                // We open Panlab SmartMarker files for W2100 and ME2100

                // open video annotation file
                videoFilenames = GetVideoFilenames(settingsFileInfo);

                // Panlab SmartMarker files
                currentSmartEventFileName = dataFileName + ".msrp";

                ResultTuple result;
                // The marker file is read only when the Panlab dialog is requested. Otherwise the
                // result is a failure, so an empty per-serial-number set is built instead of using
                // an existing .msrp file.
                if (forcePanlabDialog)
                {
                    if (File.Exists(currentSmartEventFileName))
                    {
                        result = PanlabSmartFileHandling.Read(currentSmartEventFileName, settingsFileInfo.FileGuid, panlabSmartEventFilenames);

                        if (!result.IsOK())
                        {
                            MessageBox.Show("Error reading Panlab SMART event file " + currentSmartEventFileName + ": " + result.Message);
                        }
                    }
                    else
                    {
                        result = ResultTuple.CreateFailTuple("File " + currentSmartEventFileName + " does not exist");
                    }
                }
                else
                {
                    result = ResultTuple.CreateFailTuple("Panlab file " + currentSmartEventFileName + " not opened");
                }

                // If no existing Panlab SmartMarker event file then create an empty one
                if (!result.IsOK())
                {
                    panlabSmartEventFilenames.SmartEventFiles = new Dictionary<string, PanlabSmartEventFile>();

                    // A multi-instance ME2100 recording gets a single marker entry for its
                    // selected serial number. Any other layout gets one entry per distinct serial
                    // number, and the ContainsKey check skips repeats.
                    if (settingsFileInfo.DeviceID.IsScuMultiInstance())
                    {
                        panlabSmartEventFilenames.SmartEventFiles.Add(settingsFileInfo.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber, new PanlabSmartEventFile());
                    }
                    else
                    {
                        foreach (var serialNumber in settingsFileInfo.MeaLayout.GetSerialNumbers())
                        {
                            if (!panlabSmartEventFilenames.SmartEventFiles.ContainsKey(serialNumber))
                            {
                                panlabSmartEventFilenames.SmartEventFiles.Add(serialNumber, new PanlabSmartEventFile());
                            }
                        }
                    }
                }

                if (forcePanlabDialog)
                {
                    panlabSmartEventFilenames.VideoFilePath = dataExplorerSettings.PathToPanlabVideoFiles;
                    panlabSmartEventFilenames.EventDataFilePath = dataExplorerSettings.PathToPanlabSmartEventFiles;
                    panlabSmartEventFilenames.DataFileGuid = settingsFileInfo.FileGuid;

                    // The marker file is written back only if the user's selection succeeds. Only
                    // then is the video list replaced by the videos chosen there.
                    if (ExplorerWithEventsViewModel.HandlePanlabSmartEventFileSelection(panlabSmartEventFilenames).IsOK())
                    {
                        PanlabSmartFileHandling.Write(currentSmartEventFileName, panlabSmartEventFilenames);
                        videoFilenames = panlabSmartEventFilenames.GetValidVideoFilenames();
                    }
                }
            }
            else
            {
                // Abet and video annotation are discarded
                AbetBaseFileName = string.Empty;
                VideoBaseFileName = string.Empty;
            }

            // Select array according to device type
            var arrayIndex = settingsFileInfo.SelectedArrayIndex;

            // In non-multi-instance SCU recordings, the stored array index is replaced by the
            // first headstage with a valid ME2100 serial number. If none is found, the stored
            // index is kept.
            if (settingsFileInfo.DeviceID.IsScuDevice() && (settingsFileInfo.DeviceID.Me2100Settings == null || !settingsFileInfo.DeviceID.Me2100Settings.IsMe2100MultiInstanceMode))
            {
                // detect if there is a headstage configured, take the first one and use its
                // serial number to determine the multiwell index
                var multilinear = settingsFileInfo.MultiLinearLayoutInfo;
                if (multilinear != null)
                {
                    // Display only the selected Me2100 headstage
                    foreach (var i in ForeachHelper.WithIndex(multilinear.MultiLinear))
                    {
                        if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(i.Value.Key))
                        {
                            arrayIndex = i.Index;
                            break;
                        }
                    }
                }
                else
                {
                    if (settingsFileInfo.MeaLayout.MultiWellInfo.MultiwellArrayInfo != null)
                    {
                        foreach (var item in settingsFileInfo.MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos)
                        {
                            if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(item.ArrayName))
                            {
                                arrayIndex = item.ArrayIndex;
                                break;
                            }
                        }
                    }
                }
            }

            // The wait cursor is restored in finally, so it is undone even if the explorer throws.
            var oldCursor = Mouse.OverrideCursor;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                var result = ((SpikeExplorer)this.dataExplorer).OpenFile(
                    dataFileName,
                    campdenSessionIdentifier,
                    abetFilename,
                    annotationFilename,
                    videoFilenames,
                    streamID,
                    secondStreamId,
                    triggerEventStreamID,
                    settingsFileInfo.MultiwellType > 0 ? arrayIndex : 0,
                    settingsFileInfo.DeviceID.IsCampdenDevice(),
                    panlabSmartEventFilenames,
                    settingsFileInfo.AllInOneFile);

                // The base file name is set even when loading fails, so the displayed name can
                // refer to a file that did not load.
                this.BaseFileName = settingsFileInfo.FileName;

                // If the chosen stream is not valid (like an empty event stream), display an error message
                if (!result.Item1.IsOK())
                {
                    MessageBox.Show("Could not load data file: " + dataFileName + "\n" + result.Item1.Message);
                    return;
                }
                
                // If one string is defined and the other string is not defined then this is and unvalid input.
                if (result.Item2 != null && !result.Item2.IsOK())
                {
                    MessageBox.Show(result.Item2.Message);
                }
            }
            finally
            {
                Mouse.OverrideCursor = oldCursor;
            }
        }

        private List<string> GetVideoFilenames(SettingsFileInfo settingsFileInfo)
        {
            var videoSyncPath = settingsFileInfo.PathToDataFiles;
            var videoSyncFilenames = new List<string>();

            // read the expected file name and get all referenced video files from that file
            var videoSyncFilename = Path.Combine(videoSyncPath, settingsFileInfo.BaseFileName + ".msrv");

            // A missing file, an unreadable file or a GUID mismatch all give an empty list, with
            // no message. Listed videos that do not exist on disk are skipped quietly.
            if (ReadInVideoSyncFile(videoSyncFilename, settingsFileInfo.FileGuid, out var videoFileNames).IsOK())
            {
                if (videoFileNames != null)
                {
                    if (videoFileNames.Count > 0)
                    {
                        foreach (var videoFileName in videoFileNames)
                        {
                            var path = Path.Combine(videoSyncPath, videoFileName);

                            if (File.Exists(path))
                            {
                                videoSyncFilenames.Add(path);
                            }
                        }
                    }
                }
            }

            return videoSyncFilenames;
        }

        private ResultTuple ReadInVideoSyncFile(string filename, Guid guid, out List<string> videoFileNames)
        {
            videoFileNames = new List<string>();

            if (!File.Exists(filename))
            {
                return ResultTuple.CreateFailTuple($"File {filename} not found!");
            }

            var result = VideoSyncFileHandling.Read(filename, out var videoSyncFile);

            // The file is rejected if its header or GUID is missing, as well as on a read failure.
            // This avoids dereferencing the header below.
            if (!result.IsOK() || videoSyncFile?.Header?.FileGuid == null)
            {
                return ResultTuple.CreateFailTuple($"Error reading file: {result.Message}");
            }

            Guid fileGuid = videoSyncFile.Header.FileGuid;

            // The video sync file must belong to this recording. A sync file copied in from
            // another recording has a different GUID and is ignored.
            if (!fileGuid.Equals(guid))
            {
                return ResultTuple.CreateFailTuple("Guid does not match expected recording Guid!");
            }

            videoFileNames = videoSyncFile.VideoFileNames;
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Check if the file name corresponds to an "Abet" file
        /// </summary>
        /// <param name="forceOpenFileDialog">if true, popup file dialog to open file</param>
        /// <param name="dataFilePathName">path and name of the selected data file that is currently opened</param>
        private string CheckForAbetFile(bool forceOpenFileDialog, string dataFilePathName)
        {
            // When the dialog is forced, whatever the user picks is used as the annotation file,
            // or an empty string if they cancel. The automatic .msra lookup is then skipped.
            if (forceOpenFileDialog)
            {
                var openFileDialog = new OpenFileDialog();
                return CoreSaveFileDialog(openFileDialog, dataFilePathName);
            }

            var abetFilenameCandidate = dataFilePathName + ".msra";
            if (File.Exists(abetFilenameCandidate))
            {
                return abetFilenameCandidate;
            }

            return string.Empty;
        }

        /// <summary>
        /// Check and allow for saving an Annotation File
        /// </summary>
        public string SaveAnnotationFile(string filePathWithoutExtension)
        {
            return CoreSaveFileDialog(new SaveFileDialog(), filePathWithoutExtension);
        }

        private string CoreSaveFileDialog(FileDialog dlg, string filePathWithoutExtension)
        {
            const string abetExtension = ".msra";
            const string videoAnnotationDescription = "Video Annotation Files";

            dlg.DefaultExt = abetExtension;
            dlg.Filter = $"{videoAnnotationDescription} (*{abetExtension})|*{abetExtension}";

            dlg.Filter += $"|All files (*.*)|*.*";

            // The caller passes a full data file path. Only its directory is used, as the dialog's
            // starting folder.
            var directoryName = Path.GetDirectoryName(filePathWithoutExtension);

            if (directoryName != null)
            {
                dlg.InitialDirectory = directoryName;
            }

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                return dlg.FileName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Handling of reading in Campden Files
        /// </summary>
        /// <param name="settingsFileInfo">Describes the opened data file</param>
        /// <param name="forceOpenAbetDialog">If true, the Campden file selection is shown</param>
        /// <param name="campdenSessionIdentifier">Session identifier of the Campden files</param>
        /// <param name="dataFileName">path and name of the data file</param>
        /// <param name="abetFilename">selected Abet file</param>
        /// <param name="videoFilename">selected video file</param>
        private void HandleCampdenFileReading(SettingsFileInfo settingsFileInfo, bool forceOpenAbetDialog, ref CampdenSessionIdentifier campdenSessionIdentifier, string dataFileName, ref string abetFilename, ref string videoFilename)
        {
            var fileGuidForSession = settingsFileInfo.FileGuid;
            var pathToDataFiles = settingsFileInfo.PathToDataFiles;
            var abetFileDefaultDirectory = this.dataExplorerSettings.PathToCampdenAbetFiles;
            var videoFileDefaultDirectory = this.dataExplorerSettings.PathToCampdenVideoFiles;

            bool showAbetFileDialog = false;
            bool showVideoFileDialog = false;

            // We just verify that these files exist
            AbetFileHandling.CheckIfAbetFileIsFound(fileGuidForSession, pathToDataFiles, abetFileDefaultDirectory, videoFileDefaultDirectory, ref campdenSessionIdentifier, ref abetFilename, ref videoFilename, ref showAbetFileDialog, ref showVideoFileDialog);

            // we show the files if video and abet file are missing or
            //      if the user pressed the reselect button (forceOpenAnnotationFileDialog, forceOpenAbetFileDialog) or
            //      the user checks the select file checkbox (left of the sessions in the abet file dialog)
            if (showAbetFileDialog || showVideoFileDialog || forceOpenAbetDialog)
            {
                // Read Campden files for marking trigger events
                bool okCampdenFilesRetrieved = CampdenFileSelector.SelectCampdenFiles(dataFileName, settingsFileInfo.FileName, this.dataExplorerSettings.PathToCampdenAbetFiles, this.dataExplorerSettings.PathToCampdenVideoFiles, showAbetFileDialog, showVideoFileDialog, forceOpenAbetDialog, out var campdenFilesTuple).IsOK();

                // If the user cancels the Campden selection, the names found by the automatic
                // check are still shown. The session identifier and the Abet file are left
                // unchanged.
                if (!okCampdenFilesRetrieved)
                {
                    AbetBaseFileName = abetFilename != string.Empty ? Path.GetFileName(abetFilename) : string.Empty;
                    VideoBaseFileName = videoFilename != string.Empty ? Path.GetFileName(videoFilename) : string.Empty;
                    return;
                }

                if (showAbetFileDialog || forceOpenAbetDialog)
                {
                    abetFilename = campdenFilesTuple.Item1;
                }

                if (showVideoFileDialog || forceOpenAbetDialog)
                {
                    videoFilename = campdenFilesTuple.Item2;
                }
            }

            AbetBaseFileName = abetFilename != string.Empty ? Path.GetFileName(abetFilename) : string.Empty;
            VideoBaseFileName = videoFilename != string.Empty ? Path.GetFileName(videoFilename) : string.Empty;

            //campden files selected unluckily using Dialog
            if (string.IsNullOrEmpty(abetFilename) && !string.IsNullOrEmpty(videoFilename))
            {
                var videoFileDirectory = Path.GetDirectoryName(videoFilename);
                var newFilenameWithoutExtension = Path.GetFileNameWithoutExtension(settingsFileInfo.FileName);

                if (newFilenameWithoutExtension != null)
                {
                    var newVideoFilename =
                        Path.Combine(videoFileDirectory ??
                                     this.dataExplorerSettings.PathToCampdenVideoFiles,
                            newFilenameWithoutExtension);
                    var videoExtension = Path.GetExtension(videoFilename);
                    newVideoFilename += videoExtension;

                    System.Diagnostics.Trace.TraceInformation("renaming vidoe file from {0} to {1}", videoFilename, newVideoFilename);
                    if (videoFilename != newVideoFilename)
                    {
                        // Try to rename the selected video file so that it matches the base name of the selected data file
                        try
                        {
                            File.Move(videoFilename, newVideoFilename);
                            videoFilename = newVideoFilename;
                        }
                        catch (Exception e2)
                        {
                            System.Diagnostics.Trace.TraceInformation("Could not rename video file: " + e2.Message);
                        }
                    }
                }
            }


            // Campden session identifier is the owner of the campden abet file and video file inside the explorer view model
            // this is used to keep track of all video annotation files related to the active recording and session 
            // the Guid of the settingsFileInfo  is used as Guid for the CampdenSessionIdentifier

            if (campdenSessionIdentifier == null)
            {
                if (!string.IsNullOrEmpty(abetFilename))
                {
                    campdenSessionIdentifier = new CampdenSessionIdentifier(settingsFileInfo.FileGuid, true, abetFilename, videoFilename);
                    var eventsFileData = Events.FromFile(campdenSessionIdentifier.AbetFilename);
                    eventsFileData.SessionIdentifier = campdenSessionIdentifier.GetSessionIdentifierString();
                    eventsFileData.SaveFile(campdenSessionIdentifier.AbetFilename);
                    return;
                }
            }
            else
            {
                // Reset last campden session identifier cleverly and adapt campden identifier.
                if (!string.IsNullOrEmpty(campdenSessionIdentifier.AbetFilename))
                {
                    var eventsFileData = Events.FromFile(campdenSessionIdentifier.AbetFilename);
                    eventsFileData.SessionIdentifier = new CampdenSessionIdentifier(string.Empty).GetSessionIdentifierString();
                    eventsFileData.SaveFile(campdenSessionIdentifier.AbetFilename);
                }

                if (string.IsNullOrEmpty(abetFilename))
                {
                    campdenSessionIdentifier = null;
                }
                else
                {
                    //adapt the session identifier
                    campdenSessionIdentifier.AbetFilename = abetFilename;
                    campdenSessionIdentifier.Guid = settingsFileInfo.FileGuid;
                }
            }

            // Adapt video filename in session identifier
            if (campdenSessionIdentifier != null)
            {
                // An empty video name gives empty path fields instead of calling the Path methods
                // on an empty string.
                campdenSessionIdentifier.PathToVideoFiles = videoFilename.IsEmpty() ? string.Empty : Path.GetDirectoryName(videoFilename);
                campdenSessionIdentifier.VideoFilename = videoFilename.IsEmpty() ? string.Empty : Path.GetFileName(videoFilename);

                // Write the session identifier in the campden abet file
                var eventsFileData = Events.FromFile(campdenSessionIdentifier.AbetFilename);
                eventsFileData.SessionIdentifier = campdenSessionIdentifier.GetSessionIdentifierString();
                eventsFileData.SaveFile(campdenSessionIdentifier.AbetFilename);
            }
        }

        /// <summary>
        /// Event handler for selection of another array in MEA layout
        /// </summary>
        /// <param name="selectedArrayIndex"></param>
        private void MeaLayoutDisplayCtrl_OnSelectedArrayChanged(int selectedArrayIndex)
        {
            this.dataExplorer.HandleSelectedArrayChanged(false, selectedArrayIndex);
        }

        /// <summary>
        /// Event handler for clicking the panel button in MEA layout
        /// </summary>
        /// <param name="panelIndex"></param>
        /// <param name="isMultiChannel"></param>
        private void MeaLayoutDisplayCtrl_OnPanelButtonClicked(int panelIndex, bool isMultiChannel)
        {
            this.dataExplorer.HandlePanelButtonClicked(panelIndex, isMultiChannel);
        }

        #endregion

        /// <summary>
        /// create spike explorer display UI
        /// </summary>
        private void InitializeSpikeExplorerDisplay(SpikeExplorerDisplaySettings displaySettings)
        {
            explorerDisplayVm = new SpikeExplorerDisplayViewModel(displaySettings);
            // The explore interval is sent as offset and length in seconds; for example, offset 10
            // and interval 5 explore 10 to 15.
            dataExplorer.SetExploreInterval(SpikeExplorerDisplayVm.TimeOffsetInSec, SpikeExplorerDisplayVm.TimeIntervalInSec);

            SpikeExplorerDisplayVm.EvtNewXAxisPosition += SpikeExplorerDisplayUI_OnNewXAxisPosition;

            // The ini file is created here only. FileOpen reads window sizes from it, so it only
            // works on instances built with the full constructor.
            explorerIniFile = new ExplorerIniFile(dataExplorerSettings.PathToUserConfig);
        }

        /// <summary>
        /// event handler (x-axis pos changed by user)
        /// </summary>
        private void SpikeExplorerDisplayUI_OnNewXAxisPosition(AxisPositionEventArgs e)
        {
            ((SpikeExplorer)this.dataExplorer).SetNewXAxisPosition(e.LeftPos, e.RightPos);
        }

        /// <summary>
        /// set the electrode array layout
        /// </summary>
        /// <param name="meaLayout"></param>
        /// <param name="arrayIndex"></param>
        /// <param name="preIntervalInMicroSec"></param>
        /// <param name="postIntervalInMicroSec"></param>
        public void SetLayout(DisplayElectrodeArrayLayout meaLayout, int arrayIndex, long preIntervalInMicroSec, long postIntervalInMicroSec)
        {
            SpikeExplorerDisplayVm.SetLayout(meaLayout, arrayIndex, preIntervalInMicroSec, postIntervalInMicroSec);
        }

        public void SetView(SpikeExplorerUI view)
        {
            this.explorerEventsViewModel = new EventsExplorerCtrlViewModel(view.EventsExplorer);
        }

        public void InitMultiLinearSerialNumbers(List<Tuple<string, int>> multiLinearSerialNumbers, Tuple<string, int> selectedSerialNumber)
        {
            AvailableMultiLinearSerialNumbers.Clear();

            foreach (var item in multiLinearSerialNumbers)
            {
                AvailableMultiLinearSerialNumbers.Add(item);
            }

            // The backing field is written directly, so the setter's array switch and settings
            // write are not triggered during initialisation. Only the notification is raised.
            this.selectedMultiLinearSerialNumber = selectedSerialNumber;
            OnChanged(nameof(SelectedMultiLinearSerialNumber));
        }

        public void SetPanlabActive(bool panlabActive)
        {
            isPanlabActive = panlabActive;
            // IsPanlabEnabled depends on isPanlabActive, so its change is raised.
            OnChanged(nameof(IsPanlabEnabled));
        }

        /// <summary>
        /// set analysis start/stop time
        /// </summary>
        /// <param name="startTimeInMicroSeconds"></param>
        /// <param name="durationInMicroSeconds"></param>
        public void SetDuration(long startTimeInMicroSeconds, long durationInMicroSeconds)
        {
            // Inputs are microseconds but TimeSpan counts 100 ns ticks, so each value is scaled by
            // 1000 / 100 = 10. For example, 2,500,000 µs becomes 25,000,000 ticks, which is 2.5 s.
            // The multiply runs first, so the long overflows once an input exceeds about 9.2e14
            // µs.
            MinimalAnalysisStartTime = new TimeSpan(startTimeInMicroSeconds * 1000 / 100);
            MaximalAnalysisStartTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);

            // Setting AnalysisStartTime also sets MinimalAnalysisStopTime through its setter, so
            // the next line assigns the same value a second time.
            AnalysisStartTime = new TimeSpan(startTimeInMicroSeconds * 1000 / 100);
            MinimalAnalysisStopTime = new TimeSpan(startTimeInMicroSeconds * 1000 / 100);

            // This converts the current stop time back to microseconds (TotalMilliseconds * 1000)
            // to compare it with the new duration. Both branches end with the stop time and its
            // maximum equal to the duration. They differ only in the order the two properties are
            // set, which changes the order of change notifications seen by bound time pickers.
            if (AnalysisStopTime.TotalMilliseconds * 1000 > durationInMicroSeconds)
            {
                AnalysisStopTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);
                MaximalAnalysisStopTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);
            }
            else
            {
                MaximalAnalysisStopTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);
                AnalysisStopTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);
            }

            // Both pickers are reset to edit the seconds part after each new duration.
            CurrentDateTimePartStart = DateTimePart.Second;
            CurrentDateTimePartStop = DateTimePart.Second;
            // AllowAnalysisStartStopTimeChanges depends on the reader state, which the duration
            // set has just changed, so bound controls are told to re-read it.
            OnChanged(nameof(AllowAnalysisStartStopTimeChanges));
        }

        /// <summary>
        /// Get the set of ExtendedFileStreamInfo objects that exist between the available stream ids in the opened binary data file
        /// Note: returns basically our list of data streams that are found inside the data file
        /// </summary>
        /// <param name="streamIDs"></param>
        public static List<ExtendedFileStreamInfo> CreateFileStreamInfos(List<StreamID> streamIDs)
        {
            var fileStreamInfos = new List<ExtendedFileStreamInfo>();
            // Only spike cutout streams and spike timestamp streams (the types the spike explorer
            // reads and sends) are kept. Every other stream is dropped here, so the switch below
            // only ever sees these two specific types.
            foreach (var streamID in streamIDs.Where(x => (x.StreamType == EnStreamType.Cutout && x.SpecificType == EnStreamSpecificType.ExtractedCutout) ||
                                                          (x.StreamType == EnStreamType.Timestamp && x.SpecificType == EnStreamSpecificType.RelativeSpikes)).ToList())
            {
                var description = $"{streamID.SourceInstrumentID.DisplayName} {streamID.SourceInstrumentID.Instance}";

                // Cutout and timestamp streams from the same source instrument are merged into one
                // entry. The cutout stream goes into StreamID and the timestamp stream into
                // SecondStreamID, as SpikeExplorer.OpenFile takes them. The instrument can match on either slot, because whichever
                // stream type arrives first creates the entry.
                var fileStreamInfosForInstrument = fileStreamInfos.Where(b => b.StreamID?.SourceInstrumentID.Equals(streamID.SourceInstrumentID) == true ||
                                                                              (b.SecondStreamID?.SourceInstrumentID.Equals(streamID.SourceInstrumentID) == true)).ToList();

                var extendedFileStreamInfo = (fileStreamInfosForInstrument.Any())
                    ? fileStreamInfosForInstrument.First()
                    : new ExtendedFileStreamInfo
                    {
                        SourceInstrumentGuid = streamID.SourceInstrumentID.Guid,
                        SourceInstrumentInstance = streamID.SourceInstrumentID.Instance,
                        Description = description
                    };

                switch (streamID.SpecificType)
                {
                    case EnStreamSpecificType.ExtractedCutout:
                        extendedFileStreamInfo.StreamID = streamID;
                        break;
                    case EnStreamSpecificType.RelativeSpikes:
                        extendedFileStreamInfo.SecondStreamID = streamID;
                        break;
                    default: 
                        throw new ArgumentOutOfRangeException();
                }

                // An existing entry was changed in place and is already in the list, so adding it
                // again would duplicate it.
                if (fileStreamInfosForInstrument.Any())
                {
                    continue;
                }

                // If an instrument has no cutout stream, its entry is still added with a null
                // StreamID and only SecondStreamID set.
                fileStreamInfos.Add(extendedFileStreamInfo);
            }

            return fileStreamInfos;
        }
    }
}
