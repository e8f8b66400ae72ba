using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using BranelorSDK.Core;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Ports;
using CaldaNor;
using CommonGui;
using GalteLio.InstrumentManagement;
using GalteLio.PluginManagement;
using Syncfusion.Windows.Diagram;
using WpfTools;

namespace AnalyzerMain
{
    /// <summary>
    /// The main window: the diagram with the symbol palette, the docking manager for the instrument
    /// windows and the tool bar. It builds the settings, the command line options, the instrument
    /// control, the handlers and the main view model, fills the palette with the plug-ins the
    /// instrument factory finds, and applies the command line (-exp, -f, -r/-s/-w) once it is shown.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Icon of plug-ins the palette has no icon of their own for.
        /// </summary>
        private const string DefaultInstrumentImageUri = "pack://application:,,,/AnalyzerMain;component/Resources/Images/DefaultInstrumentIcon.png";

        /// <summary>
        /// Icon (of CommonGui) shown when a plug-in's icon cannot be loaded.
        /// </summary>
        private const string InstrumentImageNotFound = "DefaultDataAcquisitionIconNotFound.png";

        private const string SetupFileExtension = ".msa";

        private readonly ApplicationSettings applicationSettings;
        private readonly AnalyzerCommandLineOptions commandLineOptions;
        private readonly DiagramNodeHandler diagramNodeHandler;
        private readonly SymbolPaletteHandler symbolPaletteHandler;
        private readonly MainWindowViewModel viewModel;

        public MainWindow()
        {
            InitializeComponent();

            applicationSettings = new ApplicationSettings();
            commandLineOptions = new AnalyzerCommandLineOptions(Environment.GetCommandLineArgs().Skip(1).ToArray());
            SetTraceLevel(commandLineOptions.GetTraceLevel());

            var globalEnvironment = new GlobalEnvironment(Assembly.GetExecutingAssembly().GetName().Version,
                new ThirdPartyVendor(commandLineOptions.GetThirdPartyVendor()), commandLineOptions.IsTestMode, commandLineOptions.IsDebugMode);

            var instrumentControl = new InstrumentControl();
            diagramNodeHandler = new DiagramNodeHandler(DiagramControl, instrumentControl);
            symbolPaletteHandler = new SymbolPaletteHandler(DiagramControl, DefaultInstrumentImageUri, InstrumentImageNotFound,
                ApplicationSettings.AssemblyDirectory, applicationSettings.AnalyzerEdition);

            viewModel = new MainWindowViewModel();
            int programInstance = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length;
            viewModel.SetMainVariables(instrumentControl, DiagramControl.View, diagramNodeHandler, DockingManager, symbolPaletteHandler,
                programInstance, diagramNodeHandler.ExperimentDiagramSettings, DiagramControl, applicationSettings, globalEnvironment);
            viewModel.SetPaths(applicationSettings.PathToRackFiles, applicationSettings.PathToExperimenterDataFiles,
                applicationSettings.PathToRecorderDataFiles, applicationSettings.PathToUserConfigFiles);
            DataContext = viewModel;

            FillPalette();

            DiagramControl.View.NodeDrop += DiagramView_NodeDrop;
            DiagramControl.View.NodeDeleted += DiagramView_NodeDeleted;
            DiagramControl.View.NodeDoubleClick += DiagramView_NodeDoubleClick;

            RestoreWindowGeometry();
            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;
        }

        /// <summary>
        /// The diagram is shown: connectors may be drawn now. Then the command line is applied: the
        /// experiment setup of -exp first (loading clears the diagram), then the file of -f with the
        /// explorer of -r, -s or -w.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel.SetTitle(string.Empty, string.Empty);
            viewModel.IsDiagramLoaded = true;

            if (commandLineOptions.ExperimentSetupOption.IsMatched)
            {
                LoadExperimentSetupFromCommandLine((string)commandLineOptions.ExperimentSetupOption.Value);
            }

