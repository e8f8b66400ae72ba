/*
 * View model behind the options dialog that holds several data folders and lets the user pick new
 * ones. Each folder is set through a property setter that keeps an existing folder or creates a
 * missing one. If creation fails, the setter falls back to a folder that ConfigFileHelper derives
 * from the Personal special folder and the assembly name, then raises a change notification.
 * Folder buttons run commands that call ChoosePath with a string key; the key picks the starting
 * folder, the title and, after confirmation, the property that receives the chosen path. The
 * constructor copies paths from ApplicationSettings, then SetCommands builds the commands, loads
 * the Campden and Panlab paths and fills the recorder disk-space text.
 */
using BranelorWpfFolderBrowser;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using CaldaNor;
using WpfTools.MVVM;
using File = System.IO.File;

namespace AnalyzerMain.OptionsDialog {
    internal class DlgOptionsViewModel : ViewModelBase {
        private string pathToExperimenterDataFiles;
        /// <summary>
        /// Source of the Campden and Panlab paths and the Panlab flag read in SetCommands; only
        /// read here, and null when the parameterless constructor is used.
        /// </summary>
        private readonly ApplicationSettings appSettings;
        /// <summary>
        /// Owner passed to the folder browser so it opens modally over the options dialog.
        /// </summary>
        private readonly Window optionsDialogWindow;

        #region Public Properties
		#region Commands
		public ICommand CmdChangeExperimenterDataPath { get; set; }
        public ICommand CmdChangeRackPath { get; set; }
        public ICommand CmdChangeRecorderPath { get; set; }
        public ICommand CmdChangeCampdenAbetPath { get; set; }
        public ICommand CmdChangeCampdenVideoPath { get; set; }
        public ICommand CmdChangePanlabSmartEventPath { get; set; }
        public ICommand CmdChangePanlabVideoPath { get; set; }
		#endregion
		string pathToRackFiles;
        public string PathToRackFiles {
            get => pathToRackFiles;
            // A missing folder is created on the spot. If that throws, for example on an invalid
            // or inaccessible path, the stored path becomes the fallback folder instead, so the
            // getter can return a different path than the one set. The change event fires in every
            // case.
            set {
                if (Directory.Exists(value)) {
                    pathToRackFiles = value;
                } else {
                    try {
                        Directory.CreateDirectory(value);
                        pathToRackFiles = value;
                    } catch (Exception) {
                        pathToRackFiles = ConfigFileHelper.GetSpecialFolderCompanyProductPath(
                            Environment.SpecialFolder.Personal,
                            Assembly.GetExecutingAssembly().GetName().Name);
                    }
                }
                OnChanged(nameof(PathToRackFiles));
            }
        }
        /// <summary>
        /// Same exists/create/fallback rule as the PathToRackFiles setter, written into the backing
        /// field passed by ref so several setters can share it. Directory.Exists returns false for
        /// null and CreateDirectory then throws, so a null path ends at the fallback folder.
        /// </summary>
        private void checkIfPathExists(string pathInsert, ref string pathTarget) {
            if (!Directory.Exists(pathInsert)) {
                try {
                    Directory.CreateDirectory(pathInsert);
                    pathTarget = pathInsert;
                } catch (Exception) {
                    pathTarget = ConfigFileHelper.GetSpecialFolderCompanyProductPath(
                        Environment.SpecialFolder.Personal,
                        Assembly.GetExecutingAssembly().GetName().Name);
                }
            } else {
                pathTarget = pathInsert;
            }
        }
        private string pathToCampdenAbetFiles;
        public string PathToCampdenAbetFiles {
            get => pathToCampdenAbetFiles;
            set {
                checkIfPathExists(value, ref pathToCampdenAbetFiles);
                OnChanged(nameof(PathToCampdenAbetFiles));
            }
        }
        private string pathToCampdenVideoFiles;
        public string PathToCampdenVideoFiles {
            get => pathToCampdenVideoFiles;
            set {
                checkIfPathExists(value, ref pathToCampdenVideoFiles);
                OnChanged(nameof(PathToCampdenVideoFiles));
            }
        }
        private string pathToPanlabSmartEventFiles;
        public string PathToPanlabSmartEventFiles {
            get => pathToPanlabSmartEventFiles;
            set {
                checkIfPathExists(value, ref pathToPanlabSmartEventFiles);
                OnChanged(nameof(PathToPanlabSmartEventFiles));
            }
        }
        private string pathToPanlabVideoFiles;
        public string PathToPanlabVideoFiles {
            get => pathToPanlabVideoFiles;
            set {
                checkIfPathExists(value, ref pathToPanlabVideoFiles);
                OnChanged(nameof(PathToPanlabVideoFiles));
            }
        }
        public string PathToExperimenterDataFiles {
            get => pathToExperimenterDataFiles;
            set {
                // Null is ignored here, keeping the old value and raising no event, whereas the
                // Campden and Panlab setters turn null into the fallback folder.
                if (value != null) {
                    checkIfPathExists(value, ref pathToExperimenterDataFiles);
                    OnChanged(nameof(PathToExperimenterDataFiles));
                }
            }
        }
        private string pathToRecorderDataFiles;
        public string PathToRecorderDataFiles {
            get => pathToRecorderDataFiles;
            set { 
                if ( value != null ) {
                    checkIfPathExists(value, ref pathToRecorderDataFiles);
                    OnChanged(nameof(PathToRecorderDataFiles));
                }
            }
        }
        private string availableRecorderDiskSpace;
        public string AvailableRecorderDiskSpace { get => availableRecorderDiskSpace; private set { availableRecorderDiskSpace = value; OnChanged(nameof(AvailableRecorderDiskSpace)); } }
		/// <summary>
		/// Fixed at construction; decides whether SetCommands loads the Campden paths and creates
		/// their two commands.
		/// </summary>
		public bool IsCampden { get; }

