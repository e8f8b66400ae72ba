/*
 * Loads the application's settings from two INI files and writes changed values back. First a
 * special INI in the ConfigFiles folder beside the executing assembly is read to set the edition,
 * and the edition yields ProgramName. ProgramName then picks the per-user INI file through
 * ConfigFileHelper and names the default document folders. The GUI and Config sections are read
 * into properties, with a default for each missing key. Each Save method writes only its own group
 * of keys and then saves the file.
 */
namespace AnalyzerMain
{
    using GalteLio.Tools;
    using Branelor.DeviceTools;
    using CaldaNor;
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Application specific settings
    /// </summary>
    public class ApplicationSettings
    {
        #region Private Fields
        
        /// <summary>
        /// This relative folder name is resolved against AssemblyDirectory, not the working
        /// directory, so it does not matter where the process was started.
        /// </summary>
        private static string configurationFileDirectory = "ConfigFiles";

        /// <summary>
        /// Section names are shared by the read and save methods, so a key must use the same
        /// section in both or it will not reload.
        /// </summary>
        private const string GuiSection = "GUI";
        private const string ConfigSection = "Config";
		/// <summary>
		/// Only a file name. ConfigFileHelper places it in a per-user folder chosen with
		/// ProgramName.
		/// </summary>
		private const string AppIniUserFileName = "Multi Channel Analyzer.ini";

        /// <summary>
        /// Lives in ConfigurationFilePath. Its Application key selects the edition.
        /// </summary>
        private const string AppIniSpecialApplication = "SpecialApplication.ini";
        private const string SpecialSection = "SpecialApplication";

        /// <summary>
        /// Read once, in the constructor. No method in this class writes to it.
        /// </summary>
        private IniFileHandler specialIniFileHandler = null;
        /// <summary>
        /// The per-user INI. Every Save method writes through this handler.
        /// </summary>
        private IniFileHandler iniFileHandler = null;
        /// <summary>
        /// Full path of the per-user INI, kept for GetIniFilePath.
        /// </summary>
        private string iniFile = null;

		#endregion

		#region Properties

        public bool RestoreMainWindow
        {
            get; 
            set;
        }
		
		public bool RestoreDockingManager
        {
            get; 
            set;
        }

        //GUI-Section
        public int WindowHeight
        {
            get; 
            set;
        }
		
		public int WindowWidth
        {
            get; 
            set;
        }
		
		public int WindowTop
        {
            get; 
            set;
        }
		
		public int WindowLeft
        {
            get; 
            set;
        }
		
		/// <summary>
		/// Stored as a plain int. When the key is missing the default is 0.
		/// </summary>
		public int WindowState
        {
            get; 
            set;
        }
        
		//Config-Section
        public string PathToRackFiles
        {
            get; 
            set;
        }

        public string PathToExperimenterDataFiles
        {
            get;
            set;
        }

        public string PathToRecorderDataFiles
        {
            get;
            set;
        }

        public string PathToUserConfigFiles
        {
            get;
            set;
        }

        public string PathToCampdenAbetFiles
        {
            get;
            set;
        }

        public string PathToCampdenVideoFiles
        {
            get;
            set;
        }

        public string PathToCustomLayouts
        {
            get;
            set;
        }

        public string PathToPanlabSmartEventFiles
        {
            get;
            set;
        }

        public string PathToPanlabVideoFiles
        {
            get;
            set;
        }

        public bool IsPanlabEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Read from the GUI section with a default of 800 by 640, but none of the Save methods
        /// writes it back.
        /// </summary>
        public int CampdenVideoWidth
        {
            get;
            set;
        }

        public int CampdenVideoHeight
        {
            get;
            set;
        }

        /// <summary>
        /// Has a private setter and no Save method covers it, so it changes only when the INI is
        /// edited by hand. The default is 2.
        /// </summary>
        public int DiagramConnectorType
        {
            get;
            private set;
        }

        public bool IsLineRoutingEnabled
        {
            get; private set;
        }

        public bool EventDisplayShowEmptyEventChannels
        {
            get; private set;
        }

        /// <summary>
        /// Uses the location of the assembly holding this code, so the result does not depend on
        /// the current directory.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// For an assembly in folder D, this gives D\ConfigFiles.
        /// </summary>
        public static string ConfigurationFilePath
        {
            get
            {
                return Path.Combine(AssemblyDirectory, configurationFileDirectory);
            }
        }