            string fileToOpen = commandLineOptions.GetFileToOpen();
            AnalyzerCommandLineOptions.EnAutoLoadExplorer autoLoad = commandLineOptions.GetAutoLoadExplorer();
            if (!string.IsNullOrEmpty(fileToOpen) || autoLoad != AnalyzerCommandLineOptions.EnAutoLoadExplorer.None)
            {
                viewModel.SetExplorerFileToOpen(fileToOpen ?? string.Empty, autoLoad);
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            SaveWindowGeometry();
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A setup named without a folder is looked for in the folder of the setups.
        /// </summary>
        private void LoadExperimentSetupFromCommandLine(string setupFile)
        {
            if (string.IsNullOrEmpty(setupFile))
            {
                return;
            }
            if (!Path.IsPathRooted(setupFile))
            {
                setupFile = Path.Combine(applicationSettings.PathToRackFiles, setupFile);
            }
            if (!Path.HasExtension(setupFile))
            {
                setupFile += SetupFileExtension;
            }
            if (!File.Exists(setupFile))
            {
                StandardMessageBoxes.DisplayStandardErrorMessage("Experiment setup not found: " + setupFile);
                return;
            }
            viewModel.LoadExperimentSetup((setupFile, ReadSetupDescription(setupFile)));
        }

        private static string ReadSetupDescription(string setupFile)
        {
            try
            {
                return XDocument.Load(setupFile).Root?.Element("Experiment")?.Element("Description")?.Value ?? string.Empty;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Could not read the description of {0}: {1}", setupFile, ex.Message);
                return string.Empty;
            }
        }

        #region Palette

        /// <summary>
        /// Puts every plug-in of this program the instrument factory finds into the palette: the
        /// explorers, the video players, the recorder, and the analysis instruments in a group per
        /// palette category.
        /// </summary>
        private void FillPalette()
        {
            var explorers = new SortedDictionary<string, List<IBranelorExtensionMetadata>>();
            var videos = new SortedDictionary<string, List<IBranelorExtensionMetadata>>();
            var recorders = new List<IBranelorExtensionMetadata>();
            var instruments = new SortedDictionary<string, List<IBranelorExtensionMetadata>>();

            var found = InstrumentFactory.GetAllInstrumentDescriptionsWhere(IsAnalyzerPlugin, true);
            foreach (Tuple<string, string> problem in found.Item1)
            {
                Trace.TraceWarning("Plug-in problem ({0}): {1}", problem.Item2, problem.Item1);
            }

            foreach (IBranelorExtensionMetadata metadata in found.Item2)
            {
                var deviceCategory = ExtensionEnumerations.GetDeviceCategoryFromString(metadata.DeviceCategory);
                var paletteCategory = ExtensionEnumerations.GetPaletteCategoryFromDisplayString(metadata.PaletteCategory);

                if (deviceCategory == ExtensionEnumerations.DeviceCategory.Explorer)
                {
                    Add(explorers, metadata.DisplayName, metadata);
                }
                else if (deviceCategory == ExtensionEnumerations.DeviceCategory.MediaDisplay
                    || paletteCategory == ExtensionEnumerations.PaletteCategory.Media || paletteCategory == ExtensionEnumerations.PaletteCategory.Video)
                {
                    Add(videos, metadata.DisplayName, metadata);
                }
                else if (paletteCategory == ExtensionEnumerations.PaletteCategory.Recorder)
                {
                    recorders.Add(metadata);
                }
                else
                {
                    Add(instruments, ExtensionEnumerations.GetPaletteCategoryDisplayString(paletteCategory), metadata);
                }
            }

            symbolPaletteHandler.AddExplorerToPalette(explorers);
            symbolPaletteHandler.AddInstrumentsToPalette(instruments);
            symbolPaletteHandler.AddRecordersToPalette(recorders);
            symbolPaletteHandler.AddVideosToPalette(videos);
        }

        /// <summary>
        /// Plug-ins made for the analyzer (or for any program).
        /// </summary>
        private static bool IsAnalyzerPlugin(IBranelorExtensionMetadata metadata)
        {
            return string.IsNullOrEmpty(metadata.OperationMode) || metadata.OperationMode.IndexOf("Analyzer", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static void Add(SortedDictionary<string, List<IBranelorExtensionMetadata>> dictionary, string key, IBranelorExtensionMetadata metadata)
        {
            key = key ?? string.Empty;
            if (!dictionary.TryGetValue(key, out List<IBranelorExtensionMetadata> list))
            {
                list = new List<IBranelorExtensionMetadata>();
                dictionary.Add(key, list);
            }
            list.Add(metadata);
        }

        #endregion

        #region Diagram

        /// <summary>
        /// A palette item was dropped on the diagram: the new node becomes the plug-in's instrument,
        /// whose window is opened; if the instrument cannot be added, the node goes again.
        /// </summary>
        private void DiagramView_NodeDrop(Node node, SymbolPaletteItem item)
        {
            if (!(item.Content is PaletteItemContent content))
            {
                diagramNodeHandler.RemoveNode(node);
                return;
            }

            string instrumentName = InstrumentControl.GetInstrumentNameWithDeviceID(null, content.UniqueName, null);
            ResultTuple result = viewModel.AddInstrumentNode(node, content.UniqueName, content.Guid, instrumentName);
            if (!result.IsOK())
            {
                diagramNodeHandler.RemoveNode(node);
                StandardMessageBoxes.DisplayStandardErrorMessage(result.Message);
                return;
            }
            viewModel.OpenInstrumentGui(Tuple.Create((InstrumentNodeContentBase)node.Content, false), false);
        }

        private void DiagramView_NodeDeleted(Node node)
        {
            if (node.Content is InstrumentNodeContentBase content)
            {
                viewModel.RemoveInstrument(content);
            }
        }

        private void DiagramView_NodeDoubleClick(Node node)
        {
            if (node.Content is InstrumentNodeContentBase content)
            {
                viewModel.OpenInstrumentGui(Tuple.Create(content, false), false);
            }
        }

        #endregion

        #region Window geometry and tracing

        private void RestoreWindowGeometry()
        {
            if (!applicationSettings.RestoreMainWindow)
            {
                return;
            }

            Width = Math.Max(MinWidth, applicationSettings.WindowWidth);
            Height = Math.Max(MinHeight, applicationSettings.WindowHeight);
            // A position off every screen (a screen since removed) falls back to the default place.
            if (applicationSettings.WindowLeft >= SystemParameters.VirtualScreenLeft
                && applicationSettings.WindowTop >= SystemParameters.VirtualScreenTop
                && applicationSettings.WindowLeft < SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth
                && applicationSettings.WindowTop < SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = applicationSettings.WindowLeft;
                Top = applicationSettings.WindowTop;
            }
            WindowState = applicationSettings.WindowState == (int)System.Windows.WindowState.Maximized
                ? System.Windows.WindowState.Maximized
                : System.Windows.WindowState.Normal;
        }

        /// <summary>
        /// Keeps the size and place of the normal window, also when it is maximized or minimized
        /// (a minimized window starts normal again).
        /// </summary>
        private void SaveWindowGeometry()
        {
            Rect bounds = WindowState == System.Windows.WindowState.Normal ? new Rect(Left, Top, ActualWidth, ActualHeight) : RestoreBounds;
            applicationSettings.WindowLeft = (int)bounds.Left;
            applicationSettings.WindowTop = (int)bounds.Top;
            applicationSettings.WindowWidth = (int)bounds.Width;
            applicationSettings.WindowHeight = (int)bounds.Height;
            applicationSettings.WindowState = (int)(WindowState == System.Windows.WindowState.Maximized ? System.Windows.WindowState.Maximized : System.Windows.WindowState.Normal);
            applicationSettings.SaveGuiToIni();
        }

        /// <summary>
        /// Lets the trace output through from the level of the -l switch upwards (nothing without it).
        /// </summary>
        private static void SetTraceLevel(TraceLevel level)
        {
            SourceLevels sourceLevels;
            switch (level)
            {
                case TraceLevel.Error:
                    sourceLevels = SourceLevels.Error;
                    break;
                case TraceLevel.Warning:
                    sourceLevels = SourceLevels.Warning;
                    break;
                case TraceLevel.Info:
                    sourceLevels = SourceLevels.Information;
                    break;
                case TraceLevel.Verbose:
                    sourceLevels = SourceLevels.Verbose;
                    break;
                default:
                    sourceLevels = SourceLevels.Off;
                    break;
            }
            foreach (TraceListener listener in Trace.Listeners)
            {
                listener.Filter = new EventTypeFilter(sourceLevels);
            }
        }

        #endregion
    }
}
