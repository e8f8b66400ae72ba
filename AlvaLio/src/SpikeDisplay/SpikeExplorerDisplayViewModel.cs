/*
 * Coordinates five child chart view models for spike analysis: cutout overview and zoom, timestamp
 * overview and zoom, and a range preview that shows timestamp density over the whole recording.
 * They share one visible time window, defined by TimeOffsetInMilliSec as the start and the
 * selected entry of timeResolutionInterval as the width. Navigation, preview dragging and range
 * selection recompute that window and push it to the charts in seconds, and EvtNewXAxisPosition
 * reports it to listeners in milliseconds. Selecting a channel tile in either overview refills
 * both zoom panes from the matching overview data. InitializeSpikeExplorerDisplayViewModel must
 * run before any other member, because the others dereference the child view models it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AlvaLio.Common;
using AlvaLio.Common.Export;
using AlvaLio.ExplorerDisplay;
using AlvaLio.SpikeDisplay.TimestampDisplay;
using AlvaLio.SpikeExplorerDisplay.CutoutDisplay;
using AlvaLio.WpfHelper.ChartCustomization;
using SciChart.Charting.Model.DataSeries;
using WpfTools.MVVM;
using Branelor.MeaConfigurations;
using AlvaLio.Common.ResolutionSettings;
using Branelor.DataStream;

namespace AlvaLio.SpikeDisplay
{
    /// <summary>
    /// ViewModel for the Spike Explorer Overview and Zoom Display
    /// </summary>
    public class SpikeExplorerDisplayViewModel : AnalyzerOverviewZoomDisplayViewModel
    {
        public const int TimeBase = 1000000;
            
        /// <summary>
        /// Created in InitializeSpikeExplorerDisplayViewModel. Members here dereference these view
        /// models without null checks.
        /// </summary>
        public SpikeCutoutOverviewDisplayViewModel SpikeCutoutOverviewDisplayViewModel { get; set; }
        public SpikeCutoutDisplayViewModel SpikeCutoutZoomDisplayViewModel { get; set; }
        public SpikeTsOverviewDisplayViewModel SpikeTsOverviewDisplayViewModel { get; set; }
        public SpikeTsDisplayViewModel SpikeTsZoomDisplayViewModel { get; set; }
        public SpikeRangeDisplayViewModel SpikeRangeDisplayViewModel { get; set; }

        /// <summary>
        /// Exports the zoom pane of the active tab to a text file. Its availability comes from
        /// CmdExportZoomTimestampDataCanExecute.
        /// </summary>
        public ICommand CmdExportZoomTimestampData { get; set; }

        /// <summary>
        /// Raised with a fresh DisplayIdent copy whenever a tile is selected in either overview.
        /// </summary>
        public event Action<DisplayIdent> EvtZoomChannelChanged;
        /// <summary>
        /// Carries the new visible window as start and end in milliseconds.
        /// </summary>
        public event Action<AxisPositionEventArgs> EvtNewXAxisPosition;

        protected virtual void OnEvtZoomChannelChanged(DisplayIdent obj)
        {
            EvtZoomChannelChanged?.Invoke(obj);
        }

        protected virtual void OnEvtNewXAxisPosition(AxisPositionEventArgs args)
        {
            EvtNewXAxisPosition?.Invoke(args);
        }

        /// <summary>
        /// Converted to double and passed with each cutout batch in AddCutoutData.
        /// </summary>
        decimal electrodeAdcStepFactor;
        public decimal ElectrodeAdcStepFactor
        {
            get => electrodeAdcStepFactor;
            set
            {
                if (electrodeAdcStepFactor != value)
                {
                    electrodeAdcStepFactor = value;
                    OnChanged(nameof(ElectrodeAdcStepFactor));
                }
            }
        }

        /// <summary>
        /// Converted to double and passed with each cutout batch in AddCutoutData.
        /// </summary>
        decimal electrodeSampleRate;
        public virtual decimal ElectrodeSampleRate
        {
            get => electrodeSampleRate;
            set
            {
                if (electrodeSampleRate != value)
                {
                    electrodeSampleRate = value;
                    OnChanged(nameof(ElectrodeSampleRate));
                }
            }
        }

        int overlayNumber;
        /// <summary>
        /// Keeps the overlay count of the cutout overview and the cutout zoom in step. The setter
        /// does nothing if the value is unchanged.
        /// </summary>
        public int OverlayNumber
        {
            get => overlayNumber;
            set
            {
                if (overlayNumber != value)
                {
                    overlayNumber = value;
                    SpikeCutoutOverviewDisplayViewModel.OverlayNumber = value;
                    SpikeCutoutZoomDisplayViewModel.OverlayNumber = value;
                }
            }
        }

        /// <summary>
        /// Formats the cutout zoom time axis with the Micro time format. It is exposed through
        /// CutoutTimeAxisLabelFormatter below.
        /// </summary>
        private TimeAxisLabelFormatter cutoutZoomTimeAxisLabelFormatter;

        public SciChart.Charting.Visuals.Axes.LabelProviders.ILabelProvider CutoutTimeAxisLabelFormatter => cutoutZoomTimeAxisLabelFormatter;

        #region Time/Voltage Properties

        /// <summary>
        /// Holds the selectable window widths and the current one. It is taken from the settings
        /// during initialization and read by every window calculation.
        /// </summary>
        private ExplorerTimeRangeInterval timeResolutionInterval;

        /// <summary>
        /// Start of the visible window. Example: setting 2500 with a 0.5 s width moves the preview
        /// selection to 2.5–3.0 s. Only the preview is moved here, and the navigation flags are
        /// re-raised.
        /// </summary>
        long timeOffsetInMilliSec;
        public long TimeOffsetInMilliSec
        {
            get => timeOffsetInMilliSec;
            set
            {
                if (timeOffsetInMilliSec != value)
                {
                    timeOffsetInMilliSec = value;
                    var from = TimeOffsetInMilliSec / 1000.0;
                    var to = from + timeResolutionInterval.ActualValueInSecondsD;
                    SpikeRangeDisplayViewModel.SetXAxisRange(from, to);
                    OnChanged(nameof(CanNavigateBackward));
                    OnChanged(nameof(CanNavigateForward));
                }
            }
        }

        public double TimeOffsetInSec => TimeOffsetInMilliSec / 1000.0;
        
        /// <summary>
        /// Descriptions that are not in the interval list are ignored silently. A valid one keeps
        /// the current start, applies the new width to all five panes, and reports the window in
        /// milliseconds.
        /// </summary>
        public string DisplayTimeRange
        {
            get => timeResolutionInterval.ActualDescription;
            set
            {
                if (timeResolutionInterval.ContainsDescription(value))
                {
                    timeResolutionInterval.SelectTimeRange(value);
                    var from = TimeOffsetInMilliSec / 1000.0;
                    var to = from + timeResolutionInterval.ActualValueInSecondsD;
                    SpikeCutoutOverviewDisplayViewModel.SetXAxisRange(from, to);
                    SpikeCutoutZoomDisplayViewModel.SetXAxisRange(from, to);
                    SpikeTsOverviewDisplayViewModel.SetXAxisRange(from, to);
                    SpikeTsZoomDisplayViewModel.SetXAxisRange(from, to);
                    SpikeRangeDisplayViewModel.SetXAxisRange(from, to);
                    OnEvtNewXAxisPosition(new AxisPositionEventArgs(TimeOffsetInMilliSec, TimeOffsetInMilliSec + (long)((timeResolutionInterval.ActualValueInSeconds) * 1000)));
                    OnChanged(nameof(CanNavigateBackward));
                    OnChanged(nameof(CanNavigateForward));
                }
            }
        }

        /// <summary>
        /// The cast truncates, so fractional milliseconds of the width are dropped.
        /// </summary>
        public long TimeIntervalInMilliSec => (long)((timeResolutionInterval.ActualValueInSeconds ) * 1000);
        public double TimeIntervalInSec => timeResolutionInterval.ActualValueInSecondsD;

        public List<string> TimeResolutionList => timeResolutionInterval.GetAllDescriptions();

        /// <summary>
        /// Total recording bounds in seconds, written only by SetXAxisTotalRangeInSec. While they
        /// are still 0, CanNavigateForward is false for any non-negative offset.
        /// </summary>
        private double xAxisRangeFromInSec;
        private double xAxisRangeToInSec;

        /// <summary>
        /// Forward navigation is allowed while the start lies more than half a window before the
        /// total end. Example: end 10 s and width 2 s allow offsets below 9000 ms.
        /// </summary>
        public bool CanNavigateForward
        {
            get
            {
                var offset = (long)(timeResolutionInterval.ActualValueInSeconds * 1000 / 2);
                return TimeOffsetInMilliSec < xAxisRangeToInSec * 1000 - offset;
            }
        }

        /// <summary>
        /// True once the start has moved past the total start.
        /// </summary>
        public bool CanNavigateBackward => xAxisRangeFromInSec * 1000 < TimeOffsetInMilliSec;

        /// <summary>
        /// Per the export logic, 0 is the timestamp tab and 1 is the cutout tab. No change
        /// notification is raised.
        /// </summary>
        public int TabControlSelectedIndex { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SpikeExplorerDisplayViewModel()
        {
            // Defaults are filled in before initialization reads ExplorerTimeRangeInterval from
            // the settings.
            var settings = new SpikeExplorerDisplaySettings();
            settings.SetDefaultValuesIfNull();
            InitializeSpikeExplorerDisplayViewModel(settings);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="displaySettings"></param>
        public SpikeExplorerDisplayViewModel(SpikeExplorerDisplaySettings displaySettings) : base(displaySettings)
        {
            InitializeSpikeExplorerDisplayViewModel(displaySettings);
        }

        public void InitializeSpikeExplorerDisplayViewModel(SpikeExplorerDisplaySettings displaySettings)
        {
            #region Cutout

            // Assigned first, because TimeIntervalInSec further down reads it.
            timeResolutionInterval = displaySettings.ExplorerTimeRangeInterval;
            SpikeCutoutOverviewDisplayViewModel = new SpikeCutoutOverviewDisplayViewModel();
            SpikeCutoutZoomDisplayViewModel = new SpikeCutoutDisplayViewModel();
            // Both overviews feed the same handler, so a selection in either tab updates both zoom
            // panes.
            SpikeCutoutOverviewDisplayViewModel.EvtChannelDisplaySelected += HandleZoomDisplayIdentChanged;
            cutoutZoomTimeAxisLabelFormatter = new TimeAxisLabelFormatter
            {
                TimeFormat = TimeAxisLabelFormatter.TimeFormatType.Micro
            };
            // Starts the cutout zoom with a voltage range symmetric around zero.
            SpikeCutoutZoomDisplayViewModel.SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);

            #endregion

            #region Timestamp

            SpikeTsOverviewDisplayViewModel = new SpikeTsOverviewDisplayViewModel();
            SpikeTsZoomDisplayViewModel = new SpikeTsDisplayViewModel();
            SpikeTsOverviewDisplayViewModel.EvtChannelDisplaySelected += HandleZoomDisplayIdentChanged;

            #endregion

            #region Preview

            SpikeRangeDisplayViewModel = new SpikeRangeDisplayViewModel();
            // The preview spans one window width at first. Example: a 1 s width gives a total
            // range of 0–1 s and an initial selection of 0–0.5 s.
            SpikeRangeDisplayViewModel.SetXAxisTotalRange(0, TimeIntervalInSec);

            #endregion

            SpikeRangeDisplayViewModel.SetXAxisRange(0, TimeIntervalInSec / 2);

            CmdExportZoomTimestampData = new ActionCommand(CmdExportZoomTimestampDataExecute, CmdExportZoomTimestampDataCanExecute);
        }

        /// <summary>
        /// Export is disabled while analysis runs and on any tab other than 0 or 1. Otherwise it
        /// needs data in the active tab's zoom pane.
        /// </summary>
        private bool CmdExportZoomTimestampDataCanExecute(object o)
        {
            if (TabControlSelectedIndex == 0)
            {
                if (IsAnalysisRunning)
                {
                    return false;
                }
                else
                {
                    return SpikeTsZoomDisplayViewModel.FastTimestampSeries.HasValues;
                }
            }
            if (TabControlSelectedIndex == 1)
            {
                if (IsAnalysisRunning)
                {
                    return false;
                }
                else
                {
                    return !SpikeCutoutZoomDisplayViewModel.Empty;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Failures from the dialog or the writer are shown in a message box and not rethrown.
        /// </summary>
        private void CmdExportZoomTimestampDataExecute(object b)
        {
            try
            {
                ExportToAscii();
            }
            catch (Exception e)
            {
                MessageBox.Show("Data Export failed: " + e.Message);
            }
        }

        /// <summary>
        /// Falls back to the default directory when none has been remembered yet. After a save, the
        /// chosen file's folder is used next time.
        /// </summary>
        private void ExportToAscii()
        {
            if (string.IsNullOrEmpty(exportDataDirectory))
            {
                exportDataDirectory = DefaultExportDataDirectory;
            }

            var dlg = new Microsoft.Win32.SaveFileDialog()
            {
                DefaultExt = ".txt",
                Filter = "Spike Explorer ASCII Export (*.txt)|*.txt|All files (*.*)|*.*",
                InitialDirectory = exportDataDirectory,
                OverwritePrompt = true
            };
            var result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool, so a cancel and a closed dialog both skip the
            // export.
            if (result == true)
            {
                if (TabControlSelectedIndex == 0)
                {
                    exportDataDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
                    DisplayDataAsciiExport.WriteTimestampDataToAscii(dlg.FileName, SpikeTsZoomDisplayViewModel);
                }
                if (TabControlSelectedIndex == 1)
                {
                    exportDataDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
                    DisplayDataAsciiExport.WriteSweepOrCutoutDataToAscii(dlg.FileName, SpikeCutoutZoomDisplayViewModel);
                }
            }
        }

        /// <summary>
        /// Raises the event first, then refreshes the cutout zoom and the timestamp zoom for the
        /// new channel.
        /// </summary>
        private void HandleZoomDisplayIdentChanged(DisplayIdent newDisplayIdent)
        {
            OnEvtZoomChannelChanged(new DisplayIdent(newDisplayIdent.DisplayRow, newDisplayIdent.DisplayColumn, newDisplayIdent.HardwareID));
            UpdateTraceAndOverlayForNewDisplayIdent(newDisplayIdent);
            UpdateTimestampsForNewDisplayIdent(newDisplayIdent);
        }

        /// <summary>
        /// The old highlight is cleared before DisplayIdent is reassigned further down, because
        /// ClearCutoutSelection finds the old tile through that ident.
        /// </summary>
        private void UpdateTraceAndOverlayForNewDisplayIdent(DisplayIdent newDisplayIdent)
        {
            // Update Trace data
            ClearCutoutSelection();
            var showTraceViewModel = SpikeCutoutOverviewDisplayViewModel.GetTraceViewModelForDisplay(newDisplayIdent);
            showTraceViewModel.Selected = true;
            SpikeCutoutZoomDisplayViewModel.ClearAllData();
            var segments = showTraceViewModel.GetAllTraces();
            // Segments are added only when the overview returns a non-empty list. The x fit and
            // ident update still run, so an empty channel shows a cleared zoom.
            if (segments != null && segments.Item1.Count > 0)
            {
                SpikeCutoutZoomDisplayViewModel.AddSegments(segments.Item1, segments.Item2);
            }
            SpikeCutoutZoomDisplayViewModel.XScaleToFit();
            SpikeCutoutZoomDisplayViewModel.DisplayIdent = showTraceViewModel.DisplayIdent;
            SpikeCutoutZoomDisplayViewModel.DisplayName = showTraceViewModel.DisplayName;
        }

        /// <summary>
        /// Does nothing if no channel has been zoomed yet, or if the overview no longer has a tile
        /// for the zoomed ident.
        /// </summary>
        private void ClearCutoutSelection()
        {
            if (!(SpikeCutoutZoomDisplayViewModel.DisplayIdent == null))
            {
                var stillSelectedDisplay = SpikeCutoutOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeCutoutZoomDisplayViewModel.DisplayIdent);
                if (stillSelectedDisplay != null)
                {
                    stillSelectedDisplay.Selected = false;
                }
            }
        }

        private void ClearTsSelection()
        {
            if (!(SpikeTsZoomDisplayViewModel.DisplayIdent == null))
            {
                var stillSelectedDisplay = SpikeTsOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeTsZoomDisplayViewModel.DisplayIdent);
                if (stillSelectedDisplay != null)
                {
                    stillSelectedDisplay.Selected = false;
                }
            }
        }

        /// <summary>
        /// Same order as for cutouts: the old highlight is cleared while the zoom still holds the
        /// previous ident.
        /// </summary>
        private void UpdateTimestampsForNewDisplayIdent(DisplayIdent newDisplayIdent)
        {
            // Update Timestamp data
            ClearTsSelection();
            SpikeTsDisplayViewModel foundTraceViewModel = SpikeTsOverviewDisplayViewModel.GetTraceViewModelForDisplay(newDisplayIdent);
            SpikeTsZoomDisplayViewModel.DisplayIdent = foundTraceViewModel.DisplayIdent;
            SpikeTsZoomDisplayViewModel.DisplayName = foundTraceViewModel.DisplayName;

            foundTraceViewModel.Selected = true;

            // update overlay data
            UpdateZoomTimestampForNewDisplayIdent(foundTraceViewModel);
        }

        /// <summary>
        /// The overview receives the data first. If a channel is zoomed, the zoom is rebuilt from
        /// that channel's overview series so both stay consistent.
        /// </summary>
        public void AddTimestampData(Dictionary<int, TimeStamp[]> spikeTsData)
        {
            SpikeTsOverviewDisplayViewModel.AddSpikeData(spikeTsData);
            if (SpikeTsZoomDisplayViewModel.DisplayIdent != null)
            {
                SpikeTsDisplayViewModel foundTraceViewModel = SpikeTsOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeTsZoomDisplayViewModel.DisplayIdent);
                UpdateZoomTimestampForNewDisplayIdent(foundTraceViewModel);
            }
        }

        /// <summary>
        /// Duplicate x values are removed before adding. Example: [1.0, 1.0, 2.0] becomes [1.0,
        /// 2.0].
        /// </summary>
        private void UpdateZoomTimestampForNewDisplayIdent(SpikeTsDisplayViewModel foundTraceViewModel)
        {
            SpikeTsZoomDisplayViewModel.ClearTimestampData();
            var timestampSeriesXValues = foundTraceViewModel.FastTimestampSeries.XValues;
            SpikeTsZoomDisplayViewModel.AddTimestamps(timestampSeriesXValues.Distinct());
        }

        #endregion

        #region Set new data -> used if new layout is parsed

        /// <summary>
        /// The overviews receive the layout together with the current window start, width and
        /// voltage interval. The zoom panes only get the window, and the preview gets the layout's
        /// key ordering.
        /// </summary>
        public void SetLayout(DisplayElectrodeArrayLayout meaLayout, int arrayIndex)
        {
            SpikeCutoutOverviewDisplayViewModel.SetLayout(meaLayout, arrayIndex, TimeOffsetInMilliSec, TimeIntervalInMilliSec, ActualVoltageResolutionInterval);
            SpikeTsOverviewDisplayViewModel.SetLayout(meaLayout, arrayIndex, TimeOffsetInMilliSec, TimeIntervalInMilliSec, ActualVoltageResolutionInterval);

            var from = TimeOffsetInMilliSec / 1000.0;
            var to = from + timeResolutionInterval.ActualValueInSecondsD;
            SpikeCutoutZoomDisplayViewModel.SetXAxisRange(from, to);
            SpikeTsZoomDisplayViewModel.SetXAxisRange(from, to);
            SpikeRangeDisplayViewModel.SetKeyOrderingFromLayout(meaLayout);
        }
        /// <summary>
        /// Only the cutout panes show voltage, so the timestamp panes are left unchanged.
        /// </summary>
        protected override void SetVoltageRange(int min, int max)
        {
            SpikeCutoutOverviewDisplayViewModel.SetVoltageRange(min, max);
            SpikeCutoutZoomDisplayViewModel.SetVoltageRange(min, max);
        }
        /// <summary>
        /// After the overview is updated, a zoomed channel is cleared and refilled from the
        /// overview. If the overview has no traces for it, the zoom stays empty.
        /// </summary>
        public void AddCutoutData(Dictionary<int, List<DataSegment<int>>> spikeCutoutData, bool onlyClearSegmentsChannels)
        {
            SpikeCutoutOverviewDisplayViewModel.AddSegmentsPerChannel(spikeCutoutData, (double)ElectrodeSampleRate, (double)ElectrodeAdcStepFactor, onlyClearSegmentsChannels);
            if (SpikeCutoutZoomDisplayViewModel.DisplayIdent != null)
            {
                SpikeCutoutZoomDisplayViewModel.ClearAllData();
                var segments = SpikeCutoutOverviewDisplayViewModel.GetTracesOfDisplay(SpikeCutoutZoomDisplayViewModel.DisplayIdent);
                if (!(segments is null))
                {
                    SpikeCutoutZoomDisplayViewModel.AddSegments(segments.Item1, segments.Item2);
                }
            }
        }

        /// <summary>
        /// The density can shift what navigation allows, so both flags are re-raised.
        /// </summary>
        public void AddSpikeTimestampPreview(IReadOnlyDictionary<int, TimeStamp[]> channelTsDensity, double secondsPerStep)
        {
            SpikeRangeDisplayViewModel.SetTsDensity(channelTsDensity, secondsPerStep);
            OnChanged(nameof(CanNavigateBackward));
            OnChanged(nameof(CanNavigateForward));
        }

        /// <summary>
        /// Steps by half a window. Example: width 2 s and offset 4000 give a new window of
        /// 5000–7000 ms.
        /// </summary>
        public void NavigateForward()
        {
            var timeRange = (long)(timeResolutionInterval.ActualValueInSeconds * 1000);
            var offset = (long)(timeResolutionInterval.ActualValueInSeconds * 1000 / 2);
            var newOffset = TimeOffsetInMilliSec + offset;

            UpdateVisibleRange(timeRange, newOffset);
        }

        /// <summary>
        /// Steps back half a window but never before the total start. Example: start 0, offset 500
        /// and width 2 s give max(0, -500) = 0.
        /// </summary>
        public void NavigateBackward()
        {
            var timeRange = (long)(timeResolutionInterval.ActualValueInSeconds * 1000);
            var offset = (long)(timeResolutionInterval.ActualValueInSeconds * 1000 / 2);
            var newOffset = Math.Max((long)(xAxisRangeFromInSec * 1000), TimeOffsetInMilliSec - offset);

            UpdateVisibleRange(timeRange, newOffset);
        }

        /// <summary>
        /// Both values are converted to seconds for the charts. The four main panes are updated
        /// first, then the offset setter moves the preview, and finally listeners get the window in
        /// milliseconds.
        /// </summary>
        private void UpdateVisibleRange(long timeRangeInMilliSec, long newOffsetInMilliSec)
        {
            var fromInMilliSec = newOffsetInMilliSec / 1000.0;
            var toInMilliSec = (timeRangeInMilliSec + newOffsetInMilliSec) / 1000.0;

            SetXAxisRange(fromInMilliSec, toInMilliSec);

            TimeOffsetInMilliSec = newOffsetInMilliSec;

            OnEvtNewXAxisPosition(new AxisPositionEventArgs(newOffsetInMilliSec, timeRangeInMilliSec + newOffsetInMilliSec));
        }

        /// <summary>
        /// Clearing the idents stops later AddCutoutData and AddTimestampData calls from refilling
        /// the zoom panes.
        /// </summary>
        public void ResetFocusedChannel()
        {
            SpikeCutoutZoomDisplayViewModel.ClearAllData();
            // reset zoom display
            SpikeCutoutZoomDisplayViewModel.DisplayIdent = null;
            SpikeCutoutZoomDisplayViewModel.DisplayName = string.Empty;
            SpikeTsZoomDisplayViewModel.ClearTimestampData();
            // reset zoom display
            SpikeTsZoomDisplayViewModel.DisplayIdent = null;
            SpikeTsZoomDisplayViewModel.DisplayName = string.Empty;
        }

        /// <summary>
        /// The zoom idents are kept, so the next data batch refills the same zoomed channel. The
        /// preview is cleared separately through ClearPreviewData.
        /// </summary>
        public void ClearAllData()
        {
            SpikeCutoutZoomDisplayViewModel.ClearAllData();
            SpikeCutoutOverviewDisplayViewModel.ClearAllData();
            SpikeTsOverviewDisplayViewModel.ClearData();
            SpikeTsZoomDisplayViewModel.ClearTimestampData();
        }

        public void ClearPreviewData()
        {
            SpikeRangeDisplayViewModel.ClearData();
        }

        /// <summary>
        /// Sets only the four main panes. The callers update TimeOffsetInMilliSec, which in turn
        /// moves the preview.
        /// </summary>
        public void SetXAxisRange(double from, double to)
        {
            SpikeCutoutOverviewDisplayViewModel.SetXAxisRange(from, to);
            SpikeCutoutZoomDisplayViewModel.SetXAxisRange(from, to);
            SpikeTsOverviewDisplayViewModel.SetXAxisRange(from, to);
            SpikeTsZoomDisplayViewModel.SetXAxisRange(from, to);
        }

        /// <summary>
        /// Takes the start from the preview's left annotation and keeps the current width. The
        /// offset is set last, and its setter moves the preview selection to the same start.
        /// </summary>
        public void SetXRange()
        {
            var fromInSec = SpikeRangeDisplayViewModel.LeftAnnotationPosInSec;
            var toInSec = fromInSec + timeResolutionInterval.ActualValueInSecondsD;

            SetXAxisRange(fromInSec, toInSec);

            OnEvtNewXAxisPosition(new AxisPositionEventArgs((long)(fromInSec * 1000), (long)(toInSec * 1000)));

            TimeOffsetInMilliSec = (long) (fromInSec * 1000);
        }

        /// <summary>
        /// Input is in microseconds. Example: 2,500,000 gives 2.5 s and an offset of 2500 ms. With
        /// withEvent false, listeners are not notified.
        /// </summary>
        public void SetXRange(double fromInMicroSec, bool withEvent)
        {
            var fromInSec = fromInMicroSec / 1e6;
            var toInSec = fromInSec + timeResolutionInterval.ActualValueInSecondsD;

            SetXAxisRange(fromInSec, toInSec);

            if (withEvent)
            {
                OnEvtNewXAxisPosition(new AxisPositionEventArgs((long)(fromInSec * 1000), (long)(toInSec * 1000)));
            }
            TimeOffsetInMilliSec = (long)(fromInSec * 1000);
        }


        /// <summary>
        /// Restores the timestamp zoom to the current window, fits the cutout zoom horizontally,
        /// and resets its voltage to the symmetric default.
        /// </summary>
        public void ResetZoomRange()
        {
            var fromInSec = TimeOffsetInMilliSec / 1000.0;
            var toInSec = fromInSec + timeResolutionInterval.ActualValueInSecondsD;

            SpikeTsZoomDisplayViewModel.SetXAxisRange(fromInSec, toInSec);
            SpikeCutoutZoomDisplayViewModel.XScaleToFit();
            SpikeCutoutZoomDisplayViewModel.SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
            ZoomVoltageChanged();
        }

        /// <summary>
        /// Stores the bounds that CanNavigateForward, CanNavigateBackward and NavigateBackward
        /// check, then re-raises both flags.
        /// </summary>
        public void SetXAxisTotalRangeInSec(double from, double to)
        {
            xAxisRangeFromInSec = from;
            xAxisRangeToInSec = to;
            SpikeRangeDisplayViewModel.SetXAxisTotalRange(from, to);
            OnChanged(nameof(CanNavigateBackward));
            OnChanged(nameof(CanNavigateForward));
        }

        #endregion

        /// <summary>
        /// Removes only the given hardware channel. A zoom pane is cleared only if it shows that
        /// channel, and its ident is kept.
        /// </summary>
        public void ClearAllData(int hwid)
        {
            SpikeTsOverviewDisplayViewModel.ClearAllData(hwid);
            if (!(SpikeTsZoomDisplayViewModel.DisplayIdent is null) && SpikeTsZoomDisplayViewModel.DisplayIdent.HardwareID == hwid)
            {
                SpikeTsZoomDisplayViewModel.ClearTimestampData();
            }
            SpikeCutoutOverviewDisplayViewModel.ClearData(hwid);
            if (!(SpikeCutoutZoomDisplayViewModel.DisplayIdent is null) && SpikeCutoutZoomDisplayViewModel.DisplayIdent.HardwareID == hwid)
            {
                SpikeCutoutZoomDisplayViewModel.ClearAllData();
            }
            OnChanged(nameof(CanNavigateBackward));
            OnChanged(nameof(CanNavigateForward));
        }
    }
}
