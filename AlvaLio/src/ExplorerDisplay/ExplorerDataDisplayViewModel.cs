/*
 * Coordinates a set of chart view models that show recorded electrode and auxiliary data: a
 * channel overview, a zoomed single-channel trace, a resampled range overview, two range zoom
 * displays and an analog display. Incoming data is routed to the overview, and it is also copied
 * into the zoom and range zoom displays when its channel is the focused one. A shared time offset
 * and the selected time interval define the visible window. Navigation commands, range-marker
 * moves and SetXRange push that window to every display and raise EvtNewXAxisPosition in
 * milliseconds. Range data updates and channel selection take the same lock, so a channel switch
 * cannot interleave with a range data batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Branelor.DataStream;
using AlvaLio.AnalogDisplay;
using AlvaLio.Common;
using AlvaLio.Common.Export;
using AlvaLio.EventExplorerDisplay;
using GalteLio;
using Microsoft.Win32;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using WpfTools;
using WpfTools.MVVM;

namespace AlvaLio.ExplorerDisplay
{
    public class ExplorerDataDisplayViewModel : AnalyzerOverviewZoomDisplayViewModel
    {
        #region members

        /// <summary>
        /// Running minimum and maximum of the raw resampled values over every range batch since the
        /// last ClearRangeData; they stay null until the first non-empty batch arrives.
        /// </summary>
        private int? rawDataMinValue;
        private int? rawDataMaxValue;

        /// <summary>
        /// Shared by AddRangeDisplayData and OnChannelSelected, so the focused channel cannot
        /// change while range data is being written to the range zoom displays.
        /// </summary>
        private readonly object testLock = new object();

        #endregion

        /// <summary>
        /// Builds default settings so that the view model can be created without arguments, for
        /// example by a designer or XAML; the base class gets its default construction here.
        /// </summary>
        public ExplorerDataDisplayViewModel()
        {
            ExplorerDataDisplaySettings displaySettings = new ExplorerDataDisplaySettings();
            // Fills unset settings so that Init can read every interval without hitting null.
            displaySettings.SetDefaultValuesIfNull();
            Init(displaySettings);
        }

        public ExplorerDataDisplayViewModel(ExplorerDataDisplaySettings displaySettings)
            : base(displaySettings)
        {
            Init(displaySettings);
        }

        /// <summary>
        /// Wires all child view models and commands. timeResolutionInterval is assigned first
        /// because TimeIntervalInSec, used below for the initial axis ranges, reads from it.
        /// </summary>
        private void Init(ExplorerDataDisplaySettings displaySettings)
        {
            timeResolutionInterval = displaySettings.ExplorerTimeRangeInterval;
            AnalogDisplayViewModel = new AnalogDisplayViewModel(timeResolutionInterval, displaySettings.ExplorerAuxVoltageResolutionInterval);
            ExplorerOverviewDisplayViewModel = new ExplorerOverviewDisplayViewModel();
            // Both overviews raise the same selection event, so a click in either one focuses the
            // channel through OnChannelSelected.
            ExplorerOverviewDisplayViewModel.EvtExplorerOverviewDisplayChannelSelected += OnChannelSelected;
            ExplorerRangeOverviewDisplayViewModel = new ExplorerRangeOverviewDisplayViewModel();
            ExplorerRangeOverviewDisplayViewModel.EvtExplorerOverviewDisplayChannelSelected += OnChannelSelected;
            ExplorerZoomDisplayViewModel = new ExplorerTraceDisplayViewModel();

            ExplorerZoomDisplayViewModel.SetXAxisRange(0, TimeIntervalInSec);
            // The zoom display starts with a symmetric voltage range of plus and minus the
            // selected resolution, taken from the base class.
            ExplorerZoomDisplayViewModel.SetVoltageRange(-voltageResolution.ActualValueInMicroVolt,
                voltageResolution.ActualValueInMicroVolt);

            explorerRangeVoltageResolutionInterval = displaySettings.ExplorerRangeVoltageResolutionInterval;
            // The first range zoom always auto-ranges its voltage axis, so AddRangeDisplayData
            // passes it no voltage limits.
            ExplorerRangeZoomDisplayViewModel =
                new ExplorerRangeZoomDisplayViewModel(explorerRangeVoltageResolutionInterval,AutoRange.Always);
            ExplorerRangeZoomDisplayViewModel.EvtRangeXPosition += OnRangeDisplayXPosition;
            // The total range is the scrollable extent and the X range is the visible part,
            // initially the first half of one time interval.
            ExplorerRangeZoomDisplayViewModel.SetXAxisTotalRange(0, TimeIntervalInSec);
            ExplorerRangeZoomDisplayViewModel.SetXAxisRange(0, TimeIntervalInSec / 2);

            // The second range zoom never auto-ranges, so its voltage limits come from the raw
            // data extremes or from the range voltage resolution.
            ExplorerSecondRangeZoomDisplayViewModel =
                new ExplorerRangeZoomDisplayViewModel(explorerRangeVoltageResolutionInterval, AutoRange.Never);
            ExplorerSecondRangeZoomDisplayViewModel.EvtRangeXPosition += OnRangeDisplayXPosition;
            ExplorerSecondRangeZoomDisplayViewModel.SetXAxisTotalRange(0, TimeIntervalInSec); // will be changed with first RangeData
            ExplorerSecondRangeZoomDisplayViewModel.SetXAxisRange(0, TimeIntervalInSec / 2); // will be changed with first RangeData


            #region ICommands

            CmdReset = new ActionCommand(ResetCommand, CanReset);
            CmdNavigateForward = new ActionCommand(NavigateForwardCommand, CanNavigateForwardCommand);
            CmdNavigateBackward = new ActionCommand(NavigateBackwardCommand, CanNavigateBackwardCommand);
            CmdExportZoomDisplayData = new ActionCommand(CmdExportZoomDisplayDataCommand, CanExportZoomDisplayData);
            CmdRangeDisplayZoomToFit = new ActionCommand(CmdRangeDisplayZoomToFitCommand, CanRangeDisplayZoomToFit);
            CmdApplyToOverview = new ActionCommand(CmdApplyToOverviewCommand, CanApplyToOverview);
            CmdApplyToRangeOverview = new ActionCommand(CmdApplyToRangeOverviewCommand, CanApplyToRangeOverview);

            #endregion
        }

        /// <summary>
        /// Handles a marker drag in either range zoom display. Positions outside the first range
        /// zoom's total X range are ignored. For a total range of 0 to 10 s, a position of 12 s is
        /// dropped and 4 s moves both markers before SetXRange rebuilds the time window from the
        /// marker.
        /// </summary>
        private void OnRangeDisplayXPosition(double newPos)
        {
            double xValue = newPos;
            double min = ExplorerRangeZoomDisplayViewModel.XAxisTotalRange.Min;
            if (xValue >= min && newPos <= ExplorerRangeZoomDisplayViewModel.XAxisTotalRange.Max)
            {
                SetRangeDisplaysXPos(newPos);
                SetXRange();
            }
        }

        #region ICommands

        public ICommand CmdReset { get; set; }
        public ICommand CmdNavigateBackward { get; set; }
        public ICommand CmdNavigateForward { get; set; }
        public ICommand CmdExportZoomDisplayData { get; set; }
        public ICommand CmdRangeDisplayZoomToFit { get; set; }

        #endregion

        #region Properties

        public AnalogDisplayViewModel AnalogDisplayViewModel { get; set; }
        public ExplorerOverviewDisplayViewModel ExplorerOverviewDisplayViewModel { get; set; }
        public ExplorerTraceDisplayViewModel ExplorerZoomDisplayViewModel { get; set; }
        public ExplorerRangeZoomDisplayViewModel ExplorerRangeZoomDisplayViewModel { get; private set; }
        public ExplorerRangeZoomDisplayViewModel ExplorerSecondRangeZoomDisplayViewModel { get; private set; }
        public ExplorerRangeOverviewDisplayViewModel ExplorerRangeOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Turns yellow when the overview has at least one valid trace and its voltage range is no
        /// longer symmetric at plus and minus the selected resolution, for example after applying
        /// the zoom range to it. Otherwise it stays white.
        /// </summary>
        public Brush VoltageSpinnerBackgroundBrush
        {
            get
            {
                if (ExplorerOverviewDisplayViewModel.HasAnyValidViewModel() &&
                    (ExplorerOverviewDisplayViewModel.GetVoltageRange().Max != voltageResolution.ActualValueInMicroVolt ||
                     ExplorerOverviewDisplayViewModel.GetVoltageRange().Min != -voltageResolution.ActualValueInMicroVolt))
                {
                    return new SolidColorBrush(Colors.Yellow);
                }

                return new SolidColorBrush(Colors.White);
            }
        }

        public Brush RangeVoltageSpinnerBackgroundBrush
        {
            get
            {
                // Works like VoltageSpinnerBackgroundBrush for the range overview and the range
                // voltage resolution, but it is only evaluated as yellow once RangeDataCompleted
                // is set.
                if (RangeDataCompleted && 
                    ExplorerRangeOverviewDisplayViewModel.HasAnyValidViewModel() &&
                    (ExplorerRangeOverviewDisplayViewModel.GetVoltageRange().Max != explorerRangeVoltageResolutionInterval.ActualValueInMicroVolt ||
                     ExplorerRangeOverviewDisplayViewModel.GetVoltageRange().Min != -explorerRangeVoltageResolutionInterval.ActualValueInMicroVolt))
                {
                    return new SolidColorBrush(Colors.Yellow);
                }

                return new SolidColorBrush(Colors.White);
            }
        }

        public void IncreaseAuxVoltageResolution()
        {
            AnalogDisplayViewModel.IncreaseAuxVoltageResolution();
        }

        public void DecreaseAuxVoltageResolution()
        {
            AnalogDisplayViewModel.DecreaseAuxVoltageResolution();
        }

        /// <summary>
        /// Carries the visible window in milliseconds, as start and end.
        /// </summary>
        public event Action<AxisPositionEventArgs> EvtNewXAxisPosition;

        private void OnNewXAxisPosition(AxisPositionEventArgs e)
        {
            EvtNewXAxisPosition?.Invoke(e);
        }

        /// <summary>
        /// Focuses a channel. It marks the channel as selected in both overviews, copies the
        /// overview's raw trace into the zoom display, and reloads both range zoom displays from
        /// the range overview trace using the current voltage extremes. The zoom display takes its
        /// ident from the overview trace, and the range zooms take d itself. It returns the
        /// overview trace so the caller can inspect its data.
        /// </summary>
        public ExplorerTraceDisplayViewModel AddZoomDisplayData(DisplayIdent d)
        {
            // find corresponding channel from overview console
            ExplorerTraceDisplayViewModel traceViewModel =
                ExplorerOverviewDisplayViewModel.GetTraceViewModelForDisplay(d.HardwareID);

            // select corresponding channel in overview console
            traceViewModel.Selected = true;
            // The range overview is looked up by the same hardware ID, so each channel needs a
            // trace in both overviews.
            ExplorerRangeTraceDisplayViewModel rangeTraceViewModel =
                ExplorerRangeOverviewDisplayViewModel.GetTraceViewModelForDisplay(d.HardwareID);
            rangeTraceViewModel.Selected = true;

            // add data to corresponding zoom display
            IList<double> xvalues = traceViewModel.ElectrodeRawData.XValues;
            IList<double> yvalues = traceViewModel.ElectrodeRawData.YValues;
            ExplorerZoomDisplayViewModel.AddChannelData(xvalues, yvalues);
            ExplorerZoomDisplayViewModel.DisplayIdent = traceViewModel.DisplayIdent;
            ExplorerZoomDisplayViewModel.DisplayName = traceViewModel.DisplayName;

            // show range data
            xvalues = rangeTraceViewModel.ElectrodeRawData.XValues;
            yvalues = rangeTraceViewModel.ElectrodeRawData.YValues;
            // Both range zooms are cleared before loading, so data from the previously focused
            // channel is not mixed in.
            ExplorerRangeZoomDisplayViewModel.ClearData();
            ExplorerRangeZoomDisplayViewModel.AddChannelData(xvalues, yvalues, VoltageAxisMin, VoltageAxisMax);
            ExplorerRangeZoomDisplayViewModel.IsVisible = rangeTraceViewModel.IsVisible;
            ExplorerRangeZoomDisplayViewModel.DisplayIdent = d;

            ExplorerSecondRangeZoomDisplayViewModel.ClearData();
            ExplorerSecondRangeZoomDisplayViewModel.AddChannelData(xvalues, yvalues, VoltageAxisMin, VoltageAxisMax);
            ExplorerSecondRangeZoomDisplayViewModel.IsVisible = rangeTraceViewModel.IsVisible;
            ExplorerSecondRangeZoomDisplayViewModel.DisplayIdent = d;
            return traceViewModel;
        }

        /// <summary>
        /// The getter is private because the value is only read here, through AdcStepFactor. Change
        /// notification fires only when the value actually changes.
        /// </summary>
        public decimal ElectrodeAdcStepFactor
        {
            private get => electrodeAdcStepFactor;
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
        /// CalibrationData is indexed by channel number when raw electrode data is added.
        /// </summary>
        public ElectrodeGains GainValues { get; set; }

        public decimal ElectrodeSampleRate
        {
            private get => electrodeSampleRate;
            set
            {
                if (electrodeSampleRate != value)
                {
                    electrodeSampleRate = value;
                    OnChanged("ElectrodeSampleRate");
                }
            }
        }

        /// <summary>
        /// Setting a new offset moves the visible window of both range zoom displays and
        /// re-evaluates the navigation states. For an offset of 2500 ms and a 2 s interval, both
        /// show 2.5 s to 4.5 s. Setting the same value again does nothing.
        /// </summary>
        public long TimeOffsetInMilliSec
        {
            get => timeOffsetInMilliSec;
            set
            {
                if (timeOffsetInMilliSec != value)
                {
                    timeOffsetInMilliSec = value;
                    double from = TimeOffsetInMilliSec / 1000.0;
                    double to = (double)timeResolutionInterval.ActualValueInSeconds + TimeOffsetInMilliSec / 1000.0;
                    ExplorerRangeZoomDisplayViewModel.SetXAxisRange(from, to);
                    ExplorerSecondRangeZoomDisplayViewModel.SetXAxisRange(from, to);
                    OnChanged("CanNavigateBackward");
                    OnChanged("CanNavigateForward");
                }
            }
        }

        public double TimeOffsetInSec=>TimeOffsetInMilliSec/1000.0;

        public bool RangeDataCompleted 
        { 
            get => rangeDataCompleted;
            set
            {
                // Notifies the range brush on every set, even if the value is unchanged, because
                // the brush is only evaluated as yellow once range data is completed.
                rangeDataCompleted = value;
                OnChanged("RangeVoltageSpinnerBackgroundBrush");
            }
        }

        /// <summary>
        /// Setting an unknown description is ignored. A known one selects that interval and gives
        /// every display the window from the current offset to offset plus the new interval. For
        /// example, an offset of 1000 ms with 5 s selected gives 1 s to 6 s, and the event carries
        /// 1000 to 6000 ms.
        /// </summary>
        public string DisplayTimeRange
        {
            get => timeResolutionInterval.ActualDescription;
            set
            {
                if (timeResolutionInterval.ContainsDescription(value))
                {
                    timeResolutionInterval.SelectTimeRange(value);
                    double from = TimeOffsetInMilliSec / 1000.0;
                    // The end is computed in decimal before the conversion to double, unlike the
                    // start.
                    double to = (double)(timeResolutionInterval.ActualValueInSeconds + (decimal)TimeOffsetInMilliSec / 1000);
                    AnalogDisplayViewModel.SetTimeRange(from, to);
                    ExplorerOverviewDisplayViewModel.SetXAxisRange(from, to);
                    ExplorerZoomDisplayViewModel.SetXAxisRange(from, to);
                    ExplorerRangeZoomDisplayViewModel.SetXAxisRange(from, to);
                    ExplorerSecondRangeZoomDisplayViewModel.SetXAxisRange(from, to);
                    OnNewXAxisPosition(new AxisPositionEventArgs(TimeOffsetInMilliSec, (long)(timeResolutionInterval.ActualValueInSeconds * 1000) + TimeOffsetInMilliSec));
                }
            }
        }

        /// <summary>
        /// Truncates to whole milliseconds; 0.5 s gives 500.
        /// </summary>
        public long TimeIntervalInMilliSec => (long)(timeResolutionInterval.ActualValueInSeconds * 1000);
        public double TimeIntervalInSec => timeResolutionInterval.ActualValueInSecondsD;

        public List<string> TimeResolutionList => timeResolutionInterval.GetAllDescriptions();

        /// <summary>
        /// Applies a voltage range to the overview and zoom displays only, then refreshes the
        /// overview spinner colour, since the new range may no longer match the resolution.
        /// </summary>
        protected override void SetVoltageRange(int min, int max)
        {
            ExplorerOverviewDisplayViewModel.SetVoltageRange(min, max);
            ExplorerZoomDisplayViewModel.SetVoltageRange(min, max);
            OnChanged("VoltageSpinnerBackgroundBrush");
        }

        #endregion

        #region Public Data Methodes

        /// <summary>
        /// The overview always receives the data, scaled with the sample rate and that channel's
        /// calibration. The zoom display gets a separately computed trace only when this channel is
        /// the focused one.
        /// </summary>
        public void AddElectrodeRawData(int channel, Dictionary<long, int[]> channelData)
        {
            ExplorerOverviewDisplayViewModel.AddElectrodeRawData(channel, channelData, ElectrodeSampleRate, GainValues.CalibrationData[channel]);

            if (ExplorerZoomDisplayViewModel.DisplayIdent != null && ExplorerZoomDisplayViewModel.DisplayIdent.HardwareID == channel)
            {
                var ylist = ExplorerOverviewDisplayViewModel.GetDataTrace(channelData, ElectrodeSampleRate, GainValues.CalibrationData[channel]);
                // Item1 holds the X values and Item2 the Y values, in the order AddChannelData
                // expects.
                ExplorerZoomDisplayViewModel.AddChannelData(ylist.Item1, ylist.Item2);
            }
        }

        public void AddAuxiliaryRawData(Dictionary<int, DataChunk<int>> data)
        {
            AnalogDisplayViewModel.AddAnalogData(data);
        }

        /// <summary>
        /// Updates the running raw extremes over all channels and points, then feeds the batch to
        /// the range overview and, if the focused channel is in the batch, to both range zooms. For
        /// example, a first batch with a lowest yMin of -300 and a later one with -500 leave
        /// rawDataMinValue at -500. An empty dictionary leaves the extremes unchanged.
        /// </summary>
        public void AddRangeDisplayData(Dictionary<int, List<ResampleMinMaxPoint<int>>> resampledChannelData)
        {
            if (resampledChannelData.Any())
            {
                rawDataMinValue = Math.Min(resampledChannelData.Values.Min(p => p.Min(list => list.yMin)),
                    rawDataMinValue ?? int.MaxValue);
                rawDataMaxValue = Math.Max(resampledChannelData.Values.Max(p => p.Max(list => list.yMax)),
                    rawDataMaxValue ?? int.MinValue);
            }

            // The limits are captured once, so the overview and the second range zoom are scaled
            // with the same values for this batch.
            double? voltageMin = VoltageAxisMin;
            double? voltageMax = VoltageAxisMax;

            lock (testLock)
            {
                ExplorerRangeOverviewDisplayViewModel.AddResampledChannelData(
                    resampledChannelData, AdcStepFactor, voltageMin, voltageMax);

                if (ExplorerRangeZoomDisplayViewModel.DisplayIdent != null
                    && resampledChannelData.ContainsKey(ExplorerRangeZoomDisplayViewModel.DisplayIdent.HardwareID))
                {
                    // The first range zoom gets null limits because it auto-ranges itself.
                    ExplorerRangeZoomDisplayViewModel.AddResampledChannelData(
                        resampledChannelData[ExplorerRangeZoomDisplayViewModel.DisplayIdent.HardwareID],
                        AdcStepFactor, null, null);
                    ExplorerSecondRangeZoomDisplayViewModel.AddResampledChannelData(
                        resampledChannelData[ExplorerSecondRangeZoomDisplayViewModel.DisplayIdent.HardwareID],
                        AdcStepFactor, voltageMin, voltageMax);
                    // New range data for the focused channel can extend the navigable span, so
                    // both navigation states are re-queried.
                    OnChanged("CanNavigateBackward");
                    OnChanged("CanNavigateForward");
                }
            }
        }

        /// <summary>
        /// The zoom display is only cleared when a channel is focused, matching AddEventData.
        /// </summary>
        public void ClearEventData()
        {
            ExplorerRangeZoomDisplayViewModel.ClearEventData();
            ExplorerSecondRangeZoomDisplayViewModel.ClearEventData();
            ExplorerOverviewDisplayViewModel.ClearEventData();
            if (ExplorerZoomDisplayViewModel.DisplayIdent != null)
            {
                ExplorerZoomDisplayViewModel.ClearEventData();
            }
        }

        /// <summary>
        /// Takes the coordinates of the first plot item whose name matches eventName. If none
        /// matches, an empty list is passed to every display. The zoom display only receives events
        /// while a channel is focused.
        /// </summary>
        public void AddEventData(string eventName, ObservableCollection<EventPlotData> eventPlotItems)
        {
            List<EventCoordinate> eventCoordinatesList = new List<EventCoordinate>();
            foreach (EventPlotData pd in eventPlotItems)
            {
                if (pd.EventName == eventName)
                {
                    eventCoordinatesList = pd.EventCoordinatesList;
                    break;
                }
            }

            ExplorerRangeZoomDisplayViewModel.AddEventData(eventCoordinatesList);
            ExplorerSecondRangeZoomDisplayViewModel.AddEventData(eventCoordinatesList);
            ExplorerOverviewDisplayViewModel.AddEventData(eventCoordinatesList);
            if (ExplorerZoomDisplayViewModel.DisplayIdent != null)
            {
                ExplorerZoomDisplayViewModel.AddEventData(eventCoordinatesList);
            }
        }

        /// <summary>
        /// Forward is allowed while the offset is more than half an interval before the end of the
        /// range span. For a 10 s span end and a 2 s interval, the limit is 10000 - 1000 = 9000 ms,
        /// so an offset of 3500 ms allows moving forward.
        /// </summary>
        public bool CanNavigateForward
        {
            get
            {
                var halfDisplayIntervalInMilliSec = (long)(timeResolutionInterval.ActualValueInSeconds * 1000 / 2);
                return TimeOffsetInMilliSec < (xAxisRangeToInSec * 1000 - halfDisplayIntervalInMilliSec);
            }
        }

        public bool CanNavigateBackward
        {
            // Backward is allowed while the offset lies after the start of the range span set by
            // SetRangeDisplaysXAxis.
            get { return xAxisRangeFromInSec * 1000 < TimeOffsetInMilliSec; }
        }

        public bool ShowAuxiliaryData
        {
            get { return showAuxiliaryData; }
            set
            {
                // Notifies on every set, even when the value is unchanged.
                showAuxiliaryData = value;
                OnChanged("ShowAuxiliaryData");
            }
        }

        public string ExplorerRangeVoltageResolution => explorerRangeVoltageResolutionInterval.ActualDescription;

        #region ICommand

        public ICommand CmdApplyToOverview { get; set; }
        public ICommand CmdApplyToRangeOverview { get; set; }

        #endregion

        #endregion

        #region Private Data Methodes

        /// <summary>
        /// Moves the marker of both range zooms to the same time in seconds, so they stay in sync.
        /// </summary>
        private void SetRangeDisplaysXPos(double xPos)
        {
            ExplorerRangeZoomDisplayViewModel.SetXPos(xPos);
            ExplorerSecondRangeZoomDisplayViewModel.SetXPos(xPos);
        }

        /// <summary>
        /// Steps forward by half an interval and keeps the full interval width. For an offset of
        /// 2500 ms and a 2 s interval, the new window is 3.5 s to 5.5 s. The end of the span is not
        /// clamped here; CanNavigateForward prevents stepping past the limit.
        /// </summary>
        private void NavigateForward()
        {
            var displayIntervalInMilliSec = (long)(timeResolutionInterval.ActualValueInSeconds * 1000);
            var halfDisplayIntervalInMilliSec = (long)(timeResolutionInterval.ActualValueInSeconds * 1000 / 2);
            long from = TimeOffsetInMilliSec + halfDisplayIntervalInMilliSec;
            NavigateToOffset(displayIntervalInMilliSec, from);
            SetRangeDisplaysXPos((from) / 1000.0);
        }

        private void NavigateBackward()
        {
            var displayIntervalInMilliSec = (long)(timeResolutionInterval.ActualValueInSeconds * 1000);
            var halfDisplayIntervalInMilliSec = (long)(timeResolutionInterval.ActualValueInSeconds * 1000 / 2);
            // Steps back half an interval but not before the span start. For a start of 0 s, an
            // offset of 500 ms and a half interval of 1000 ms, the new offset is max(0, -500) = 0.
            long from = Math.Max((long)(xAxisRangeFromInSec * 1000), TimeOffsetInMilliSec - halfDisplayIntervalInMilliSec);
            NavigateToOffset(displayIntervalInMilliSec, from);
            SetRangeDisplaysXPos((from) / 1000.0);
        }

        /// <summary>
        /// Applies the window to the analog, overview and zoom displays, then sets
        /// TimeOffsetInMilliSec. Its setter moves the range zoom windows and refreshes the
        /// navigation states, and then the new position event is raised.
        /// </summary>
        private void NavigateToOffset(long displayIntervalInMilliSec, long from)
        {
            double minxlimit = from / 1000.0;
            double maxxlimit = (displayIntervalInMilliSec + from) / 1000.0;

            AnalogDisplayViewModel.SetTimeRange(minxlimit, maxxlimit);
            ExplorerOverviewDisplayViewModel.SetXAxisRange(minxlimit, maxxlimit);
            ExplorerZoomDisplayViewModel.SetXAxisRange(minxlimit, maxxlimit);
            TimeOffsetInMilliSec = from;

            OnNewXAxisPosition(new AxisPositionEventArgs(from, displayIntervalInMilliSec + from));
        }

        /// <summary>
        /// Removes the focus: empties the zoom display, collapses its X range to zero and clears
        /// both range zooms. The overview selection flags are left as they are.
        /// </summary>
        public void ResetFocusedChannel()
        {
            ExplorerZoomDisplayViewModel.ClearData();
            // A zero-width range leaves an empty axis instead of the previous channel's time span.
            ExplorerZoomDisplayViewModel.SetXAxisRange(0, 0);
            ExplorerZoomDisplayViewModel.DisplayIdent = null;
            ExplorerZoomDisplayViewModel.DisplayName = string.Empty;

            ExplorerRangeZoomDisplayViewModel.ClearData();
            ExplorerSecondRangeZoomDisplayViewModel.ClearData();
        }

        public void ClearElectrodeData()
        {
            ExplorerOverviewDisplayViewModel.ClearElectrodeData();
            ExplorerZoomDisplayViewModel.ClearData();
            ExplorerRangeZoomDisplayViewModel.ClearData();
            ExplorerSecondRangeZoomDisplayViewModel.ClearData();
        }

        public void ClearAuxiliaryData()
        {
            AnalogDisplayViewModel.ClearData();
        }

        /// <summary>
        /// Clears one channel. It hides that channel in the range overview, and if it is the
        /// focused channel, it empties the zoom display and hides both range zooms, which keep
        /// their data.
        /// </summary>
        public void ClearElectrodeData(int hwid)
        {
            ExplorerOverviewDisplayViewModel.ClearElectrodeData(hwid);
            ExplorerRangeOverviewDisplayViewModel.SetVisible(hwid, false);
            if (ExplorerZoomDisplayViewModel.DisplayIdent != null)
            {
                if (ExplorerZoomDisplayViewModel.DisplayIdent.HardwareID == hwid)
                {
                    ExplorerZoomDisplayViewModel.ClearData();
                    ExplorerRangeZoomDisplayViewModel.IsVisible = false;
                    ExplorerSecondRangeZoomDisplayViewModel.IsVisible = false;
                }
            }

            OnChanged("CanNavigateBackward");
            OnChanged("CanNavigateForward");
        }

        /// <summary>
        /// Rebuilds the window from the first range zoom's left annotation position. In
        /// OnRangeDisplayXPosition it runs after the markers have been moved. A position of 3.2 s
        /// with a 2 s interval gives 3.2 s to 5.2 s and an offset of 3200 ms. The event is raised
        /// before the offset is stored.
        /// </summary>
        public void SetXRange()
        {
            double from = ExplorerRangeZoomDisplayViewModel.LeftAnnotationPos;
            double to = from + timeResolutionInterval.ActualValueInSecondsD; ;
            AnalogDisplayViewModel.SetTimeRange(from, to);
            ExplorerOverviewDisplayViewModel.SetXAxisRange(from, to);
            ExplorerZoomDisplayViewModel.SetXAxisRange(from, to);
            OnNewXAxisPosition(new AxisPositionEventArgs((long)(from * 1000), (long)(to * 1000)));
            TimeOffsetInMilliSec = (long)(from * 1000);
        }

        /// <summary>
        /// Takes the start in microseconds. For example, 1500000 gives 1.5 s, an offset of 1500 ms,
        /// and an end of 1.5 s plus one interval. The event can be suppressed with withEvent, and
        /// the offset is stored before it is raised.
        /// </summary>
        public void SetXRange(double fromInMicroSec, bool withEvent)
        {
            double from = fromInMicroSec / 1000000.0;
            double to = from + timeResolutionInterval.ActualValueInSecondsD; ;
            AnalogDisplayViewModel.SetTimeRange(from, to);
            ExplorerOverviewDisplayViewModel.SetXAxisRange(from, to);
            ExplorerZoomDisplayViewModel.SetXAxisRange(from, to);
            TimeOffsetInMilliSec = (long)(from * 1000);
            if (withEvent)
            {
                OnNewXAxisPosition(new AxisPositionEventArgs((long)(from * 1000), (long)(to * 1000)));
            }
        }

        /// <summary>
        /// Sets the scrollable span of all range displays and stores its bounds, which
        /// CanNavigateForward, CanNavigateBackward and NavigateBackward use as limits.
        /// </summary>
        public void SetRangeDisplaysXAxis(double from, double to)
        {
            xAxisRangeFromInSec = from;
            ExplorerRangeZoomDisplayViewModel.SetXAxisTotalRange(from, to);
            ExplorerSecondRangeZoomDisplayViewModel.SetXAxisTotalRange(from, to);
            ExplorerRangeOverviewDisplayViewModel.SetXAxisRange(from, to);
            xAxisRangeToInSec = to;
            OnChanged("CanNavigateBackward");
            OnChanged("CanNavigateForward");
        }

        /// <summary>
        /// Resets the raw extremes to null, so VoltageAxisMin and VoltageAxisMax are null until the
        /// next batch; it also clears the completion flag and all range displays.
        /// </summary>
        public void ClearRangeData()
        {
            RangeDataCompleted = false;
            rawDataMinValue = null;
            rawDataMaxValue = null;
            ExplorerRangeOverviewDisplayViewModel.ClearData();
            ExplorerRangeZoomDisplayViewModel.ClearData();
            ExplorerSecondRangeZoomDisplayViewModel.ClearData();
        }

        #endregion

        #region Private helpers

        private long timeOffsetInMilliSec;
        private double xAxisRangeFromInSec;
        private double xAxisRangeToInSec;
        private decimal electrodeAdcStepFactor;
        private decimal electrodeSampleRate;
        private ExplorerTimeRangeInterval timeResolutionInterval;
        private bool showAuxiliaryData;
        private VoltageResolutionInterval explorerRangeVoltageResolutionInterval;
        private bool rangeDataCompleted;

        /// <summary>
        /// Keeps the current offset. It restores the overview and zoom to one full interval and to
        /// plus and minus the selected voltage resolution, then lets the base class react through
        /// ZoomVoltageChanged.
        /// </summary>
        private void ResetCommand(object param)
        {
            double minTime = TimeOffsetInSec;
            double maxTime = timeResolutionInterval.ActualValueInSecondsD + minTime;
            ExplorerOverviewDisplayViewModel.SetXAxisRange(minTime, maxTime);
            ExplorerZoomDisplayViewModel.SetXAxisRange(minTime, maxTime);
            SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
            ZoomVoltageChanged();
        }

        private bool CanReset(object param)
        {
            return true;
        }

        /// <summary>
        /// Fits the range overview and the second range zoom to the scaled raw extremes. Before any
        /// range data arrives, both limits are null.
        /// </summary>
        private void CmdRangeDisplayZoomToFitCommand(object param)
        {
            ExplorerRangeOverviewDisplayViewModel.SetVoltageRange(VoltageAxisMin, VoltageAxisMax);
            ExplorerSecondRangeZoomDisplayViewModel.SetMinMax(VoltageAxisMin, VoltageAxisMax);
            OnChanged("RangeVoltageSpinnerBackgroundBrush");
        }

        private bool CanRangeDisplayZoomToFit(object param)
        {
            return true;
        }

        /// <summary>
        /// Copies the zoom display's voltage range and time range onto the overview, which usually
        /// turns the overview spinner yellow.
        /// </summary>
        private void CmdApplyToOverviewCommand(object param)
        {
            ExplorerOverviewDisplayViewModel.SetVoltageRange(ExplorerZoomDisplayViewModel.VoltageRange.Min, ExplorerZoomDisplayViewModel.VoltageRange.Max);
            ExplorerOverviewDisplayViewModel.SetXAxisRange(ExplorerZoomDisplayViewModel.XAxisRange.Min, ExplorerZoomDisplayViewModel.XAxisRange.Max);
            OnChanged("VoltageSpinnerBackgroundBrush");
        }

        private bool CanApplyToOverview(object param)
        {
            return true;
        }

        private void CmdApplyToRangeOverviewCommand(object param)
        {
            // Only the voltage range is copied here, not the time range.
            ExplorerRangeOverviewDisplayViewModel.SetVoltageRange((double)ExplorerSecondRangeZoomDisplayViewModel.VoltageRange.Min, (double)ExplorerSecondRangeZoomDisplayViewModel.VoltageRange.Max);
            OnChanged("RangeVoltageSpinnerBackgroundBrush");
        }

        private bool CanApplyToRangeOverview(object param)
        {
            return true;
        }

        /// <summary>
        /// Export needs data in the zoom display and is disabled while an analysis is running.
        /// </summary>
        private bool CanExportZoomDisplayData(object param)
        {
            return !IsAnalysisRunning && ExplorerZoomDisplayViewModel.ElectrodeRawData.HasValues;
        }

        /// <summary>
        /// Any exception during the dialog or the write is reported in a message box instead of
        /// being rethrown.
        /// </summary>
        private void CmdExportZoomDisplayDataCommand(object param)
        {
            try
            {
                ExportZoomDisplayData();
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Data Export failed: " + e.Message);
            }
        }

        private void ExportZoomDisplayData()
        {
            // Falls back to the base class default directory until a first successful export
            // stores the chosen folder.
            if (string.IsNullOrEmpty(exportDataDirectory))
            {
                exportDataDirectory = DefaultExportDataDirectory;
            }

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.DefaultExt = ".txt";
            dialog.Filter = "Raw Data ASCII Export (*.txt)|*.txt|All files (*.*)|*.*";
            dialog.InitialDirectory = exportDataDirectory;
            dialog.OverwritePrompt = true;
            bool? result = dialog.ShowDialog();

            if (result == true)
            {
                // The folder of the chosen file becomes the start folder of the next export
                // dialog.
                exportDataDirectory = System.IO.Path.GetDirectoryName(dialog.FileName);
                DisplayDataAsciiExport.WriteTraceAsciiData(dialog.FileName, ExplorerZoomDisplayViewModel);
            }
        }

        private bool CanNavigateForwardCommand(object param)
        {
            return CanNavigateForward; 
        }

        private void NavigateForwardCommand(object param)
        {
            NavigateForward();
        }

        private bool CanNavigateBackwardCommand(object param)
        {
            return CanNavigateBackward;
        }

        private void NavigateBackwardCommand(object param)
        {
            NavigateBackward();
        }

        /// <summary>
        /// Under the shared lock, it deselects the previously focused channel in both overviews and
        /// focuses d. Both range zooms are hidden when the new channel has no raw data yet.
        /// </summary>
        private void OnChannelSelected(DisplayIdent d)
        {
            lock (testLock)
            {
                if (ExplorerZoomDisplayViewModel.DisplayIdent != null)
                {
                    ExplorerTraceDisplayViewModel previousTraceViewModel =
                        ExplorerOverviewDisplayViewModel.GetTraceViewModelForDisplay(ExplorerZoomDisplayViewModel.DisplayIdent.HardwareID);
                    ExplorerRangeTraceDisplayViewModel previousRangeTraceViewModel =
                        ExplorerRangeOverviewDisplayViewModel.GetTraceViewModelForDisplay(ExplorerZoomDisplayViewModel.DisplayIdent.HardwareID);
                    // Only the main overview lookup is checked; the range overview trace for the
                    // same ID is deselected along with it.
                    if (previousTraceViewModel != null)
                    {
                        previousTraceViewModel.Selected = false;
                        previousRangeTraceViewModel.Selected = false;
                    }
                }

                ExplorerTraceDisplayViewModel viewModel = AddZoomDisplayData(d);
                if (viewModel.ElectrodeRawData.XValues.Count == 0)
                {
                    ExplorerRangeZoomDisplayViewModel.IsVisible = false;
                    ExplorerSecondRangeZoomDisplayViewModel.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Applies a symmetric or fitted voltage range to the range overview and the second range
        /// zoom, and then refreshes the range spinner colour.
        /// </summary>
        private void SetRangeVoltageRange(double min, double max)
        {
            ExplorerRangeOverviewDisplayViewModel.SetVoltageRange(min, max);
            ExplorerSecondRangeZoomDisplayViewModel.SetMinMax(min, max);
            OnChanged("RangeVoltageSpinnerBackgroundBrush");
        }

        /// <summary>
        /// Steps to the next range voltage interval when there is one and applies plus and minus
        /// its value, so at the last interval nothing changes. Decrease works the same way toward
        /// the predecessor.
        /// </summary>
        public void IncreaseRangeVoltageResolution()
        {
            if (explorerRangeVoltageResolutionInterval.HasSuccessor)
            {
                ++explorerRangeVoltageResolutionInterval;
                SetRangeVoltageRange(-explorerRangeVoltageResolutionInterval.ActualValueInMicroVolt,
                    explorerRangeVoltageResolutionInterval.ActualValueInMicroVolt);
                OnChanged("ExplorerRangeVoltageResolution");
            }
        }

        public void DecreaseRangeVoltageResolution()
        {
            if (explorerRangeVoltageResolutionInterval.HasPredecessor)
            {
                --explorerRangeVoltageResolutionInterval;
                SetRangeVoltageRange(-explorerRangeVoltageResolutionInterval.ActualValueInMicroVolt,
                    explorerRangeVoltageResolutionInterval.ActualValueInMicroVolt);
                OnChanged("ExplorerRangeVoltageResolution");
            }
        }

        private double AdcStepFactor => (double)electrodeAdcStepFactor;

        /// <summary>
        /// Scales the raw minimum to display units and stays null while no range data has arrived.
        /// For example, a raw value of -2000 with a step factor of 0.5 gives -1000.
        /// </summary>
        private double? VoltageAxisMin => rawDataMinValue * AdcStepFactor;

        private double? VoltageAxisMax => rawDataMaxValue * AdcStepFactor;

        #endregion

    }
}
