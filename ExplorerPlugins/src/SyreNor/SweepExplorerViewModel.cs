/*
 * Connects a sweep-explorer window to its SweepExplorer object. It builds a sweeps display, an
 * averager display and an MEA layout view model, and forwards their navigation, axis, array and
 * panel events to the SweepExplorer. A file is opened either through a standard file dialog or
 * through a custom open-file dialog. Both routes end in ExecuteOpenBaseFile, which stores the
 * chosen stream entries and settings info, then ExecuteOpenFile works out the annotation file and
 * array index and calls SweepExplorer.OpenFile. Several properties read and write the
 * SweepExplorerSettings object it shares with the SweepExplorer, and setters raise change
 * notifications for binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using CampdenDataHandling;
using ExplorerPlugins.Common;
using ExplorerPlugins.Common.IniFileHandling;
using ExplorerPlugins.Common.OpenFileDlg;
using ExplorerPlugins.ValreMex;
using AlvaLio.EventExplorerDisplay;
using AlvaLio.SweepExplorerDisplay;
using GalteLio.Persistence;
using BranelorSDK.Core.Streams;
using BranelorUserControls.MeaLayoutDisplay;
using Branelor.DataInterface;
using Branelor.DeviceTools;
using CaldaNor;
using WpfTools.Binding;
using WpfTools.MVVM;
using SettingsFileInfo = Branelor.DataInterface.SettingsFileInfo;

namespace ExplorerPlugins.SyreNor
{
  public class SweepExplorerViewModel : ViewModelBase
  {
    /// <summary>
    /// Receives every forwarded event and command; assigned only by the constructor that takes a
    /// SweepExplorer, so it stays null after the parameterless one.
    /// </summary>
    readonly SweepExplorer sweepExplorer;

    string abetBaseFileName;
    string baseFileName;
    bool hasTriggerEvents;
    bool allowHeadstageSelection;
    /// <summary>
    /// Starts true; only the property setter, not this initial value, also switches the layout
    /// selector controls.
    /// </summary>
    bool isAnalysisNotRunning = true;
    private Tuple<string, int> selectedMultiLinearSerialNumber;
    private DataStreamInfo selectedStreamInfo;
    /// <summary>
    /// Settings info of the currently opened file, stored by ExecuteOpenBaseFile; null until a file
    /// is opened, which ExecuteOpenFileInfo checks before building a path.
    /// </summary>
    private SettingsFileInfo settingsFileInfoOfSelectedFile;
    ObservableCollection<ExtendedFileStreamInfo> selectedFileStreamInfos;
    ExtendedFileStreamInfo selectedFileStreamInfo;
    /// <summary>
    /// Created in SetupViewModelFromSettings from the user config path; keeps the last size of the
    /// custom open-file dialog between sessions.
    /// </summary>
    ExplorerIniFile explorerIniFile;
    /// <summary>
    /// Same object the SweepExplorer exposes, so PathToDataFiles and OpenWithFileDialog changes
    /// here are seen there directly.
    /// </summary>
    private readonly SweepExplorerSettings sweepExplorerSettings;
    private string userDefinedInstrumentName;
    private string videoBaseFileName;

    /// <summary>
    /// Builds the displays with fresh default settings and wires no events; commands, collections,
    /// sweepExplorer and the settings stay unassigned, so members that use them need the other
    /// constructor.
    /// </summary>
    public SweepExplorerViewModel()
    {
      this.allowHeadstageSelection = true;
      this.SweepExplorerDisplayVm = new SweepExplorerDisplayViewModel(SweepNavigateEventArgs.EnDisplay.Sweeps, new SweepExplorerDisplaySettings());
      this.AveragerExplorerDisplayVm = new SweepExplorerDisplayViewModel(SweepNavigateEventArgs.EnDisplay.Averager, new SweepExplorerDisplaySettings());
      this.MeaLayoutDisplayCtrlViewModel = new MeaLayoutDisplayCtrlViewModel();
      this.ExplorerEventsViewModel = new EventsExplorerCtrlViewModel();
    }

    /// <summary>
    /// Settings must be taken from the SweepExplorer before SetupViewModelFromSettings runs,
    /// because that method reads sweepExplorerSettings for the ini file path.
    /// </summary>
    public SweepExplorerViewModel(SweepExplorer sweepExplorer)
    {
      this.sweepExplorer = sweepExplorer;
      this.sweepExplorerSettings = sweepExplorer.SweepExplorerSettings;
      this.hasTriggerEvents = false;
      this.OpenFileInfo = new ActionCommand(ExecuteOpenFileInfo, CanExecuteOpenFileInfo);
      this.CmdFileOpen = new ActionCommand(this.ExecuteFileOpen, this.CanExecuteFileOpen);
      this.CmdExplore = new ActionCommand(this.ExecuteExplore, this.CanExecuteExplore);
      this.AvailableChannels = new ObservableCollection<int>();
      this.AvailableStreams = new ObservableCollection<DataStreamInfo>();
      this.AvailableTriggerEventStreams = new ObservableCollection<DataStreamInfo>();
      this.AvailableMultiLinearSerialNumbers = new ObservableCollection<Tuple<string, int>>();
      this.SetupViewModelFromSettings(this.sweepExplorerSettings.SweepExplorerDisplaySettings, this.sweepExplorerSettings.SweepExplorerAverageDisplaySettings);
      this.MeaLayoutDisplayCtrlViewModel = new MeaLayoutDisplayCtrlViewModel();
      // Layout selections and panel button clicks go straight to the SweepExplorer; this view
      // model keeps no copy of them.
      this.MeaLayoutDisplayCtrlViewModel.EvtSelectedArrayChanged += this.OnMeaLayoutArraySelectionChanged;
      this.MeaLayoutDisplayCtrlViewModel.EvtPanelButtonClicked += this.OnPanelButtonClicked;

      this.selectedFileStreamInfos = new ObservableCollection<ExtendedFileStreamInfo>();
      this.selectedFileStreamInfo = new ExtendedFileStreamInfo();
      // Passing the stored setting back through the property writes the same value and raises a
      // change notification so the bound control shows it.
      this.OpenWithFileDialog = this.sweepExplorerSettings.OpenFileWithFileDialog;
    }

    public EventsExplorerCtrlViewModel ExplorerEventsViewModel { get; set; }

    void OnPanelButtonClicked(int id, bool activated)
    {
      this.sweepExplorer.HandlePanelButtonClicked(id, activated);
    }

    void OnMeaLayoutArraySelectionChanged(int arrayIndex)
    {
      // Same call and false flag as the SelectedMultiLinearSerialNumber setter uses, here with the
      // index reported by the layout control.
      this.sweepExplorer.HandleSelectedArrayChanged(false, arrayIndex);
    }

    /// <summary>
    /// Both displays share one navigate handler and one axis handler; the event arguments carry
    /// which display raised them, so the SweepExplorer can tell them apart.
    /// </summary>
    void SetupViewModelFromSettings(SweepExplorerDisplaySettings sweepExplorerDisplaySettings, SweepExplorerDisplaySettings sweepExplorerAverageDisplaySettings)
    {
      this.SweepExplorerDisplayVm = new SweepExplorerDisplayViewModel(SweepNavigateEventArgs.EnDisplay.Sweeps, sweepExplorerDisplaySettings);
      this.SweepExplorerDisplayVm.EvtSweepNavigate += this.OnSweepNavigate;
      this.SweepExplorerDisplayVm.EvtNewXAxisPosition += SweepExplorerDisplayVm_OnNewXAxisPosition;

      this.AveragerExplorerDisplayVm = new SweepExplorerDisplayViewModel(SweepNavigateEventArgs.EnDisplay.Averager, sweepExplorerAverageDisplaySettings);
      this.AveragerExplorerDisplayVm.EvtSweepNavigate += this.OnSweepNavigate;
      this.AveragerExplorerDisplayVm.EvtNewXAxisPosition += SweepExplorerDisplayVm_OnNewXAxisPosition;
      explorerIniFile = new ExplorerIniFile(sweepExplorerSettings.PathToUserConfig);

    }

    void OnSweepNavigate(SweepNavigateEventArgs obj)
    {
      this.sweepExplorer.SweepNavigate(obj);
    }

    void SweepExplorerDisplayVm_OnNewXAxisPosition(ExtendedAxisPositionEventArgs obj)
    {
      // Passes only the display identity and the new left edge of the X axis.
      this.sweepExplorer.SetNewXAxisPosition(obj.Display, obj.LeftPos);
    }

    /// <summary>
    /// Replaces the events view model with one bound to the view's events control; it must run
    /// after construction, once the view exists.
    /// </summary>
    public void SetView(SweepExplorerUI view)
    {
      this.ExplorerEventsViewModel = new EventsExplorerCtrlViewModel(view.EventsExplorer);
    }

    /// <summary>
    /// Clears and refills the existing collection so bound controls keep the same instance; the
    /// selection goes into the backing field to skip the setter's array change and settings write,
    /// then only a notification is raised.
    /// </summary>
    public void InitMultiLinearSerialNumbers(List<Tuple<string, int>> multiLinearSerialNumbers, Tuple<string, int> selectedSerialNumber)
    {
      this.AvailableMultiLinearSerialNumbers.Clear();
      foreach (var multiLinearSerialNumber in multiLinearSerialNumbers)
      {
        this.AvailableMultiLinearSerialNumbers.Add(multiLinearSerialNumber);
      }

      this.selectedMultiLinearSerialNumber = selectedSerialNumber;

      this.OnChanged(nameof(SelectedMultiLinearSerialNumber));
    }
    #region Commands

    public ICommand OpenFileInfo { get; private set; }

    public ICommand CmdFileOpen { get; private set; }
    public ICommand CmdExplore { get; set; }
    public ICommand CmdSyncVideoFilename { get; set; }
    public ICommand CmdShowFileInfo { get; set; }
    #endregion

    #region GUI objects

    public MeaLayoutDisplayCtrlViewModel MeaLayoutDisplayCtrlViewModel { get; set; }

    public SweepExplorerDisplayViewModel SweepExplorerDisplayVm { get; private set; }

    public SweepExplorerDisplayViewModel AveragerExplorerDisplayVm { get; private set; }

    #endregion

    public ObservableCollection<int> AvailableChannels { get; private set; }

    public ObservableCollection<DataStreamInfo> AvailableStreams { get; set; }

    public ObservableCollection<DataStreamInfo> AvailableTriggerEventStreams { get; set; }
    public ObservableCollection<Tuple<string, int>> AvailableMultiLinearSerialNumbers {get; set;}

    public DataStreamInfo SelectedStreamInfo
    {
      get => this.selectedStreamInfo;
      set
      {
        this.selectedStreamInfo = value;
        // The channel refresh uses the array index stored in the settings, not any value from the
        // chosen stream.
        this.sweepExplorer.SetAvailableChannels(this.sweepExplorerSettings.SelectedArrayIndex);
        this.OnChanged(nameof(SelectedStreamInfo));
      }
    }

    /// <summary>
    /// Plain auto property; setting it raises no notification and calls nothing.
    /// </summary>
    public int SelectedStreamIndex { get; set; }

    /// <summary>
    /// A null value changes nothing but still raises the notification. The array index is looked up
    /// by matching Item1 against the list, so the list's Item2 wins over the value's own; e.g. list
    /// [("A",0),("B",1)] and value ("B",5) give index 1, and no match gives -1.
    /// </summary>
    public Tuple<string, int> SelectedMultiLinearSerialNumber
    {
      get => this.selectedMultiLinearSerialNumber;

      set
      {
        if (value != null)
        {
          this.selectedMultiLinearSerialNumber = value;
          int arrayIndex = -1;
          // WithIndex supplies positions, but only the item values are used; on duplicate names
          // the last match sets the index.
          foreach (var multiLinearSerialNumberItem in ForeachHelper.WithIndex(this.AvailableMultiLinearSerialNumbers))
          {
            if (multiLinearSerialNumberItem.Value.Item1 == this.selectedMultiLinearSerialNumber.Item1)
            {
              arrayIndex = multiLinearSerialNumberItem.Value.Item2;
            }
          }

          this.sweepExplorer.HandleSelectedArrayChanged(false, arrayIndex);
          // Recording the index in the current file's settings info keeps it with that file; this
          // needs a file to have been opened first.
          this.settingsFileInfoOfSelectedFile.SelectedArrayIndex = arrayIndex;
        }
        this.OnChanged(nameof(SelectedMultiLinearSerialNumber));
      }
}

    public bool AllowHeadstageSelection
    {
      get => this.allowHeadstageSelection;
      set
      {
        this.allowHeadstageSelection = value;
        this.OnChanged(nameof(AllowHeadstageSelection));
      }
    }

    public string UserDefinedInstrumentName
    {
      // Only null falls back to the default caption; an empty string is returned as is.
      get => this.userDefinedInstrumentName ?? "Sweep Explorer";
      set
      {
        this.userDefinedInstrumentName = value;
        this.OnChanged(nameof(UserDefinedInstrumentName));
      }
    }

    public string PathToDataFiles
    {
      // Reads and writes the shared settings directly, with no separate field in this class.
      get => this.sweepExplorerSettings.PathToDataFiles;
      set
      {
        this.sweepExplorerSettings.PathToDataFiles = value;
        this.OnChanged(nameof(PathToDataFiles));
      }
    }

    /// <summary>
    /// Derived on every read from the settings path, shortened by StringTools to a length of 60.
    /// </summary>
    public string ShortenedPathToDataFiles => StringTools.ShortenPathname(this.sweepExplorerSettings.PathToDataFiles, 60);

    public string BaseFileName
    {
      get => this.baseFileName;
      set
      {
        this.baseFileName = value;
        this.OnChanged(nameof(BaseFileName));
      }
    }

    /// <summary>
    /// Attribute names the converter that maps the flag to a collapsed or visible state.
    /// </summary>
    [TypeConverter(typeof(BooleanToCollapsedVisibilityConverter))]
    public bool HasTriggerEvents
    {
      get => this.hasTriggerEvents;
      set
      {
        this.hasTriggerEvents = value;
        this.OnChanged(nameof(HasTriggerEvents));
      }
    }

    public string AbetBaseFileName
    {
      get => this.abetBaseFileName;
      set
      {
        this.abetBaseFileName = value;
        this.OnChanged(nameof(AbetBaseFileName));
        // The visibility is derived from this name, so its notification is raised here too.
        this.OnChanged(nameof(AbetBaseFileNameVisibility));
      }
    }

    public string VideoBaseFileName
    {
      get => this.videoBaseFileName;
      set
      {
        this.videoBaseFileName = value;
        this.OnChanged(nameof(VideoBaseFileName));
      }
    }

    public Visibility AbetBaseFileNameVisibility
    {
      // Null or empty name collapses the element; any other text shows it.
      get => string.IsNullOrEmpty(this.AbetBaseFileName) ? Visibility.Collapsed : Visibility.Visible;
    }

    public bool IsAnalysisNotRunning
    {
      get => this.isAnalysisNotRunning;
      set
      {
        this.isAnalysisNotRunning = value;
        // While analysis runs (value false) the panel buttons and both well selectors are
        // disabled, so the array cannot change mid-analysis.
        this.MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.IsEnabled = value;
        this.MeaLayoutDisplayCtrlViewModel.Mea6WellArraySelectorViewModel.IsEnabled = value;
        this.MeaLayoutDisplayCtrlViewModel.Mea9WellArraySelectorViewModel.IsEnabled = value;
        this.OnChanged(nameof(IsAnalysisNotRunning));
      }
    }

    public bool OpenWithFileDialog
    {
      get => this.sweepExplorerSettings.OpenFileWithFileDialog;
      set
      {
        this.sweepExplorerSettings.OpenFileWithFileDialog = value;
        this.OnChanged(nameof(OpenWithFileDialog));
      }
    }

    public ExtendedFileStreamInfo SelectedFileStreamInfo
    {
      get => this.selectedFileStreamInfo;
      set
      {
        this.selectedFileStreamInfo = value;
        // Notification comes first; a non-null entry then makes the SweepExplorer display its
        // signal and averages streams, while null only clears the selection.
        this.OnChanged(nameof(SelectedFileStreamInfo));
        if (null != this.selectedFileStreamInfo)
        {
          this.sweepExplorer.DisplaySelectedStreamData(false, this.selectedFileStreamInfo.StreamID, this.selectedFileStreamInfo.SecondStreamID);
        }
      }
    }

    public ObservableCollection<ExtendedFileStreamInfo> SelectedFileStreamInfos
    {
      get => this.selectedFileStreamInfos;
      set
      {
        this.selectedFileStreamInfos = value;
        this.OnChanged(nameof(SelectedFileStreamInfos));
      }
    }

    public Visibility FileStreamInfoVisibility { get; set; }

    /// <summary>
    /// Falls back to the first entry's StreamID when the selected entry has none, e.g. an
    /// averages-only entry; this needs a non-null selection and, in that case, at least one entry.
    /// </summary>
    public StreamID SelectedStreamIDSweep
    {
      get
      {
        if (this.SelectedFileStreamInfo.StreamID == null)
        {
          return this.SelectedFileStreamInfos[0].StreamID;
        }
        return this.SelectedFileStreamInfo.StreamID;
      }
    }

    #region Command handling

    private void ExecuteExplore(object obj)
    {
      this.sweepExplorer.Explore();
    }

    private bool CanExecuteExplore(object obj)
    {
      // Always true, so Explore is always enabled; the same holds for the other CanExecute methods
      // here.
      return true;
    }

    private bool CanExecuteFileOpen(object arg)
    {
      return true;
    }


    /// <summary>
    /// Opens the file dialog and returns the selected filename
    /// </summary>
    /// <returns>a tuple( success and selected filename) </returns>
    private (bool success, string filename) OpenFileDialog()
    {
      // Stays empty when the dialog is cancelled, which then reports false.
      var selectedFileName = string.Empty;
      var ofd = new Microsoft.Win32.OpenFileDialog { DefaultExt = ".msrs" };
      ofd.Filter = "Multichannel Suite Data Files (.msrs)|*.msrs|All files (*.*)|*.*";
      ofd.InitialDirectory = this.sweepExplorerSettings.PathToDataFiles;
      ofd.CheckFileExists = true;
      // ShowDialog returns a nullable bool; only true counts as a selection, false and null leave
      // the name empty.
      if (ofd.ShowDialog() == true)
      {
        selectedFileName = ofd.FileName;
      }

      if (selectedFileName == string.Empty)
      {
        return (false, selectedFileName);
      }

      return (true, selectedFileName);
    }



    private bool CanExecuteOpenFileInfo(object arg)
    {
      return true;
    }

    /// <summary>
    /// Opens a file info window for the current data file, built from the stored path and
    /// BaseFileName. A window that sets ShouldClose while it is built is closed instead of shown.
    /// Any exception is shown as a message and not rethrown.
    /// </summary>
    private void ExecuteOpenFileInfo(object parameter)
    {
      try
      {
        if (null != this.settingsFileInfoOfSelectedFile)
        {
          var info = new FileInfoWindowUI(Path.Combine(this.settingsFileInfoOfSelectedFile.PathToDataFiles, this.BaseFileName));
          if (info.ShouldClose)
          {
            info.Close();
          }
          else
          {
            info.Show();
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

    private void ExecuteFileOpen(object parameter)
    {
      // Standard dialog route; it returns on its own and never falls through to the custom dialog
      // below.
      if (this.OpenWithFileDialog)
      {
        var (success, fileName) = OpenFileDialog();
        if (success)
        {
          var dataFile = fileName;
          // The chosen folder becomes the start folder of the next dialog.
          this.sweepExplorerSettings.PathToDataFiles = Path.GetDirectoryName(dataFile);
          // When the settings lookup does not report OK, nothing is opened and no message is
          // shown.
          if (SettingsFileInfo.GetSettingsFileInfoForFileList(dataFile, this.sweepExplorerSettings.PathToConfigFiles, out var settingsFileInfo, true).IsOK())
          {
            // Signal and averages entries for the displays; the trigger event list comes
            // separately from ExplorerViewModelBase.
            var selectedFileStreamInfos = CreateFileStreamInfos(settingsFileInfo.StreamIDs);
            var triggerEventFileStreamInfos = ExplorerViewModelBase.GetFileStreamInfosForDataSources(settingsFileInfo.StreamIDs);
            // Zero entries stop here, before ExecuteOpenBaseFile takes the first entry.
            if (selectedFileStreamInfos.Count == 0)
            {
              MessageBox.Show("Could not open file " + dataFile + ". No compatible stream found");
              return;
            }

            this.ExecuteOpenBaseFile(settingsFileInfo, selectedFileStreamInfos, triggerEventFileStreamInfos, false, false);
          }
        }

        return;
      }

      var fileOpenWindow = this.CreateFileOpenDlg();
      // The DataContext is the SweepExplorerDlgOpenFileViewModel that CreateFileOpenDlg set, so
      // this cast matches it.
      var fileOpenViewModel = (SweepExplorerDlgOpenFileViewModel)fileOpenWindow.DataContext;

      if (fileOpenWindow.ShowDialog() == true)
      {
        // Closing with true but no file chosen opens nothing and keeps the stored window size.
        if (fileOpenViewModel.SelectedFileInfo != null)
        {
          var selectedFileStreamInfos = new ObservableCollection<ExtendedFileStreamInfo>();

          foreach (var selectedFileStreamInfo in fileOpenViewModel.SelectedFileStreamInfos)
          {
            // Each entry is cast, so the dialog's list must hold ExtendedFileStreamInfo objects,
            // or an InvalidCastException follows.
            selectedFileStreamInfos.Add((ExtendedFileStreamInfo)selectedFileStreamInfo);
          }

          this.ExecuteOpenBaseFile(fileOpenViewModel.SelectedFileInfo.SettingsFileInfo,
            selectedFileStreamInfos,
            fileOpenViewModel.SelectedTriggerEventFileStreamInfos,
            fileOpenViewModel.ForceOpenAbetFileDialog,
            fileOpenViewModel.ForceOpenAnnotationFileDialog);

          this.UpdateLastOpenWindowDimensions(fileOpenWindow);
        }
      }
    }

    /// <summary>
    /// Sizes are cut to whole numbers; a failed save is reported in a message box and not thrown.
    /// </summary>
    private void UpdateLastOpenWindowDimensions(DlgOpenFile fileOpenWindow)
    {
      this.explorerIniFile.FileOpenWindowWidth = (int)fileOpenWindow.Width;
      this.explorerIniFile.FileOpenWindowHeight = (int)fileOpenWindow.Height;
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
    /// The list must have at least one entry. The first entry goes into the backing field so the
    /// setter's display call is skipped, because ExecuteOpenFile loads the file next, and the
    /// settings info is stored before that call.
    /// </summary>
    private void ExecuteOpenBaseFile(SettingsFileInfo settingsFileInfo, IList<ExtendedFileStreamInfo> selectedFileStreamInfos, IList<FileStreamInfo> triggerEventsFileStreamInfo, bool forceOpenAbetFileDialog, bool forceOpenAnnotationFileDialog)
    {
      this.SelectedFileStreamInfos = new ObservableCollection<ExtendedFileStreamInfo>(selectedFileStreamInfos);
      this.selectedFileStreamInfo = selectedFileStreamInfos[0];
      this.OnChanged(nameof(SelectedFileStreamInfo));
      this.settingsFileInfoOfSelectedFile = settingsFileInfo;
      this.ExecuteOpenFile(
        this.settingsFileInfoOfSelectedFile,
        this.selectedFileStreamInfo.StreamID,
        this.selectedFileStreamInfo.SecondStreamID,
        forceOpenAbetFileDialog,
        forceOpenAnnotationFileDialog);
    }

    /// <summary>
    /// Builds the custom open dialog, fills it with the data files found in the data folder, and
    /// applies the stored size.
    /// </summary>
    private DlgOpenFile CreateFileOpenDlg()
    {
      var fileOpenWindow = new DlgOpenFile();
      var fileOpenViewModel = new SweepExplorerDlgOpenFileViewModel(
        this.sweepExplorerSettings.PathToDataFiles, 
        this.sweepExplorerSettings.PathToConfigFiles,
        fileOpenWindow,
        this.sweepExplorer.GlobalEnvironment.ThirdPartyVendor.IsCampden(),
        false);

      // Turns off the forced extra file dialog for this dialog's events files.
      fileOpenViewModel.ForceOpenPanlabSmartEventsFileDialog = false;

      {
        //show a wait cursor while loading the directory. Loading may take some seconds
        var oldCursor = Mouse.OverrideCursor;
        try
        {
          Mouse.OverrideCursor = Cursors.Wait;
          var fileLoadFailures = fileOpenViewModel.LoadDataFiles();
          if (fileLoadFailures.Count > 0)
          {
            // Each failed file is listed on its own line in one message.
            var errMessage = "The following file(s) could not be loaded:\n";
            foreach (var file in fileLoadFailures)
            {
              errMessage += file;
              errMessage += "\n";
            }

            MessageBox.Show(errMessage);
          }
        }
        finally
        {
          Mouse.OverrideCursor = oldCursor;
        }
      }

      fileOpenWindow.DataContext = fileOpenViewModel;
      // Stored sizes at or below 400 wide or 200 high are ignored and the dialog keeps its
      // default; e.g. a stored width of 300 is skipped.
      if (this.explorerIniFile.FileOpenWindowWidth > 400)
      {
        fileOpenWindow.Width = this.explorerIniFile.FileOpenWindowWidth;
      }

      if (this.explorerIniFile.FileOpenWindowHeight > 200)
      {
        fileOpenWindow.Height = this.explorerIniFile.FileOpenWindowHeight;
      }

      return fileOpenWindow;
    }

    private void ExecuteOpenFile(SettingsFileInfo settingsFileInfo, StreamID streamID, StreamID secondStreamID, bool forceOpenAbetFileDialog, bool forceOpenAnnotationFileDialog)
    {
      // The full data file path is built from the folder and file name in the settings info.
      var dataFile = Path.Combine(settingsFileInfo.PathToDataFiles, settingsFileInfo.FileName);

      string annotationFile = this.OpenAnnotationFileDialog(forceOpenAnnotationFileDialog, dataFile);

      string campdenAbetFile = string.Empty;
      string sessionName = string.Empty;
      CampdenSessionIdentifier campdenSessionIdentifier = null;

      // For other devices the ABET and video names are cleared, so values left from an earlier
      // file do not stay on screen.
      if (settingsFileInfo.DeviceID.IsCampdenDevice())
      {
        this.OpenCampdenFiles(settingsFileInfo, forceOpenAbetFileDialog, ref campdenSessionIdentifier, dataFile, ref campdenAbetFile, ref sessionName);
      }
      else
      {
        this.AbetBaseFileName = string.Empty;
        this.VideoBaseFileName = string.Empty;
        sessionName = string.Empty;
      }

      // Starts from the stored index; for an SCU device outside ME2100 multi-instance mode it is
      // replaced by the first array whose name is a valid headstage serial number.
      int selectedArrayIndex = settingsFileInfo.SelectedArrayIndex;
      if (settingsFileInfo.DeviceID.IsScuDevice())
      {
        if (settingsFileInfo.DeviceID.Me2100Settings == null
            || !settingsFileInfo.DeviceID.Me2100Settings.IsMe2100MultiInstanceMode)
        {
          {
            var multiLinearLayout = settingsFileInfo.MultiLinearLayoutInfo;
            if (multiLinearLayout != null)
            {
              // With a multi-linear layout the index is the item's position in MultiLinear, not a
              // stored index.
              foreach (var multiLinearSerialNumberItem in ForeachHelper.WithIndex(multiLinearLayout.MultiLinear))
              {
                if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(multiLinearSerialNumberItem.Value.Key))
                {
                  selectedArrayIndex = multiLinearSerialNumberItem.Index;
                  break;
                }
              }
            }
            else
            {
              if (null != settingsFileInfo.MeaLayout.MultiWellInfo.MultiwellArrayInfo)
              {
                // Without a multi-linear layout, each array's own ArrayIndex is used; when neither
                // source is present the stored index stays.
                foreach (var arrayInfo in settingsFileInfo.MeaLayout.MultiWellInfo.MultiwellArrayInfo
                  .ElectrodeArrayInfos)
                {
                  if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(arrayInfo.ArrayName))
                  {
                    selectedArrayIndex = arrayInfo.ArrayIndex;
                    break;
                  }
                }
              }
            }
          }
        }
      }

      // The array index is passed only for multiwell types above zero; otherwise 0 is sent, e.g. a
      // found index of 3 becomes 0.
      var resultTuple = this.sweepExplorer.OpenFile(dataFile, campdenSessionIdentifier, campdenAbetFile, annotationFile, sessionName, streamID, secondStreamID, settingsFileInfo.MultiwellType > 0 ? selectedArrayIndex : 0, settingsFileInfo.AllInOneFile);

      // The base name is set even when loading fails, so file info still points at the chosen
      // file.
      this.BaseFileName = settingsFileInfo.FileName;
      if (!resultTuple.Item1.IsOK())
      {
        MessageBox.Show("Could not load data file: " + dataFile + "\n" + resultTuple.Item1.Message);
      }
    }

    /// <summary>
    /// Forced mode asks the user. Otherwise the annotation file sits beside the data file with
    /// ".msra" appended, e.g. "rec.msrs" gives "rec.msrs.msra", and a missing file gives an empty
    /// string.
    /// </summary>
    private string OpenAnnotationFileDialog(bool forceOpenAnnotationFileDialog, string dataFile)
    {
      if (forceOpenAnnotationFileDialog)
      {
        return this.OpenFileDialog(new Microsoft.Win32.OpenFileDialog(), dataFile);
      }

      var annotationFile = dataFile + ".msra";
      return File.Exists(annotationFile) ? annotationFile : string.Empty;
    }

    /// <summary>
    /// Uses the same filter and start folder as opening; returns an empty string when the user
    /// cancels.
    /// </summary>
    public string SaveAnnotationFile(string filePathWithoutExtension)
    {
      return this.OpenFileDialog(new Microsoft.Win32.SaveFileDialog(), filePathWithoutExtension);
    }

    /// <summary>
    /// Shared by open and save, since both derive from FileDialog; the annotation filter comes
    /// first, then all files.
    /// </summary>
    private string OpenFileDialog(Microsoft.Win32.FileDialog fileDialog, string filenameWithoutExtension)
    {
      var defaultAnnotationExt = ".msra";
      fileDialog.DefaultExt = defaultAnnotationExt;
      fileDialog.Filter = $"Video Annotation Files (*{defaultAnnotationExt})|*{defaultAnnotationExt}";
      fileDialog.Filter += "|All files (*.*)|*.*";
      var directory = Path.GetDirectoryName(filenameWithoutExtension);
      // GetDirectoryName returns null for a root or null path; the start folder is then left at
      // the dialog's default.
      if (directory != null)
      {
        fileDialog.InitialDirectory = directory;
      }

      bool? dialogResult = fileDialog.ShowDialog();
      if (dialogResult == true)
      {
        return fileDialog.FileName;
      }

      return string.Empty;
    }

    private void OpenCampdenFiles(SettingsFileInfo settingsFileInfo, bool forceOpenAbetFileDialog, ref CampdenSessionIdentifier campdenSessionIdentifier, string eventFilenameWithPath, ref string abetFilenameWithPath, ref string sessionName) 
    {
        // do nothing anymore, because the Open File Window has been changed
    }
    #endregion

    /// <summary>
    /// Static and side-effect free; returns an empty list when no stream is a MEA signal or an
    /// averages stream, which ExecuteFileOpen treats as an incompatible file.
    /// </summary>
    public static List<ExtendedFileStreamInfo> CreateFileStreamInfos(List<StreamID> streamIDs)
    {
      var fileStreamInfos = new List<ExtendedFileStreamInfo>();
      // Keeps only MEA signal streams and averages streams. Both kinds from
      // the same source instrument are merged into one entry, the signal as StreamID and the averages
      // stream as SecondStreamID. For example, an MEA signal and an averages stream from instance 2 of
      // one instrument give a single entry, while a second instrument gives a second entry.
      foreach (var streamID in streamIDs.Where(b => (b.StreamType == EnStreamType.MEA && b.SpecificType == EnStreamSpecificType.Signal) || (b.StreamType == EnStreamType.MC_RawDataAverager && b.SpecificType == EnStreamSpecificType.SpikeHunterSerialized)).ToList())
      {
        //add the channel streamID to the correct FileStreamInfo with the same SourceInstrumentID
        var description = $"{streamID.SourceInstrumentID.DisplayName} {streamID.SourceInstrumentID.Instance}";
        // A stream joins an entry when either slot already holds a stream from the same source
        // instrument.
        var alreadyAddedFileStreamInfos = fileStreamInfos.Where(b => b.StreamID?.SourceInstrumentID.Equals(streamID.SourceInstrumentID) == true || b.SecondStreamID?.SourceInstrumentID.Equals(streamID.SourceInstrumentID) == true).ToList();
        // A new entry records the instrument's Guid and instance and the display name plus
        // instance as its description.
        var fileStreamInfo = alreadyAddedFileStreamInfos.Any() ? alreadyAddedFileStreamInfos.First() : new ExtendedFileStreamInfo {SourceInstrumentGuid = streamID.SourceInstrumentID.Guid, SourceInstrumentInstance = streamID.SourceInstrumentID.Instance, Description = description};
        switch (streamID.SpecificType)
        {
          case EnStreamSpecificType.Signal:
            fileStreamInfo.StreamID = streamID;
            break;
          case EnStreamSpecificType.SpikeHunterSerialized:
            fileStreamInfo.SecondStreamID = streamID;
            break;
          default:
            // Unreachable here, as the filter above admits only these two specific types.
            throw new ArgumentOutOfRangeException();
        }

        // An existing entry was changed in place, so only new entries are appended; the order
        // follows each instrument's first stream.
        if (!alreadyAddedFileStreamInfos.Any())
        {
          fileStreamInfos.Add(fileStreamInfo);
        }
      }

      return fileStreamInfos;
    }
  }
}
