/*
 * Coordinates a spike explorer made of five linked view models: a cutout overview and zoom, a
 * timestamp overview and zoom, and a range preview. When a channel is picked in either overview,
 * both zoom views show that channel. The zoom views' DisplayIdent records the focused channel, so
 * newly added data refreshes the zooms as well as the overviews. The timestamp window is the
 * current TimeOffsetInMilliSec plus the width chosen in timeResolutionInterval. Navigation moves
 * the window by half its width and raises EvtNewXAxisPosition with bounds in milliseconds.
 * TabControlSelectedIndex picks which pair (0 timestamps, 1 cutouts) export, Reset and apply act
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AlvaLio.Common;
using AlvaLio.Common.Export;
using AlvaLio.ExplorerDisplay;
using AlvaLio.SpikeExplorerDisplay.CutoutDisplay;
using AlvaLio.SpikeExplorerDisplay.TimestampDisplay;
using AlvaLio.WpfHelper.ChartCustomization;
using GalteLio;
using Microsoft.Win32;
using WpfTools.MVVM;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace AlvaLio.SpikeExplorerDisplay
{
    public class SpikeExplorerDisplayViewModel : AnalyzerOverviewZoomDisplayViewModel
    {
        #region Life Time Manamagent

        /// <summary>
        /// Raised with the window's start and end in milliseconds by DisplayTimeRange,
        /// NavigateForward, NavigateBackward, SetXRange() and SetXRange(double, bool) when
        /// withEvent is true; the TimeOffsetInMilliSec setter alone does not raise it.
        /// </summary>
        public event Action<AxisPositionEventArgs> EvtNewXAxisPosition;
        private void OnEvtNewXAxisPosition(AxisPositionEventArgs e)
        {
            EvtNewXAxisPosition?.Invoke(e);
        }

        #endregion Life Time Manamagent

        #region Properties

        /// <summary>
        /// Passed as a double to the cutout overview in AddCutoutData, so it has to be set before
        /// cutout data arrives.
        /// </summary>
        private decimal electrodeAdcStepFactor;
        public decimal ElectrodeAdcStepFactor
        {
            get { return electrodeAdcStepFactor; }
            set
            {
                if (electrodeAdcStepFactor != value)
                {
                    electrodeAdcStepFactor = value;
                    OnChanged("ElectrodeAdcStepFactor");
                }
            }
        }

        /// <summary>
        /// Passed through to the cutout overview with each AddCutoutData call.
        /// </summary>
        public ElectrodeGains GainValues { get; set;  }

        /// <summary>
        /// Cast to double and handed to the cutout overview in AddCutoutData together with the ADC
        /// step factor and gains.
        /// </summary>
        private decimal electrodeSampleRate;
        public decimal ElectrodeSampleRate
        {
            get { return electrodeSampleRate; }
            set
            {
                if (electrodeSampleRate != value)
                {
                    electrodeSampleRate = value;
                    OnChanged("ElectrodeSampleRate");
                }
            }
        }

        private int overlayNumber;
        /// <summary>
        /// Forwarded to both cutout view models on change; unlike the neighbouring properties, no
        /// change notification is raised for it.
        /// </summary>
        public int OverlayNumber
        {
            get { return overlayNumber; }
            set
            {
                if (overlayNumber != value)
                {
                    overlayNumber = value;
                    this.SpikeCutoutOverviewDisplayViewModel.OverlayNumber = value;
                    this.SpikeCutoutZoomDisplayViewModel.OverlayNumber = value;
                }
            }
        }

        /// <summary>
        /// White when there are no valid cutouts or when the overview voltage range is exactly
        /// ±voltageResolution; otherwise yellow. Example: resolution 100 µV and range -100..100
        /// gives white, while -50..100 gives yellow. A new brush is built on each read, so whatever
        /// changes the range must raise OnChanged("SpinnerBackgroundBrush"), as SetVoltageRange,
        /// Reset and CmdApplyToOverviewExecuted do.
        /// </summary>
        public Brush SpinnerBackgroundBrush
        {
            get
            {
                var hasCutouts = this.SpikeCutoutOverviewDisplayViewModel.HasAnyValidViewModel();
                if (!hasCutouts
                    || (this.SpikeCutoutOverviewDisplayViewModel.GetVoltageRange().Max == voltageResolution.ActualValueInMicroVolt
                        && this.SpikeCutoutOverviewDisplayViewModel.GetVoltageRange().Min == -voltageResolution.ActualValueInMicroVolt))
                {
                    return new SolidColorBrush(Colors.White);
                }
                return new SolidColorBrush(Colors.Yellow);
            }
        }

        /// <summary>
        /// Comes from the display settings; its actual value is the width of the timestamp window,
        /// and selecting a description changes that width.
        /// </summary>
        private ExplorerTimeRangeInterval timeResolutionInterval;

        /// <summary>
        /// Cutout span relative to the spike, in seconds. Initialize sets the defaults to -1 ms and
        /// +3 ms, and SetLayout overwrites them from microseconds.
        /// </summary>
        private double preIntervalInSec;
        private double postIntervalInSec;

        public SpikeCutoutOverviewDisplayViewModel SpikeCutoutOverviewDisplayViewModel { get; set; }
        public SpikeCutoutDisplayViewModel SpikeCutoutZoomDisplayViewModel { get; set; }

        public SpikeTsOverviewDisplayViewModel SpikeTsOverviewDisplayViewModel { get; set; }
        public SpikeTsDisplayViewModel SpikeTsZoomDisplayViewModel { get; set; }

        public SpikeRangeDisplayViewModel SpikeRangeDisplayViewModel { get; set; }

        public ILabelProvider CutoutTimeAxisLabelFormatter
        {
            get { return this.cutoutZoomTimeAxisLabelFormatter; }
        }
        /// <summary>
        /// Shows the cutout zoom time axis in milliseconds.
        /// </summary>
        private TimeAxisLabelFormatter cutoutZoomTimeAxisLabelFormatter;

        public ICommand CmdApplyToOverview { get; set; }
        public ICommand CmdExportZoomTimestampData { get; set; }

        #region TimeOffset and TimeRange

        private long timeOffsetInMilliSec;
        /// <summary>
        /// Left edge of the timestamp window. The setter only moves the range preview selection to
        /// [offset, offset + width] seconds and refreshes the navigation flags. It does not move
        /// the timestamp charts or raise EvtNewXAxisPosition, so callers such as NewXRange and
        /// SetXRange do those steps themselves.
        /// </summary>
        public long TimeOffsetInMilliSec
        {
            get { return this.timeOffsetInMilliSec; }
            set
            {
                if (timeOffsetInMilliSec != value)
                {
                    timeOffsetInMilliSec = value;
                    this.SpikeRangeDisplayViewModel.SetXAxisRange(TimeOffsetInMilliSec / 1000.0, TimeOffsetInMilliSec / 1000.0 + this.timeResolutionInterval.ActualValueInSecondsD);
                    OnChanged("CanNavigateBackward");
                    OnChanged("CanNavigateForward");
                }
            }
        }

        public double TimeOffsetInSec
        {
            get { return TimeOffsetInMilliSec / 1000.0; }
        }

        private double xAxisRangeFromInSec;
        private double xAxisRangeToInSec;

        /// <summary>
        /// Descriptions the interval does not contain are ignored. A valid one keeps the offset and
        /// recomputes the end. Example: offset 2500 ms and width 5 s set both timestamp views and
        /// the preview to 2.5..7.5 s, and the event carries 2500..7500.
        /// </summary>
        public string DisplayTimeRange
        {
            get { return this.timeResolutionInterval.ActualDescription; }
            set
            {
                if (timeResolutionInterval.ContainsDescription(value))
                {
                    this.timeResolutionInterval.SelectTimeRange(value);
                    var from = TimeOffsetInMilliSec / 1000.0;
                    var to = from + this.timeResolutionInterval.ActualValueInSecondsD;
                    this.SpikeTsOverviewDisplayViewModel.SetXAxisRange(from, to);
                    this.SpikeTsZoomDisplayViewModel.SetXAxisRange(from, to);
                    this.SpikeRangeDisplayViewModel.SetXAxisRange(from, to);
                    OnEvtNewXAxisPosition(new AxisPositionEventArgs(
                                            TimeOffsetInMilliSec, 
                                            TimeOffsetInMilliSec + (long) (this.timeResolutionInterval.ActualValueInSeconds * 1000)));
                    OnChanged("CanNavigateBackward");
                    OnChanged("CanNavigateForward");
                }
            }
        }

        /// <summary>
        /// The long cast truncates any fraction of a millisecond.
        /// </summary>
        public long TimeIntervalInMilliSec
        {
            get { return (long) (this.timeResolutionInterval.ActualValueInSeconds * 1000); }
        }

        public double TimeIntervalInSec
        {
            get { return this.timeResolutionInterval.ActualValueInSecondsD; }
        }

        public List<string> TimeResolutionList
        {
            get { return this.timeResolutionInterval.GetAllDescriptions(); }
        }

        /// <summary>
        /// True while the offset lies more than half a window before the end of the total range.
        /// Example: total end 60 s and width 10 s give rightShift 5000, so forward is allowed while
        /// offset &lt; 55000 ms. NavigateForward itself does not clamp, so from 54000 the window
        /// becomes 59000..69000.
        /// </summary>
        public bool CanNavigateForward
        {
            get
            {
                var rightShift = (long) (this.timeResolutionInterval.ActualValueInSeconds * 1000/2);
                return TimeOffsetInMilliSec < xAxisRangeToInSec*1000-rightShift;
            }
        }

        /// <summary>
        /// True while the offset is after the total range start set by SetXAxisTotalRangeInSec.
        /// </summary>
        public bool CanNavigateBackward
        {
            get { return this.xAxisRangeFromInSec * 1000 < TimeOffsetInMilliSec; }
        }
        #endregion TimeOffset and TimeRange

        /// <summary>
        /// 0 selects the timestamp pair and 1 the cutout pair. For any other value, export is
        /// disabled, and Reset and apply do nothing.
        /// </summary>
        public int TabControlSelectedIndex { get; set; }

        #endregion Properties

        #region Constructor and helper methods

        /// <summary>
        /// Builds default settings locally; only the second constructor also hands settings to the
        /// base.
        /// </summary>
        public SpikeExplorerDisplayViewModel()
        {
            var displaySettings = new SpikeExplorerDisplaySettings();
            displaySettings.SetDefaultValuesIfNull();

            Initialize(displaySettings);
        }

        public SpikeExplorerDisplayViewModel(SpikeExplorerDisplaySettings displaySettings) : base(displaySettings)
        {
            Initialize(displaySettings);
        }

        /// <summary>
        /// Both overviews' EvtChannelDisplaySelected are routed to OnChannelSelectionChanged, so a
        /// click in either one focuses both zooms. The preview starts with total range 0..width and
        /// selection 0..width/2 until SetXAxisTotalRangeInSec and the offset replace them.
        /// voltageResolution, used for the initial cutout zoom range, comes from the base class.
        /// </summary>
        private void Initialize(SpikeExplorerDisplaySettings displaySettings)
        {
            this.timeResolutionInterval = displaySettings.ExplorerTimeRangeInterval;

            this.preIntervalInSec = -0.001;
            this.postIntervalInSec = 0.003;

            this.SpikeCutoutOverviewDisplayViewModel = new SpikeCutoutOverviewDisplayViewModel();
            this.SpikeCutoutZoomDisplayViewModel = new SpikeCutoutDisplayViewModel();
            this.SpikeCutoutZoomDisplayViewModel.SetXAxisRange(this.preIntervalInSec, this.postIntervalInSec);
            this.SpikeCutoutOverviewDisplayViewModel.EvtChannelDisplaySelected += this.OnChannelSelectionChanged;
            this.cutoutZoomTimeAxisLabelFormatter = new TimeAxisLabelFormatter() { TimeFormat = TimeAxisLabelFormatter.TimeFormatType.MilliSeconds };
            this.SpikeCutoutZoomDisplayViewModel.SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
                        
            this.SpikeTsOverviewDisplayViewModel = new SpikeTsOverviewDisplayViewModel();
            this.SpikeTsZoomDisplayViewModel = new SpikeTsDisplayViewModel();
            this.SpikeTsOverviewDisplayViewModel.EvtChannelDisplaySelected += this.OnChannelSelectionChanged;
                       
            this.SpikeRangeDisplayViewModel = new SpikeRangeDisplayViewModel();
            this.SpikeRangeDisplayViewModel.SetXAxisTotalRange(0, this.TimeIntervalInSec);
            this.SpikeRangeDisplayViewModel.SetXAxisRange(0, this.TimeIntervalInSec / 2);

            this.CmdApplyToOverview = new ActionCommand(CmdApplyToOverviewExecuted, CmdApplyToOverviewCanExecute);
            this.CmdExportZoomTimestampData = new ActionCommand(CmdExportZoomTimestampDataCmdExecuted, CmdExportZoomTimestampDataCmdCanExecute);
        }

        /// <summary>
        /// Export is allowed only when no analysis is running and the zoom view of the active tab
        /// holds data.
        /// </summary>
        private bool CmdExportZoomTimestampDataCmdCanExecute(object obj)
        {
            switch (TabControlSelectedIndex)
            {
                case 0:
                    if (IsAnalysisRunning || this.SpikeTsZoomDisplayViewModel.Empty)  
                        return false;
                    break;
                case 1:
                    if (IsAnalysisRunning || this.SpikeCutoutZoomDisplayViewModel.Empty) 
                        return false;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Any exception from the export is shown in a message box with its message instead of
        /// leaving the command handler.
        /// </summary>
        private void CmdExportZoomTimestampDataCmdExecuted(object obj)
        {
            try
            {
                this.CmdExportZoomTimestampDataExecuted();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Data Export failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Falls back to DefaultExportDataDirectory when no directory is remembered yet. The
        /// directory is only updated after the dialog is confirmed; cancelling leaves it and the
        /// files untouched.
        /// </summary>
        private void CmdExportZoomTimestampDataExecuted()
        {
            if (string.IsNullOrEmpty(exportDataDirectory))
                exportDataDirectory = this.DefaultExportDataDirectory;

            var saveFileDialog = new SaveFileDialog
            {
                DefaultExt = ".txt",
                Filter = "Spike Explorer ASCII Export (*.txt)|*.txt" + "|All files (*.*)|*.*",
                InitialDirectory = exportDataDirectory,
                OverwritePrompt = true
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                // Tab 0 writes the timestamp zoom and tab 1 the cutout zoom; the shared file
                // filter is used for both.
                if (TabControlSelectedIndex == 0)
                {
                    // update directory for next export run, because user seldom gives filename with directory as part
                    exportDataDirectory = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                    DisplayDataAsciiExport.WriteTimestampDataToAscii(saveFileDialog.FileName, SpikeTsZoomDisplayViewModel);
                }
                else if (TabControlSelectedIndex == 1)
                {
                    // update directory for next export run, because user seldom gives filename with directory as part
                    exportDataDirectory = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                    DisplayDataAsciiExport.WriteSweepOrCutoutOrAverageDataToAscii(saveFileDialog.FileName, SpikeCutoutZoomDisplayViewModel);
                }
            }
        }

        /// <summary>
        /// The cutout zoom is updated first and the timestamp zoom second, both for the same ident.
        /// </summary>
        private void OnChannelSelectionChanged(DisplayIdent displayIdent)
        {
            this.SelectCutoutChannel(displayIdent);
            this.SelectTimestampChannel(displayIdent);
        }

        /// <summary>
        /// Unmarks the previously focused overview trace, marks the new one and clears the zoom. It
        /// copies traces only when the first list is non-empty, fits the x axis, and then stores
        /// the ident and name. The stored ident is what the next selection uses to unmark this
        /// trace.
        /// </summary>
        private void SelectCutoutChannel(DisplayIdent displayIdent)
        {
            this.DeselectCutoutOverviewDisplayViewModel();

            var displayTraceViewModel = this.SpikeCutoutOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
            SpikeCutoutDisplayViewModel selectedDisplayTrace = displayTraceViewModel;
            selectedDisplayTrace.Selected = true;
            this.SpikeCutoutZoomDisplayViewModel.ClearAllData();

            var tracesOfDisplay = displayTraceViewModel.GetAllTraces();
            if (tracesOfDisplay != null && tracesOfDisplay.Item1.Count > 0)
            {
                this.SpikeCutoutZoomDisplayViewModel.AddSegments(tracesOfDisplay.Item1, tracesOfDisplay.Item2, tracesOfDisplay.Item3);
            }

            this.SpikeCutoutZoomDisplayViewModel.XScaleToFit();

            this.SpikeCutoutZoomDisplayViewModel.DisplayIdent = displayTraceViewModel.DisplayIdent;

            this.SpikeCutoutZoomDisplayViewModel.DisplayName = displayTraceViewModel.DisplayName;
        }

        /// <summary>
        /// The cutout zoom's DisplayIdent serves as the record of which overview trace is selected.
        /// Nothing happens when no channel is focused or when the overview has no view model for
        /// it.
        /// </summary>
        private void DeselectCutoutOverviewDisplayViewModel()
        {
            if (this.SpikeCutoutZoomDisplayViewModel.DisplayIdent != null)
            {
                var displayTraceViewModel = this.SpikeCutoutOverviewDisplayViewModel.GetTraceViewModelForDisplay(this.SpikeCutoutZoomDisplayViewModel.DisplayIdent);

                if (displayTraceViewModel != null)
                    displayTraceViewModel.Selected = false;
            }
        }

        private void DeselectTimestampOverviewDisplayViewModel()
        {
            if (this.SpikeTsZoomDisplayViewModel.DisplayIdent != null)
            {
                var displayTraceViewModel = this.SpikeTsOverviewDisplayViewModel.GetTraceViewModelForDisplay(this.SpikeTsZoomDisplayViewModel.DisplayIdent);

                if (displayTraceViewModel != null)
                    displayTraceViewModel.Selected = false;
            }
        }

        /// <summary>
        /// Stores ident and name before SetTimestampData, so AddTimestampData can later find the
        /// focused channel again.
        /// </summary>
        private void SelectTimestampChannel(DisplayIdent displayIdent)
        {
            this.DeselectTimestampOverviewDisplayViewModel();

            var displayTraceViewModel = this.SpikeTsOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);

            SpikeTsZoomDisplayViewModel.DisplayIdent = displayTraceViewModel.DisplayIdent;
            SpikeTsZoomDisplayViewModel.DisplayName = displayTraceViewModel.DisplayName;

            SpikeTsDisplayViewModel selectedDisplayTrace = displayTraceViewModel;
            selectedDisplayTrace.Selected = true;

            SetTimestampData(displayTraceViewModel);
        }

        #endregion Constructor and helper methods

        #region Data

        /// <summary>
        /// The overview is updated first, so the zoom copy rebuilt below already includes the new
        /// timestamps.
        /// </summary>
        public void AddTimestampData(Dictionary<int, TimeStamp[]> spikeTsData)
        {
            this.SpikeTsOverviewDisplayViewModel.AddSpikeData(spikeTsData);

            // update Zoomed View with current analyzed data
            if (this.SpikeTsZoomDisplayViewModel.DisplayIdent != null)
            {
                var displayTraceViewModel = this.SpikeTsOverviewDisplayViewModel.GetTraceViewModelForDisplay(this.SpikeTsZoomDisplayViewModel.DisplayIdent);

                SetTimestampData(displayTraceViewModel);
            }
        }

        /// <summary>
        /// Rebuilds the zoom from one overview trace. Each renderable series index i becomes a unit
        /// number, and its X values are the timestamps with duplicates removed. Example: series 1
        /// with X values 0.5, 0.5 and 1.2 yields (0.5, 1) and (1.2, 1). i is copied into unit
        /// because the lambda runs lazily and would otherwise capture the one shared loop variable.
        /// </summary>
        private void SetTimestampData(SpikeTsDisplayViewModel displayTrace)
        {
            SpikeTsZoomDisplayViewModel.ClearTimestampData();
            for (int i = 0; i < displayTrace.RenderableSeriesViewModels.Count; i++)
            {
                var timestamps = (IList<double>)((BaseRenderableSeriesViewModel)displayTrace.RenderableSeriesViewModels[i]).DataSeries.XValues;
                IEnumerable<double> distinctTimestamps = timestamps.Distinct();
                int unit = i;
                SpikeTsZoomDisplayViewModel.AddTimestamps(distinctTimestamps.Select(t => new Tuple<double, int>(t, unit)), false);
            }
        }

        /// <summary>
        /// Converts microseconds to seconds; for example, -1000 µs becomes -0.001 s and 3000 µs
        /// becomes 0.003 s. The cutout views get the spike-relative span, the timestamp overview
        /// gets the layout with the current window, and the preview orders its keys by the layout.
        /// </summary>
        public void SetLayout(DisplayElectrodeArrayLayout meaLayout, int arrayIndex, long preIntervalInMicroSec, long postIntervalInMicroSec)
        {
            this.preIntervalInSec = preIntervalInMicroSec / 1000000.0;
            this.postIntervalInSec = postIntervalInMicroSec / 1000000.0;

            this.SpikeCutoutOverviewDisplayViewModel.SetLayout(meaLayout, arrayIndex, preIntervalInSec, postIntervalInSec, base.ActualVoltageResolutionInterval);
            this.SpikeCutoutZoomDisplayViewModel.SetXAxisRange(preIntervalInSec, postIntervalInSec);

            var from = TimeOffsetInMilliSec / 1000.0;
            var to = from + TimeIntervalInMilliSec / 1000.0;
            this.SpikeTsOverviewDisplayViewModel.SetLayout(meaLayout, arrayIndex, from, to, base.ActualVoltageResolutionInterval);
            this.SpikeTsZoomDisplayViewModel.SetXAxisRange(from, to);

            this.SpikeRangeDisplayViewModel.SetKeyOrderingFromLayout(meaLayout);
        }

        /// <summary>
        /// Set voltage range for the whole display(overview and zoomed view)
        /// Overridden to do additionally the same for the ZoomedView
        /// </summary>
        protected override void SetVoltageRange(int min, int max)
        {
            this.SpikeCutoutOverviewDisplayViewModel.SetVoltageRange(min, max);
            this.SpikeCutoutZoomDisplayViewModel.SetVoltageRange(min, max);
            // The spinner colour depends on the overview voltage range, so it is refreshed after
            // every change.
            OnChanged("SpinnerBackgroundBrush");
        }
        
        /// <summary>
        /// Segments are placed starting at preIntervalInSec, so SetLayout should run before data
        /// arrives for the offset to match. For a focused channel, the zoom is cleared and refilled
        /// from the overview; unlike SelectCutoutChannel, there is no XScaleToFit and only a null
        /// check.
        /// </summary>
        public void AddCutoutData(Dictionary<int, List<DataSegment<int>>> spikeCutoutData, bool onlyClearSegmentsChannels)
        {
            var fromInSec = preIntervalInSec;

            // update Overview
            this.SpikeCutoutOverviewDisplayViewModel.AddSegmentsPerChannel(fromInSec, spikeCutoutData, (double)ElectrodeSampleRate, (double)ElectrodeAdcStepFactor, onlyClearSegmentsChannels, GainValues);

            // update Zoomed View with current analyzed data
            if (this.SpikeCutoutZoomDisplayViewModel.DisplayIdent != null)
            {
                this.SpikeCutoutZoomDisplayViewModel.ClearAllData();
                var tracesOfDisplay = this.SpikeCutoutOverviewDisplayViewModel.GetTracesOfDisplay(this.SpikeCutoutZoomDisplayViewModel.DisplayIdent);
                if (tracesOfDisplay != null)
                    this.SpikeCutoutZoomDisplayViewModel.AddSegments(tracesOfDisplay.Item1, tracesOfDisplay.Item2, tracesOfDisplay.Item3);
            }
        }

        /// <summary>
        /// Feeds density data to the range preview and refreshes the navigation flags, which depend
        /// on the preview's range.
        /// </summary>
        public void AddSpikeTimestampPreview(IReadOnlyDictionary<int, TimeStamp[]> channelTsDensity, double secondsPerStep)
        {
            this.SpikeRangeDisplayViewModel.SetTsDensity(channelTsDensity, secondsPerStep, null);
            OnChanged("CanNavigateBackward");
            OnChanged("CanNavigateForward");
        }

        /// <summary>
        /// Moves the start forward by half the width and keeps the width; for example, width 10 s
        /// and offset 20000 ms give 25000..35000 ms. There is no upper clamp here; the UI relies on
        /// CanNavigateForward.
        /// </summary>
        public void NavigateForward()
        {
            var rangeInMilliSec = (long)(this.timeResolutionInterval.ActualValueInSeconds * 1000);
            var halfRange = (long) (this.timeResolutionInterval.ActualValueInSeconds*1000/2);
            var newFromInMilliSec = TimeOffsetInMilliSec + halfRange;
            NewXRange(rangeInMilliSec, newFromInMilliSec);
        }

        /// <summary>
        /// Moves back by half the width but never before the total range start. Example: start 0,
        /// offset 3000 ms and width 10 s give max(0, -2000) = 0. rangeInSec holds milliseconds, as
        /// NewXRange expects.
        /// </summary>
        public void NavigateBackward()
        {
            var rangeInSec = (long)(this.timeResolutionInterval.ActualValueInSeconds * 1000);
            var halfRange = (long)(this.timeResolutionInterval.ActualValueInSeconds * 1000 / 2);
            var newFromInMilliSec = Math.Max((long)(xAxisRangeFromInSec*1000), TimeOffsetInMilliSec - halfRange);
            NewXRange(rangeInSec, newFromInMilliSec);
        }

        /// <summary>
        /// Moves the timestamp charts first, then sets the offset (which updates the preview and
        /// the flags), then raises the event with the millisecond bounds.
        /// </summary>
        private void NewXRange(long rangeInMilliSec, long newFromInMilliSec)
        {
            var fromInSec = newFromInMilliSec/1000.0;
            var toInSec = (rangeInMilliSec + newFromInMilliSec)/1000.0;

            SetXAxisRange(fromInSec, toInSec);

            TimeOffsetInMilliSec = newFromInMilliSec;

            OnEvtNewXAxisPosition(new AxisPositionEventArgs(newFromInMilliSec, rangeInMilliSec + newFromInMilliSec));
        }

        /// <summary>
        /// Clearing the idents stops AddCutoutData and AddTimestampData from refreshing the zooms
        /// until a channel is selected again.
        /// </summary>
        public void ResetFocusedChannel()
        {
            this.SpikeCutoutZoomDisplayViewModel.ClearAllData();
            this.SpikeCutoutZoomDisplayViewModel.DisplayIdent = null;
            this.SpikeCutoutZoomDisplayViewModel.DisplayName = string.Empty;

            this.SpikeTsZoomDisplayViewModel.ClearTimestampData();
            this.SpikeTsZoomDisplayViewModel.DisplayIdent = null;
            this.SpikeTsZoomDisplayViewModel.DisplayName = string.Empty;
        }

        /// <summary>
        /// Clears overviews and zooms but keeps the focused idents and the preview data;
        /// ClearPreviewData handles the preview separately.
        /// </summary>
        public void ClearAllData()
        {
            this.SpikeCutoutZoomDisplayViewModel.ClearAllData();
            this.SpikeCutoutOverviewDisplayViewModel.ClearAllData();
            this.SpikeTsOverviewDisplayViewModel.ClearData();
            this.SpikeTsZoomDisplayViewModel.ClearTimestampData();
        }

        public void ClearPreviewData()
        {
            this.SpikeRangeDisplayViewModel.ClearData();
        }

        #endregion Data

        #region OVerview

        /// <summary>
        /// Only the timestamp charts move here; the preview follows through the
        /// TimeOffsetInMilliSec setter.
        /// </summary>
        private void SetXAxisRange(double from, double to)
        {
            this.SpikeTsOverviewDisplayViewModel.SetXAxisRange(from, to);
            this.SpikeTsZoomDisplayViewModel.SetXAxisRange(from, to);
        }

        #endregion OVerview

        /// <summary>
        /// Reads the preview's left annotation, which syncs the charts to a selection set there.
        /// The event fires before the offset is stored, and the setter then resets the preview
        /// selection to [from, from + width].
        /// </summary>
        public void SetXRange()
        {
            var from = this.SpikeRangeDisplayViewModel.LeftAnnotationPosInSec;
            var to = from + timeResolutionInterval.ActualValueInSecondsD;
            SetXAxisRange(from, to);

            OnEvtNewXAxisPosition(new AxisPositionEventArgs((long)(from * 1000), (long)(to * 1000)));
            TimeOffsetInMilliSec = (long)(from * 1000);
            
        }

        /// <summary>
        /// Takes microseconds; for example, 2,500,000 µs gives 2.5 s. withEvent false lets a caller
        /// move the window without getting EvtNewXAxisPosition back.
        /// </summary>
        public void SetXRange(double fromInMicroSec, bool withEvent)
        {
            var fromInSec = fromInMicroSec / 1000000.0;
            var toInSec = fromInSec + timeResolutionInterval.ActualValueInSecondsD;
            SetXAxisRange(fromInSec, toInSec);

            if (withEvent)
                OnEvtNewXAxisPosition(new AxisPositionEventArgs((long)(fromInSec * 1000), (long)(toInSec * 1000)));
            TimeOffsetInMilliSec = (long)(fromInSec * 1000);
        }

        /// <summary>
        /// On tab 0, restores the timestamp window to offset plus width, undoing any zoom. On tab
        /// 1, restores cutout axes to the pre/post span and ±voltageResolution, then notifies the
        /// base and the spinner. Any other tab does nothing.
        /// </summary>
        public void Reset()
        {
            switch (TabControlSelectedIndex)
            {
                case 0:
                    var from = TimeOffsetInMilliSec / 1000.0;
                    var to = from + timeResolutionInterval.ActualValueInSecondsD;
                    this.SpikeTsOverviewDisplayViewModel.SetXAxisRange(from, to);
                    this.SpikeTsZoomDisplayViewModel.SetXAxisRange(from, to);
                    break;
                case 1:
                    this.SpikeCutoutOverviewDisplayViewModel.SetXAxisRange(preIntervalInSec, postIntervalInSec);
                    this.SpikeCutoutOverviewDisplayViewModel.SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
                    this.SpikeCutoutZoomDisplayViewModel.SetXAxisRange(preIntervalInSec, postIntervalInSec);
                    this.SpikeCutoutZoomDisplayViewModel.SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
                    ZoomVoltageChanged();
                    OnChanged("SpinnerBackgroundBrush");
                    break;
            }
        }

        /// <summary>
        /// These bounds drive CanNavigateForward, CanNavigateBackward and the NavigateBackward
        /// clamp, so they should be set before navigation is used.
        /// </summary>
        public void SetXAxisTotalRangeInSec(double from, double to)
        {
            this.xAxisRangeFromInSec = from;
            this.xAxisRangeToInSec = to;

            this.SpikeRangeDisplayViewModel.SetXAxisTotalRange(from, to);

            OnChanged("CanNavigateBackward");
            OnChanged("CanNavigateForward");
        }

        /// <summary>
        /// Clears one channel by hardware id in both overviews. A zoom is cleared only when its
        /// focused channel has that id, and its ident is kept so later data refills it.
        /// </summary>
        public void ClearAllData(int hwid)
        {
            this.SpikeTsOverviewDisplayViewModel.ClearChannelData(hwid);
            if (this.SpikeTsZoomDisplayViewModel.DisplayIdent != null)
            {
                if (this.SpikeTsZoomDisplayViewModel.DisplayIdent.HardwareID == hwid)
                    this.SpikeTsZoomDisplayViewModel.ClearTimestampData();
            }

            this.SpikeCutoutOverviewDisplayViewModel.ClearData(hwid);
            if (this.SpikeCutoutZoomDisplayViewModel.DisplayIdent != null)
            {
                if (this.SpikeCutoutZoomDisplayViewModel.DisplayIdent.HardwareID == hwid)
                    this.SpikeCutoutZoomDisplayViewModel.ClearAllData();
            }

            OnChanged("CanNavigateBackward");
            OnChanged("CanNavigateForward");
        }

        #region Apply

        /// <summary>
        /// The apply command is always enabled; TabControlSelectedIndex decides what it does.
        /// </summary>
        private bool CmdApplyToOverviewCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Copies zoom ranges to the overview: on tab 0 only the time axis, on tab 1 voltage and
        /// time. The brush is refreshed afterwards because the overview voltage may now differ from
        /// ±voltageResolution.
        /// </summary>
        private void CmdApplyToOverviewExecuted(object parameter)
        {
            switch (TabControlSelectedIndex)
            {
                case 0:
                    SpikeTsOverviewDisplayViewModel.SetXAxisRange(SpikeTsZoomDisplayViewModel.XAxisRange.Min, SpikeTsZoomDisplayViewModel.XAxisRange.Max);
                    break;
                case 1:
                    SpikeCutoutOverviewDisplayViewModel.SetVoltageRange((double)SpikeCutoutZoomDisplayViewModel.VoltageRange.Min, (double)SpikeCutoutZoomDisplayViewModel.VoltageRange.Max);
                    SpikeCutoutOverviewDisplayViewModel.SetXAxisRange(SpikeCutoutZoomDisplayViewModel.XAxisRange.Min, SpikeCutoutZoomDisplayViewModel.XAxisRange.Max);
                    OnChanged("SpinnerBackgroundBrush");
                    break;
            }
        }

        #endregion
    }
}
