/*
 * View model behind the file-open dialog. LoadDataFiles walks the data directory recursively for
 * settings files and wraps each readable one through the subclass's GetSettingsFileInfoViewModel.
 * Choosing an entry through SelectedFileInfo reads its settings to fill the multiwell layout, the
 * MEA layout and the stream lists offered for data and trigger events, picked by explorer type.
 * The sort command is passed on to the DlgOpenFile window given to the constructor. Panlab-related
 * flags start from the constructor argument and are re-evaluated for each selected device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Branelor.DataInterface;
using CaldaNor;
using GalteLio.Persistence;
using BranelorSDK.Core.Streams;
using WpfTools.MVVM;

namespace ExplorerPlugins.Common.OpenFileDlg
{
    public abstract class DlgOpenFileViewModel : ViewModelBase
    {
        /// <summary>
        /// The window whose SortColumn receives sort commands; it stays null when the parameterless
        /// constructor was used.
        /// </summary>
        private readonly DlgOpenFile dialogOpenFile;
        /// <summary>
        /// Decides which stream types SelectedFileInfo offers; it is fixed at construction.
        /// </summary>
        private readonly EnExplorerType explorerType;
        private readonly bool isCampden;
        private int multiWellLayoutType;
        private SettingsFileInfoViewModel selectedFileInfo;
        private ObservableCollection<FileStreamInfo> selectedFileStreamInfos;
        private ObservableCollection<FileStreamInfo> selectedTriggerEventFileStreamInfos;
        private bool isPanlabCheckBoxEnabled;

        public string DataFilePath { get; }

        /// <summary>
        /// Passed to every settings-file read in this class, together with each file's own data
        /// path.
        /// </summary>
        private string ConfigFilePath { get; }

        public ICommand CmdSortColumn { get; set; }

        public int MultiWellLayoutType
        {
            get { return this.multiWellLayoutType; }
            set
            {
                this.multiWellLayoutType = value;
                this.OnChanged("MultiWellLayoutType");
            }
        }

        /// <summary>
        /// Lets each derived view model wrap a file's settings info in its own item type;
        /// LoadDataFiles calls it once per readable file.
        /// </summary>
        protected abstract SettingsFileInfoViewModel GetSettingsFileInfoViewModel(SettingsFileInfo info);

        public Visibility IsCampdenVisibility => this.isCampden ? Visibility.Visible : Visibility.Collapsed;

        public bool IsPanlabEvents { get; set; }

        public bool IsPanlabCheckBoxEnabled
        {
            get => this.isPanlabCheckBoxEnabled;
            set
            {
                this.isPanlabCheckBoxEnabled = value;
                this.OnChanged("IsPanlabCheckBoxEnabled");
            } 
        }

        public bool ForceOpenAbetFileDialog { get; set; }

        public bool ForceOpenPanlabSmartEventsFileDialog { get; set; }

        public bool ForceOpenAnnotationFileDialog { get; set; }

        public ObservableCollection<SettingsFileInfoViewModel> SettingsFileInfos { get; set; }

        public ObservableCollection<FileStreamInfo> SelectedFileStreamInfos
        {
            get { return this.selectedFileStreamInfos; }
            set
            {
                this.selectedFileStreamInfos = value;
                this.OnChanged("SelectedFileStreamInfos");
            }
        }

        public ObservableCollection<FileStreamInfo> SelectedTriggerEventFileStreamInfos
        {
            get { return this.selectedTriggerEventFileStreamInfos; }
            set
            {
                this.selectedTriggerEventFileStreamInfos = value;
                this.OnChanged("SelectedTriggerEventFileStreamInfos");
            }
        }

        public FileStreamInfo SelectedFileStreamInfo { get; set; }

        /// <summary>
        /// Falls back to the first entry of SelectedFileStreamInfos when the chosen stream info
        /// carries no StreamID. That fallback needs the list to hold at least one entry, or the
        /// indexer throws.
        /// </summary>
        public StreamID SelectedStreamID => this.SelectedFileStreamInfo.StreamID == null ? this.SelectedFileStreamInfos[0].StreamID : this.SelectedFileStreamInfo.StreamID;

        public Visibility FileStreamInfoVisibility { get; set; }

        public SettingsFileInfoViewModel SelectedFileInfo
        {
            get { return this.selectedFileInfo; }
            set
            {
                this.selectedFileInfo = value;
                // Setting this property reads the chosen file's settings at once, so the value
                // must not be null. If the settings file cannot be opened, only the selection
                // changes, and the layout and stream lists keep their previous contents.
                SettingsFileHandler settingsFileHandler = new SettingsFileHandler(this.selectedFileInfo.SettingsFileInfo.PathToDataFiles, this.ConfigFilePath);
                StreamSettingsPersistent streamSettingsPersistent;
                ExperimentSettingsInfo expSettingsInfo;
                if (settingsFileHandler.OpenSettingsFile(this.selectedFileInfo.FileName, out streamSettingsPersistent, false, out expSettingsInfo).IsOK())
                {
                    this.MultiWellLayoutType = streamSettingsPersistent.RecorderDataFileSettings.MultiwellType;
                    // The MEA layout and array index change on the item itself, so
                    // SettingsFileInfos is announced as changed for bindings to re-read it.
                    this.selectedFileInfo.MeaLayout = StreamSettings.GetMeaLayout(streamSettingsPersistent.AllSettings);
                    this.selectedFileInfo.SelectedArrayIndex = 0;
                    this.OnChanged("SettingsFileInfos");
                    // The raw data explorer offers analog streams of the raw, auxiliary and
                    // digital kinds. The spike and sweep explorers build their lists in their own
                    // view models, and any other explorer type throws ArgumentOutOfRangeException.
                    switch (this.explorerType)
                    {
                        case EnExplorerType.RawDataExplorer:
                            {
                                this.selectedFileStreamInfos = new ObservableCollection<FileStreamInfo>(ExplorerViewModelBase.GetFileStreamInfosForSpecificTypes(this.selectedFileInfo.SettingsFileInfo.StreamIDs, new List<Tuple<EnStreamType, EnStreamSpecificType>>
                                {
                                    Tuple.Create(EnStreamType.AnalogStream, EnStreamSpecificType.Raw),
                                    Tuple.Create(EnStreamType.AnalogStream, EnStreamSpecificType.Auxiliary),
                                    Tuple.Create(EnStreamType.AnalogStream, EnStreamSpecificType.Digital)
                                }));
                                break;
                            }
                        case EnExplorerType.SpikeExplorer:
                            this.selectedFileStreamInfos = new ObservableCollection<FileStreamInfo>(EvraNo.SpikeExplorerViewModel.CreateFileStreamInfos(this.selectedFileInfo.SettingsFileInfo.StreamIDs));
                            break;
                        case EnExplorerType.SweepExplorer:
                            this.selectedFileStreamInfos = new ObservableCollection<FileStreamInfo>(SyreNor.SweepExplorerViewModel.CreateFileStreamInfos(this.selectedFileInfo.SettingsFileInfo.StreamIDs));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    // Trigger event sources come from the same stream IDs for every explorer type.
                    // Both lists are assigned to their fields, bypassing the setters, so their
                    // change notifications are raised by hand below.
                    this.selectedTriggerEventFileStreamInfos = new ObservableCollection<FileStreamInfo>(ExplorerViewModelBase.GetFileStreamInfosForDataSources(this.selectedFileInfo.SettingsFileInfo.StreamIDs));
                    this.OnChanged("SelectedFileStreamInfos");
                    this.OnChanged("SelectedTriggerEventFileStreamInfos");
                    // The Panlab check box is enabled or disabled for each file, only for W2100
                    // and ME2100 devices, overriding the value set in the constructor;
                    // IsPanlabEvents itself is not changed.
                    this.IsPanlabCheckBoxEnabled = selectedFileInfo.SettingsFileInfo.DeviceID.IsW2100Device() || selectedFileInfo.SettingsFileInfo.DeviceID.IsMe2100Device();
                }
            }
        }

        /// <summary>
        /// Sets up only the empty collections and the sort command; DataFilePath, ConfigFilePath
        /// and the dialog reference stay null.
        /// </summary>
        protected DlgOpenFileViewModel()
        {
            this.SettingsFileInfos = new ObservableCollection<SettingsFileInfoViewModel>();
            this.CmdSortColumn = new ActionCommand(this.OnSortColumn, this.CanSortColumn);
            this.SelectedFileStreamInfos = new ObservableCollection<FileStreamInfo>();
            this.SelectedFileStreamInfo = new FileStreamInfo();
            this.selectedTriggerEventFileStreamInfos = new ObservableCollection<FileStreamInfo>();
        }

        protected DlgOpenFileViewModel(string dataFilePath, string configFilePath, DlgOpenFile dlg, EnExplorerType explorerType, bool isCampden, bool isPanlab)
        {
            this.DataFilePath = dataFilePath;
            this.ConfigFilePath = configFilePath;
            this.dialogOpenFile = dlg;
            this.explorerType = explorerType;
            this.isCampden = isCampden;
            this.IsPanlabEvents = isPanlab;
            // The Panlab check box starts enabled exactly when Panlab events are requested, until
            // a file selection re-evaluates it.
            this.IsPanlabCheckBoxEnabled = isPanlab;
            this.SettingsFileInfos = new ObservableCollection<SettingsFileInfoViewModel>();
            this.CmdSortColumn = new ActionCommand(this.OnSortColumn, this.CanSortColumn);
            this.SelectedFileStreamInfos = new ObservableCollection<FileStreamInfo>();
            this.SelectedFileStreamInfo = new FileStreamInfo();
            this.selectedTriggerEventFileStreamInfos = new ObservableCollection<FileStreamInfo>();
        }

        /// <summary>
        /// Rebuilds SettingsFileInfos from scratch and returns the full paths of settings files
        /// whose info could not be read. The search result's status is ignored, so a missing
        /// directory, or one with no matches, simply yields an empty list and an empty return
        /// value.
        /// </summary>
        public List<string> LoadDataFiles()
        {
            var problemFiles = new List<string>();
            this.SettingsFileInfos.Clear();
            foreach (var datafile in GetFiles().Item2)
            {
                SettingsFileInfo sfi;
                if (SettingsFileInfo.GetSettingsFileInfoForFileList(datafile, this.ConfigFilePath, out sfi, true).IsOK())
                {
                    var viewModel = this.GetSettingsFileInfoViewModel(sfi);
                    this.SettingsFileInfos.Add(viewModel);
                }
                else
                {
                    problemFiles.Add(datafile);
                }
            }
            return problemFiles;
        }

        private Tuple<ResultTuple, List<string>> GetFiles()
        {
            return GetFilesWithExtensionInDirectory(SettingsFileHandler.SettingsExtension, this.DataFilePath);
        }

        /// <summary>
        /// Returns a fail status when the directory is missing or nothing matched, but always
        /// returns the list as well, which is empty in those cases.
        /// </summary>
        private static Tuple<ResultTuple, List<string>> GetFilesWithExtensionInDirectory(string fileExtension, string directoryPath, bool isrecursive = true)
        {
            var filesWithExtension = new List<string>();

            var directoryInfo = new DirectoryInfo(directoryPath);
            ResultTuple res;

            if (!directoryInfo.Exists)
            {
                res = ResultTuple.CreateFailTuple("Directory " + directoryInfo.Name + " does not exist");
            }
            else
            {
                GetFilesWithExtensionInDirectory(filesWithExtension, fileExtension, directoryPath, isrecursive);

                res = filesWithExtension.Count == 0 ? ResultTuple.CreateFailTuple("no " + fileExtension + " data files found") : ResultTuple.CreateOkTuple();
            }
            return new Tuple<ResultTuple, List<string>>(res, filesWithExtension);
        }

        /// <summary>
        /// Depth-first recursion that appends matching full paths to the shared list; the files of
        /// a directory come before those of its subdirectories.
        /// </summary>
        private static void GetFilesWithExtensionInDirectory(List<string> filesWithExtension, string fileExtension, string directoryPath, bool isrecursive)
        {
            var directoryInfo = new DirectoryInfo(directoryPath);

            if (!directoryInfo.Exists) return;

            FileInfo[] fileInfos = null;
            try
            {
                fileInfos = directoryInfo.GetFiles("*." + fileExtension);
            }
            catch (UnauthorizedAccessException)
            {
                // Can fail when accessing certain directories (appdata).
                // Problem could be avoided by starting application "as administrator".
            }

            // A directory whose files could not be listed is skipped along with all of its
            // subdirectories, because the recursion below is never reached.
            if (fileInfos == null) return;

            foreach (var fi in fileInfos)
            {
                // Otherwise, "*.abe" also  matches ".abe.meta" files...
                if (fi.Extension != "." + fileExtension) continue;

                filesWithExtension.Add(fi.FullName);
            }

            if (!isrecursive) return;

            foreach (var di in directoryInfo.GetDirectories())
            {
                GetFilesWithExtensionInDirectory(filesWithExtension, fileExtension, di.FullName, true);
            }
        }

        private bool CanSortColumn(object arg)
        {
            return true;
        }

        private void OnSortColumn(object arg)
        {
            // The command parameter must be a column tag string that DlgOpenFile.SortColumn
            // understands, such as StartTimeColumn.
            this.dialogOpenFile.SortColumn((string)arg);
        }
    }
}
