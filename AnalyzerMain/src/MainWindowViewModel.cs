/*
 * Main-window view model for the analyzer. It binds menu and toolbar commands to an instrument
 * control, a diagram node handler, a symbol palette and a docking manager, and exposes recorder
 * state, free disk space, dispatch time and a busy spinner for binding. SetMainVariables and
 * SetPaths must run before commands are used, because many handlers and CanExecute checks
 * dereference the fields they set. Adding an instrument runs palette lookup, factory, instrument
 * control, diagram node, then category-specific wiring; for explorers that wiring subscribes this
 * class to their file-opened, dispatch, finished and reconnect events. Loading a setup rebuilds
 * instruments and connections with port ids remapped to the new instrument objects, then draws
 * diagram lines once the inherited loaded flag is set.
 */
#region Using directives

using CommonGui;
using CommonInstruments.CommonRecorder;
using ExplorerPlugins.Common.ExplorerEvents;
using ExplorerPlugins.ValreMex;
using ExplorerPlugins.EvraNo;
using ExplorerPlugins.SyreNor;
using MellaNo.BranelorOfflineRecorder;
using WelraTra.Helper;
using GalteLio.InstrumentManagement;
using GalteLio.Persistence;
using GalteLio.PluginManagement;
using GalteLio.Tools;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using BranelorSDK.Utilities;
using BranelorUserControls.InputDialog;
using Syncfusion.Windows.Diagram;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using static AnalyzerMain.AnalyzerCommandLineOptions;
using AnalyzerMain.AboutDialog;
using AnalyzerMain.LoadSaveExperiment;
using AnalyzerMain.OptionsDialog;
using Branelor.DeviceTools;
using CaldaNor;
using Branelor.WebUpdate;
using Branelor.WebUpdate.Dialog;
using WpfTools;
using WpfTools.MVVM;

#endregion

namespace AnalyzerMain {
    public class MainWindowViewModel : MainWindowViewModelBase {

        #region Private members

        /// <summary>
        /// Set only by SetMainVariables; the data-source CanExecute checks read it directly, so
        /// those commands must not be queried before that call.
        /// </summary>
        private SymbolPaletteHandler symbolPaletteHandler;
        private ApplicationSettings applicationSettings;
        /// <summary>
        /// Experimenter data folder from SetPaths; passed to every explorer as its data path.
        /// </summary>
        private string dataFilePath;
        /// <summary>
        /// Holds the data-source connections between a disconnect event from an explorer and the
        /// reconnect event that replays them; RaiseReconnectInstrumentsToExplorer iterates it, so
        /// it must have been filled first.
        /// </summary>
        private List<Connection> tmpConnections;

        /// <summary>
        /// Set when an explorer reports an opened file, and cleared when an explorer node is
        /// removed or a data-acquisition instrument is added.
        /// </summary>
        private bool isExplorerFileOpened;

        private GlobalEnvironment globalEnvironment;
        /// <summary>
        /// File an explorer opens on Initialize; empty unless set from the command line through
        /// SetExplorerFileToOpen or OpenCampdenExperiment.
        /// </summary>
        private string explorerDataFileToOpen;
        private string userConfigPath;

        /// <summary>
        /// Mirrors the recorder's own recording event; RecorderColor only checks disk space while
        /// this is true.
        /// </summary>
        private bool isRecorderRecording;
        private bool isRecorderError;
        private string recorderErrorMessage;
        /// <summary>
        /// Free space on the recorder drive in megabytes; 0 means not measured yet, and the two
        /// disk-space properties then show nothing and use black.
        /// </summary>
        private long freeMegaBytesAvailable;
        /// <summary>
        /// Recorder data folder from SetPaths; RecorderColor measures free space on it and the raw
        /// data explorer gets it on Initialize.
        /// </summary>
        private string recorderDataFilePath;

        /// <summary>
        /// True when the user stopped analysis; Explorer_DataDispatchCanceled then skips waiting
        /// for instruments to finish.
        /// </summary>
        private bool dispatcherStopped;
        /// <summary>
        /// Spinner state as set here: 1 while data processing runs, 0 after the explorer has
        /// finished.
        /// </summary>
        private int branelorSpinnerState;

        private DiagramControl diagramControl;

        #endregion

        #region Icommmands

        public ICommand CmdStartStopAnalysis { get; set; }
        public ICommand CmdOptionsDialog { get; set; }
        public ICommand CmdClearExperiment { get; set; }
        public ICommand CmdLoadExperiment { get; set; }
        public ICommand CmdSaveExperiment { get; set; }
        public ICommand CmdSaveExperimentAs { get; set; }
        public ICommand CmdAboutDialog { get; set; }
        public ICommand CmdNodeEditLabel { get; set; }
        public ICommand CmdAddRawDataExplorer { get; set; }
        public ICommand CmdAddSpikeExplorer { get; set; }
        public ICommand CmdAddSweepExplorer { get; set; }
        public ICommand CmdAddVideoPlayer { get; set; }
        public ICommand CmdCheckForUpdates { get; set; }
        public ICommand CmdExplore { get; set; }
        public ICommand CmdSetDockingManagerState { get; set; }
        public ICommand CmdHelp { get; set; }

        #endregion Icommands

        #region Public Members

        /// <summary>
        /// Raises change notification for bindings; RecorderColor reads the stored value to decide
        /// whether to check disk space.
        /// </summary>
        public bool IsRecorderRecording
        {
            get { return isRecorderRecording; }
            set
            {
                isRecorderRecording = value;
                OnChanged("IsRecorderRecording");
            }
        }

        /// <summary>
        /// Drives the error display next to RecorderErrorMessage; cleared on every start/stop.
        /// </summary>
        public bool IsRecorderError
        {
            get { return isRecorderError; }
            set
            {
                isRecorderError = value;
                OnChanged("IsRecorderError");
            }
        }

        public string RecorderErrorMessage
        {
            get { return recorderErrorMessage; }
            set
            {
                recorderErrorMessage = value;
                OnChanged("RecorderErrorMessage");
            }
        }

        public string FreeDiskSpace
        {
            get
            {
                // Zero means no measurement yet, so the label stays blank instead of showing 0.00
                // GB.
                if (freeMegaBytesAvailable == 0)
                {
                    return string.Empty;
                }
                // Megabytes to gigabytes with two decimals, e.g. 3072 MB gives "3.00 GB".
                return string.Format("{0:0.00} GB", freeMegaBytesAvailable / 1024d);
            }
        }

        public Brush FreeDiskSpaceColor
        {
            get
            {
                // Warns in orange-red for any measured value up to 2 GB; e.g. 1500 gives
                // orange-red and 3000 gives black. Zero stays black because it means not measured.
                switch (freeMegaBytesAvailable)
                {
                    case 0:
                    case > 2048:
                        return Brushes.Black;

                    default:
                        return Brushes.OrangeRed;
                }
            }
        }

        #region Experiment Loading

        private bool loadingExperimentVisible;

        /// <summary>
        /// Shows the loading overlay; set by ExecuteLoadExperiment and cleared when loading fails
        /// or when CreateNodesAfterLoad has made the nodes.
        /// </summary>
        public bool LoadingExperimentVisible
        {
            get { return loadingExperimentVisible; }
            set
            {
                loadingExperimentVisible = value;
                OnChanged("LoadingExperimentVisible");
            }
        }

        #endregion Experiment Loading

        #endregion Public Members

        #region "Constructor"

