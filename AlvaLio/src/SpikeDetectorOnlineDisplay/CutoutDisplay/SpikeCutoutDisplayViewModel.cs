/*
 * Coordinates a spike cutout view made of an overview grid of per-channel trace charts and one
 * enlarged zoom chart for the selected channel. Incoming cutouts go to the overview first through
 * AddCutoutData. If a channel is selected, they are then mirrored into the zoom chart. Clicking a
 * channel raises EvtChannelDisplaySelected, which rebuilds the zoom chart from that channel's
 * traces. Overlay count, voltage range and x range are pushed to both children so they stay in
 * step. SpinnerBackgroundBrush turns yellow once the overview's voltage range no longer equals the
 * symmetric configured resolution.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using AlvaLio.SpikeDetectorOnlineDisplay;
using AlvaLio.WpfHelper.ChartCustomization;
using GalteLio;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio.SpikeDetectorOnlineDisplay.CutoutDisplay
{
    public class SpikeCutoutDisplayViewModel : AnalyzerOverviewZoomDisplayViewModel
    {
        /// <summary>
        /// Choices offered for how many cutouts are overlaid per chart; the trace view model's
        /// default of 100 is the largest of them.
        /// </summary>
        public static readonly List<int> AllowedOverlayNumberList = new List<int>
        {
            10, 25, 50, 75, 100
        };
        private decimal electrodeAdcStepFactor;

        /// <summary>
        /// Converted to double and passed to the overview with each batch in AddCutoutData.
        /// </summary>
        private decimal electrodeSampleRate;
        private TimeAxisLabelFormatter cutoutZoomTimeAxisLabelFormatter;

        public SpikeCutoutOverviewDisplayViewModel SpikeCutoutOverviewDisplayViewModel { get; set; }
        public SpikeCutoutTraceDisplayViewModel SpikeCutoutZoomDisplayViewModel { get; set; }
        public SpikeCutoutDisplaySettings DisplaySettings { get; private set; }
        public ElectrodeGains GainValues { get; set; }

        #region Properties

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

        public decimal ElectrodeSampleRate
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

        /// <summary>
        /// Same list instance as AllowedOverlayNumberList, exposed as an instance property.
        /// </summary>
        public List<int> OverlayNumberList => AllowedOverlayNumberList;

        /// <summary>
        /// Stored in DisplaySettings and forwarded to both child charts, so overview and zoom cap
        /// their overlaid traces at the same count; lowering it trims traces already shown, raising
        /// it does not restore dropped ones.
        /// </summary>
        public int OverlayNumber
        {
            get => DisplaySettings.OverlayNumber;
            set
            {
                if (DisplaySettings.OverlayNumber != value)
                {
                    DisplaySettings.OverlayNumber = value;
                    SpikeCutoutOverviewDisplayViewModel.OverlayNumber = value;
                    SpikeCutoutZoomDisplayViewModel.OverlayNumber = value;
                    OnChanged(nameof(OverlayNumber));
                }
            }
        }
        
        public SciChart.Charting.Visuals.Axes.LabelProviders.ILabelProvider CutoutTimeAxisLabelFormatter => cutoutZoomTimeAxisLabelFormatter;
        public System.Windows.Input.ICommand CmdApplyToOverview { get; set; }

        /// <summary>
        /// White when the overview has a valid chart and its voltage range is exactly
        /// ±voltageResolution (for a resolution of 100, a range of −100..100), yellow otherwise,
        /// including when no valid chart exists or after ExecuteApplyToOverview set it to, say,
        /// −50..50. A new brush is created on each read, and SetVoltageRange and
        /// ExecuteApplyToOverview raise the notification that causes a re-read.
        /// </summary>
        public System.Windows.Media.Brush SpinnerBackgroundBrush
        {
            get
            {
                if (SpikeCutoutOverviewDisplayViewModel.HasAnyValidViewModel() &&
                    SpikeCutoutOverviewDisplayViewModel.GetVoltageRange().Max == voltageResolution.ActualValueInMicroVolt &&
                    SpikeCutoutOverviewDisplayViewModel.GetVoltageRange().Min == -voltageResolution.ActualValueInMicroVolt)
                {
                    //NOT HIGHLIGHTED
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                }
                else
                {
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);
                }
            }
        }
        #endregion Properties

        /// <summary>
        /// Uses default settings; unlike the other constructor, it does not pass them to the base
        /// class.
        /// </summary>
        public SpikeCutoutDisplayViewModel()
        {
            InitSpikeCutoutDisplayViewModel(new SpikeCutoutDisplaySettings());
        }

        public SpikeCutoutDisplayViewModel(SpikeCutoutDisplaySettings displaySettings) : base(displaySettings)
        {
            InitSpikeCutoutDisplayViewModel(displaySettings);
        }

        /// <summary>
        /// Order matters: both child view models and DisplaySettings are assigned before
        /// SetSpikeDetectorDisplaySettings, because the OverlayNumber setter it reaches
        /// dereferences all three.
        /// </summary>
        private void InitSpikeCutoutDisplayViewModel(SpikeCutoutDisplaySettings spikeCutoutDisplaySettings)
        {
            SpikeCutoutOverviewDisplayViewModel = new SpikeCutoutOverviewDisplayViewModel();
            // The zoom chart starts at ±the resolution given in the incoming settings.
            SpikeCutoutTraceDisplayViewModel zoomDisplayViewModel = new SpikeCutoutTraceDisplayViewModel 
                {
                    VoltageRange = new DoubleRange(-spikeCutoutDisplaySettings.VoltageResolutionInterval.ActualValueInMicroVolt,
                    spikeCutoutDisplaySettings.VoltageResolutionInterval.ActualValueInMicroVolt)
                };

            SpikeCutoutZoomDisplayViewModel = zoomDisplayViewModel;

            // A fresh object rather than the caller's, so later OverlayNumber changes write into
            // this one only.
            DisplaySettings = new SpikeCutoutDisplaySettings{ VoltageResolutionInterval = voltageResolution };

            // Clicks on an overview channel reach ChangeZoomDisplayTo through this subscription.
            SpikeCutoutOverviewDisplayViewModel.EvtChannelDisplaySelected += SelectedDisplayChanged;
            SetSpikeDetectorDisplaySettings(spikeCutoutDisplaySettings);
            
            cutoutZoomTimeAxisLabelFormatter = new TimeAxisLabelFormatter
            {
                TimeFormat = TimeAxisLabelFormatter.TimeFormatType.MilliSeconds
            };

            GainValues = new ElectrodeGains();

            CmdApplyToOverview = new ActionCommand(ExecuteApplyToOverview, CanExecuteApplyTooOverview);
            
        }

        /// <summary>
        /// Defaults are filled into the passed settings before OverlayNumber and the voltage
        /// resolution are read from them, so the reads see those defaults.
        /// </summary>
        public void SetSpikeDetectorDisplaySettings(SpikeCutoutDisplaySettings settings)
        {
            settings.SetDefaultValuesIfNull();
            OverlayNumber = settings.OverlayNumber;

            SetVoltageResolutionTo(settings.VoltageResolutionInterval);
        }

        private void SelectedDisplayChanged(DisplayIdent newSelectedDisplayIdent)
        {
            ChangeZoomDisplayTo(newSelectedDisplayIdent);
        }

        /// <summary>
        /// Moves the selection highlight from the previously zoomed channel to the new one and
        /// replaces the zoom chart's contents with a copy of every trace the new channel's overview
        /// chart holds. The new ident must map to an overview trace view model, since the result is
        /// dereferenced without a null check.
        /// </summary>
        private void ChangeZoomDisplayTo(DisplayIdent newSelectedDisplayIdent)
        {
            if (SpikeCutoutZoomDisplayViewModel?.DisplayIdent != null)
            {
                SpikeCutoutTraceDisplayViewModel oldViewModel = SpikeCutoutOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeCutoutZoomDisplayViewModel.DisplayIdent);
                if (oldViewModel != null)
                {
                    oldViewModel.Selected = false;
                }
            }
            SpikeCutoutTraceDisplayViewModel newSelectedDisplay = SpikeCutoutOverviewDisplayViewModel.GetTraceViewModelForDisplay(newSelectedDisplayIdent);
            newSelectedDisplay.Selected = true;
            SpikeCutoutZoomDisplayViewModel.ClearAllData();
            // From a chart without a surface this is its cached batch, possibly null; from an
            // empty surface it is a pair of empty lists, hence both checks below.
            Tuple<List<double>, List<List<double>>> traces = newSelectedDisplay.GetAllTraces();
            if (traces != null && traces.Item1.Count > 0)
            {
                SpikeCutoutZoomDisplayViewModel.AddSegments(traces.Item1, traces.Item2);
            }
            // Fits the x axis after loading; XScaleToFit does nothing while the zoom chart is
            // Empty.
            SpikeCutoutZoomDisplayViewModel.XScaleToFit();
            
            // Recorded last; AddCutoutData uses this ident to decide which channel to mirror into
            // the zoom chart.
            SpikeCutoutZoomDisplayViewModel.DisplayIdent = newSelectedDisplay.DisplayIdent;
            SpikeCutoutZoomDisplayViewModel.DisplayName = newSelectedDisplay.DisplayName;
        }

        public void SetLayout(DisplayElectrodeArrayLayout meaLayout, int arrayIndex, int timeIntervalInMilliSec)
        {
            SpikeCutoutOverviewDisplayViewModel.SetLayout(meaLayout, arrayIndex, timeIntervalInMilliSec);
        }

        /// <summary>
        /// Applies the same range to overview and zoom, then notifies SpinnerBackgroundBrush
        /// because the overview range it compares against has changed.
        /// </summary>
        protected override void SetVoltageRange(int min, int max)
        {
            SpikeCutoutOverviewDisplayViewModel.SetVoltageRange(min, max);
            SpikeCutoutZoomDisplayViewModel.SetVoltageRange(min, max);
            OnChanged(nameof(SpinnerBackgroundBrush));
        }

        /// <summary>
        /// The overview receives each batch with the sample rate, calibration data and offset
        /// correction from GainValues. If a channel is shown in the zoom chart, the traces the
        /// overview returns for it are then appended there, where AddSegments trims them to
        /// OverlayNumber.
        /// </summary>
        public void AddCutoutData(Dictionary<int, List<DataSegment<int>>> spikeCutoutData)
        {
            SpikeCutoutOverviewDisplayViewModel.AddSegmentsPerChannelGainValues(spikeCutoutData, (double)ElectrodeSampleRate, GainValues.CalibrationData, GainValues.Ge2100OffsetCorrection);
            
            if(SpikeCutoutZoomDisplayViewModel.DisplayIdent != null)
            {
                Tuple<List<double>, List<List<double>>> traces = SpikeCutoutOverviewDisplayViewModel.GetTracesOfDisplay(SpikeCutoutZoomDisplayViewModel.DisplayIdent);
                
                if (traces != null)
                {
                    SpikeCutoutZoomDisplayViewModel.AddSegments(traces.Item1, traces.Item2);
                }
            }
        }

        public void ClearAllData()
        {
            SpikeCutoutZoomDisplayViewModel.ClearAllData();
            SpikeCutoutOverviewDisplayViewModel.ClearAllData();
        }

        /// <summary>
        /// Same x range for both charts; ResetZoomRange later refits only the zoom chart.
        /// </summary>
        public void SetXAxisRange (double from, double to)
        {
            SpikeCutoutOverviewDisplayViewModel.SetXAxisRange(from, to);
            SpikeCutoutZoomDisplayViewModel.SetXAxisRange(from, to);
        }

        /// <summary>
        /// Returns the zoom chart to a fitted x range and both charts to ±voltageResolution, which
        /// makes SpinnerBackgroundBrush white again when the overview has a valid chart.
        /// </summary>
        public void ResetZoomRange()
        {
            SpikeCutoutZoomDisplayViewModel.XScaleToFit();
            SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
            ZoomVoltageChanged();
        }

        /// <summary>
        /// Always enabled; ExecuteApplyToOverview itself does nothing when no channel is zoomed.
        /// </summary>
        private bool CanExecuteApplyTooOverview(object arg)
        {
            return true;
        }

        /// <summary>
        /// Copies the zoom chart's voltage range onto the whole overview, which turns
        /// SpinnerBackgroundBrush yellow unless that range equals ±voltageResolution.
        /// </summary>
        private void ExecuteApplyToOverview(object obj)
        {
            if (SpikeCutoutZoomDisplayViewModel.DisplayIdent != null)
            {
                SpikeCutoutOverviewDisplayViewModel.SetVoltageRange(SpikeCutoutZoomDisplayViewModel.VoltageRange.Min, SpikeCutoutZoomDisplayViewModel.VoltageRange.Max);
                OnChanged(nameof(SpinnerBackgroundBrush));
            }
        }
    }
}