		private bool isPanlab;
		public bool IsPanlab { get => isPanlab; set { isPanlab = value; OnChanged(nameof(IsPanlab)); } }

		#endregion

		#region Constructors
		/// <summary>
		/// With no settings, SetCommands skips the Campden block because IsCampden is false and
		/// skips the Panlab paths because appSettings is null, so those paths stay null.
		/// </summary>
		public DlgOptionsViewModel() {
            SetCommands();
        }

        /// <summary>
        /// The path properties are assigned through their setters before appSettings is stored, so
        /// missing folders are created or replaced here. IsCampden and appSettings must be set
        /// before SetCommands, which reads both.
        /// </summary>
        public DlgOptionsViewModel(ApplicationSettings applicationSettings, Window window, bool IsCampden, bool isTestMode ) {
            PathToRackFiles = applicationSettings.PathToRackFiles;
            PathToExperimenterDataFiles = applicationSettings.PathToExperimenterDataFiles;
            PathToRecorderDataFiles = applicationSettings.PathToRecorderDataFiles;
            appSettings = applicationSettings;
            optionsDialogWindow = window;
            this.IsCampden = IsCampden;
            IsTestMode = isTestMode;
            IniFilePath = applicationSettings.GetIniFilePath();
            SetCommands();
        }

        public bool IsTestMode { get; }

        public string IniFilePath { get; }
        #endregion

        #region Private Methods
        private void SetCommands() {
            CmdChangeExperimenterDataPath = new ActionCommand(CmdChangeExperimenterDataPathDoWork, CmdChangeExperimenterDataPathCanWork);
            CmdChangeRackPath = new ActionCommand(CmdChangeRackPathDoWork, CmdChangeRackPathCanWork);
            CmdChangeRecorderPath = new ActionCommand(CmdChangeRecorderPathDoWork, CmdChangeRecorderPathCanWork);
            // When IsCampden is false, the Campden commands stay null, so bindings to them get no
            // command.
            if (IsCampden) {
                PathToCampdenAbetFiles = appSettings.PathToCampdenAbetFiles;
                PathToCampdenVideoFiles = appSettings.PathToCampdenVideoFiles;
                CmdChangeCampdenAbetPath = new ActionCommand(CmdChangeCampdenAbetPathDoWork, CmdChangeCampdenAbetPathCanWork);
                CmdChangeCampdenVideoPath = new ActionCommand(CmdChangeCampdenVideoPathDoWork, CmdChangeCampdenVideoPathCanWork);
            }
            // Panlab commands are always set up; the paths come from the settings when there are
            // any. Only the group's visibility follows IsPanlab.
            if (appSettings != null) {
                PathToPanlabSmartEventFiles = appSettings.PathToPanlabSmartEventFiles;
                PathToPanlabVideoFiles = appSettings.PathToPanlabVideoFiles;
                IsPanlab = appSettings.IsPanlabEnabled;
            }
            CmdChangePanlabSmartEventPath = new ActionCommand(CmdChangePanlabSmartEventPathDoWork, CmdChangePanlabSmartEventPathCanWork);
            CmdChangePanlabVideoPath = new ActionCommand(CmdChangePanlabVideoPathDoWork, CmdChangePanlabVideoPathCanWork);

            // Reads the recorder backing field, so the text reflects the path after its setter has
            // created or replaced it.
            AvailableRecorderDiskSpace = GetDiskSpaceText();
        }

        /// <summary>
        /// Every folder command is always enabled.
        /// </summary>
        private bool CmdChangeExperimenterDataPathCanWork(object arg) {
            return true;
        }

        private void CmdChangeExperimenterDataPathDoWork(object obj) {
            ChoosePath("Analyzer");
        }

        private bool CmdChangeRackPathCanWork(object arg) {
            return true;
        }

        private void CmdChangeRackPathDoWork(object obj) {
            ChoosePath("Rack");
        }

        private bool CmdChangeRecorderPathCanWork(object arg) {
            return true;
        }

        private void CmdChangeRecorderPathDoWork(object obj) {
            ChoosePath("Recorder");
        }

        private bool CmdChangeCampdenAbetPathCanWork(object arg) {
            return true;
        }