        public MainWindowViewModel()
        {
            // Every command pairs an Execute handler with a CanExecute check; most checks block
            // the action while data acquisition runs.
            CmdStartStopAnalysis = new ActionCommand(ExecuteStartStopAnalysis, CanExecuteStartStopAnalysis);
            CmdOptionsDialog = new ActionCommand(ExecuteOptions, CanExecuteOptions);
            CmdLoadExperiment = new ActionCommand(ExecuteLoadExperiment, CanExecuteLoadExperiment);
            CmdSaveExperiment = new ActionCommand(ExecuteSaveExperiment, CanExecuteSaveExperiment);
            CmdSaveExperimentAs = new ActionCommand(ExecuteSaveExperimentAs, CanExecuteSaveExperimentAs);
            CmdAboutDialog = new ActionCommand(ExecuteAbout, CanExecuteAbout);
            CmdHelp = new ActionCommand(ExecuteHelp, CanExecuteHelp);
            CmdNodeEditLabel = new ActionCommand(ExecuteNodeEditLabel, CanExecuteNodeEditLabel);
            CmdClearExperiment = new ActionCommand(ExecuteClearExperiment, CanExecuteClearExperiment);
            CmdAddRawDataExplorer = new ActionCommand(ExecuteAddRawDataExplorer, CanExecuteAddRawDataExplorer);
            CmdAddSpikeExplorer = new ActionCommand(ExecuteAddSpikeExplorer, CanExecuteAddSpikeDataExplorer);
            CmdAddSweepExplorer = new ActionCommand(ExecuteAddSweepExplorer, CanExecuteAddSweepExplorer);
            CmdAddVideoPlayer = new ActionCommand(ExecuteAddVideoPlayer, CanExecuteAddVideoPlayer);
            CmdCheckForUpdates = new ActionCommand(ExecuteCheckForUpdates, CanExecuteCheckForUpdates);

            CmdExplore = new ActionCommand(ExecuteExplore, CanExecuteExplore);
            CmdSetDockingManagerState = new ActionCommand(ExecuteSetDockingManagerState, CanExecuteSetDockingManagerState);

            // Setup files are saved and loaded with this assembly's name and version.
            experimentSetupPersistence = new ExperimentSetupPersistance(Assembly.GetExecutingAssembly().GetName().Name,
                Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // Kept non-null so explorers get an empty string on Initialize when no file was
            // requested.
            explorerDataFileToOpen = string.Empty;
        }

        #endregion "Constructor"

        #region CmdSetDockingManagerState

        private bool CanExecuteSetDockingManagerState(object _)
        {
            return true;
        }

        private void ExecuteSetDockingManagerState(object _)
        {
            // Assumes the application's main window is a MainWindow; the null-forgiving cast
            // throws otherwise.
            DockingManagerHelper.SetToolBarDockingManagerState((Application.Current.MainWindow as MainWindow)!.ToolBarStackPanel);
        }

        #endregion CmdSetDockingManagerState

        #region CmdCheckForUpdates

        private bool CanExecuteCheckForUpdates(object _)
        {
            // Allowed before the instrument control exists, and afterwards only while no
            // acquisition runs.
            return instrumentControl == null || !instrumentControl.IsDataAcquisitionStarted;
        }

        // Check for updates
        private void ExecuteCheckForUpdates(object _)
        {
            try
            {
                WebUpdateSettings webUpdateSettings;
                // The edition decides which product update channel is queried; any other edition,
                // or no settings yet, uses the default channel.
                if (applicationSettings?.AnalyzerEdition == GeneralTools.EnEdition.BetaScreen)
                {
                    webUpdateSettings = new WebUpdateSettings("BetaScreenAnalyzer");
                }
                else
                {
                    webUpdateSettings = new WebUpdateSettings("MultiChannelAnalyzer");
                }

                webUpdateSettings.DialogStyle = WebUpdateSettings.enDialogStyle.BranelorNewVersionFound;

                // The current assembly version is compared against the server; EvtDownloadFinished
                // only shows a message box once a download completes.
                var webUpdate = new WebUpdate(webUpdateSettings, Assembly.GetExecutingAssembly().GetName().Version.ToString(), true);
                webUpdate.EvtDownloadFinished += DownloadFinished;
                webUpdate.ShowDialogAndCheck();
            }
            catch (Exception e)
            {
                // Any failure during the check is reported to the user instead of propagating out
                // of the command.
                MessageBox.Show("Error checking for update!\r\n\r\n" + e.Message, "Error checking for update", MessageBoxButton.OK);
            }
        }

        #endregion CmdCheckForUpdates

        #region CmdHelp

        private bool CanExecuteHelp(object _)
        {
            return instrumentControl == null || !instrumentControl.IsDataAcquisitionStarted;
        }

        private void ExecuteHelp(object _)
        {
            // The manual matching the edition is opened; UseShellExecute is needed so the system
            // default handler opens the address instead of it being started as a program.
            if (applicationSettings?.AnalyzerEdition == GeneralTools.EnEdition.BetaScreen)
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo("http://docs.vendor.example/manuals/beta-screen-system-manual.pdf") { UseShellExecute = true });
            }
            else
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo("http://docs.vendor.example/manuals/analyzer-manual.pdf") { UseShellExecute = true });
            }
        }

        private void DownloadFinished(object? _, FileDownloadFinishedEventArgs __)
        {
            MessageBox.Show("Download finished");
        }

        #endregion

        #region ExecuteExplore

        private bool CanExecuteExplore(object _)
        {
            var explorer = instrumentControl?.GetExplorer();

            // Explore requires an explorer with an open file and a live reader, and no running
            // analysis.
            return explorer is { IsFileOpen: true } && explorer.ReaderIsNull() == false && !IsDataAcquisitionRunning;
        }

        private void ExecuteExplore(object _)
        {
            var explorer = instrumentControl?.GetExplorer();
            // Does nothing when no instrument control or explorer exists.
            explorer?.ExploreDataInterval();
        }

        #endregion ExecuteExplore

        #region ExecuteAddVideoPlayer

        private bool CanExecuteAddVideoPlayer(object _)
        {
            return true;
        }

        private void ExecuteAddVideoPlayer(object _)
        {
            // Unlike the explorer commands this is always allowed; whether another player may be
            // added is not checked here.
            AddInstrument("BranelorVideoPlayer");
        }

        #endregion ExecuteAddVideoplayer

        #region ExecuteAddRawDataExplorer

        private bool CanExecuteAddRawDataExplorer(object _)
        {
            // The data-source palette group is disabled while an explorer is on the canvas, so
            // this stops a second explorer from being added.
            return symbolPaletteHandler.IsDatasourcesGroupEnabled;
        }

        private void ExecuteAddRawDataExplorer(object _)
        {
            AddInstrument("RawDataExplorer");
        }

        #endregion ExecuteAddRawDataExplorer

        #region ExecuteAddSpikeExplorer

        private bool CanExecuteAddSpikeDataExplorer(object _)
        {
            return symbolPaletteHandler.IsDatasourcesGroupEnabled;
        }

        private void ExecuteAddSpikeExplorer(object _)
        {
            AddInstrument("SpikeExplorer");
        }

        #endregion ExecuteAddSpikeExplorer

        #region ExecuteAddSweepExplorer

        private bool CanExecuteAddSweepExplorer(object _)
        {
            return symbolPaletteHandler.IsDatasourcesGroupEnabled;
        }

        private void ExecuteAddSweepExplorer(object _)
        {
            AddInstrument("SweepExplorer");
        }

        #endregion ExecuteAddSweepExplorer

        /// <summary>
        /// Called only by OpenCampdenExperiment.
        /// </summary>
        private void AutostartRecorder()
        {
        }

        private void ConnectInstruments(IMultichannelSuiteInstrument source, IMultichannelSuiteInstrument destination)
        {
            // The instrument control wires the sync output of source to destination; doUserChanges
            // is then stored on the diagram connection.
            var result = instrumentControl.ConnectSyncInstruments(source, SyncPort.EnSyncPortType.SyncOut, destination, out var doUserChanges);

            var outPort = source.SyncPorts.GetSyncOutPort();
            var inPort = destination.SyncPorts.GetSyncInPort();

            // Without both a sync-out and a sync-in port no diagram line is drawn.
            if (inPort == null || outPort == null)
            {
                return;
            }

            SyncConnection connection = new SyncConnection(source.ID, outPort.SyncPortID, destination.ID, inPort.SyncPortID, doUserChanges);
            var diagramConnection = CreateDiagramSyncConnection(connection);
            diagramModel!.Connections.Add(diagramConnection!);
        }

        private void RemoveVideoPlayerFromCanvas()
        {
            // Removes the canvas node of every instrument whose unique name marks it as a video
            // player.
            foreach (var content in diagramNodeHandler!.GetInstrumentContents())
            {
                if (content.UniqueName == "BranelorVideoPlayer")
                {
                    var node = diagramNodeHandler.GetNodeForInstrument(content.InstrumentIdentifier);
                    diagramNodeHandler.RemoveNode(node);
                }
            }
        }

        private Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> AddVideoPlayer()
        {
            // Players that exist before the new one is added; used below to stack each new player
            // lower on the canvas.
            var count = instrumentControl.GetInstruments()
                .Count(x => x.Item1.UniqueName == "BranelorVideoPlayer");

            Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> tempPlayer = AddInstrument("BranelorVideoPlayer");

            // The first raw data or spike explorer found becomes the sync source of the new
            // player.
            var player = instrumentControl.GetInstruments()
                .FirstOrDefault(x => string.Equals(x.Item1.UniqueName, "RawDataExplorer") || string.Equals(x.Item1.UniqueName, "SpikeExplorer"));

            if (player != null && tempPlayer != null)
            {
                ConnectInstruments(player.Item2, tempPlayer.Item2);
                Node nodeWithSyncOut = diagramNodeHandler.GetNodeForInstrument(player.Item2.ID);
                Node nodeWithSyncIn = diagramNodeHandler.GetNodeForInstrument(tempPlayer.Item2.ID);
                // The player is placed two node widths right of the explorer and 2·count node
                // heights below it; e.g. with height 60 and one existing player, 120 units lower.
                nodeWithSyncIn.OffsetX = nodeWithSyncOut.OffsetX + nodeWithSyncOut.Width * 2;
                nodeWithSyncIn.OffsetY = nodeWithSyncOut.OffsetY + nodeWithSyncOut.Height * 2 * count;
            }

            return tempPlayer;
        }

        /// <summary>
        /// Sends an open file event to the given video player, if the file exists.
        /// </summary>
        /// <param name="videoPlayer"></param>
        /// <param name="fileName"></param>
        private static void SendMediaOpenEvent(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument>? videoPlayer, string fileName)
        {
            // A missing player, a non-player instrument or a nonexistent file results in no event.
            // The message is built on the player's own sync-out port and handed straight to its
            // handler, so no sync connection is needed.
            if (videoPlayer != null && videoPlayer.Item1.UniqueName == "BranelorVideoPlayer" &&
                File.Exists(fileName))
            {
                SyncMessageEventArgs eventArgs = new SyncMessageEventArgs(
                    videoPlayer.Item2.SyncPorts.GetSyncOutPort(), EnSyncMessageAction.OpenFile)
                {
                    Filename = fileName
                };

                ((InstrumentBase)videoPlayer.Item2).HandleSyncOutportMessage(eventArgs);
            }
        }

        private Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> AddInstrument(string uniqueName)
        {
            // Returns null when the palette has no entry for the name, when the instrument control
            // refuses the instrument, or when its node cannot be created.
            var paletteItem = symbolPaletteHandler.FindPaletteItem(uniqueName);

            if (paletteItem != null)
            {
                // The palette item is a ContentControl whose content carries the unique name and
                // guid used by the factory.
                var content = (PaletteItemContent)((System.Windows.Controls.ContentControl)paletteItem).Content;
                var tuple = InstrumentFactory.GetInstrumentInstanceOf(content!.UniqueName, content.Guid);

                if (instrumentControl.AddInstrument(tuple, false, null).IsOK())
                {
                    var node = CreateInstrumentNodeContent(tuple, out var createResult);
                    if (!createResult.IsOK())
                    {
                        return null;
                    }

                    // The instrument window is opened right after the node exists.
                    OpenInstrumentGui(Tuple.Create((InstrumentNodeContentBase)node.Content, false), false);

                    return tuple;
                }
            }

            return null;
        }

        #region Methods

        public override bool IsDataAcquisitionRunning
        {
            get
            {
                // Reports false before SetMainVariables instead of failing; the setter writes
                // through to the instrument control.
                if (instrumentControl == null)
                {
                    return false;
                }

                return instrumentControl.IsDataAcquisitionStarted;
            }
            set
            {
                instrumentControl.IsDataAcquisitionStarted = value;
                OnChanged("IsDataAcquisitionRunning");
            }
        }

        public int BranelorSpinnerState
        {
            get
            {
                return branelorSpinnerState;
            }
            set
            {
                branelorSpinnerState = value;
                OnChanged("BranelorSpinnerState");
            }
        }

        #region DispatcherTime

        private long dispatcherTime;

        /// <summary>
        /// Formats DispatcherTime as hh:mm:ss after dividing by one million; e.g. 3,725,000,000
        /// gives 3725 seconds, so 1 h, 2 min, 5 s, shown as "01:02:05".
        /// </summary>
        public string DispatcherTimeString
        {
            get
            {
                long ticks = (long)(this.dispatcherTime / 1e6);
                int h = (int)(ticks / 3600);
                int m = (int)((ticks / 60) % 60);
                int s = (int)(ticks % 60);

                return string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
            }
        }

        public long DispatcherTime
        {
            get { return dispatcherTime; }

            set
            {
                // Both properties are notified because the string is derived from the same field.
                dispatcherTime = value;
                OnChanged("DispatcherTime");
                OnChanged("DispatcherTimeString");
            }
        }

        #endregion DispatcherTime

        /// <summary>
        /// Raised by an explorer when it begins processing: turns the spinner on, starts processing
        /// in the instrument control and locks connection editing until HandleExplorerFinished
        /// unlocks it.
        /// </summary>
        private void AnalysisStateChanged(StartDataProcessingEventArgs cancelEventArgs)
        {
            const int busySpinnerOn = 1;

            BranelorSpinnerState = busySpinnerOn;

            instrumentControl.StartDataProcessing(cancelEventArgs);

            diagramNodeHandler!.EnableConnections(false);
        }

        public void RemoveInstrument(InstrumentNodeContentBase content)
        {
            // Undoes the palette locks SetInstrumentUniqueNameStuff applied when this kind of
            // instrument was added, so another one can be placed.
            if (content.DeviceCategory == ExtensionEnumerations.DeviceCategory.Explorer)
            {
                ResetExplorerNode();
                symbolPaletteHandler.EnableDataSourcesPalette(true);
                symbolPaletteHandler.EnableSingleInstrument("OfflineCrossChannelInstrument", true);
            }

            if (content.PaletteCategory == ExtensionEnumerations.PaletteCategory.Recorder)
            {
                symbolPaletteHandler.EnableRecorderPalette(true);
            }
            if (content.PaletteCategory == ExtensionEnumerations.PaletteCategory.Media)
            {
                symbolPaletteHandler.EnableVideoPalette(true);
            }

            if (content.UniqueName == "BetaScreenInstrumentAnalyzer")
            {
                symbolPaletteHandler.EnableSingleInstrument(content.UniqueName, true);
            }

            // The instrument leaves the instrument control before its window is taken out of the
            // docking manager.
            instrumentControl.RemoveInstrument(content.Instrument);

            // Only removes the window if it is docked; instruments whose window was never opened
            // have none there.
            if (dockingManager?.Children.Contains(content.InstrumentUI) == true)
            {
                dockingManager.Children.Remove(content.InstrumentUI);
            }
        }

        private void ResetExplorerNode()
        {
            isExplorerFileOpened = false;
            // Clears the explorer flag and restores the palette state the explorer addition
            // changed.
            symbolPaletteHandler.HandleExplorerNodeRemoval();
        }

        #endregion Methods

        #region Command methods

        #region ExecuteClearExperiment

        private bool CanExecuteClearExperiment(object _)
        {
            // Clearing is blocked only while acquisition runs.
            return instrumentControl == null || !instrumentControl.IsDataAcquisitionStarted;
        }

        private void ExecuteClearExperiment(object _)
        {
            ClearDiagramInstruments();
        }

        /// <summary>
        /// Clears the experiment
        /// </summary>
        private void ClearDiagramInstruments()
        {
            // Media display instruments are skipped and stay in the instrument control, although
            // the whole diagram is cleared afterwards.
            foreach (InstrumentNodeContentBase content in diagramNodeHandler!.GetInstrumentContents())
            {
                if (content.DeviceCategory == ExtensionEnumerations.DeviceCategory.MediaDisplay)
                {
                    continue;
                }

                RemoveInstrument(content);
            }
            diagramNodeHandler.ClearDiagram();
        }

        #endregion ExecuteClearExperiment

        #region CmdStartStopAnalysis

        private bool CanExecuteStartStopAnalysis(object _)
        {
            // A recorder alone cannot be analysed: with a recorder at least two instruments are
            // needed, e.g. recorder plus explorer; without one, any single instrument is enough.
            if (instrumentControl != null)
            {
                if (instrumentControl.HasRecorderInstrument())
                {
                    return instrumentControl.GetNumberOfInstruments() > 1;
                }

                return instrumentControl.GetNumberOfInstruments() > 0;
            }
            return false;
        }

        private void ExecuteStartStopAnalysis(object _)
        {
            // Any earlier recorder error is cleared on both start and stop.
            IsRecorderError = false;
            dispatcherStopped = false;

            ResultTuple result;

            if (!IsDataAcquisitionRunning)
            {
                // On success the running flag is set and palette and connection editing are locked
                // until the explorer reports it has finished.
                result = instrumentControl.StartDataAnalysis();

                if (result.IsOK())
                {
                    IsDataAcquisitionRunning = true;
                    EnableAnalyzerButtons(false);
                }
            }
            else
            {
                // Marks a user stop so the finished handler does not wait for instruments to
                // drain.
                dispatcherStopped = true;
                StopAnalysis();
                // Stopping is always treated as successful; only a failed start shows an error.
                result = ResultTuple.CreateOkTuple();
            }

            if (!result.IsOK())
            {
                WpfTools.StandardMessageBoxes.DisplayStandardErrorMessage(result.Message);
            }
        }

        private void EnableAnalyzerButtons(bool value)
        {
            // Locks or unlocks the palette and connection editing together.
            symbolPaletteHandler.EnableEntirePalette(value);
            diagramNodeHandler!.EnableConnections(value);
        }

        private void StopAnalysis()
        {
            foreach (var instrumentTuple in instrumentControl.GetInstruments())
            {
                // Device categories are compared as strings, so the enum is converted before
                // comparing.
                if (instrumentTuple.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Explorer))
                {
                    var explorer = instrumentTuple.Item2 as ExplorerPlugins.Common.ExplorerBase;
                    if (explorer != null)
                    {
                        // Only the first explorer found is stopped; its finished event then tears
                        // down acquisition in Explorer_DataDispatchCanceled.
                        explorer.StopDispatcher();
                        break;
                    }
                }
            }
        }

        #endregion CmdStartStopAnalysis

        #region CmdOption

        private bool CanExecuteOptions(object _)
        {
            return instrumentControl == null || !instrumentControl.IsDataAcquisitionStarted;
        }

        #endregion CmdOption

        #region ExecuteLoadExperiment

        private bool CanExecuteLoadExperiment(object _)
        {
            // Needs the instrument control, unlike the options and about checks, because loading
            // adds instruments to it.
            return instrumentControl != null && !IsDataAcquisitionRunning;
        }

        /// <summary>
        /// Opens up the Load Setup file dialog.
        /// </summary>
        private void ExecuteLoadExperiment(object _)
        {
            // An empty file name means the dialog was cancelled and nothing is cleared.
            var loadResult = ShowLoadSetupDialog();

            if (loadResult.fileName != String.Empty)
            {
                try
                {
                    // The catch only covers clearing and scheduling; the load itself runs later on
                    // the dispatcher, so its errors are not caught here.
                    ClearDiagramInstruments();

                    Mouse.OverrideCursor = Cursors.Wait;

                    LoadingExperimentVisible = true;

                    // Background priority lets the wait cursor and loading overlay render before
                    // the load blocks the UI thread.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => { LoadExperimentSetup(loadResult); }), System.Windows.Threading.DispatcherPriority.Background);
                }
                catch
                {
                    Mouse.OverrideCursor = null;

                    LoadingExperimentVisible = false;
                }
            }
        }

        private (string fileName, string description) ShowLoadSetupDialog()
        {
            var window = new DlgLoadAnalyzerSetup();
            var allFileInfo = GetSetupFiles();
            var dialog = new DlgLoadAnalyzerSetupViewModel(rackFilePath, allFileInfo, window);

            window.DataContext = dialog;
            bool? result = window.ShowDialog();

            // Returns two empty strings when the dialog is not confirmed; a confirmed dialog with
            // no selection also yields an empty path.
            if (result == true)
            {
                var filename = dialog.GetFileName();
                string fullFileName;

                if (filename == string.Empty)
                {
                    fullFileName = string.Empty;
                }
                else
                {
                    // The selected name is relative to the rack file folder.
                    fullFileName = Path.Combine(rackFilePath, filename);
                }

                return (fullFileName, dialog.GetDescription());
            }

            return (string.Empty, string.Empty);
        }

        private List<ExperimentFileInfo> GetSetupFiles()
        {
            var allInfo = new List<ExperimentFileInfo>();

            // A missing rack folder gives an empty list instead of an error.
            var pathInfo = new DirectoryInfo(rackFilePath);

            if (pathInfo.Exists)
            {
                var setupFiles = pathInfo.GetFiles("*.msa");

                foreach (var fi in setupFiles)
                {
                    // The search pattern can also match longer extensions that start with msa, so
                    // only exactly .msa files pass.
                    if (fi.Extension != ".msa") // leave out backups
                    {
                        continue;
                    }

                    try
                    {
                        var baseFilename = Path.GetFileName(fi.FullName);
                        var pngFilename = Path.ChangeExtension(fi.FullName, "png");
                        BitmapImage? image = null;

                        // A preview image is optional; a sibling PNG that cannot be read is only
                        // traced and the file is still listed.
                        if (File.Exists(pngFilename))
                        {
                            try
                            {
                                image = BitmapResourceTools.GetImage(pngFilename);
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceInformation("Could not create bitmap image: " + pngFilename + ", " + ex.Message);
                            }
                        }

                        var doc = XDocument.Load(fi.FullName);

                        // A missing or non-numeric Version attribute throws, and the catch below
                        // skips the file.
                        var version = int.Parse(doc.Root!.Element("Experiment")!.Attribute("Version")!.Value);

                        var description = doc.Root.Element("Experiment")!.Element("Description");
                        // Files without a Description element are left out of the list.
                        if (description != null)
                        {
                            var originalFileName = doc.Root.Element("Experiment")!.Element("OriginalFileName");
                            var text = description.Value;
                            var newFileInfo = new ExperimentFileInfo
                            {
                                FileName = baseFilename,
                                Description = text,
                                OriginalFileName = originalFileName!.Value,
                                SetupBitmapImage = image
                            };

                            // FileDate is read from the ExperimentSetup element, a sibling of
                            // Experiment; a missing or unparsable date also skips the file.
                            var time = DateTime.Parse(doc.Root!.Element("ExperimentSetup")!.Element("FileDate")!.Value);
                            newFileInfo.FileDate = time;

                            allInfo.Add(newFileInfo);
                        }
                    }
                    catch (Exception)
                    {
                        /* skip if file loading fails */
                    }
                }
            }
            return allInfo;
        }

        public void LoadExperimentSetup((string fileName, string description) fileNameFromDialog)
        {
            // Loads the setup with the configuration path and custom layout folder; on failure the
            // cursor and overlay are reset here because CreateNodesAfterLoad will not run.
            var loadResult = experimentSetupPersistence.LoadFromXmlFile(
                fileNameFromDialog.fileName, ApplicationSettings.ConfigurationFilePath, applicationSettings.PathToCustomLayouts);
            if (loadResult.LoadFailed)
            {
                Mouse.OverrideCursor = null;
                LoadingExperimentVisible = false;
                WpfTools.StandardMessageBoxes.DisplayStandardErrorMessage("Loading of Experiment Setup failed: " + loadResult.FailReason);
                return;
            }

            // Cleared again after a successful load, so the load runs on an empty diagram.
            ClearDiagramInstruments();

            if (loadResult.HasFailedInstruments())
            {
                var message = "The following instruments failed to load: \n";
                foreach (var instrumentDescriptor in loadResult.FailedInstruments)
                {
                    // Each failed entry adds a line such as "name: display name", the display name
                    // only when metadata exists.
                    message += instrumentDescriptor.Item1;
                    if (instrumentDescriptor.Item2 != null)
                    {
                        message += ": ";
                        message += instrumentDescriptor.Item2.DisplayName;
                    }
                    message += "\n";
                }
                WpfTools.StandardMessageBoxes.DisplayStandardErrorMessage(message);
            }

            foreach (var addInstrument in loadResult.LoadedInstruments)
            {
                // Instruments are added before connections, because connections refer to the new
                // instrument objects.
                instrumentControl.AddInstrument(addInstrument, true, null);
            }

            foreach (var connection in loadResult.LoadedConnections)
            {
                var connect = true;
                foreach (var instrumentDescriptor in loadResult.FailedInstruments)
                {
                    // Item3 carries the stored ID of a failed instrument; a connection touching it
                    // on either end is dropped.
                    if (instrumentDescriptor.Item3.ID.Equals(connection.InInstrument) ||
                        instrumentDescriptor.Item3.ID.Equals(connection.OutInstrument))
                    {
                        // Don't connect a failed instrument
                        connect = false;
                    }
                }

                if (connect)
                {
                    // Adapt the ID's of the input and output ports.
                    var loadInPortID = connection.InPortID;
                    var loadOutPortID = connection.OutPortID;

                    // Port ids stored in the file refer to old instrument objects; each is rebuilt
                    // on the loaded instrument with the same stream type, specific type and port
                    // type.
                    foreach (var instrumentDescriptor in loadResult.LoadedInstruments)
                    {
                        if (instrumentDescriptor.Item2.ID.Equals(connection.InInstrument))
                        {
                            loadInPortID = new PortID(instrumentDescriptor.Item2,
                                connection.InPortID.StreamType, connection.InPortID.StreamSpecificType,
                                connection.InPortID.PortType);
                        }
                        else
                        {
                            if (instrumentDescriptor.Item2.ID.Equals(connection.OutInstrument))
                            {
                                // For a raw data explorer, an analog high-pass output is
                                // reconnected as a spike stream whatever specific type was saved.
                                var streamSpecificType =
                                    (instrumentDescriptor.Item2 is RawDataExplorer &&
                                     connection.OutPortID.StreamType == EnStreamType.AnalogHighPass)
                                        ? EnStreamSpecificType.Spike
                                        : connection.OutPortID.StreamSpecificType;

                                loadOutPortID = new PortID(instrumentDescriptor.Item2,
                                    connection.OutPortID.StreamType, streamSpecificType,
                                    connection.OutPortID.PortType);
                            }
                        }
                    }

                    // The connection keeps its stored instrument ids but takes the rebuilt port
                    // ids and its hidden flag.
                    connection.InitializeFromSerialization(connection.OutInstrument, loadOutPortID,
                        connection.InInstrument, loadInPortID, connection.IsHidden);
                    instrumentControl.AddConnection(connection);
                }
            }

            // Load sync connections
            foreach (var syncConnection in loadResult.LoadedSyncConnections)
            {
                // Ignore sync connections to (recorder-) instruments that have failed to load
                var connect = true;
                foreach (var instrumentDescriptor in loadResult.FailedInstruments)
                {
                    if (instrumentDescriptor.Item3.ID.Equals(syncConnection.InInstrument) ||
                        instrumentDescriptor.Item3.ID.Equals(syncConnection.OutInstrument))
                    {
                        // Don't connect a failed instrument
                        connect = false;
                    }
                }

                if (connect)
                {
                    // Adapt the ID's of the input and output ports
                    // Ids are generated when loading the instruments; we need to change
                    // the ids in the port id's to the new, correct instrument id
                    var loadInPortID = syncConnection.InSyncPortID;
                    var loadOutPortID = syncConnection.OutSyncPortID;

                    foreach (var instrumentDescriptor in loadResult.LoadedInstruments)
                    {
                        if (instrumentDescriptor.Item2.ID.Equals(syncConnection.InInstrument))
                        {
                            // The rebuilt sync port id takes the new instrument, the stored
                            // channel type and the stored sync port type.
                            loadInPortID = new SyncPortID(instrumentDescriptor.Item2,
                                    syncConnection.InSyncPortID.SyncChannelType, loadInPortID.SyncPortType =
                                            syncConnection.InSyncPortID.SyncPortType);
                        }
                        else
                        {
                            if (instrumentDescriptor.Item2.ID.Equals(syncConnection.OutInstrument))
                            {
                                loadOutPortID = new SyncPortID(instrumentDescriptor.Item2,
                                    syncConnection.OutSyncPortID.SyncChannelType, loadOutPortID.SyncPortType =
                                        syncConnection.OutSyncPortID.SyncPortType);
                            }
                        }
                    }

                    syncConnection.InitializeFromSerialization(syncConnection.OutInstrument, loadOutPortID,
                        syncConnection.InInstrument, loadInPortID);
                    instrumentControl.AddSyncConnection(syncConnection);
                }
            }

            // Diagram settings from the file are applied before nodes are created.
            diagramNodeHandler!.ExperimentDiagramSettings = loadResult.ExperimentDiagramSettings;

            // Passing false re-creates the stored connections without asking the user about port
            // changes; a problem creating nodes is shown only as a warning.
            var connectInstruments = UpdateInstrumentsAfterLoad(false);
            if (!connectInstruments.IsOK())
            {
                WpfTools.StandardMessageBoxes.DisplayStandardWarningMessage(connectInstruments.Message);
            }

            // The title shows the setup name without folder or extension.
            SetTitle(Path.GetFileName(Path.GetFileNameWithoutExtension(fileNameFromDialog.fileName)), fileNameFromDialog.description);

            // The docking layout is restored only when enabled; any failure is ignored so a bad
            // layout does not abort a finished load.
            if (applicationSettings.RestoreDockingManager)
            {
                try
                {
                    LoadDockingManager(fileNameFromDialog.fileName, true);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Post processing after loading a setup
        /// </summary>
        /// <param name="doUserChanges">do user changes in the ports?</param>
        private CaldaNor.ResultTuple UpdateInstrumentsAfterLoad(bool doUserChanges)
        {
            // Node creation failures are collected into result; connection wiring and diagram
            // lines are done even when nodes failed.
            var result = ResultTuple.CreateOkTuple();

            CreateNodesAfterLoad(ref result);

            if (!doUserChanges)
            {
                var range = new List<Connection>();
                foreach (var connection in instrumentControl.GetConnections())
                {
                    // Artificial and average-sweep outputs, and in one edition trigger outputs,
                    // are not re-created after a load; they are collected first so deletion does
                    // not run inside the enumeration.
                    if (connection.OutPortID.StreamSpecificType == EnStreamSpecificType.Artificial ||
                        connection.OutPortID.StreamSpecificType == EnStreamSpecificType.AverageSweep ||
                        (connection.OutPortID.StreamSpecificType == EnStreamSpecificType.Trigger && applicationSettings.AnalyzerEdition == GeneralTools.EnEdition.BetaScreen))
                    {
                        range.Add(connection);
                    }
                }
                foreach (var connection in range)
                {
                    instrumentControl.DeleteConnection(connection);
                }

                foreach (var connection in instrumentControl.GetConnections())
                {
                    // Every remaining data and sync connection is wired into the instruments
                    // again.
                    instrumentControl.ConnectDataProcessingInstrumentsFromConnection(connection);
                }

                foreach (var syncConnection in instrumentControl.GetSyncConnections())
                {
                    instrumentControl.ConnectSyncInstrumentsFromConnection(syncConnection);
                }
            }

            // Diagram lines are drawn later on background threads, once the inherited loaded flag
            // is set.
            LoadConnections();
            LoadSyncConnections();

            return result;
        }

        private void CreateNodesAfterLoad(ref ResultTuple result)
        {
            foreach (var instrumentDescriptor in instrumentControl.GetInstruments())
            {
                // Every instrument in the instrument control gets a fresh diagram node.
                var node = CreateInstrumentNodeContent(instrumentDescriptor, out var createResult);

                // An instrument whose node failed is stored with its window closed, so it is not
                // opened below.
                if (!createResult.IsOK() || !instrumentDescriptor.Item2.Settings.IsInstrumentWindowOpen)
                {
                    instrumentDescriptor.Item2.Settings.IsInstrumentWindowOpen = false;
                }

                if (!createResult.IsOK())
                {
                    // The first failure starts a fail result; later failures append their
                    // messages.
                    if (result.IsOK())
                    {
                        result = ResultTuple.CreateFailTuple(createResult.Message);
                    }
                    else
                    {
                        result.AddFailMessage(createResult.Message);
                    }
                }
            }

            LoadingExperimentVisible = false;

            // The last instrument whose window should be open.
            var openInstrument = instrumentControl.GetInstruments().LastOrDefault(x =>
                x.Item2.Settings.IsInstrumentWindowOpen);

            foreach (var instrumentDescriptor in instrumentControl.GetInstruments())
            {
                if (instrumentDescriptor.Item2.Settings.IsInstrumentWindowOpen)
                {
                    var node = diagramNodeHandler!.GetNodeForInstrument(instrumentDescriptor.Item2.ID);
                    // Windows stored as open are opened again in instrument order.
                    OpenInstrumentGui(Tuple.Create((InstrumentNodeContentBase)node.Content, false), true);
                }
            }

            foreach (var element in dockingManager!.Children)
            {
                // All docked windows are set back to the docked state after reopening.
                DockingManager.SetState((FrameworkElement)element, DockState.Dock);
            }

            // The wait cursor from ExecuteLoadExperiment is reset here.
            if (openInstrument != null)
            {
                diagramNodeHandler!.GetNodeForInstrument(openInstrument.Item2.ID);
            }
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Creates an InstrumentNodeContent for the given instrument and loads it into the diagram and the palette
        /// </summary>
        /// <param name="instrumentDescriptor"></param>
        private Node CreateInstrumentNodeContent(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrumentDescriptor, out ResultTuple result)
        {
            // Builds a new diagram node and names it from the instrument's device id, when it is a
            // device, and its unique name.
            Node node = diagramNodeHandler!.CreateNode();
            IDevice? instrumentWithDevice = instrumentDescriptor.Item2 as IDevice;

            string instrumentNameWithDeviceID = InstrumentControl.GetInstrumentNameWithDeviceID(instrumentWithDevice?.GetDeviceID(), instrumentDescriptor.Item1.UniqueName, null);

            result = SetInstrumentNodeContent(node, instrumentNameWithDeviceID, instrumentDescriptor);
            return node;
        }

        #region ExecuteSaveExperiment

        private bool CanExecuteSaveExperiment(object _)
        {
            if (instrumentControl != null && instrumentControl.GetNumberOfInstruments() > 0)
            {
                // Saving needs at least one instrument and no running acquisition.
                return instrumentControl.IsDataAcquisitionStarted == false;
            }

            return false;
        }

        /// <summary>
        /// Opens up the Save Setup file dialog.
        /// </summary>
        /// <returns></returns>
        private void ExecuteSaveExperiment(object _)
        {
            // CheckDoSaveExperiment decides whether to save and which file to use; saving also
            // needs a current rack file name, which SetTitle stores.
            var saveDialog = new DlgSaveAnalyzerSetup();
            (var doSave, var saveFileName) = CheckDoSaveExperiment(saveDialog, ApplicationSettings.ConfigurationFilePath, "msa");

            if (doSave && currentRackFileName != String.Empty)
            {
                SaveSetup(saveFileName, "msa");
            }
        }

        #endregion ExecuteSaveExperiment

        #region ExecuteSaveExperimentAs

        private bool CanExecuteSaveExperimentAs(object _)
        {
            if (instrumentControl != null && instrumentControl.GetNumberOfInstruments() > 0)
            {
                return instrumentControl.IsDataAcquisitionStarted == false;
            }

            return false;
        }

        /// <summary>
        /// Opens up the Save Setup file dialog.
        /// </summary>
        /// <returns></returns>
        private void ExecuteSaveExperimentAs(object _)
        {
            var saveDialog = new DlgSaveAnalyzerSetup();
            var getFilenameFromSaveDialog = GetFilenameFromSaveDialog(rackFilePath, currentRackFileName,
                currentRackFileDescription, "msa", saveDialog);

            // An empty first item means the dialog was cancelled.
            if (getFilenameFromSaveDialog.Item1 != string.Empty)
            {
                // Stops when the chosen name is rejected; otherwise the full path in the second
                // item is saved.
                var validFileName = SetNewFilename(getFilenameFromSaveDialog, "msa");

                if (!validFileName)
                {
                    return;
                }

                SaveSetup(getFilenameFromSaveDialog.Item2, "msa");
            }
        }

        #endregion ExecuteSaveExperimentAs

        /// <summary>
        /// Saves the xml setup file and the docking manager file
        /// </summary>
        /// <param name="saveFilename">full filename of the file to be saved</param>
        /// <param name="fileExtension"></param>
        private void SaveSetup(string saveFilename, string fileExtension)
        {
            // The docking layout is written only after the setup file was written and only when
            // enabled, next to it under the current rack file name.
            var success = WriteSetupXmlFile(saveFilename, fileExtension);
            if (success)
            {
                if (applicationSettings.RestoreDockingManager)
                {
                    var saveFilenameDockingManager = Path.Combine(rackFilePath, currentRackFileName);

                    try
                    {
                        // A failure to save the layout is ignored so it does not undo the saved
                        // setup.
                        SaveDockingManager(saveFilenameDockingManager);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }


        #region Menu/Diagram event handling

        /// <summary>
        /// Handling for File Opened Event on Explorer Instruments
        /// </summary>
        /// <param name="e"></param>
        private void HandleExplorerFileOpened(ExplorerFileOpenedEventArgs e)
        {
            // An opened file defines the explorer's data and sync ports, so the node's ports are
            // rebuilt from the instrument.
            isExplorerFileOpened = true;

            var node = diagramNodeHandler!.GetNodeForInstrument(e.Instrument.ID);

            if (node != null)
            {
                ClearDataPorts(node);
                CreateDataPorts(node, e.Instrument);
                CreateSyncPorts(node, e.Instrument);
            }
            foreach (var dataOutPort in e.Instrument.Ports.GetDataOutPorts())
            {
                // Each output stream id is marked as coming from this explorer instance.
                dataOutPort.OutPortStreamSettings.StreamID.SetSourceInstrument(e.Instrument.ID);
            }

            diagramNodeHandler.SetReplayerNodeConnected(node);

            // The dispatch clock starts from zero for the new file.
            DispatcherTime = 0;
        }

        private void HandleRackFilePicked(ExplorerVideoFilenamesEventArgs e)
        {
            // Existing players are removed first, so the canvas ends with one player per
            // synchronized video of the new file.
            RemoveVideoPlayerFromCanvas();

            if (e.HasSynchronizedVideo)
            {
                foreach (var file in e.SynchronizedVideoFiles)
                {
                    // Each new player is linked to the explorer and then told to open its video.
                    var tuple = AddVideoPlayer();

                    SendMediaOpenEvent(tuple, file);
                }
            }
        }

        #region recorder events

        private void HandleRecorderIsRecording(RecorderIsRecordingEventArgs e)
        {
                IsRecorderRecording = e.IsRecording;
        }

        private void RecorderColor()
        {
            if (IsRecorderRecording)
            {
                // Free bytes divided by 1,048,576 gives megabytes; e.g. 5,368,709,120 bytes is
                // 5120 MB.
                this.freeMegaBytesAvailable = DiskFreeSpace.GetAvailableFreeBytes(recorderDataFilePath) / 1048576L;

                var minFreeSpace = 1024;
                // Below 1024 MB the toggle is called, which while analysis runs takes its stop
                // branch, and the error banner is shown.
                if (this.freeMegaBytesAvailable < minFreeSpace)
                {
                    ExecuteStartStopAnalysis(null);
                    RecorderErrorMessage = "Recorder stopped due to low disk space";
                    IsRecorderError = true;
                }

                // Both disk-space properties are derived from freeMegaBytesAvailable, so both are
                // notified.
                OnChanged("FreeDiskSpace");

                OnChanged("FreeDiskSpaceColor");
            }
        }

        #endregion

        private void CurrentDispatcherTime(long current)
        {
            // Every dispatched block checks disk space before the clock is updated.
            RecorderColor();
            UpdateDispatcherTime(current);
        }

        private void UpdateDispatcherTime(long current)
        {
            DispatcherTime = current;
        }

        private void HandleRawDataExplorerFileOpened(RawDataExplorer obj)
        {
            // Handlers are attached before Initialize, so any of these events raised during
            // Initialize are already handled.
            obj.EvtEnableSingleInstrument += DisablePaletteForExplorer;
            obj.EvtExplorerFileOpened += HandleExplorerFileOpened;
            obj.EvtSendVideoFilenames += HandleRackFilePicked;

            obj.EvtStartDataProcessing += AnalysisStateChanged;
            obj.EvtDispatcherRawDataInt32 += Explorer_CurrentTimeRawData;
            obj.EvtDispatcherFinished += Explorer_DataDispatchCanceled;

            // Data paths are built from the current settings; ExecuteOptions later updates them on
            // an existing explorer.
            var dataPaths = new OfflineEplorerDataPaths(dataFilePath,
                applicationSettings.PathToCampdenAbetFiles,
                applicationSettings.PathToCampdenVideoFiles,
                applicationSettings.PathToPanlabSmartEventFiles,
                applicationSettings.PathToPanlabVideoFiles,
                applicationSettings.PathToRecorderDataFiles);

            var options = new OfflineExplorerOptions(applicationSettings.IsPanlabEnabled);

            // This explorer receives the layout folder and the recorder path from SetPaths, unlike
            // the spike explorer, which gets the recorder path from the settings.
            obj.Initialize(ApplicationSettings.ConfigurationFilePath,
                applicationSettings.PathToCustomLayouts, dataPaths, options,
                explorerDataFileToOpen, userConfigPath, applicationSettings.EventDisplayShowEmptyEventChannels,
                recorderDataFilePath);

            // Reconnect and disconnect handlers are attached only after Initialize.
            obj.EvtReconnectInstrumentsToExplorer += RaiseReconnectInstrumentsToExplorer;
            obj.EvtDisconnectInstrumentsFromExplorer += RaiseDisconnectInstrumentsFromExplorer;
        }

        private void DisablePaletteForExplorer(string s, bool val)
        {
            // Lets an explorer enable or disable one palette entry by name.
            symbolPaletteHandler.EnableSingleInstrument(s, val);
        }

        private void Explorer_CurrentTimeRawData(DispatcherRawDataEventArgs e)
        {
            // The start time of each dispatched block becomes the current dispatch time.
            CurrentDispatcherTime(e.From);
        }

        private void HandleSpikeExplorerFileOpened(SpikeExplorer spikeExplorer)
        {
            // Same wiring as the raw data explorer except that spike timestamps and cutouts both
            // drive the clock; there is no palette callback.
            spikeExplorer.EvtExplorerFileOpened += HandleExplorerFileOpened;
            spikeExplorer.EvtSendVideoFilenames += HandleRackFilePicked;

            spikeExplorer.EvtStartDataProcessing += AnalysisStateChanged;
            spikeExplorer.EvtDispatcherTimeStamp += Explorer_CurrentTimeSpikes;
            spikeExplorer.EvtDispatcherCutout += Explorer_CurrentTimeCutouts;
            spikeExplorer.EvtDispatcherFinished += Explorer_DataDispatchCanceled;

            var dataPaths = new OfflineEplorerDataPaths(dataFilePath,
                applicationSettings.PathToCampdenAbetFiles,
                applicationSettings.PathToCampdenVideoFiles,
                applicationSettings.PathToPanlabSmartEventFiles,
                applicationSettings.PathToPanlabVideoFiles,
                applicationSettings.PathToRecorderDataFiles);

            var options = new OfflineExplorerOptions(applicationSettings.IsPanlabEnabled);

            // The spike explorer gets no custom layout folder.
            spikeExplorer.Initialize(ApplicationSettings.ConfigurationFilePath,
                dataPaths, options,
                explorerDataFileToOpen, userConfigPath, applicationSettings.EventDisplayShowEmptyEventChannels,
                applicationSettings.PathToRecorderDataFiles);

            spikeExplorer.EvtReconnectInstrumentsToExplorer += RaiseReconnectInstrumentsToExplorer;
            spikeExplorer.EvtDisconnectInstrumentsFromExplorer += RaiseDisconnectInstrumentsFromExplorer;
        }

        private void Explorer_CurrentTimeSpikes(DispatcherSpikeDataEventArgs e)
        {
            CurrentDispatcherTime(e.From);
        }

        private void Explorer_CurrentTimeCutouts(DispatcherSpikeDataEventArgs e)
        {
            CurrentDispatcherTime(e.From);
        }

        private void HandleSweepExplorerFileOpened(SweepExplorer sweepExplorer)
        {
            // The sweep explorer is initialised from separate path arguments and gets no recorder
            // path or options object.
            sweepExplorer.EvtExplorerFileOpened += HandleExplorerFileOpened;
            sweepExplorer.EvtSendVideoFilenames += HandleRackFilePicked;

            sweepExplorer.EvtStartDataProcessing += AnalysisStateChanged;
            sweepExplorer.EvtDispatcherSegment += Explorer_CurrentTimeSegment;
            sweepExplorer.EvtDispatcherFinished += Explorer_DataDispatchCanceled;

            sweepExplorer.Initialize(dataFilePath,
                ApplicationSettings.ConfigurationFilePath,
                applicationSettings.PathToCampdenAbetFiles,
                applicationSettings.PathToCampdenVideoFiles,
                explorerDataFileToOpen, userConfigPath);

            sweepExplorer.EvtReconnectInstrumentsToExplorer += RaiseReconnectInstrumentsToExplorer;
            sweepExplorer.EvtDisconnectInstrumentsFromExplorer += RaiseDisconnectInstrumentsFromExplorer;
        }

        private void Explorer_CurrentTimeSegment(DispatcherSweepDataEventArgs e)
        {
            // The start of each dispatched segment drives the clock.
            CurrentDispatcherTime(e.From);
        }

        private void RaiseDisconnectInstrumentsFromExplorer(System.EventArgs obj)
        {
            // Disconnect all instruments from explorer and remove the connections from
            // the diagram (but not from the instrument control), because we want to display
            // the same connection within an experiment from a different evaluation result.
            tmpConnections = instrumentControl.GetDataSourceConnections();
            foreach (var connection in tmpConnections)
            {
                var diagramConnection = FindDiagramConnectionForInstrumentConnection(connection);
                // Only diagram lines are removed; the connections stay in the instrument control
                // and are kept in tmpConnections for the reconnect.
                diagramModel!.Connections.Remove(diagramConnection!);
            }
        }

        private void RaiseReconnectInstrumentsToExplorer(System.EventArgs _)
        {
            // Need to restore the failed instrument connection with the same instruments
            // because the explorer finally removes those instruments
            foreach (var connection in tmpConnections)
            {
                var doUserChanges = false;

                var sourceGuid = connection.OutPortID.ParentInstrument;
                var destGuid = connection.InPortID.ParentInstrument;
                var streamType = connection.OutPortID.StreamType;
                var streamSpecificType = connection.OutPortID.StreamSpecificType;

                // A connection is replayed only if the explorer still offers an output of the same
                // stream type.
                var explorerOutPort = instrumentControl.GetDataSource().Ports.GetDataOutPort(streamType);

                if (explorerOutPort == null)
                {
                    continue;
                }

                // Audio and video timestamp streams go through the trigger path; all others are
                // reconnected as data processing connections.
                if (streamType == EnStreamType.Audio || streamType == EnStreamType.VideoTimeStamp)
                {
                    instrumentControl.ConnectTriggerInstruments(sourceGuid, streamType,
                        destGuid, ref doUserChanges);
                }
                else
                {
                    instrumentControl.ConnectDataProcessingInstruments(sourceGuid,
                        streamType, streamSpecificType, destGuid,
                        null, ref doUserChanges);
                }

                // When the instrument control reports that port changes were needed, no diagram
                // line is drawn for that connection.
                if (doUserChanges)
                {
                    continue;
                }

                var diagramConnection = CreateDiagramConnection(connection);
                diagramModel!.Connections.Add(diagramConnection!);
            }
        }

        private LineConnector? FindDiagramConnectionForInstrumentConnection(Connection instrumentConnection)
        {
            // Returns the first line whose head node belongs to the output's instrument and tail
            // node to the input's instrument, or null if none does.
            foreach (LineConnector diagramConnection in diagramModel!.Connections)
            {
                var headInstrument = ((InstrumentNodeContent)((Node)diagramConnection.HeadNode).Content!).Instrument;
                var tailInstrument = ((InstrumentNodeContent)((Node)diagramConnection.TailNode).Content!).Instrument;

                if (headInstrument != instrumentConnection.OutPortID.ParentInstrument)
                {
                    continue;
                }

                if (tailInstrument != instrumentConnection.InPortID.ParentInstrument)
                {
                    continue;
                }

                return diagramConnection;
            }
            return null;
        }

        private void Explorer_DataDispatchCanceled()
        {
            // Runs off the UI thread, so the wait cursor is set through the UI dispatcher.
            UIAction.BeginInvoke(new System.Action(() =>
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }));

            // After a natural end of the data, this polls every 100 ms until all instruments have
            // finished; a user stop skips the wait.
            if (!dispatcherStopped)
            {
                const int sleepTime = 100;
                while (!instrumentControl.InstrumentsFinishedInAnalyzerMode())
                {
                    Thread.Sleep(sleepTime);
                }
            }

            // Acquisition stops and the recorder is disabled before the UI is released.
            instrumentControl.StopDataAcquisition(false);
            IsDataAcquisitionRunning = false;
            instrumentControl.EnableRecorder(false);

            // Invoke call needed, otherwise we get an InvalidOperationException from the View
            UIAction.BeginInvoke(new Action(HandleExplorerFinished));
        }

        #endregion

        #region Graphics

        private ImageSource GetImage(IBranelorExtensionMetadata content)
        {
            // Falls back to a default icon when the instrument image cannot be resolved.
            var imageSource = symbolPaletteHandler.GetInstrumentImageUri(content);

            return BitmapResourceTools.GetImageSourceFromUri(imageSource, "DefaultDataAcquisitionIconNotFound.png");
        }

        /// <summary>
        /// Must be called once after construction, before most commands; it also copies the video
        /// size settings into base class properties.
        /// </summary>
        public void SetMainVariables(InstrumentControl instrControl, DiagramView diagView, DiagramNodeHandler nodeHandler,
                                    DockingManager dockManager,
                                    SymbolPaletteHandler paletteHandler, int programInstance, ExperimentDiagramSettings diagramSettings,
            DiagramControl diagControl,
            ApplicationSettings appSettings, GlobalEnvironment globalEnv)
        {
            instrumentControl = instrControl;
            diagramView = diagView;
            diagramNodeHandler = nodeHandler;
            dockingManager = dockManager;
            symbolPaletteHandler = paletteHandler;
            // The diagram model comes from the same control stored below.
            diagramModel = diagControl.Model;
            diagramControl = diagControl;
            applicationSettings = appSettings;
            globalEnvironment = globalEnv;

            CampdenVideoWidth = applicationSettings.CampdenVideoWidth;
            CampdenVideoHeight = applicationSettings.CampdenVideoHeight;
        }

        #endregion

        protected override string GetDockingManagerHeaderString(InstrumentNodeContentBase cnt, string displayName, string uniqueInstrumentName, InstrumentBase instrument)
        {
            string header;

            // Without a user name the header is display name plus instance, e.g. "Spike Explorer
            // (2)"; a user-defined name replaces both.
            if (string.IsNullOrEmpty(instrument.UserDefinedInstrumentName))
            {
                header = string.Format("{0} ({1})", displayName, instrument.ID.Instance);
            }
            else
            {
                header = instrument.UserDefinedInstrumentName;
            }

            return header;
        }

        /// <summary>
        /// Called at start-up and again after the options dialog; explorers and the recorder take
        /// their paths from these fields.
        /// </summary>
        public void SetPaths(string pathToRackFiles, string pathToExperimenterDataFiles,
            string pathToRecorderDataFiles, string pathToUserConfigFiles)
        {
            rackFilePath = pathToRackFiles;
            dataFilePath = pathToExperimenterDataFiles;
            recorderDataFilePath = pathToRecorderDataFiles;
            userConfigPath = pathToUserConfigFiles;
        }

        public void SetExplorerFileToOpen(string dataFile, EnAutoLoadExplorer autoLoad)
        {
            // Stored first, because adding an explorer below initialises it with this file.
            explorerDataFileToOpen = dataFile;

            // Any other value only stores the file.
            switch (autoLoad)
            {
                case EnAutoLoadExplorer.RawDataExplorer:
                    AddInstrument("RawDataExplorer");
                    break;

                case EnAutoLoadExplorer.SpikeExplorer:
                    AddInstrument("SpikeExplorer");
                    break;

                case EnAutoLoadExplorer.SweepExplorer:
                    AddInstrument("SweepExplorer");
                    break;
                default:
                    break;
            }
        }

        public void OpenCampdenExperiment(string dataFile)
        {
            // Stores the file for the next explorer initialization and then calls
            // AutostartRecorder.
            explorerDataFileToOpen = dataFile;
            AutostartRecorder();
        }

        #region ExecuteOptions

        private void ExecuteOptions(object _)
        {
            var options = new DlgOptions();

            // Vendor-specific paths are reread from the ini file so the dialog shows current
            // values.
            if (globalEnvironment.ThirdPartyVendor.IsCampden())
            {
                applicationSettings.ReadCampdenPathsFromIni();
            }
            applicationSettings.ReadPanlabPathsFromIni();

            // update dialog content to ApplicationSettings instance
            var dlgOptions = new DlgOptionsViewModel(applicationSettings!, options, globalEnvironment.ThirdPartyVendor.IsCampden(), globalEnvironment.TestMode);

            options.DataContext = dlgOptions;
            bool? result = options.ShowDialog();

            // Process data entered by user if OK is pressed
            if (result == true)
            {
                // Only a confirmed dialog changes settings; each group of paths is written back to
                // the ini file.
                applicationSettings!.PathToRackFiles = dlgOptions.PathToRackFiles;
                applicationSettings.PathToExperimenterDataFiles = dlgOptions.PathToExperimenterDataFiles;
                applicationSettings.PathToRecorderDataFiles = dlgOptions.PathToRecorderDataFiles;
                applicationSettings.SavePathsToIni();

                if (globalEnvironment.ThirdPartyVendor.IsCampden())
                {
                    applicationSettings.PathToCampdenAbetFiles = dlgOptions.PathToCampdenAbetFiles;
                    applicationSettings.PathToCampdenVideoFiles = dlgOptions.PathToCampdenVideoFiles;
                    applicationSettings.SaveCampdenPathsToIni();
                }

                // The working copies of the paths are refreshed after the ini write.
                SetPaths(applicationSettings.PathToRackFiles, applicationSettings.PathToExperimenterDataFiles,
                    applicationSettings.PathToRecorderDataFiles, applicationSettings.PathToUserConfigFiles);

                applicationSettings.PathToPanlabSmartEventFiles = dlgOptions.PathToPanlabSmartEventFiles;
                applicationSettings.PathToPanlabVideoFiles = dlgOptions.PathToPanlabVideoFiles;
                applicationSettings.IsPanlabEnabled = dlgOptions.IsPanlab;
                applicationSettings.SavePanlabPathsToIni();

                // A placed explorer gets the new data paths right away, whether or not it has a
                // file open.
                if (instrumentControl.HasExplorer())
                {
                    // update paths even if explorer is not currently connected
                    var instrument = instrumentControl.GetExplorer();
                    var dataPaths = new OfflineEplorerDataPaths(applicationSettings.PathToExperimenterDataFiles,
                        applicationSettings.PathToCampdenAbetFiles, applicationSettings.PathToCampdenVideoFiles,
                        applicationSettings.PathToPanlabSmartEventFiles, applicationSettings.PathToPanlabVideoFiles,
                        applicationSettings.PathToRecorderDataFiles);
                    var options2 = new OfflineExplorerOptions(applicationSettings.IsPanlabEnabled);
                    instrument!.SetDataPath(dataPaths, options2);
                }

                // update paths recorder
                instrumentControl.RecorderDataFilePathChanged(applicationSettings.PathToRecorderDataFiles);
            }
        }

        #endregion ExecuteOptions

        #endregion "Command methods"

        #region Upper Menu

        private void ExecuteAbout(object _)
        {
            var diag = new DlgAbout();
            var dataContext = new DlgAboutViewModel
            {
                ProgramName = Assembly.GetExecutingAssembly().GetName().Name
            };

            // Only the non-default edition shows an edition line; version and architecture come
            // from this assembly.
            if (applicationSettings?.AnalyzerEdition == GeneralTools.EnEdition.BetaScreen)
            {
                dataContext.Edition = "Beta-Screen Edition";
            }

            dataContext.ProcessorArchitecture = Assembly.GetExecutingAssembly().GetName().ProcessorArchitecture.ToString();
            dataContext.ProgramVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            diag.DataContext = dataContext;
            diag.ShowDialog();
        }

        private bool CanExecuteAbout(object _)
        {
            return instrumentControl == null || !instrumentControl.IsDataAcquisitionStarted;
        }

        #endregion Upper Menu Dummys

        #region ExecuteNodeEditLabel

        /// <summary>
        /// Edits the labels of the selected nodes.
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteNodeEditLabel(object _)
        {
            // Renaming is allowed only while no acquisition runs.
            return instrumentControl == null || !instrumentControl.IsDataAcquisitionStarted;
        }

        /// <summary>
        /// Edits the labels of the selected nodes.
        /// </summary>
        private void ExecuteNodeEditLabel(object _)
        {
            // Works only when exactly one element is selected and it is a node; otherwise nothing
            // happens.
            var numberOfNodes = diagramView.SelectionList.Count;
            var singleSelectedNode = 1;

            if (numberOfNodes != singleSelectedNode)
            {
                return;
            }

            if (diagramView.SelectionList[0] is Node node)
            {
                var instrumentContent = (InstrumentNodeContent)node.Content!;
                var inputDialog = new InputDialog();
                var dataContext = new InputDalogViewModel
                {
                    TitleVisible = false,
                    PromptText = "Please enter a name for the instrument:",
                    InputText = instrumentContent.UserDefinedInstrumentName
                };

                inputDialog.DataContext = dataContext;
                bool? result = inputDialog.ShowDialog();

                // On OK the name is stored on the node content and the instrument, and the docking
                // header shows its shortened form.
                if (result == true)
                {
                    instrumentContent.UserDefinedInstrumentName = dataContext.InputText;

                    var instr = (InstrumentBase)instrumentContent.Instrument;
                    instr.SetUserDefinedName(instrumentContent.UserDefinedInstrumentName);
                    DockingManager.SetHeader((DependencyObject)instr.UI, instrumentContent.ShortenedUserDefinedInstrumentName);
                }
            }
        }

        #endregion ExecuteNodeEditLabel

        #endregion

        /// <summary>
        /// Adds all information to the instrument node and puts a new InstrumentNode onto the canvas
        /// </summary>
        /// <param name="node">InstrumentNode in the diagram canvas that will be converted to an acquisition node</param>
        /// <param name="uniqueName">String that defines the instrument functionality</param>
        /// <param name="guid"></param>
        /// <param name="instrumentNameWithDeviceID">Product Id of the instrument</param>
        public ResultTuple AddInstrumentNode(Node node, string uniqueName, Guid guid, string instrumentNameWithDeviceID)
        {
            // Fails with a message when the factory returns null; a failure from the instrument
            // control is returned unchanged and the node is not filled.
            var instrument = InstrumentFactory.GetInstrumentInstanceOf(uniqueName, guid);

            if (instrument == null)
            {
                return ResultTuple.CreateFailTuple(string.Format("Error creating instrument object for {0}", instrumentNameWithDeviceID));
            }

            // Adding a data-acquisition instrument clears the explorer-file flag.
            if (instrument.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.DataAcquisition))
            {
                isExplorerFileOpened = false;
            }

            ResultTuple retVal;

            retVal = instrumentControl.AddInstrument(instrument, false, null);

            if (!retVal.IsOK())
            {
                return retVal;
            }

            retVal = SetInstrumentNodeContent(node, instrumentNameWithDeviceID, instrument);
            return retVal;
        }

        private ResultTuple SetInstrumentNodeContent(Node node, string instrumentName, Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrumentDescriptor)
        {
            var instrument = instrumentDescriptor.Item2;

            // Needs to be set directly in case this is called from the load function.
            instrument.SetGlobalEnvironment(globalEnvironment);

            // The node gets the instrument, its icon and geometry before category wiring and port
            // creation.
            diagramNodeHandler!.SetInstrumentNodeContent(node, instrumentDescriptor, GetImage(instrumentDescriptor.Item1));

            diagramNodeHandler.SetNodeGeometry(node);

            // Category wiring runs before ports are created; for explorers it includes Initialize,
            // which may open a file.
            var retVal = SetInstrumentUniqueNameStuff(instrumentDescriptor, instrumentName);

            CreateDataPorts(node, instrumentDescriptor.Item2);
            CreateSyncPorts(node, instrumentDescriptor.Item2);
            return retVal;
        }

        private ResultTuple SetInstrumentUniqueNameStuff(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrument, string instrumentName)
        {
            // Explorers get event wiring by unique name, then the palette marks the explorer and
            // disables the data-source group so no second explorer can be added.
            if (instrument.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Explorer))
            {
                if (instrument.Item1.UniqueName == "SweepExplorer")
                {
                    var sweepExplorer = (SweepExplorer)instrument.Item2;
                    HandleSweepExplorerFileOpened(sweepExplorer);
                }
                else if (instrument.Item1.UniqueName == "SpikeExplorer")
                {
                    var spikeExplorer = (SpikeExplorer)instrument.Item2;
                    HandleSpikeExplorerFileOpened(spikeExplorer);
                }
                else if (instrument.Item1.UniqueName == "RawDataExplorer")
                {
                    var rawDataExplorer = (RawDataExplorer)instrument.Item2;
                    HandleRawDataExplorerFileOpened(rawDataExplorer);
                }
                symbolPaletteHandler.HandleExplorerNodeAddition(instrumentName);

                symbolPaletteHandler.EnableDataSourcesPalette(false);
            }
            else if (instrument.Item1.UniqueName == "OfflineRecorder")
            {
                // The recorder is initialised, then its palette group is disabled;
                // RemoveInstrument re-enables it.
                var recorder = (OfflineRecorder)instrument.Item2;
                ConnectRecorder(recorder);
                symbolPaletteHandler.EnableRecorderPalette(false);
            }
            else
            {
                if (instrument.Item1.PaletteCategory == ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.Media))
                {
                    // Media instruments disable the video palette except in debug mode, where
                    // several may be placed.
                    if (!globalEnvironment.DebugMode)
                    {
                        symbolPaletteHandler.EnableVideoPalette(false);
                    }
                }
                else
                {
                    // This named instrument disables only its own palette entry.
                    if (instrument.Item1.UniqueName == "BetaScreenInstrumentAnalyzer")
                    {
                        symbolPaletteHandler.EnableSingleInstrument(instrument.Item1.UniqueName, false);
                    }
                }
            }
            // Always returns OK; Initialize failures of explorers or the recorder are not reported
            // here.
            return ResultTuple.CreateOkTuple();
        }

        private ResultTuple ConnectRecorder(OfflineRecorder recorderInstrument)
        {
            // Events are attached before Initialize; the instrument control decides whether the
            // experiment timer is manual.
            recorderInstrument.EvtRecorderIsRecording += HandleRecorderIsRecording;
            recorderInstrument.EvtRecorderError += Recorder_Error;
            var result = recorderInstrument.Initialize(applicationSettings!.PathToRecorderDataFiles, Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    ApplicationSettings.ConfigurationFilePath, 1, instrumentControl.IsExperimentTimerManual);

            return result;
        }

        private void Recorder_Error(RecorderErrorEventArgs args)
        {
            // Recording stops and the recorder is disabled on the calling thread; only the message
            // update is moved to the UI thread.
            IsRecorderRecording = false;

            instrumentControl.EnableRecorder(false);

            // The error may come from a worker thread, so the bound properties are set through
            // Dispatcher.Invoke when needed.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Recorder_Error(args.Message);
                }));
            }
            else
            {
                Recorder_Error(args.Message);
            }

            void Recorder_Error(string message)
            {
                RecorderErrorMessage = "Recorder Error: " + message;
                IsRecorderError = true;
            }
        }

        public override void SetTitle(string fileName, string fileDescription)
        {
            // The title is the program name, with " - name" added when a name is given, e.g.
            // "Analyzer - MyRack".
            var analyzerName = applicationSettings!.ProgramName;

            if (fileName != null)
            {
                if (fileName.Length > 0)
                {
                    analyzerName += " - " + fileName;
                }
            }

            Application.Current.MainWindow!.Title = analyzerName;

            // The stored name and description are used by the save commands.
            currentRackFileName = fileName!;
            currentRackFileDescription = fileDescription;
        }

        private void HandleExplorerFinished()
        {
            // Turns the spinner off, refreshes disk space, makes WPF requery command states and
            // unlocks palette and connections.
            BranelorSpinnerState = 0;
            RecorderColor();
            CommandManager.InvalidateRequerySuggested();
            EnableAnalyzerButtons(true);
            Mouse.OverrideCursor = null;
        }

        private void LoadConnections()
        {
            // A separate thread is used so waiting for the diagram does not block the UI thread.
            new Thread(GenerateConnections).Start();
        }

        /// <summary>
        /// This is needed in order to display online instruments as soon
        /// as possible in the diagram like recorders, temp displays,...
        /// </summary>
        private void GenerateConnections()
        {
            // Polls every 100 ms until the inherited loaded flag is set, then builds the lines on
            // the UI thread.
            const int sleepTime = 100;

            while (!loaded)
            {
                Thread.Sleep(sleepTime);
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(GenerateConnectionsAfterDiagram), []);
        }

        private void GenerateConnectionsAfterDiagram()
        {
            foreach (var connection in instrumentControl.GetConnections())
            {
                // Hidden connections stay in the instrument control but get no diagram line.
                if (connection.IsHidden)
                {
                    continue;
                }

                var connection2 = CreateDiagramConnection(connection);
                diagramModel!.Connections.Add(connection2!);
            }
        }

        private void LoadSyncConnections()
        {
            new Thread(GenerateSyncConnections).Start();
        }

        /// <summary>
        /// This is needed in order to display online instruments as soon
        /// as possible in the diagram like recorders, temp displays,...
        /// </summary>
        private void GenerateSyncConnections()
        {
            // Same wait as for data connections, on its own thread.
            const int sleepTime = 100;

            while (!loaded)
            {
                Thread.Sleep(sleepTime);
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(GenerateSyncConnectionsAfterDiagram), []);
        }

        private void GenerateSyncConnectionsAfterDiagram()
        {
            // Unlike data connections, every sync connection is drawn.
            foreach (var syncConnection in instrumentControl.GetSyncConnections())
            {
                var diagramConnection = CreateDiagramSyncConnection(syncConnection);
                diagramModel!.Connections.Add(diagramConnection!);
            }
        }
        /// <summary>
        /// Delegates line creation to the node handler; the null-forgiving adds in the callers
        /// assume a line is returned.
        /// </summary>
        private LineConnector? CreateDiagramConnection(Connection connection)
        {
            return diagramNodeHandler!.CreateDiagramConnection(connection);
        }

        private LineConnector? CreateDiagramSyncConnection(SyncConnection connection)
        {
            return diagramNodeHandler!.CreateDiagramSyncConnection(connection);
        }
    }
}
