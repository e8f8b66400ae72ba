/*
 * Coordinates an overview of many per-electrode sweep traces with a zoom view of one selected
 * trace. Incoming sweep segments pass through AddSegmentData to the overview and, for the selected
 * hardware channel only, to the zoom view. Clicking a trace raises the overview's selection event,
 * which copies that trace into the zoom view. SetDisplaySettings supplies the trigger window and
 * both voltage intervals, and SetLayout supplies the electrode layout and ROIs. testLock
 * serializes data arrival, clearing, selection and layout changes, since each of them reads or
 * rewrites the zoom view's DisplayIdent.
 */
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using AlvaLio.WpfHelper.ChartCustomization;
using GalteLio;
using GalteLio.Parameter;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WpfTools.MVVM;

namespace AlvaLio.SweepAnalyzerDisplay
{
    public class SweepAnalyzerDisplayViewModel : ViewModelBase
    {
        private bool enableTracking;
        public Brush SpinnerBackgroundBrush
        {
            get
            {
                // A new brush is built on every read. It is yellow when the overview voltage range
                // is no longer the symmetric window of plus and minus the overview resolution:
                // with a resolution of 100 µV, a range of −100..100 gives white, while −50..80
                // (say after ApplyToOverview) gives yellow. With no display items it is always
                // white.
                if(SweepAnalyzerOverviewDisplayViewModel.SweepAnalyzerDisplayItems.Any())
                {
                    if (SweepAnalyzerOverviewDisplayViewModel.GetVoltageRange().Min == -overviewVoltageResolution.ActualValueInMicroVolt &&
                        SweepAnalyzerOverviewDisplayViewModel.GetVoltageRange().Max == overviewVoltageResolution.ActualValueInMicroVolt)
                    {
                        return new SolidColorBrush(Colors.White);
                    }
                    return new SolidColorBrush(Colors.Yellow);
                }
                return new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Raises the change notification on every set, even when the value is unchanged.
        /// </summary>
        public bool EnableTracking
        {
            get
            {
                return enableTracking;
            }

            set
            {
                enableTracking = value;
                OnChanged(nameof(EnableTracking));
            }
        }

        private SweepAnalyzerDisplaySettings displaySettings;
        private decimal electrodeAdcStepFactor;
        private decimal electrodeSampleRate;
        /// <summary>
        /// Holds the negated pre value from SetDisplaySettings, so it can serve directly as the
        /// x-axis minimum and as the pre-trigger offset for both views.
        /// </summary>
        private double postTrigger;
        private double preTrigger;
        private readonly object testLock = new object();
        private VoltageAxisLabelFormatter voltageAxisLabelFormatter;
        /// <summary>
        /// Current zoom interval; its ActualValueInMicroVolt is the half-height of the symmetric
        /// zoom voltage axis.
        /// </summary>
        private VoltageResolutionInterval zoomVoltageResolution;
        private VoltageResolutionInterval overviewVoltageResolution;
        private bool showCrossHair;
        /// <summary>
        /// When true, AddSegmentData stops feeding the overview; zoomOffline does the same for the
        /// zoom view and is cleared on each channel selection.
        /// </summary>
        private bool overviewOffline;
        private bool zoomOffline;
        public ICommand CmdApplyRoiToAll { get; set; }

        public SweepAnalyzerOverviewDisplayViewModel SweepAnalyzerOverviewDisplayViewModel { get; set; }
        public SweepAnalyzerZoomDisplayViewModel SweepAnalyzerZoomDisplayViewModel { get; set; }
        public ElectrodeGains GainValues { get; set; }

        public decimal ElectrodeAdcStepFactor
        {
            private get
            {
                return this.electrodeAdcStepFactor;
            }

            set
            {
                // Notifies only on an actual change, unlike the plain boolean properties below.
                if (this.electrodeAdcStepFactor != value)
                {
                    electrodeAdcStepFactor = value;
                    this.OnChanged(nameof(ElectrodeAdcStepFactor));
                }
            }
        }

        /// <summary>
        /// Passed as a double to both views with every batch in AddSegmentData.
        /// </summary>
        public decimal ElectrodeSampleRate
        {
            private get
            {
                return this.electrodeSampleRate;
            }

            set
            {
                if (this.electrodeSampleRate != value)
                {
                    electrodeSampleRate = value;
                    this.OnChanged(nameof(ElectrodeSampleRate));
                }
            }
        }


        public SweepAnalyzerDisplayViewModel()
        {
            displaySettings = new SweepAnalyzerDisplaySettings();
            // Must run before the fields copy the intervals: a freshly constructed settings object
            // has null intervals, which would reach the formatter and the range calculations.
            displaySettings.SetDefaultValuesIfNull();
            zoomVoltageResolution = displaySettings.ZoomVoltageResolutionInterval;
            voltageAxisLabelFormatter = new VoltageAxisLabelFormatter(zoomVoltageResolution);
            overviewVoltageResolution = displaySettings.OverviewVoltageResolutionInterval;
            Init();
        }

        public SweepAnalyzerDisplayViewModel(SweepAnalyzerDisplaySettings displaySettings)
        {
            this.displaySettings = displaySettings;
            // Fills missing intervals on the caller's settings object itself, not on a copy.
            this.displaySettings.SetDefaultValuesIfNull();
            zoomVoltageResolution = displaySettings.ZoomVoltageResolutionInterval;
            voltageAxisLabelFormatter = new VoltageAxisLabelFormatter(zoomVoltageResolution);
            overviewVoltageResolution = displaySettings.OverviewVoltageResolutionInterval;
            // Only this constructor creates these three commands; the parameterless one leaves
            // them unset.
            CmdResetOverview = new ActionCommand(ResetOverview, CanResetOverview);
            CmdResetZoom = new ActionCommand(ResetZoom, CanResetZoom);
            CmdApplyToOverview = new ActionCommand(ApplyToOverview, CanApplyToOverview);
            Init();
        }

        private bool CanResetOverview(object obj)
        {
            return true;
        }

        private void ResetOverview(object obj)
        {
            // Restores the full trigger window and the symmetric plus-or-minus resolution range,
            // which turns the spinner background white again.
            SweepAnalyzerOverviewDisplayViewModel.SetXAxisRange(preTrigger, postTrigger);
            SetOverviewVoltageRange(-overviewVoltageResolution.ActualValueInMicroVolt,
                overviewVoltageResolution.ActualValueInMicroVolt);
        }

        private bool CanResetZoom(object obj)
        {
            return true;
        }

        private void ResetZoom(object obj)
        {
            // The zoom x range is set through Min and Max directly, while its voltage range goes
            // through SetMinMax.
            SweepAnalyzerZoomDisplayViewModel.XAxisRange.Min = preTrigger;
            SweepAnalyzerZoomDisplayViewModel.XAxisRange.Max = postTrigger;
            SweepAnalyzerZoomDisplayViewModel.VoltageRange.SetMinMax(-zoomVoltageResolution.ActualValueInMicroVolt,
                zoomVoltageResolution.ActualValueInMicroVolt);
        }

        private bool CanApplyToOverview(object obj)
        {
            return true;
        }

        private void ApplyToOverview(object obj)
        {
            // Copies the zoom view's current x and voltage ranges onto the overview; the spinner
            // brush then turns yellow unless the zoom range happens to equal plus or minus the
            // overview resolution.
            SweepAnalyzerOverviewDisplayViewModel.SetXAxisRange(SweepAnalyzerZoomDisplayViewModel.XAxisRange.Min, SweepAnalyzerZoomDisplayViewModel.XAxisRange.Max);
            SetOverviewVoltageRange(SweepAnalyzerZoomDisplayViewModel.VoltageRange.Min, SweepAnalyzerZoomDisplayViewModel.VoltageRange.Max);
            OnChanged(nameof(SpinnerBackgroundBrush));
        }

        /// <summary>
        /// Shared tail of both constructors; the overview view model must exist before the
        /// selection handler can be attached to it.
        /// </summary>
        private void Init()
        {
            CmdApplyRoiToAll = new ActionCommand(ApplyRoiToAll, CanApplyRoiToAll);
            SweepAnalyzerOverviewDisplayViewModel = new SweepAnalyzerOverviewDisplayViewModel();
            SweepAnalyzerZoomDisplayViewModel = new SweepAnalyzerZoomDisplayViewModel();
            SweepAnalyzerOverviewDisplayViewModel.EvtChannelDisplaySelected += SweepAnalyzerOverviewDisplayViewModel_EvtChannelDisplaySelected;
        }

        private void SweepAnalyzerOverviewDisplayViewModel_EvtChannelDisplaySelected(DisplayIdent displayIdent)
        {
            lock (testLock)
            {
                // Clears the Selected flag on the trace currently shown in the zoom view, so the
                // old trace no longer appears selected once the new one is marked.
                if (SweepAnalyzerZoomDisplayViewModel.DisplayIdent != null)
                {
                    SweepAnalyzerTraceDisplayViewModel oldSelectedView = SweepAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(SweepAnalyzerZoomDisplayViewModel.DisplayIdent);
                    if (oldSelectedView != null)
                        oldSelectedView.Selected = false;
                }
                SweepAnalyzerTraceDisplayViewModel traceViewModel = SweepAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
                traceViewModel.Selected = true;
                // The zoom view takes the trace's data first, then its identity, name and ROIs, so
                // later segments are matched against the new HardwareID.
                SweepAnalyzerZoomDisplayViewModel.Copy(traceViewModel);
                SweepAnalyzerZoomDisplayViewModel.DisplayIdent = traceViewModel.DisplayIdent;
                SweepAnalyzerZoomDisplayViewModel.DisplayName = traceViewModel.DisplayName;
                SweepAnalyzerZoomDisplayViewModel.Rois = traceViewModel.Rois;
            }
            // Set after the lock is released; it lets AddSegmentData feed the newly selected
            // channel into the zoom view again.
            ZoomOffline = false;
        }

        private void SetOverviewVoltageRange(double min, double max)
        {
            SweepAnalyzerOverviewDisplayViewModel.SetVoltageRange(min, max);
            // Raised on every range change because the spinner brush compares this range with the
            // overview resolution.
            OnChanged(nameof(SpinnerBackgroundBrush));
        }

        public void ClearAllData()
        {
            lock (testLock)
            {
                SweepAnalyzerOverviewDisplayViewModel.ClearAllData();
                SweepAnalyzerZoomDisplayViewModel.ClearAllData();
            }
        }

        public void AddSegmentData(Dictionary<int, List<DataSegment<int>>> sweeps)
        {
            lock (testLock)
            {
                if (!overviewOffline)
                {
                    // Each key maps to a list of segments; the overview receives the whole
                    // dictionary together with the gains and the sample rate.
                    SweepAnalyzerOverviewDisplayViewModel.AddSweeps(sweeps, GainValues, (double)ElectrodeSampleRate);
                }
                if (SweepAnalyzerZoomDisplayViewModel.DisplayIdent != null && !ZoomOffline)
                {
                    foreach (KeyValuePair<int, List<DataSegment<int>>> kvp in sweeps)
                    {
                        // The zoom view uses only the newest segment of each list. For example,
                        // with sweeps {3: [s1, s2]} and a zoom HardwareID of 17, only
                        // s2.Segments[17] reaches the zoom view.
                        DataSegment<int> dataSegment = kvp.Value.Last();
                        foreach (KeyValuePair<int, int[]> channelSegment in dataSegment.Segments)
                        {
                            // Channel segments are matched by hardware ID, and the same key
                            // selects the calibration entry passed along with the offset
                            // correction.
                            if (SweepAnalyzerZoomDisplayViewModel.DisplayIdent.HardwareID == channelSegment.Key)
                            {
                                SweepAnalyzerZoomDisplayViewModel.AddSegmentData(preTrigger, dataSegment.TimeStamp,
                                    channelSegment.Value, GainValues.CalibrationData[channelSegment.Key],
                                    GainValues.Ge2100OffsetCorrection, (double)ElectrodeSampleRate);
                            }
                        }
                    }
                }
            }
        }

        public void SetDisplaySettings(long pre, long post, SweepAnalyzerDisplaySettings sweepAnalyzerDisplaySettings)
        {
            // Pre is negated so that the x axis spans before and after the trigger: pre 500 with
            // post 1000 gives the range −500..1000.
            preTrigger = -pre;
            postTrigger = post;
            displaySettings = sweepAnalyzerDisplaySettings;
            overviewVoltageResolution = displaySettings.OverviewVoltageResolutionInterval;
            // Applied right after the interval is replaced, so the overview axis and the spinner
            // brush both follow the new settings.
            SetOverviewVoltageRange(-overviewVoltageResolution.ActualValueInMicroVolt,
                overviewVoltageResolution.ActualValueInMicroVolt);
            zoomVoltageResolution = displaySettings.ZoomVoltageResolutionInterval;
            // Rebuilt before the VoltageAxisLabelFormatter notification, so bindings pick up the
            // instance built on the new zoom interval.
            voltageAxisLabelFormatter = new VoltageAxisLabelFormatter(zoomVoltageResolution);
            OnChanged(nameof(OverviewVoltageResolution));
            OnChanged(nameof(ZoomVoltageResolution));
            OnChanged(nameof(ZoomVoltageAxisDescription));
            OnChanged(nameof(VoltageAxisLabelFormatter));
            SweepAnalyzerZoomDisplayViewModel.SetVoltageRange(-zoomVoltageResolution.ActualValueInMicroVolt, zoomVoltageResolution.ActualValueInMicroVolt);
            // Each view receives the pre-trigger offset before its x range is set to the trigger
            // window.
            SweepAnalyzerOverviewDisplayViewModel.SetPreTrigger(preTrigger);
            SweepAnalyzerOverviewDisplayViewModel.SetXAxisRange(preTrigger, postTrigger);
            SweepAnalyzerZoomDisplayViewModel.SetPreTrigger(preTrigger);
            SweepAnalyzerZoomDisplayViewModel.XAxisRange.Min = preTrigger;
            SweepAnalyzerZoomDisplayViewModel.XAxisRange.Max = postTrigger;
        }

        private void ApplyRoiToAll(object obj)
        {
            // Acts only while a trace is shown in the zoom view, and passes that view's ROIs to
            // the overview's ApplyRoiToAll.
            if (SweepAnalyzerZoomDisplayViewModel.DisplayIdent != null)
            {
                SweepAnalyzerOverviewDisplayViewModel.ApplyRoiToAll(SweepAnalyzerZoomDisplayViewModel.Rois);
            }
        }

        private bool CanApplyRoiToAll(object obj)
        {
            return true;
        }

        public void SetLayout(DisplayElectrodeArrayLayout displayLayout, Dictionary<int, List<Roi>> roiMap)
        {
            lock (testLock)
            {
                SweepAnalyzerOverviewDisplayViewModel.SetLayout(displayLayout);
                SweepAnalyzerOverviewDisplayViewModel.SetRois(roiMap);
                if (SweepAnalyzerZoomDisplayViewModel.DisplayIdent != null)
                {
                    // Looks up the previous zoom trace by row and column rather than by
                    // DisplayIdent, because the new layout may hold new identity objects for the
                    // same position.
                    SweepAnalyzerTraceDisplayViewModel traceViewModel = SweepAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(SweepAnalyzerZoomDisplayViewModel.DisplayIdent.DisplayRow, SweepAnalyzerZoomDisplayViewModel.DisplayIdent.DisplayColumn);
                    if (traceViewModel != null)
                    {
                        traceViewModel.Selected = true;
                        SweepAnalyzerZoomDisplayViewModel.Copy(traceViewModel);
                        SweepAnalyzerZoomDisplayViewModel.DisplayIdent = traceViewModel.DisplayIdent;
                        SweepAnalyzerZoomDisplayViewModel.DisplayName = traceViewModel.DisplayName;
                        SweepAnalyzerZoomDisplayViewModel.Rois = traceViewModel.Rois;
                        SweepAnalyzerZoomDisplayViewModel.Visibility = traceViewModel.Visibility;
                        // Returning here skips the clearing below, so the zoom view keeps the
                        // reselected trace.
                        return;
                    }
                }
                // Reached when nothing was selected or the old position is missing from the new
                // layout: the zoom view is emptied, loses its identity, gets default ROIs and is
                // collapsed.
                SweepAnalyzerZoomDisplayViewModel.RenderableSeriesViewModels.Clear();
                SweepAnalyzerZoomDisplayViewModel.DisplayIdent = null;
                SweepAnalyzerZoomDisplayViewModel.DisplayName = string.Empty;
                SweepAnalyzerZoomDisplayViewModel.SetDefaultRoi();
                SweepAnalyzerZoomDisplayViewModel.Visibility = Visibility.Collapsed;
            }
        }

        public ILabelProvider VoltageAxisLabelFormatter => voltageAxisLabelFormatter;

        public string ZoomVoltageAxisDescription => "Voltage (" + zoomVoltageResolution.ActualUnit + ")";

        public string ZoomVoltageResolution => zoomVoltageResolution.ActualDescription;

        public void IncreaseZoomVoltageResolution()
        {
            // At the last interval, spinning up does nothing. Otherwise the field is reassigned
            // through the interval's ++ operator and the zoom axis becomes plus or minus the new
            // ActualValueInMicroVolt.
            if (zoomVoltageResolution.HasSuccessor)
            {
                zoomVoltageResolution++;
                OnChanged(nameof(ZoomVoltageResolution));
                OnChanged(nameof(ZoomVoltageAxisDescription));
                SweepAnalyzerZoomDisplayViewModel.SetVoltageRange(-zoomVoltageResolution.ActualValueInMicroVolt, zoomVoltageResolution.ActualValueInMicroVolt);
            }
        }

        public void DecreaseZoomVoltageResolution()
        {
            // At the first interval, spinning down does nothing, mirroring
            // IncreaseZoomVoltageResolution.
            if (zoomVoltageResolution.HasPredecessor)
            {
                zoomVoltageResolution--;
                OnChanged(nameof(ZoomVoltageResolution));
                OnChanged(nameof(ZoomVoltageAxisDescription));
                SweepAnalyzerZoomDisplayViewModel.SetVoltageRange(-zoomVoltageResolution.ActualValueInMicroVolt, zoomVoltageResolution.ActualValueInMicroVolt);
            }
        }

        public string OverviewVoltageResolution => overviewVoltageResolution.ActualDescription;

        public ICommand CmdResetOverview { get; set; }

        public ICommand CmdResetZoom { get; set; }

        public ICommand CmdApplyToOverview { get; set; }

        public bool ShowCrossHair
        {
            get
            {
                return showCrossHair;
            }
            set
            {
                showCrossHair = value;
                OnChanged(nameof(ShowCrossHair));
            }
        }

        public bool OverviewOffline
        {
            get
            {
                return overviewOffline;
            }
            set
            {
                // Notifies even when the value is unchanged; AddSegmentData reads the backing
                // field under the lock.
                overviewOffline = value;
                OnChanged(nameof(OverviewOffline));
            }
        }

        public bool ZoomOffline
        {
            get
            {
                return zoomOffline;
            }
            set
            {
                zoomOffline = value;
                OnChanged(nameof(ZoomOffline));
            }
        }

        public void IncreaseOverviewVoltageResolution()
        {
            if (overviewVoltageResolution.HasSuccessor)
            {
                overviewVoltageResolution++;
                OnChanged(nameof(OverviewVoltageResolution));
                // Goes through SetOverviewVoltageRange so that the spinner brush is refreshed
                // together with the axis.
                SetOverviewVoltageRange(-overviewVoltageResolution.ActualValueInMicroVolt, overviewVoltageResolution.ActualValueInMicroVolt);
            }
        }

        public void DecreaseOverviewVoltageResolution()
        {
            if (overviewVoltageResolution.HasPredecessor)
            {
                overviewVoltageResolution--;
                OnChanged(nameof(OverviewVoltageResolution));
                SetOverviewVoltageRange(-overviewVoltageResolution.ActualValueInMicroVolt, overviewVoltageResolution.ActualValueInMicroVolt);
            }
        }
    }
}
