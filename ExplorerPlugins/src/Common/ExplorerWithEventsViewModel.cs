/*
 * Abstract view model that joins an events-capable explorer and its settings to the event display
 * and the Panlab smart event file selection. Subclasses must set dataExplorer,
 * dataExplorerSettings, settingsFileInfoOfSelectedFile and the display view models, since the
 * command, properties and setters here dereference them. The analysis flag enables or disables the
 * layout controls and the overview display together, and the Panlab command can run only while no
 * analysis runs and events are available.
 */
namespace ExplorerPlugins.Common
{
  using Branelor.DataInterface;
  using AlvaLio.EventExplorerDisplay;
  using BranelorUserControls;
  using BranelorUserControls.MeaLayoutDisplay;
  using Panlab;
  using System;
  using System.Diagnostics;
  using System.Windows;
  using System.Windows.Input;
  using WpfTools.MVVM;

  public abstract class ExplorerWithEventsViewModel : ViewModelBase
  {
    protected EventsExplorerCtrlViewModel explorerEventsViewModel;
    public EventsExplorerCtrlViewModel ExplorerEventsViewModel { get => explorerEventsViewModel; set => explorerEventsViewModel = value; }

    private bool hasTriggerEvents;
    public bool HasTriggerEvents
    {
      get { return hasTriggerEvents; }
      set
      {
        hasTriggerEvents = value;
        OnChanged(nameof(HasTriggerEvents));
      }
    }

    private bool isAnalysisNotRunning = true;
    public bool IsAnalysisNotRunning
    {
      get { return isAnalysisNotRunning; }
      set 
      { 
        isAnalysisNotRunning = value;
        // Setting this requires MeaLayoutDisplayCtrlViewModel and explorerDisplayVm to be
        // non-null; the display receives the inverted value.
        MeaLayoutDisplayCtrlViewModel.ButtonPanelViewModel.IsEnabled = value;

        MeaLayoutDisplayCtrlViewModel.Mea6WellArraySelectorViewModel.IsEnabled = value;
        MeaLayoutDisplayCtrlViewModel.Mea9WellArraySelectorViewModel.IsEnabled = value;

        explorerDisplayVm.IsAnalysisRunning = !value;
        OnChanged(nameof(IsAnalysisNotRunning));
      }
    }
    protected bool isPanlabEnabled;
    protected bool isPanlabActive;

    /// <summary>
    /// True only when the options enable Panlab and the active flag is also set.
    /// </summary>
    public bool IsPanlabEnabled => isPanlabEnabled && isPanlabActive;

    public ICommand CmdPanlabFileSelection { get; set; }
    protected ExplorerWithEvents dataExplorer;
    protected ExplorerPlugins.ValreMex.ExplorerSettingsWithEvents dataExplorerSettings;
    protected string currentSmartEventFileName;
    protected SettingsFileInfo settingsFileInfoOfSelectedFile;
    protected AlvaLio.AnalyzerOverviewZoomDisplayViewModel explorerDisplayVm;
    public BranelorUserControls.MeaLayoutDisplay.MeaLayoutDisplayCtrlViewModel MeaLayoutDisplayCtrlViewModel { get; set; }


    protected ExplorerWithEventsViewModel()
    {
      // The command's availability comes from OnCmdPanlabFileSelectionCanExecute.
      CmdPanlabFileSelection = new ActionCommand(PanlabFileSelection, OnCmdPanlabFileSelectionCanExecute);
    }


    protected static CaldaNor.ResultTuple HandlePanlabSmartEventFileSelection(PanlabSmartEventFiles smartEventFiles)
    {
      return Panlab.PanlabUI.PanlabFileSelector.SelectSmartEventFiles(smartEventFiles);
    }


    protected bool OnCmdPanlabFileSelectionCanExecute(object arg)
    {
      // Requires an open reader and events to display, besides no running analysis.
      return IsAnalysisNotRunning && !this.dataExplorer.ReaderIsNull() && this.dataExplorer.HasEventsToDisplay();
    }

    private void PanlabFileSelection(object arg)
    {
      // The current smart event files get the video path, data file GUID and event path filled in
      // before the dialog opens.
      PanlabSmartEventFiles smartEventFiles = this.dataExplorer.CurrentSmartEventFiles;
      smartEventFiles.VideoFilePath = this.dataExplorerSettings.PathToPanlabVideoFiles;
      smartEventFiles.DataFileGuid = this.settingsFileInfoOfSelectedFile.FileGuid;

      // Stays empty unless the layout is multi-linear; then it is the serial number at the
      // selected array index.
      var currentArraySerialNumber = string.Empty;
      if (this.dataExplorer.GetSelectedSettings().MeaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
      {
        currentArraySerialNumber = this.dataExplorer.GetSelectedSettings().MeaLayout.MultiWellInfo.MultiLinearLayoutInfo.GetSerialNumbers()[this.dataExplorer.GetSelectedSettings().SelectedArrayIndex];
      }

      var arrayName = this.dataExplorer.GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(this.dataExplorer.GetSelectedSettings().SelectedArrayIndex);
      smartEventFiles.EventDataFilePath = this.dataExplorerSettings.PathToPanlabSmartEventFiles;
      // After an OK, old Panlab plot infos are cleared before any new ones are added, so
      // confirming files that are valid for neither the array name nor the serial number leaves no
      // Panlab events.
      if (HandlePanlabSmartEventFileSelection(smartEventFiles).IsOK())
      {
        dataExplorer.ClearEventPlotInfos(EnEventCategory.Panlab);
        if (smartEventFiles.HasValidEventFiles(arrayName) || smartEventFiles.HasValidEventFiles(currentArraySerialNumber))
        {
          dataExplorer.AddPanlabSmartEventFileInfos(smartEventFiles);
          // The old synchronized video is closed before the new file name is sent.
          dataExplorer.SendSyncVideoClose();
          dataExplorer.SendSyncVideoFilename();
          try
          {
            PanlabSmartFileHandling.Write(currentSmartEventFileName, smartEventFiles);
          }
          catch (Exception e)
          {
            Trace.TraceWarning("Could not write Panlab SMART event info to {0}: {1}", currentSmartEventFileName, e.Message);
          }
        }
        // Runs after every confirmed selection, valid or not, so the view shows the cleared or new
        // state.
        dataExplorer.SetEventPlotInfosToViewModel();
      }
    }


    /// <summary>
    /// Backed by the settings object, so the choice is stored with the explorer settings.
    /// </summary>
    public bool OpenWithFileDialog { get => dataExplorerSettings.OpenFileWithFileDialog;
      set
      {
        dataExplorerSettings.OpenFileWithFileDialog = value;
        OnChanged(nameof(OpenWithFileDialog));
      }
    }


    public bool IsFileDialogCheckBoxVisible => true;

    public void HandleEventPanelSelection(EventPanelSelectionEventArgs args)
    {
      // Passes the current plot items so the explorer can act on the selected panel.
      this.dataExplorer.HandleEventPanelSelection(args, this.ExplorerEventsViewModel.EventPlotItems);
    }

    public void HandleOptionsChanged(GalteLio.InstrumentManagement.OfflineExplorerOptions options)
    {
      this.isPanlabEnabled = options.IsPanlabEnabled;
      // Raised by hand because IsPanlabEnabled is computed and has no setter of its own.
      OnChanged(nameof(IsPanlabEnabled));
    }
  }
}