        /// <summary>
        /// Retrieves the Edition of the Analyzer.
        /// </summary>
        public GeneralTools.EnEdition AnalyzerEdition { get; private set; }

        /// <summary>
        /// Retrieves the product name of the current edition.
        /// </summary>
        public string ProgramName
        {
            // Depends on AnalyzerEdition, so it only gives the right name after
            // ReadFromSpecialIniFile has run.
            get
            {
                return GeneralTools.GetAnalyzerProductName(AnalyzerEdition);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public ApplicationSettings()
        {
            // Read app INI file

            string configFilesPath = Path.Combine(ConfigurationFilePath, AppIniSpecialApplication);
            specialIniFileHandler = new IniFileHandler(configFilesPath, false);

            // Must run before ConfigFileHelper is created, because ProgramName, which depends on
            // the edition, picks the per-user INI location.
            ReadFromSpecialIniFile();

            ConfigFileHelper helper = new ConfigFileHelper(AppIniUserFileName, ProgramName);
            // This local shadows the field and is copied into it on the next line.
            string iniFile = helper.GetUserAppDataIniFileName(true);

            this.iniFile = iniFile;
            iniFileHandler = new IniFileHandler(iniFile, false);
			
			// The Campden and Panlab reads are public too, so callers can reload just those paths
			// later.
			ReadFromIniFile();
            ReadCampdenPathsFromIni();
            ReadPanlabPathsFromIni();
		}

        #endregion

        #region Interface

        public string GetIniFilePath()
        {
            return iniFile;
        }

        /// <summary>
        /// Writes the seven window and layout keys and then calls Save. Without that call the
        /// values would stay only in the handler.
        /// </summary>
        public void SaveGuiToIni()
        {
            iniFileHandler[GuiSection].SetBool("RestoreMainWindow", RestoreMainWindow);
            iniFileHandler[GuiSection].SetBool("RestoreDockingManager", RestoreDockingManager);
            iniFileHandler[GuiSection].SetInt("WindowHeight", WindowHeight);
            iniFileHandler[GuiSection].SetInt("WindowWidth", WindowWidth);
            iniFileHandler[GuiSection].SetInt("WindowTop", WindowTop);
            iniFileHandler[GuiSection].SetInt("WindowLeft", WindowLeft);
            iniFileHandler[GuiSection].SetInt("WindowState", WindowState);

            iniFileHandler.Save();
        }

        /// <summary>
        /// Writes five folder paths. The Campden and Panlab paths have their own save methods.
        /// </summary>
        public void SavePathsToIni()
        {
            iniFileHandler[ConfigSection].SetString("PathToRackFiles", PathToRackFiles);
            iniFileHandler[ConfigSection].SetString("PathToExperimenterDataFiles", PathToExperimenterDataFiles);
            iniFileHandler[ConfigSection].SetString("PathToRecorderDataFiles", PathToRecorderDataFiles);
            iniFileHandler[ConfigSection].SetString("PathToUserConfigFiles", PathToUserConfigFiles);
            iniFileHandler[ConfigSection].SetString("PathToCustomLayouts", PathToCustomLayouts);

            iniFileHandler.Save();
        }


        public void SaveCampdenPathsToIni()
        {
            iniFileHandler[ConfigSection].SetString("PathToCampdenAbetFiles", PathToCampdenAbetFiles);
            iniFileHandler[ConfigSection].SetString("PathToCampdenVideoFiles", PathToCampdenVideoFiles);

            iniFileHandler.Save();
        }

        public void SavePanlabPathsToIni()
        {
            iniFileHandler[ConfigSection].SetString("PathToPanlabSmartEventFiles", PathToPanlabSmartEventFiles);
            iniFileHandler[ConfigSection].SetString("PathToPanlabVideoFiles", PathToPanlabVideoFiles);
            iniFileHandler[ConfigSection].SetBool("IsPanlabEnabled", IsPanlabEnabled);

            iniFileHandler.Save();
        }

        #endregion

        #region Private Methods

        private void ReadFromSpecialIniFile()
        {
            // A missing key falls back to Professional. Enum.Parse is case-sensitive and throws
            // for an unknown name, so "Application=Light" gives EnEdition.Light, but a misspelled
            // value stops the constructor.
            AnalyzerEdition = (GeneralTools.EnEdition)Enum.Parse(typeof(GeneralTools.EnEdition), specialIniFileHandler[SpecialSection].GetString("Application", GeneralTools.EnEdition.Professional.ToString()));
        }

        private void ReadFromIniFile()
        {
            // Each Get call returns its second argument when the key is absent.
            RestoreMainWindow = iniFileHandler[GuiSection].GetBool("RestoreMainWindow", true);
            RestoreDockingManager = iniFileHandler[GuiSection].GetBool("RestoreDockingManager", true);
            DiagramConnectorType = iniFileHandler[GuiSection].GetInt("DiagramConnectorType", 2);
            IsLineRoutingEnabled = iniFileHandler[GuiSection].GetBool("IsLineRoutingEnabled", false);

            // Without stored values the window is 900 wide and 600 high at position 0,0.
            WindowHeight = iniFileHandler[GuiSection].GetInt("WindowHeight", 600);
            WindowWidth = iniFileHandler[GuiSection].GetInt("WindowWidth", 900);
            WindowTop = iniFileHandler[GuiSection].GetInt("WindowTop", 0);
            WindowLeft = iniFileHandler[GuiSection].GetInt("WindowLeft", 0);
            WindowState = iniFileHandler[GuiSection].GetInt("WindowState", 0);

            CampdenVideoWidth = iniFileHandler[GuiSection].GetInt("CampdenVideoWidth", 800);
            CampdenVideoHeight = iniFileHandler[GuiSection].GetInt("CampdenVideoHeight", 640);

            // Default config paths
            PathToRackFiles = iniFileHandler[ConfigSection].GetValue("PathToRackFiles", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, ProgramName));
            // The Experimenter data folder defaults to the Experimenter product name for this
            // edition, while the rack, recorder and config folders default to ProgramName.
            string productName = GeneralTools.GetExperimenterProductName(AnalyzerEdition);
            PathToExperimenterDataFiles = iniFileHandler[ConfigSection].GetValue("PathToExperimenterDataFiles", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, productName));
            PathToRecorderDataFiles = iniFileHandler[ConfigSection].GetValue("PathToRecorderDataFiles", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, ProgramName));
            PathToUserConfigFiles = iniFileHandler[ConfigSection].GetValue("PathToUserConfigFiles", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, ProgramName));
            // Custom layouts default to a folder named CustomLayouts under the personal documents
            // location.
            PathToCustomLayouts = iniFileHandler[ConfigSection].GetValue("PathToCustomLayouts", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, "CustomLayouts"));

            // Show all channels in the event display even if there is no event in the file
            EventDisplayShowEmptyEventChannels = iniFileHandler[ConfigSection].GetBool("EventDisplayShowEmptyEventChannels", false);
        }

        /// <summary>
        /// Both Campden paths default to the same folder, named after the executing assembly.
        /// </summary>
        public void ReadCampdenPathsFromIni()
        {
            // Campden Abet paths
            PathToCampdenAbetFiles = iniFileHandler[ConfigSection].GetValue("PathToCampdenAbetFiles", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, Assembly.GetExecutingAssembly().GetName().Name));
            PathToCampdenVideoFiles = iniFileHandler[ConfigSection].GetValue("PathToCampdenVideoFiles", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, Assembly.GetExecutingAssembly().GetName().Name));
        }
        public void ReadPanlabPathsFromIni()
        {
            PathToPanlabSmartEventFiles = iniFileHandler[ConfigSection].GetValue("PathToPanlabSmartEventFiles", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, Assembly.GetExecutingAssembly().GetName().Name));
            PathToPanlabVideoFiles = iniFileHandler[ConfigSection].GetValue("PathToPanlabVideoFiles", ConfigFileHelper.GetSpecialFolderCompanyProductPath(Environment.SpecialFolder.Personal, Assembly.GetExecutingAssembly().GetName().Name));
            // Panlab is off unless the INI sets it. SavePanlabPathsToIni writes this flag back
            // together with both paths.
            IsPanlabEnabled = iniFileHandler[ConfigSection].GetValue("IsPanlabEnabled", false);
        }

        #endregion

    }
}