        private void CmdChangeCampdenAbetPathDoWork(object obj) {
            ChoosePath("CampdenAbetPath");
        }

        private bool CmdChangeCampdenVideoPathCanWork(object arg) {
            return true;
        }

        private void CmdChangeCampdenVideoPathDoWork(object obj) {
            ChoosePath("CampdenVideoPath");
        }

        private bool CmdChangePanlabSmartEventPathCanWork(object arg) {
            return true;
        }

        private void CmdChangePanlabSmartEventPathDoWork(object obj) {
            ChoosePath("PanlabSmartEventsPath");
        }

        private bool CmdChangePanlabVideoPathCanWork(object arg) {
            return true;
        }

        private void CmdChangePanlabVideoPathDoWork(object obj) {
            ChoosePath("PanlabVideoPath");
        }

        /// <summary>
        /// Shared by every folder command. The overload sets the start folder for the key, and the
        /// title includes the key, e.g. "Rack" gives "Choose Rack Data File Directory". Only a true
        /// dialog result writes the chosen folder back; a cancel leaves every path unchanged.
        /// </summary>
        private void ChoosePath(string typeName) {
            var folderBrowserDialog = new WPFFolderBrowserDialog();
            ChoosePath(typeName, folderBrowserDialog);
            folderBrowserDialog.Title = $"Choose {typeName} Data File Directory";
            if (folderBrowserDialog.ShowDialog(optionsDialogWindow) == true) {
                CheckToInitialize(typeName, folderBrowserDialog);
            }
        }
        /// <summary>
        /// The chosen folder goes through the property setter, so it may still be replaced by the
        /// fallback folder. Only the recorder case refreshes the disk-space text, which depends on
        /// that path alone. Keys must match those used in the DoWork methods and the ChoosePath
        /// overload; an unknown key writes nothing.
        /// </summary>
        private void CheckToInitialize(string typeName, WPFFolderBrowserDialog folderBrowserDialog) {
            switch (typeName) {
                case "Analyzer":
                    PathToExperimenterDataFiles = folderBrowserDialog.FileName;
                    break;
                case "Rack":
                    PathToRackFiles = folderBrowserDialog.FileName;
                    break;
                case "Recorder":
                    PathToRecorderDataFiles = folderBrowserDialog.FileName;
                    AvailableRecorderDiskSpace = GetDiskSpaceText();
                    break;
                case "CampdenAbetPath":
                    PathToCampdenAbetFiles = folderBrowserDialog.FileName;
                    break;
                case "CampdenVideoPath":
                    PathToCampdenVideoFiles = folderBrowserDialog.FileName;
                    break;
                case "PanlabSmartEventsPath":
                    PathToPanlabSmartEventFiles = folderBrowserDialog.FileName;
                    break;
                case "PanlabVideoPath":
                    PathToPanlabVideoFiles = folderBrowserDialog.FileName;
                    break;
            }
        }
        /// <summary>
        /// Starts the browser at the current value of the path named by the key; an unknown key
        /// leaves InitialDirectory untouched.
        /// </summary>
        private void ChoosePath(string typeName, WPFFolderBrowserDialog folderBrowserDialog) {
            switch (typeName) {
                case "Analyzer":
                    folderBrowserDialog.InitialDirectory = PathToExperimenterDataFiles;break;
                case "Rack":
                    folderBrowserDialog.InitialDirectory = PathToRackFiles;
                    break;
                case "Recorder":
                    folderBrowserDialog.InitialDirectory = PathToRecorderDataFiles;
                    break;
                case "CampdenAbetPath":
                    folderBrowserDialog.InitialDirectory = PathToCampdenAbetFiles;
                    break;
                case "CampdenVideoPath":
                    folderBrowserDialog.InitialDirectory = PathToCampdenVideoFiles;
                    break;
                case "PanlabSmartEventsPath":
                    folderBrowserDialog.InitialDirectory = PathToPanlabSmartEventFiles;
                    break;
                case "PanlabVideoPath":
                    folderBrowserDialog.InitialDirectory = PathToPanlabVideoFiles;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows whole gigabytes only, e.g. 5,500,000,000 free bytes gives "5 GB free".
        /// </summary>
        private string GetDiskSpaceText() {
            var freeBytes = GetDiskFreeSpaceInGBytes(pathToRecorderDataFiles);
            return $"{freeBytes} GB free";
        }

        /// <summary>
        /// Divides the caller-available free bytes by 1073741824 (2^30) using integer division,
        /// which drops the fraction. If the value stays at its initial -1, the result is 0.
        /// </summary>
        private static long GetDiskFreeSpaceInGBytes(string path) {
            long freeBytesAvailable = -1;
            long totalNumberOfBytes = -1;
            long totalNumberOfFreeBytes = -1;
            DiskFreeSpace.GetDiskFreeSpaceEx(path, ref freeBytesAvailable, ref totalNumberOfBytes, ref totalNumberOfFreeBytes);
            return freeBytesAvailable / 1073741824L;
        }
        #endregion
    }
}
