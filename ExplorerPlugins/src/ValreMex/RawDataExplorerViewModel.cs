/*
 * Drives the raw data explorer window: it opens a recording, chooses its electrode and
 * trigger-event streams, gathers its side files and hands them to RawDataExplorer.OpenFile. A file
 * arrives from a plain file dialog, from the DlgOpenFile dialog or from SetDataFileToOpen; all
 * three paths end in HandleNewFile. HandleNewFile picks the side files by device type: an .msra
 * annotation file, ABET and video files, .msrv video sync lists and .msrp event files. Commands,
 * array selection and time-window properties forward to the shared dataExplorer and
 * dataExplorerSettings. The full constructor must run first, because HandleNewSettings builds the
 * display view model and explorerIniFile that later calls read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ExplorerPlugins.Common;
using ExplorerPlugins.Common.IniFileHandling;
using ExplorerPlugins.Common.OpenFileDlg;
using ExplorerPlugins.Common.Panlab;
using ExplorerPlugins.FileInfoDialog;
using ExplorerPlugins.ValreMex.ExportDialog;
using CaldaNor;
using AlvaLio.EventExplorerDisplay;
using AlvaLio.ExplorerDisplay;
using GalteLio.InstrumentManagement;
using GalteLio.Persistence;
using BranelorSDK.Core.Streams;
using SciChart.Core.Extensions;
using Xceed.Wpf.Toolkit;
using MessageBox = System.Windows.MessageBox;

namespace ExplorerPlugins.ValreMex
{
    /// <summary>
    /// Extends the explorer base with raw-data file handling; dataExplorer, dataExplorerSettings,
    /// explorerDisplayVm and settingsFileInfoOfSelectedFile come from that base and are shared by
    /// every method here.
    /// </summary>
    public class RawDataExplorerViewModel : ExplorerWithEventsViewModel
    {
        private string userDefinedInstrumentName;
        /// <summary>
        /// Created once per view model and handed to each export dialog, so export choices carry
        /// over from one export to the next within a session.
        /// </summary>
        private readonly DlgExportSettings dlgExportSettings;
        /// <summary>
        /// Backing field that InitMultiLinearSerialNumbers writes directly, so that call skips the
        /// side effects of the public setter.
        /// </summary>
        private SerialNumberInfo selectedMultiLinearSerialNumber;
        private bool allowHeadstageSelection;

        /// <summary>
        /// Electrode-type streams offered for the opened file; replaced as a whole by
        /// OnSettingsFileSelected.
        /// </summary>
        private ObservableCollection<FileStreamInfo> selectedFileStreamInfos;
        private FileStreamInfo selectedFileStreamInfo;

        /// <summary>
        /// Trigger or event streams of the opened file; may be empty, in which case no trigger
        /// stream is selected.
        /// </summary>
        private ObservableCollection<FileStreamInfo> selectedTriggerEventFileStreamInfos;
        private FileStreamInfo selectedTriggerEventFileStreamInfo;

        /// <summary>
        /// Created in HandleNewSettings; CreateDlgOpenFile and WriteIniFile read and write the
        /// open-dialog size through it, so it must exist before any file dialog is shown.
        /// </summary>
        private ExplorerIniFile explorerIniFile;

        private string baseFileName;
        private string abetBaseFileName;
        private string videoBaseFileName;

        private TimeSpan analysisStartTime;
        private TimeSpan analysisStopTime;
        /// <summary>
        /// Lower and upper bounds for the start and stop pickers; the AnalysisStartTime and
        /// AnalysisStopTime setters keep them coupled, and SetDuration fills them from a
        /// recording's length.
        /// </summary>
        private TimeSpan minimalAnalysisStartTime;
        private TimeSpan minimalAnalysisStopTime;
        private TimeSpan maximalAnalysisStartTime;
        private TimeSpan maximalAnalysisStopTime;
        private DateTimePart currentDateTimePartStart;
        private DateTimePart currentDateTimePartStop;
        /// <summary>
        /// Each of these commands is created only by the constructor that takes a RawDataExplorer;
        /// the parameterless constructor leaves them null.
        /// </summary>
        public ICommand OpenFileInfo { get; private set; }
        public ICommand CmdFileOpen { get; private set; }
        public ICommand CmdExplore { get; set; }
        public ICommand CmdSyncVideoFilename { get; set; }
        public ICommand CmdShowFileInfo { get; set; }
        public ICommand CmdEventBasedExport { get; set; }

        /// <summary>
        /// Casts the base display view model with as, so this yields null whenever
        /// explorerDisplayVm is some other display type.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        
        public ExplorerDataDisplayViewModel ExplorerDataDisplayVm => explorerDisplayVm as ExplorerDataDisplayViewModel;

        public ObservableCollection<SerialNumberInfo> AvailableMultiLinearSerialNumbers { get; set;}

        /// <summary>
        /// Selecting a headstage or layout moves the explorer to that array and records the index
        /// in the selected file's settings.
        /// </summary>
        public SerialNumberInfo SelectedMultiLinearSerialNumber
        {
            get => selectedMultiLinearSerialNumber;
            set
            {
                // A null selection is ignored but still raises the change notification, so the
                // view falls back to the previous selection.
                if (value != null)
                {
                    selectedMultiLinearSerialNumber = value;

                    // Stays -1 when no entry has the same SerialOrLayout, and -1 is then passed on
                    // as the array index.
                    int sensorArrayFileChannelLayoutIdx = -1;
                    foreach (var item in AvailableMultiLinearSerialNumbers.WithIndex())
                    {
                        // Matches on SerialOrLayout alone, unlike SerialNumberInfo.Equals, and
                        // does not stop at the first hit; with two entries of one serial at array
                        // indices 0 and 2, the index used is 2.
                        if (item.Value.SerialOrLayout == selectedMultiLinearSerialNumber.SerialOrLayout)
                        {
                            sensorArrayFileChannelLayoutIdx = item.Value.ArrayIndex;
                        }
                    }
                    dataExplorer.HandleSelectedArrayChanged(false, sensorArrayFileChannelLayoutIdx);
                    // Needs a file to have been selected first, because
                    // settingsFileInfoOfSelectedFile is dereferenced here.
                    settingsFileInfoOfSelectedFile.SelectedArrayIndex = sensorArrayFileChannelLayoutIdx;
                    
                }

                OnChanged("SelectedMultiLinearSerialNumber");
            }
        }

        public bool AllowHeadstageSelection
        {
            get => allowHeadstageSelection;
            set
            {
                allowHeadstageSelection = value;
                OnChanged("AllowHeadstageSelection");
            }
        }

        public ObservableCollection<FileStreamInfo> SelectedFileStreamInfos
        {
            get => selectedFileStreamInfos;
            set
            {
                selectedFileStreamInfos = value;
                OnChanged("SelectedFileStreamInfos");
                // FileStreamInfoVisibility is computed from this collection, so its notification
                // has to go out together with the collection's.
                OnChanged("FileStreamInfoVisibility");
            }
        }

        /// <summary>
        /// Changing the electrode stream redraws at once, keeping whatever trigger stream is
        /// currently selected, or null if none is.
        /// </summary>
        public FileStreamInfo SelectedFileStreamInfo
        {
            get => selectedFileStreamInfo;
            set
            {
                selectedFileStreamInfo = value;
                OnChanged("SelectedFileStreamInfo");

                if (selectedFileStreamInfo != null)
                {
                    ((RawDataExplorer)dataExplorer).DisplaySelectedStreamData(false, SelectedFileStreamInfo.StreamID, SelectedTriggerEventFileStreamInfo?.StreamID);
                }
            }
        }

        /// <summary>
        /// Hides the stream chooser when the collection is null or empty.
        /// </summary>
        public Visibility FileStreamInfoVisibility => (selectedFileStreamInfos?.Any() ?? false) ? Visibility.Visible : Visibility.Collapsed;


        public ObservableCollection<FileStreamInfo> SelectedTriggerEventFileStreamInfos
        {
            get => selectedTriggerEventFileStreamInfos;
            set
            {
                selectedTriggerEventFileStreamInfos = value;
                OnChanged("SelectedTriggerEventFileStreamInfos");
                // Same pairing as for the electrode streams: the visibility depends on this
                // collection.
                OnChanged("EventFileStreamInfoVisibility");
            }
        }



        /// <summary>
        /// A null trigger stream only updates the binding; the explorer keeps the trigger stream it
        /// last received.
        /// </summary>
        public FileStreamInfo SelectedTriggerEventFileStreamInfo
        {
            get => selectedTriggerEventFileStreamInfo;
            set
            {
                selectedTriggerEventFileStreamInfo = value;
                OnChanged("SelectedTriggerEventFileStreamInfo");

                if (selectedTriggerEventFileStreamInfo != null)
                {
                    ((RawDataExplorer)dataExplorer).SetSelectedTriggerEventStream(SelectedTriggerEventFileStreamInfo.StreamID);
                }
            }
        }

        

        public Visibility EventFileStreamInfoVisibility => (selectedTriggerEventFileStreamInfos?.Any() ?? false) ? Visibility.Visible : Visibility.Collapsed;

        public string UserDefinedInstrumentName
        {
            // Shows a fixed title until a name has been set.
            get => userDefinedInstrumentName ?? "Raw Data Explorer";
            set
            {
                userDefinedInstrumentName = value;
                OnChanged("UserDefinedInstrumentName");
            }
        }

        public string PathToDataFiles
        {
            get => dataExplorerSettings.PathToDataFiles;
            set
            {
                dataExplorerSettings.PathToDataFiles = value;
                OnChanged("PathToDataFiles");
            }
        }
        /// <summary>
        /// Shortens the stored data path to at most 60 characters for display.
        /// </summary>
        public string ShortenedPathToDataFiles => CaldaNor.StringTools.ShortenPathname(dataExplorerSettings.PathToDataFiles, 60);

        public string BaseFileName
        {
            get => baseFileName;
            set
            {
                baseFileName = value;
                OnChanged("BaseFileName");
            }
        }

        public string AbetBaseFileName
        {
            get => abetBaseFileName;
            set
            {
                abetBaseFileName = value;
                OnChanged("AbetBaseFileName");
                OnChanged("AbetBaseFileNameVisibility");
            }
        }

        public string VideoBaseFileName
        {
            get => videoBaseFileName;
            set
            {
                videoBaseFileName = value;
                OnChanged("VideoBaseFileName");
                OnChanged("VideoBaseFileNameVisibility");
            }
        }

        /// <summary>
        /// Each base-file-name label collapses while its name is null or empty; the setters above
        /// raise the matching visibility notification.
        /// </summary>
        public Visibility AbetBaseFileNameVisibility => string.IsNullOrEmpty(AbetBaseFileName) ? Visibility.Collapsed : Visibility.Visible;
        public Visibility VideoBaseFileNameVisibility => string.IsNullOrEmpty(VideoBaseFileName) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// When set, every x-axis move in the display triggers a new explore run (see
        /// HandleNewSettings).
        /// </summary>
        public bool AutoExploreOn { get; set; }

        public bool UseTimeWindow { get; set; }

        /// <summary>
        /// Setting the start also raises the lowest allowed stop to it, so the stop picker cannot
        /// go below the start.
        /// </summary>
        public TimeSpan AnalysisStartTime
        {
            get => analysisStartTime;
            set
            {
                analysisStartTime = value;
                MinimalAnalysisStopTime = value;
                OnChanged("AnalysisStartTime");
            }
        }

        public TimeSpan MinimalAnalysisStartTime
        {
            get => minimalAnalysisStartTime;
            set
            {
                minimalAnalysisStartTime = value;
                OnChanged("MinimalAnalysisStartTime");
            }
        }

        public TimeSpan MaximalAnalysisStartTime
        {
            get => maximalAnalysisStartTime;
            set
            {
                maximalAnalysisStartTime = value;
                OnChanged("MaximalAnalysisStartTime");
            }
        }

        /// <summary>
        /// Setting the stop also lowers the highest allowed start to it, so the start cannot pass
        /// the stop; SetDuration uses this coupling.
        /// </summary>
        public TimeSpan AnalysisStopTime
        {
            get => analysisStopTime;
            set
            {
                analysisStopTime = value;
                MaximalAnalysisStartTime = value;
                OnChanged("AnalysisStopTime");
            }
        }

        public TimeSpan MinimalAnalysisStopTime
        {
            get => minimalAnalysisStopTime;
            set
            {
                minimalAnalysisStopTime = value;
                OnChanged("MinimalAnalysisStopTime");
            }
        }

        public TimeSpan MaximalAnalysisStopTime
        {
            get => maximalAnalysisStopTime;
            set
            {
                maximalAnalysisStopTime = value;
                OnChanged("MaximalAnalysisStopTime");
            }
        }

        public DateTimePart CurrentDateTimePartStart
        {
            get => currentDateTimePartStart;
            set
            {
                currentDateTimePartStart = value;
                OnChanged("CurrentDateTimePartStart");
            }
        }

        public DateTimePart CurrentDateTimePartStop
        {
            get => currentDateTimePartStop;
            set
            {
                currentDateTimePartStop = value;
                OnChanged("CurrentDateTimePartStop");
            }
        }

        /// <summary>
        /// Same condition as CmdExploreOnCanExecute: no analysis running and a reader present in
        /// the explorer.
        /// </summary>
        public bool AllowAnalysisStartStopTimeChanges => IsAnalysisNotRunning && !dataExplorer.ReaderIsNull();

        public bool IsTestMode => dataExplorer.GlobalEnvironment.TestMode;

        /// <summary>
        /// Builds only the display, layout, events and export parts; with no dataExplorer the
        /// display settings fall back to test mode off, and no commands or collections are created.
        /// </summary>
        public RawDataExplorerViewModel()
        {
            allowHeadstageSelection = true;
            explorerDisplayVm = new ExplorerDataDisplayViewModel(new ExplorerDataDisplaySettings(dataExplorer?.GlobalEnvironment.TestMode ?? false));
            MeaLayoutDisplayCtrlViewModel = new BranelorUserControls.MeaLayoutDisplay.MeaLayoutDisplayCtrlViewModel();
            explorerEventsViewModel = new EventsExplorerCtrlViewModel();
            dlgExportSettings = new DlgExportSettings();
        }
        /// <summary>
        /// Main constructor; order matters because HandleNewSettings replaces explorerDisplayVm and
        /// creates explorerIniFile.
        /// </summary>
        public RawDataExplorerViewModel(RawDataExplorer rawDataExplorer, OfflineExplorerOptions options, string recorderDataFilePath)
        {
            dataExplorer = rawDataExplorer;
            dataExplorerSettings = rawDataExplorer.RawDataExplorerSettings;

            CmdFileOpen = new WpfTools.MVVM.ActionCommand(FileOpen, CmdFileOpenCanExecute);
            OpenFileInfo = new WpfTools.MVVM.ActionCommand(OnOpenFileInfo, OnOpenFileInfoCanExecute);
            
            CmdExplore = new WpfTools.MVVM.ActionCommand(CmdExploreOnExec, CmdExploreOnCanExecute);
            CmdSyncVideoFilename = new WpfTools.MVVM.ActionCommand(CmdSyncVideoFilename_OnExecute,
                CmdSyncVideoFilename_CanExecute);
            CmdEventBasedExport = new WpfTools.MVVM.ActionCommand(CmdEventBasedExport_OnExecute,
                CmdEventBasedExport_OnCanExecute);
            CmdShowFileInfo = new WpfTools.MVVM.ActionCommand(CmdShowFileInfo_OnExecute, CmdShowFileInfo_OnCanExecute);

            AvailableMultiLinearSerialNumbers = new ObservableCollection<SerialNumberInfo>();

            ((RawDataExplorerSettings)dataExplorerSettings).ExplorerDataDisplaySettings.SetTestMode(rawDataExplorer.GlobalEnvironment.TestMode);
            // Test mode is written into the settings first so the display view model built from
            // them inside HandleNewSettings picks it up.
            HandleNewSettings(((RawDataExplorerSettings)dataExplorerSettings).ExplorerDataDisplaySettings);



            // The layout control view model is created here before its two events are wired to the
            // explorer.
            MeaLayoutDisplayCtrlViewModel = new BranelorUserControls.MeaLayoutDisplay.MeaLayoutDisplayCtrlViewModel();

            MeaLayoutDisplayCtrlViewModel.EvtSelectedArrayChanged += HandleSelectedArrayChanged;
            MeaLayoutDisplayCtrlViewModel.EvtPanelButtonClicked += HandlePanelButtonClicked;

            dlgExportSettings = new DlgExportSettings();
            selectedFileStreamInfos = new ObservableCollection<FileStreamInfo>();
            selectedTriggerEventFileStreamInfos = new ObservableCollection<FileStreamInfo>();
            // A placeholder stream keeps SelectedFileStreamInfo non-null before any file is
            // opened; it is assigned to the field directly, so no redraw runs.
            selectedFileStreamInfo = new FileStreamInfo();

            isPanlabEnabled = options.IsPanlabEnabled;

            // Must come after HandleNewSettings, which replaces explorerDisplayVm; set earlier,
            // the value would land on a discarded instance.
            explorerDisplayVm.DefaultExportDataDirectory = recorderDataFilePath;
   

            // Picks once, at construction, which open path FileOpen takes: the plain file dialog
            // or DlgOpenFile.
            OpenWithFileDialog = dataExplorerSettings.OpenFileWithFileDialog;
        }

        /// <summary>
        /// Only the recorder path is used from the given paths, as the default export folder of the
        /// display.
        /// </summary>
        public void SetDataPath(OfflineEplorerDataPaths dataPaths)
        {
            explorerDisplayVm.DefaultExportDataDirectory = dataPaths.RecorderDataPath;
        }

        private void CmdSyncVideoFilename_OnExecute(object _)
        {
            dataExplorer.SendSyncVideoFilename();
        }

        private bool CmdSyncVideoFilename_CanExecute(object _)
        {
            return true;
        }

        /// <summary>
        /// Builds a fresh export dialog each time around the shared dlgExportSettings and the
        /// current event plot items; ShowDialog blocks until the dialog closes.
        /// </summary>
        private void CmdEventBasedExport_OnExecute(object _)
        {
            var vm = new ExportDialog.DlgExportViewModel(dlgExportSettings, (RawDataExplorer) dataExplorer)
            {
                EventPlotItems = ExplorerEventsViewModel.EventPlotItems
            };


            var dlgExport = new ExportDialog.DlgExport {DataContext = vm};
            // The progress spinner gets the same view model so it can follow the export's
            // progress.
            dlgExport.ProgressSpinnerCtrl.DataContext = vm;

            dlgExport.ShowDialog();
        }

        private bool CmdEventBasedExport_OnCanExecute(object _)
        {
            return true;
        }

        /// <summary>
        /// The two layout-control event handlers pass straight through to the explorer; array
        /// changes are sent with false as their first argument, as in the
        /// SelectedMultiLinearSerialNumber setter.
        /// </summary>
        private void HandlePanelButtonClicked(int panelIndex, bool set)
        {
            dataExplorer.HandlePanelButtonClicked(panelIndex, set);
        }

        private void HandleSelectedArrayChanged(int idx)
        {
            dataExplorer.HandleSelectedArrayChanged(false, idx);
        }

        /// <summary>
        /// Replaces the display view model, sends the explore interval to the explorer, wires the
        /// axis event and creates explorerIniFile, in that order.
        /// </summary>
        private void HandleNewSettings(ExplorerDataDisplaySettings explorerDataDisplaySettings)
        {
            explorerDisplayVm = new ExplorerDataDisplayViewModel(explorerDataDisplaySettings);

            // The explore interval is sent as offset and length; for example, offset 2 s and
            // interval 5 s give the range 2 s to 7 s.
            dataExplorer.SetExploreInterval(ExplorerDataDisplayVm.TimeOffsetInSec, ExplorerDataDisplayVm.TimeIntervalInSec);

            // Runs on every x-axis move: the explorer gets the new left and right positions, and
            // the event cursor gets the left position times 1000; a left position of 2.5 gives
            // 2500.
            ExplorerDataDisplayVm.EvtNewXAxisPosition += axisPositionArgs => {
                var rawDataExplorer = (RawDataExplorer)dataExplorer;
                var axisLeftPos = axisPositionArgs.LeftPos;
                var axisRightPos = axisPositionArgs.RightPos;
                rawDataExplorer.SetNewXAxisPosition(axisLeftPos, axisRightPos);
                // explorerEventsViewModel is set only by SetView in this path, so axis moves
                // before the view is attached skip the event cursor.
                if (explorerEventsViewModel != null)
                {
                    explorerEventsViewModel.TotalEventCursorPosition = (axisPositionArgs.LeftPos * 1000);
                }

                if (AutoExploreOn)
                {
                    CmdExploreOnExec(null);
                }
            };
            explorerIniFile = new ExplorerIniFile(dataExplorerSettings.PathToUserConfig);
           
        }

        /// <summary>
        /// Explore takes a start and an end, not an offset and a length: offset 10 s and interval 3
        /// s give Explore(10, 13).
        /// </summary>
        private void CmdExploreOnExec(object _)
        {
            dataExplorer.Explore(ExplorerDataDisplayVm.TimeOffsetInSec, ExplorerDataDisplayVm.TimeIntervalInSec + ExplorerDataDisplayVm.TimeOffsetInSec);
        }

        private bool CmdExploreOnCanExecute(object _)
        {
            return IsAnalysisNotRunning && !dataExplorer.ReaderIsNull();
        }

        private bool CmdFileOpenCanExecute(object _)
        {
            return true;
        }

        /// <summary>
        /// Returns (false, empty) when the dialog is cancelled or yields no name; otherwise (true,
        /// full path of an existing .msrs or other file).
        /// </summary>
        private (bool result, string fileName) ShowOpenFileDlg()
        {
            string fileName = string.Empty;

            // Starts in the stored data folder; CheckFileExists makes the dialog refuse names of
            // files that are missing.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                DefaultExt = ".msrs",
                Filter = "Multichannel Suite Data Files (.msrs)|*.msrs|All files (*.*)|*.*",
                InitialDirectory = dataExplorerSettings.PathToDataFiles,
                CheckFileExists = true
            };

            bool? result = openFileDialog.ShowDialog();

            if (result == true)
            {
                fileName = openFileDialog.FileName;
            }

            if (fileName == string.Empty)
            {
                return (false, fileName);
            }

            return (true, fileName);
        }

        private bool OnOpenFileInfoCanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Opens the file info window for the current file from the stored folder and BaseFileName;
        /// the window may report ShouldClose right after construction, and it is then closed
        /// instead of shown.
        /// </summary>
        private void OnOpenFileInfo(object obj)
        {
            try
            {
                if (settingsFileInfoOfSelectedFile != null)
                {
                    var fileInfoWindowUI = new FileInfoWindowUI(System.IO.Path.Combine(settingsFileInfoOfSelectedFile.PathToDataFiles, BaseFileName));
                    if (fileInfoWindowUI.ShouldClose)
                    {
                        fileInfoWindowUI.Close();
                    }
                    else
                    {

                        fileInfoWindowUI.Show();
                    }
                }
                else
                {
                    MessageBox.Show("Please open a file first");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error. " + e.Message);
            }
        }

        /// <summary>
        /// Two paths: the plain file dialog opens the chosen file with default streams and no
        /// forced side-file dialogs, while DlgOpenFile lets the user pick streams and force
        /// side-file dialogs.
        /// </summary>
        private void FileOpen(object obj)
        {

            bool openWithFileDialog = OpenWithFileDialog;
            if (openWithFileDialog)
            {
                  
                var (result, filepath) = ShowOpenFileDlg();

                if (result == false)
                {
                    return;
                }

                var path = System.IO.Path.GetDirectoryName(filepath);
                // The chosen folder is saved so the next dialog starts there, even if the file
                // then fails to load.
                dataExplorerSettings.PathToDataFiles = path;

                // If the settings info cannot be read, the method returns without any message.
                if (Branelor.DataInterface.SettingsFileInfo.GetSettingsFileInfoForFileList(filepath,
                        dataExplorerSettings.PathToConfigFiles, out var settingsFileInfo, true).IsOK())
                {
                    // Only analog streams of the three listed specific types count as displayable;
                    // a file that has only other streams is rejected with the message below.
                    var fileStreamInfos = ExplorerViewModelBase.GetFileStreamInfosForSpecificTypes(settingsFileInfo.StreamIDs,
                        new List<Tuple<EnStreamType, EnStreamSpecificType>>()
                        {
                            Tuple.Create(EnStreamType.AnalogData, EnStreamSpecificType.ElectrodeData),
                            Tuple.Create(EnStreamType.AnalogData, EnStreamSpecificType.Sensor0),
                            Tuple.Create(EnStreamType.AnalogData, EnStreamSpecificType.Sensor1)
                        });
                    var triggerEventFileStreamInfos = ExplorerViewModelBase.GetFileStreamInfosForDataSources(settingsFileInfo.StreamIDs);

                    if (fileStreamInfos.Count == 0)
                    {
                        MessageBox.Show($"Could not open file {filepath}. No compatible stream found");
                        return;
                    }

                    OnSettingsFileSelected(settingsFileInfo, fileStreamInfos, triggerEventFileStreamInfos, false, false, false);
                }
                // The file-dialog path ends here and does not store the dialog size.
                return;
            }
            var fileOpenDlg = CreateDlgOpenFile();

                // Cancelling the dialog or choosing no file returns before anything changes, and
                // the window size is then not saved.
                if (fileOpenDlg.ShowDialog() != true)
                {
                    return;
                }

                var dlgOpenFileViewModel = (RawDataDlgOpenFileViewModel)fileOpenDlg.DataContext;

                if (dlgOpenFileViewModel.SelectedFileInfo == null)
                {
                    return;
                }

                OnSettingsFileSelected(dlgOpenFileViewModel.SelectedFileInfo.SettingsFileInfo,
                    dlgOpenFileViewModel.SelectedFileStreamInfos,
                    dlgOpenFileViewModel.SelectedTriggerEventFileStreamInfos,
                    dlgOpenFileViewModel.ForceOpenAbetFileDialog,
                    dlgOpenFileViewModel.ForceOpenAnnotationFileDialog,
                    dlgOpenFileViewModel.ForceOpenPanlabSmartEventsFileDialog);

                // The dialog size is saved only after a file was accepted.
                WriteIniFile(fileOpenDlg);
            
        }

        /// <summary>
        /// Sizes are truncated to whole pixels; a save failure is shown but does not stop the open
        /// that already happened.
        /// </summary>
        private void WriteIniFile(DlgOpenFile dlgFileOpen)
        {
            explorerIniFile.FileOpenWindowWidth = (int)dlgFileOpen.Width;
            explorerIniFile.FileOpenWindowHeight = (int)dlgFileOpen.Height;

            try
            {
                explorerIniFile.SaveGuiToIni();
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not write ini file:" + e.Message);
            }
        }

        /// <summary>
        /// Requires at least one electrode stream; the plain-dialog path of FileOpen returns early
        /// when none is found.
        /// </summary>
        private void OnSettingsFileSelected(Branelor.DataInterface.SettingsFileInfo settingsFileInfo, IList<FileStreamInfo> electrodeStreamIds, IList<FileStreamInfo> triggerEventStreamIds, bool forceOpenAbetFileDialog, bool forceOpenAnnotationFileDialog, bool forceOpenPanlabSmartEventsFileDialog)
        {
            SelectedFileStreamInfos = new ObservableCollection<FileStreamInfo>(electrodeStreamIds);
            SelectedTriggerEventFileStreamInfos = new ObservableCollection<FileStreamInfo>(triggerEventStreamIds);
            // The backing fields are written directly so the setters, which call
            // DisplaySelectedStreamData and SetSelectedTriggerEventStream, do not run before
            // HandleNewFile has opened the file.
            selectedFileStreamInfo = electrodeStreamIds[0];
            OnChanged("SelectedFileStreamInfo");
            // The first trigger or event stream is preselected; with none, the trigger stream is
            // null and is passed as a null stream ID.
            selectedTriggerEventFileStreamInfo = triggerEventStreamIds.Any() ? triggerEventStreamIds[0] : null;
            OnChanged("SelectedTriggerEventFileStreamInfo");
            settingsFileInfoOfSelectedFile = settingsFileInfo;
            HandleNewFile(settingsFileInfoOfSelectedFile, selectedFileStreamInfo.StreamID, selectedTriggerEventFileStreamInfo?.StreamID, forceOpenAbetFileDialog, forceOpenAnnotationFileDialog, forceOpenPanlabSmartEventsFileDialog);
        }

        /// <summary>
        /// Builds DlgOpenFile with a view model that loads the file list at once; the .msrp
        /// event-file dialog is preset to open whenever isPanlabEnabled is set.
        /// </summary>
        private DlgOpenFile CreateDlgOpenFile()
        {
            var fileOpenDlg = new DlgOpenFile();

            var dlgOpenFileViewModel = new RawDataDlgOpenFileViewModel(dataExplorerSettings.PathToDataFiles, dataExplorerSettings.PathToConfigFiles,
                fileOpenDlg, dataExplorer.GlobalEnvironment.ThirdPartyVendor.IsCampden(), isPanlabEnabled)
            {
                ForceOpenPanlabSmartEventsFileDialog = isPanlabEnabled
            };

            // The wait cursor is shown during LoadDataFiles and the previous cursor comes back in
            // finally, even if loading throws.
            var cursor = Mouse.OverrideCursor;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                var failedFileNames = dlgOpenFileViewModel.LoadDataFiles();
                if (failedFileNames.Count > 0)
                {
                    // Files that failed to load are listed one per line in a single message; the
                    // dialog still opens with the rest.
                    string names = "The following file(s) could not be loaded:\n";
                    foreach (var name in failedFileNames)
                    {
                        names += name;
                        names += "\n";
                    }
                    MessageBox.Show(names);
                }
            }
            finally
            {
                Mouse.OverrideCursor = cursor;
            }

            fileOpenDlg.DataContext = dlgOpenFileViewModel;
            // A stored size is used only above 400 by 200; a stored width of 350 keeps the
            // dialog's own width.
            if (explorerIniFile.FileOpenWindowWidth > 400)
            {
                fileOpenDlg.Width = explorerIniFile.FileOpenWindowWidth;
            }

            if (explorerIniFile.FileOpenWindowHeight > 200)
            {
                fileOpenDlg.Height = explorerIniFile.FileOpenWindowHeight;
            }

            return fileOpenDlg;
        }

        /// <summary>
        /// Gathers the side files for the device type, enables or disables the cross-channel
        /// instrument, works out the array index and opens the file with all of it.
        /// </summary>
        private void HandleNewFile(Branelor.DataInterface.SettingsFileInfo settingsFileInfo, BranelorSDK.Core.Streams.StreamID electrodeStreamId, BranelorSDK.Core.Streams.StreamID triggerEventStreamId,
            bool forceOpenAbetFileDialog,
            bool forceOpenAnnotationFileDialog, bool forceOpenPanlabSmartEventsFileDialog)
        {
            var filepath = System.IO.Path.Combine(settingsFileInfo.PathToDataFiles, settingsFileInfo.FileName);
            // Empty string when there is no annotation file or the forced dialog was cancelled.
            string fileName = OpenAnnotationFileIfExists(forceOpenAnnotationFileDialog, filepath);

            var smartEventFileNames = new List<string>();

            CampdenDataHandling.CampdenSessionIdentifier campdenSessionIdentifier = null;
            var abetFilename = string.Empty;
            var panlabSmartEventFiles = new PanlabSmartEventFiles();
            var isCampden = settingsFileInfo.DeviceID.IsCampdenDevice();
            // For devices reporting IsCampdenDevice, ABET and video files are looked up and the
            // video name becomes the only entry of smartEventFileNames, even when it is empty.
            if (isCampden)
            {
                string everyLinkOrHeadstage = string.Empty;
                GetCampDenSessionIdentifierAndVideoFilename(settingsFileInfo, forceOpenAbetFileDialog, ref campdenSessionIdentifier,
                    filepath, ref abetFilename, ref everyLinkOrHeadstage);
                smartEventFileNames.Add(everyLinkOrHeadstage);
            }
            else if (settingsFileInfo.DeviceID.IsW2100Device() || settingsFileInfo.DeviceID.IsMe2100Device())
            {
                // Starts from the video files listed in the .msrv sync file; an empty list when
                // that file is missing or belongs to another recording.
                smartEventFileNames = IsEveryLinkFilename(settingsFileInfo);

                currentSmartEventFileName = filepath + ".msrp";
                CaldaNor.ResultTuple result;
                // Forced: the .msrp file next to the data file is read if it exists. Not forced:
                // it counts as failed only while isPanlabEnabled is set, so the empty-file seeding
                // below runs only then.
                if (forceOpenPanlabSmartEventsFileDialog)
                {
                    if (System.IO.File.Exists(currentSmartEventFileName))
                    {
                        result = PanlabSmartFileHandling.Read(currentSmartEventFileName, settingsFileInfo.FileGuid, panlabSmartEventFiles);
                        if (!result.IsOK())
                        {
                            MessageBox.Show($"Error reading Panlab SMART event file {currentSmartEventFileName}: {result.Message}");
                        }
                    }
                    else
                    {
                        result = CaldaNor.ResultTuple.CreateFailTuple($"File {currentSmartEventFileName} does not exist");
                    }
                }
                else
                {
                    result = isPanlabEnabled ? CaldaNor.ResultTuple.CreateFailTuple($"Panlab file {currentSmartEventFileName} not opened") : CaldaNor.ResultTuple.CreateOkTuple();
                }

                // After a failed or skipped read, one empty event file is seeded per serial: a
                // single one for an SCU multi-instance device, otherwise one per distinct serial
                // of the layout, with duplicates skipped.
                if (!result.IsOK())
                {
                    panlabSmartEventFiles.SmartEventFiles = new Dictionary<string, PanlabSmartEventFile>();
                    if (settingsFileInfo.DeviceID.IsScuMultiInstance())
                    {
                        // add one event file
                        panlabSmartEventFiles.SmartEventFiles.Add(settingsFileInfo.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber, new PanlabSmartEventFile());
                    }
                    else
                    {
                        foreach (var serial in settingsFileInfo.MeaLayout.GetSerialNumbers())
                        {
                            if (!panlabSmartEventFiles.SmartEventFiles.ContainsKey(serial))
                            {
                                panlabSmartEventFiles.SmartEventFiles.Add(serial, new PanlabSmartEventFile());
                            }
                        }
                    }
                }
                
                // On a forced dialog the stored paths and the recording's GUID go in first; when
                // the dialog succeeds the .msrp file is written and its valid video names replace
                // the sync-file list.
                if (forceOpenPanlabSmartEventsFileDialog)
                {
                    panlabSmartEventFiles.VideoFilePath = dataExplorerSettings.PathToPanlabVideoFiles;
                    panlabSmartEventFiles.EventDataFilePath = dataExplorerSettings.PathToPanlabSmartEventFiles;
                    panlabSmartEventFiles.DataFileGuid = settingsFileInfo.FileGuid;

                    var dlgResult = HandlePanlabSmartEventFileSelection(panlabSmartEventFiles);
                    if (dlgResult.IsOK())
                    {
                        PanlabSmartFileHandling.Write(currentSmartEventFileName, panlabSmartEventFiles);
                        smartEventFileNames = panlabSmartEventFiles.GetValidVideoFilenames();
                    }
                }
                // Devices outside the IsCampdenDevice branch show no ABET or video name.
                AbetBaseFileName = string.Empty;
                VideoBaseFileName = string.Empty;
            }
            else
            {
                AbetBaseFileName = string.Empty;
                VideoBaseFileName = string.Empty;
            }

            ((RawDataExplorer)dataExplorer).EnableSingleInstrument("OfflineCrossChannelInstrument", !settingsFileInfo.DeviceID.IsGe2100Device());

            var sensorArrayFileChannelLayoutIdx = settingsFileInfo.SelectedArrayIndex;
            // For SCU devices the stored array index is replaced by the first valid headstage
            // found; if none is valid, the stored index stays.
            if (settingsFileInfo.DeviceID.IsScuDevice())
            {
                var (isValid, multiLinearSelectedArrayIndex) = GetSelectedArrayIndexForMe2100Scu(settingsFileInfo);
                if (isValid)
                {
                    sensorArrayFileChannelLayoutIdx = multiLinearSelectedArrayIndex;
                }
            }
            var oldCursor = Mouse.OverrideCursor;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // The array index is passed only for multiwell files (MultiwellType above 0);
                // other files always get index 0.
                var resultTuple = ((RawDataExplorer)dataExplorer).OpenFile(filepath, campdenSessionIdentifier, abetFilename, fileName,
                    smartEventFileNames,
                    electrodeStreamId,
                    triggerEventStreamId,
                    settingsFileInfo.MultiwellType > 0 ? sensorArrayFileChannelLayoutIdx : 0, settingsFileInfo.DeviceID.IsCampdenDevice(),
                    panlabSmartEventFiles, settingsFileInfo.AllInOneFile);

                // BaseFileName is set before the result is checked, so it names the file even when
                // loading failed.
                BaseFileName = settingsFileInfo.FileName;
                if (!resultTuple.Item1.IsOK())
                {
                    MessageBox.Show("Could not load data file: " + filepath + "\n" + resultTuple.Item1.Message);
                    return;
                }

                // The second result is a non-fatal side-file problem: it is shown, but the file
                // stays open.
                if (resultTuple.Item2 != null && !resultTuple.Item2.IsOK())
                {
                    MessageBox.Show(resultTuple.Item2.Message);
                }
            }
            finally
            {
                Mouse.OverrideCursor = oldCursor;
            }
        }

        /// <summary>
        /// Returns (true, index) for the first valid headstage serial, or (false, -1); in
        /// multi-instance mode no search is made and the result is always (false, -1).
        /// </summary>
        private static (bool, int) GetSelectedArrayIndexForMe2100Scu(Branelor.DataInterface.SettingsFileInfo settingsFileInfo)
        {
            int sensorArrayFileChannelLayoutIdx = -1;
            var me2100ScuSettings = settingsFileInfo.DeviceID.Me2100Settings;
            if (me2100ScuSettings == null || !settingsFileInfo.DeviceID.Me2100Settings.IsMe2100MultiInstanceMode)
            {
                var multiLinearLayoutInfo = settingsFileInfo.MultiLinearLayoutInfo;
                if (multiLinearLayoutInfo != null)
                {
                    // Uses the position within the multi-linear list, not a stored index: with
                    // keys ["A", valid serial], the result is 1.
                    foreach (var item in multiLinearLayoutInfo.MultiLinear.WithIndex())
                    {
                        if (Branelor.DeviceTools.Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(item.Value.Key))
                        {
                            sensorArrayFileChannelLayoutIdx = item.Index;
                            break;
                        }
                    }
                }
                else if (settingsFileInfo.MeaLayout.MultiWellInfo.MultiwellArrayInfo != null)
                {
                    foreach (var arrayInfo in settingsFileInfo.MeaLayout.MultiWellInfo.MultiwellArrayInfo
                        .ElectrodeArrayInfos)
                    {
                        if (Branelor.DeviceTools.Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(arrayInfo.ArrayName))
                        {
                            sensorArrayFileChannelLayoutIdx = arrayInfo.ArrayIndex;
                            break;
                        }
                    }
                }
              
            }

            return (sensorArrayFileChannelLayoutIdx != -1, sensorArrayFileChannelLayoutIdx);
        }

        /// <summary>
        /// Appends .msra to the given path, so "C:\d\rec" gives "C:\d\rec.msra", and returns it
        /// only if that file exists; forced, the user picks the file in an open dialog instead.
        /// </summary>
        private string OpenAnnotationFileIfExists(bool forceOpenAnnotationFileDialog, string filePathWithoutExtension)
        {
            if (forceOpenAnnotationFileDialog)
            {
                return ShowAnnotationSaveFileDialogOrGetDefaultAnnotationFileName(new Microsoft.Win32.OpenFileDialog(),
                    filePathWithoutExtension);
            }

            string annotationFileName = filePathWithoutExtension + ".msra";
            if (System.IO.File.Exists(annotationFileName))
            {
               return annotationFileName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same dialog setup as for opening, but as a save dialog; returns an empty string when
        /// cancelled.
        /// </summary>
        public string SaveAnnotationFile(string filePathWithoutExtension)
        {
            return ShowAnnotationSaveFileDialogOrGetDefaultAnnotationFileName(new Microsoft.Win32.SaveFileDialog(),
                filePathWithoutExtension);
        }

        /// <summary>
        /// Works for both open and save dialogs through their common base; the filter is appended,
        /// so a new dialog ends with exactly the two entries. Only the folder of the given path is
        /// used; no file name is prefilled.
        /// </summary>
        private string ShowAnnotationSaveFileDialogOrGetDefaultAnnotationFileName(Microsoft.Win32.FileDialog openFileDialog, string filePathWithoutExtension)
        {
            var videoAnnotationFilter = ".msra";
            openFileDialog.Filter += $@"Video Annotation Files (*{videoAnnotationFilter})|*{videoAnnotationFilter}";
            openFileDialog.Filter += "|All files (*.*)|*.*";
            openFileDialog.DefaultExt = videoAnnotationFilter;

            var directory = System.IO.Path.GetDirectoryName(filePathWithoutExtension);
            if(directory != null)
                openFileDialog.InitialDirectory = directory;

            var result = openFileDialog.ShowDialog();
            if (result == true)
            {
                return  openFileDialog.FileName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Looks up the ABET and video files for the recording, lets the user confirm or pick them,
        /// renames a lone video file after the data file, and writes the session identifier into
        /// the ABET file.
        /// </summary>
        private void GetCampDenSessionIdentifierAndVideoFilename(Branelor.DataInterface.SettingsFileInfo settingsFileInfo, bool forceOpenAbetFileDialog,
            ref CampdenDataHandling.CampdenSessionIdentifier campdenSessionIdentifier, string filepath, ref string abetFilename, ref string videoFilename)
        {
            bool campdenAbetFileFound = false;
            bool campdenVideoFileFound = false;
            var recEmuGuid = settingsFileInfo.FileGuid;
            var pathToRecEmuDataFiles = settingsFileInfo.PathToDataFiles;
            var pathToCampdenAbetFiles = dataExplorerSettings.PathToCampdenAbetFiles;
            var pathToCampdenVideoFiles = dataExplorerSettings.PathToCampdenVideoFiles;

            // Fills the ref values: any session identifier already known, the ABET and video
            // paths, and whether each was found.
            CampdenDataHandling.AbetFileHandling.CheckIfAbetFileIsFound(recEmuGuid, pathToRecEmuDataFiles, pathToCampdenAbetFiles, pathToCampdenVideoFiles, ref campdenSessionIdentifier,
                ref abetFilename, ref videoFilename, ref campdenAbetFileFound, ref campdenVideoFileFound);

            // The selector is shown only when something was found or the dialog is forced;
            // otherwise the found names, usually empty, are used as they are.
            if (campdenAbetFileFound || campdenVideoFileFound || forceOpenAbetFileDialog)
            {
                var result = CampdenUI.CampdenFileSelector.SelectCampdenFiles(filepath, settingsFileInfo.FileName, dataExplorerSettings.PathToCampdenAbetFiles ,
                    dataExplorerSettings.PathToCampdenVideoFiles, campdenAbetFileFound, campdenVideoFileFound,
                    forceOpenAbetFileDialog, out var campdenAbetFileCandidate);

                if (result.IsOK())
                {
                    // A selector result overwrites only those names that were found, or both when
                    // forced.
                    if (campdenAbetFileFound || forceOpenAbetFileDialog)
                    {
                        abetFilename = campdenAbetFileCandidate.Item1;
                    }

                    if (campdenVideoFileFound || forceOpenAbetFileDialog)
                    {
                        videoFilename = campdenAbetFileCandidate.Item2;
                    }
                }
                else
                {
                    // If the selector fails or is cancelled, the names are shown and the method
                    // returns, skipping the rename and every session-identifier write.
                    AbetBaseFileName = abetFilename != string.Empty ? System.IO.Path.GetFileName(abetFilename) : string.Empty;
                    VideoBaseFileName = videoFilename != string.Empty ? System.IO.Path.GetFileName(videoFilename) : string.Empty;
                    return;
                }
            }

            AbetBaseFileName = abetFilename != string.Empty ? System.IO.Path.GetFileName(abetFilename) : string.Empty;
            VideoBaseFileName = videoFilename != string.Empty ? System.IO.Path.GetFileName(videoFilename) : string.Empty;


            // With a video file but no ABET file, the video is renamed to the data file's base
            // name with its extension kept: "D:\v\cam1.avi" with "rec01.msrs" becomes
            // "D:\v\rec01.avi".
            if (string.IsNullOrEmpty(abetFilename) && !string.IsNullOrEmpty(videoFilename))
            {
                // rename video file according to data file name
                var dirVideoFile = System.IO.Path.GetDirectoryName(videoFilename);
                var baseFileName = System.IO.Path.GetFileNameWithoutExtension(settingsFileInfo.FileName);
                if (baseFileName != null)
                {
                    // A video path with no folder part falls back to the stored video folder for
                    // the new name.
                    var renamedVideoFile = dirVideoFile == null ? System.IO.Path.Combine(dataExplorerSettings.PathToCampdenVideoFiles, baseFileName) : System.IO.Path.Combine(dirVideoFile, baseFileName);
                    var ext = System.IO.Path.GetExtension(videoFilename);
                    renamedVideoFile += ext;
                    System.Diagnostics.Trace.TraceInformation("renaming video file from {0} to {1}", new object[]
                    {
                        videoFilename,
                        renamedVideoFile
                    });
                    if (videoFilename != renamedVideoFile)
                    {
                        try
                        {
                            // videoFilename changes only if the move succeeds; a failed move is
                            // only traced and the old path is kept.
                            System.IO.File.Move(videoFilename, renamedVideoFile);
                            videoFilename = renamedVideoFile;
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.TraceInformation("Could not rename video file: " + ex.Message);
                        }
                    }
                }
            }

            // No known identifier: one is created only when an ABET file exists, and its string is
            // saved into that file.
            if (campdenSessionIdentifier == null)
            {
                if (!string.IsNullOrEmpty(abetFilename))
                {
                    campdenSessionIdentifier = new CampdenDataHandling.CampdenSessionIdentifier(settingsFileInfo.FileGuid, true, abetFilename, videoFilename);
                    LiEvent.Events newEventsFile = LiEvent.Events.FromFile(campdenSessionIdentifier.AbetFilename);
                    newEventsFile.SessionIdentifier = campdenSessionIdentifier.GetSessionIdentifierString();
                    newEventsFile.SaveFile(campdenSessionIdentifier.AbetFilename);
                }
            }
            else
            {
                // A known identifier first has its old ABET file reset to an identifier built from
                // an empty string, then is dropped or moved to the new ABET file; if old and new
                // are the same file, it is reset and then rewritten with the new string.
                if (!string.IsNullOrEmpty(campdenSessionIdentifier.AbetFilename))
                {
                    LiEvent.Events eventsFile = LiEvent.Events.FromFile(campdenSessionIdentifier.AbetFilename);
                    eventsFile.SessionIdentifier = (new CampdenDataHandling.CampdenSessionIdentifier(string.Empty)).GetSessionIdentifierString();
                    eventsFile.SaveFile(campdenSessionIdentifier.AbetFilename);
                }

                if (string.IsNullOrEmpty(abetFilename))
                {
                    campdenSessionIdentifier = null;
                }
                else
                {
                    campdenSessionIdentifier.AbetFilename = abetFilename;
                    campdenSessionIdentifier.Guid = settingsFileInfo.FileGuid;
                    // The video path is split into folder and name; an empty video name leaves
                    // both empty.
                    campdenSessionIdentifier.PathToVideoFiles =
                        !videoFilename.IsEmpty() ? System.IO.Path.GetDirectoryName(videoFilename) : string.Empty;

                    campdenSessionIdentifier.VideoFilename = !videoFilename.IsEmpty() ? System.IO.Path.GetFileName(videoFilename) : string.Empty;

                    LiEvent.Events eventsFile2 = LiEvent.Events.FromFile(campdenSessionIdentifier.AbetFilename);
                    eventsFile2.SessionIdentifier = campdenSessionIdentifier.GetSessionIdentifierString();
                    eventsFile2.SaveFile(campdenSessionIdentifier.AbetFilename);
                }
            }
            VideoBaseFileName = string.Empty;
        }

        /// <summary>
        /// Reads &lt;BaseFileName&gt;.msrv from the data folder and returns the full paths of the
        /// listed videos that exist there; for example, "a.avi" listed, with only "a.avi" present,
        /// gives ["&lt;data folder&gt;\a.avi"].
        /// </summary>
        private List<string> IsEveryLinkFilename( Branelor.DataInterface.SettingsFileInfo settingsFileInfo)
        {
            var recEmuPathToFile = settingsFileInfo.PathToDataFiles;
            var smartEventsFilenames = new List<string>();
            var videoSyncFileName = System.IO.Path.Combine(recEmuPathToFile, settingsFileInfo.BaseFileName + ".msrv");
            if (IsVideoSyncFilenameValid(videoSyncFileName, settingsFileInfo.FileGuid, out var videoFileNames).IsOK())
            {
                if (videoFileNames != null)
                {
                    if (videoFileNames.Count > 0)
                    {
                        foreach (var vf in videoFileNames)
                        {
                            var videoFileNameWithPath = System.IO.Path.Combine(recEmuPathToFile, vf);
                            if (!System.IO.File.Exists(videoFileNameWithPath))
                            {
                                continue;
                            }

                            smartEventsFilenames.Add(videoFileNameWithPath);
                        }
                    }
                }
            }
            return smartEventsFilenames;
        }

        /// <summary>
        /// The out list is empty on every failure: missing file, unreadable file, no GUID in the
        /// header, or a GUID other than the recording's.
        /// </summary>
        private CaldaNor.ResultTuple IsVideoSyncFilenameValid(string filenameOfVideoSyncFile, Guid guid, out List<string> listOfVideoFileNames)
        {
            listOfVideoFileNames = new List<string>();
            if (!System.IO.File.Exists(filenameOfVideoSyncFile))
            {
                return CaldaNor.ResultTuple.CreateFailTuple($"File {filenameOfVideoSyncFile} not found!");
            }

            var readResult = Branelor.VideoControl.Sync.VideoSyncFileHandling.Read(filenameOfVideoSyncFile, out var videoSyncFile);
            if (!readResult.IsOK() || videoSyncFile?.Header?.FileGuid == null)
            {
                return CaldaNor.ResultTuple.CreateFailTuple($"Error reading file: {readResult.Message}");
            }

            var guidFromFile = videoSyncFile.Header.FileGuid;
            if (!guidFromFile.Equals(guid))
            {
                return CaldaNor.ResultTuple.CreateFailTuple("Guid does not match expected recording Guid!");
            }
            
            
            // On success the list comes straight from the file and may be null, which
            // IsEveryLinkFilename checks.
            listOfVideoFileNames = videoSyncFile.VideoFileNames;
            return CaldaNor.ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Enabled once a file name is known, including after a failed load, since HandleNewFile
        /// sets BaseFileName before checking the result.
        /// </summary>
        private bool CmdShowFileInfo_OnCanExecute(object param)
        {
            return !string.IsNullOrEmpty(BaseFileName);
        }

        private void CmdShowFileInfo_OnExecute(object param)
        {
            // The dialog's view model is built with no arguments, so nothing of the current file
            // is passed in.
            var dlgFileInfo = new DlgFileInfo();
            var vmDlgFileInfo = new DlgFileInfoViewModel();
            dlgFileInfo.DataContext = vmDlgFileInfo;
            dlgFileInfo.ShowDialog();
        }

        /// <summary>
        /// The auxiliary layout goes to the analog display only, placed at the current offset in
        /// milliseconds.
        /// </summary>
        public void SetAuxiliaryLayout(Branelor.MeaConfigurations.MeaLayout auxiliaryMeaLayout)
        {
            ExplorerDataDisplayVm.AnalogDisplayViewModel.SetLayout(auxiliaryMeaLayout, ExplorerDataDisplayVm.TimeOffsetInMilliSec, false);
        }

        /// <summary>
        /// The overview and the range overview get the same layout and array index so both show the
        /// same array; the overview also takes the current offset, interval and voltage range.
        /// </summary>
        public void SetLayout(Branelor.MeaConfigurations.MeaLayout meaLayout, ChannelStateMap selectedSettingsChannelStateMap, int arrayIndex)
        {

            ExplorerDataDisplayVm.ExplorerOverviewDisplayViewModel.SetLayout(meaLayout, selectedSettingsChannelStateMap, arrayIndex,
                ExplorerDataDisplayVm.TimeOffsetInMilliSec, ExplorerDataDisplayVm.TimeIntervalInMilliSec, ExplorerDataDisplayVm.ActualVoltageResolutionInterval);

            ExplorerDataDisplayVm.ExplorerRangeOverviewDisplayViewModel.SetLayout(meaLayout, arrayIndex);
        }

        /// <summary>
        /// Replaces the events view model with one tied to the view's events control; until this
        /// runs, axis moves skip the event cursor.
        /// </summary>
        public void SetView(RawDataExplorerUI view)
        {
            explorerEventsViewModel = new EventsExplorerCtrlViewModel(view.EventsExplorer);
        }

        /// <summary>
        /// The selection is written to the field directly, so filling the list does not send an
        /// array change to the explorer or touch the selected file's settings.
        /// </summary>
        public void InitMultiLinearSerialNumbers(List<SerialNumberInfo> multiLinearSerialNumbers, SerialNumberInfo selectedSerialNumber)
        {
            AvailableMultiLinearSerialNumbers.Clear();
            foreach (var item in multiLinearSerialNumbers)
            {
                AvailableMultiLinearSerialNumbers.Add(item);
            }
            selectedMultiLinearSerialNumber = selectedSerialNumber;
            OnChanged("SelectedMultiLinearSerialNumber");
        }

        /// <summary>
        /// Opens a file given by path with default streams and no forced dialogs; a null or empty
        /// path, a missing file, unreadable settings or no electrode stream all return silently.
        /// </summary>
        public void SetDataFileToOpen(string dataFileToOpen)
        {
            if (string.IsNullOrEmpty(dataFileToOpen))
            {
                return;
            }

            if (!System.IO.File.Exists(dataFileToOpen))
            {
                return;
            }

            if (!Branelor.DataInterface.SettingsFileInfo.GetSettingsFileInfoForFileList(dataFileToOpen, dataExplorerSettings.PathToConfigFiles, out var settingsFileInfo, true).IsOK())
            {
                return;
            }

            // Takes the first ElectrodeData stream, and only when the settings report electrode
            // raw data; otherwise the method stops below.
            BranelorSDK.Core.Streams.StreamID electrodeStreamId = null;
            if (settingsFileInfo.HasElectrodeRawData)
            {
                foreach (var streamId in settingsFileInfo.StreamIDs)
                {
                    if (streamId.SpecificType == EnStreamSpecificType.ElectrodeData)
                    {
                        electrodeStreamId = streamId;
                        break;
                    }
                }
            }

            // Takes the first Trigger stream when trigger events are reported; otherwise the file
            // opens without one.
            BranelorSDK.Core.Streams.StreamID triggerEventStreamId = null;
            if (settingsFileInfo.HasTriggerEvents)
            {
                foreach (var streamId in settingsFileInfo.StreamIDs)
                {
                    if (streamId.StreamType == EnStreamType.Trigger)
                    {
                        triggerEventStreamId = streamId;
                        break;
                    }
                }
            }

            if (electrodeStreamId == null)
            {
                return;
            }

            // Unlike OnSettingsFileSelected, this leaves the stream lists, their selections and
            // settingsFileInfoOfSelectedFile unchanged.
            HandleNewFile(settingsFileInfo, electrodeStreamId, triggerEventStreamId, false, false, false);
        }

        /// <summary>
        /// Stores the flag and asks bindings to reread IsPanlabEnabled.
        /// </summary>
        public void SetPanlabActive(bool panlabActive)
        {
            isPanlabActive = panlabActive;
            OnChanged(nameof(IsPanlabEnabled));
        }

        /// <summary>
        /// A TimeSpan tick is 100 ns, so microseconds times 1000 / 100 gives ticks: 2,000,000 µs
        /// becomes 20,000,000 ticks, which is 2 s.
        /// </summary>
        public void SetDuration(long startTimeInMicroSeconds, long durationInMicroSeconds)
        {
            MinimalAnalysisStartTime =  new TimeSpan(startTimeInMicroSeconds*1000/100);
            MaximalAnalysisStartTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);
            // Setting the start also raises the lowest allowed stop to the start, as the
            // AnalysisStartTime setter does.
            AnalysisStartTime = new TimeSpan(startTimeInMicroSeconds * 1000 / 100);
            MinimalAnalysisStopTime = new TimeSpan(startTimeInMicroSeconds * 1000 / 100);
            

            // Compares the current stop in microseconds with the duration; in both branches the
            // stop and its maximum end equal to the duration, and only the order of their
            // notifications differs.
            if (AnalysisStopTime.TotalMilliseconds * 1000.0 > durationInMicroSeconds)
            {
                AnalysisStopTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);
                MaximalAnalysisStopTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);
            }
            else
            {
                MaximalAnalysisStopTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);
                AnalysisStopTime = new TimeSpan(durationInMicroSeconds * 1000 / 100);
            }

            CurrentDateTimePartStart = DateTimePart.Second;
            CurrentDateTimePartStop = DateTimePart.Second;
            // Reader availability may have changed with the new file, so the flag that enables the
            // time pickers is refreshed.
            OnChanged("AllowAnalysisStartStopTimeChanges");
        }
        /// <summary>
        /// One selectable headstage or layout entry; equality uses SerialOrLayout and ArrayIndex
        /// and ignores DisplayString.
        /// </summary>
        public class SerialNumberInfo : IEquatable<SerialNumberInfo>
        {
            private string serialOrLayout;
            private int arrayIndex;

            public string SerialOrLayout
            {
                get => serialOrLayout;
                set => serialOrLayout = value;
            }

            public int ArrayIndex
            {
                get => arrayIndex;
                set => arrayIndex = value;
            }

            /// <summary>
            /// The text shown for the entry in the view; it plays no part in equality or the hash.
            /// </summary>
            public string DisplayString { get; set ; }

            public SerialNumberInfo(string serialOrLayout, int arrayIndex, string displayString)
            {
                SerialOrLayout = serialOrLayout;
                ArrayIndex = arrayIndex;
                DisplayString = displayString;
            }

            /// <summary>
            /// Any object that is not a SerialNumberInfo becomes null here and compares unequal.
            /// </summary>
            public override bool Equals(object o)
            {
                return Equals(o as SerialNumberInfo);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // A null serial hashes as 0, and unchecked lets the multiply by 397 wrap
                    // instead of throwing; equal objects share serial and index, so they get equal
                    // hashes.
                    return ((SerialOrLayout != null) ? SerialOrLayout.GetHashCode() : 0) * 397 ^ ArrayIndex;
                }
            }

            public bool Equals(SerialNumberInfo other)
            {
                if (other == null)
                    return false;

                if (ReferenceEquals(this, other))
                    return true;

                // Ordinal string comparison, so "abc" and "ABC" differ; two null serials with the
                // same index are equal.
                if (string.Equals(serialOrLayout, other.serialOrLayout) && arrayIndex == other.arrayIndex)
                    return true;

                return false;
            }
        }
    }
}
