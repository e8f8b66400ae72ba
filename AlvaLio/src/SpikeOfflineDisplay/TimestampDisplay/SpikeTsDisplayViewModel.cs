/*
 * Couples an overview chart of all channels with a zoom chart of one selected channel. Each data
 * packet, spike list, threshold set and voltage range is sent to the overview in full, while the
 * zoom view receives only what belongs to the channel whose DisplayIdent it holds. Clicking a
 * channel in the overview raises EvtChannelDisplaySelected, and the handler moves the Selected
 * flag, copies that trace into the zoom view and only then sets the zoom view's ident. testLock is
 * shared by that handler, AddElectrodeData and AppendSpikeData, so zoom data is never fed while
 * the channel is being switched.
 */
using System.Collections.Generic;
using AlvaLio.Common;
using AlvaLio.SpikeDetectorOnlineDisplay;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Branelor.DataStream;
using AlvaLio.WpfHelper.ChartCustomization;
using GalteLio;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio.SpikeOfflineDisplay.TimestampDisplay
{
    public class SpikeTsDisplayViewModel : AnalyzerOverviewZoomDisplayViewModel, ISpikeDetectorDisplayViewModel
    {
        private decimal electrodeSampleRate;
        private decimal electrodeAdcStepFactor;

        /// <summary>
        /// Guards the zoom view's DisplayIdent and its data, so switching channels and appending
        /// data never interleave.
        /// </summary>
        private readonly object testLock = new object();

        /// <summary>
        /// Builds default settings and fills unset values before initialising; unlike the other
        /// constructor, it does not hand settings to the base constructor.
        /// </summary>
        public SpikeTsDisplayViewModel()
        {
            var displaySettings = new SpikeTsDisplaySettings();
            displaySettings.SetDefaultValuesIfNull();
            InitSpikeTsDisplayViewModel(displaySettings);
        }

        public SpikeTsDisplayViewModel(SpikeTsDisplaySettings displaySettings) : base(displaySettings)
        {
            InitSpikeTsDisplayViewModel(displaySettings);
        }

        public SpikeTsOverviewDisplayViewModel SpikeTsOverviewDisplayViewModel { get; set; }

        public SpikeTsZoomDisplayViewModel SpikeTsZoomDisplayViewModel { get; set; }

        /// <summary>
        /// Null when no zoom view exists or no channel has been selected yet.
        /// </summary>
        public int? FocusedChannel => SpikeTsZoomDisplayViewModel?.DisplayIdent?.HardwareID;

        public decimal ElectrodeAdcStepFactor
        {
            get => electrodeAdcStepFactor;
            set
            {
                // Change notification fires only when the value actually differs.
                if (electrodeAdcStepFactor != value)
                {
                    electrodeAdcStepFactor = value;
                    OnChanged("ElectrodeAdcStepFactor");
                }
            }
        }

        public ElectrodeGains GainValues { get; set; }

        public decimal ElectrodeSampleRate
        {
            get => electrodeSampleRate;
            set
            {
                if (electrodeSampleRate != value)
                {
                    electrodeSampleRate = value;
                    OnChanged("ElectrodeSampleRate");
                }
            }
        }

        public Brush SpinnerBackgroundBrush
        {
            get
            {
                // The loop body returns on its first pass, so this acts as a single check; with no
                // valid overview view model the spinner stays white.
                while (SpikeTsOverviewDisplayViewModel.HasAnyValidViewModel())
                {
                    // Yellow marks an overview range that differs from the symmetric ±resolution;
                    // e.g. resolution 100 with range −100..100 gives white, while −50..80 after
                    // applying the zoom range gives yellow.
                    if (SpikeTsOverviewDisplayViewModel.GetVoltageRange().Max == voltageResolution.ActualValueInMicroVolt && SpikeTsOverviewDisplayViewModel.GetVoltageRange().Min == -voltageResolution.ActualValueInMicroVolt)
                    {
                        return new SolidColorBrush(Colors.White);
                    }

                    return new SolidColorBrush(Colors.Yellow);
                }

                return new SolidColorBrush(Colors.White);
            }
        }

        public ICommand CmdApplyToOverview { get; set; }

        /// <summary>
        /// Does the same work as SetThresholds: both child views receive the same threshold state.
        /// </summary>
        public void ThresholdDetectionStatusChanged(bool thresholdDetectionActive, bool risingThreshold, bool fallingThreshold, Dictionary<int, decimal> risingThresholdValue, Dictionary<int, decimal> fallingThresholdValue)
        {
            SpikeTsOverviewDisplayViewModel.SetThresholds(thresholdDetectionActive, risingThreshold, fallingThreshold, risingThresholdValue, fallingThresholdValue);
            SpikeTsZoomDisplayViewModel.SetThresholds(thresholdDetectionActive, risingThreshold, fallingThreshold, risingThresholdValue, fallingThresholdValue);
        }

        public void CopySpikeThresholdsToOverview()
        {
        }

        /// <summary>
        /// Subscribes to channel selection before any click can arrive, and starts both charts at
        /// ±voltageResolution so they match the spinner.
        /// </summary>
        private void InitSpikeTsDisplayViewModel(SpikeTsDisplaySettings displaySettings)
        {
            SpikeTsOverviewDisplayViewModel = new SpikeTsOverviewDisplayViewModel();
            SpikeTsOverviewDisplayViewModel.EvtChannelDisplaySelected += SpikeTsOverviewDisplayViewModelOnEvtChannelDisplaySelected;

            SpikeTsZoomDisplayViewModel = new SpikeTsZoomDisplayViewModel();

            SpikeTsOverviewDisplayViewModel.SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
            SpikeTsZoomDisplayViewModel.SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);

            CmdApplyToOverview = new ActionCommand(ApplyZoomRangeToOverview, CanApplyZoomRangeToOverview);
        }

        /// <summary>
        /// The command is always enabled; ApplyZoomRangeToOverview itself ignores it when no
        /// channel is selected.
        /// </summary>
        private bool CanApplyZoomRangeToOverview(object obj)
        {
            return true;
        }

        private void ApplyZoomRangeToOverview(object obj)
        {
            // Without a selected channel the zoom range has no meaning, so the overview is left
            // unchanged.
            if (SpikeTsZoomDisplayViewModel.DisplayIdent != null)
            {
                SpikeTsOverviewDisplayViewModel.SetVoltageRange(SpikeTsZoomDisplayViewModel.VoltageRange.Min, SpikeTsZoomDisplayViewModel.VoltageRange.Max);
                // The overview range may now differ from ±resolution, so the spinner colour is
                // re-evaluated.
                OnChanged("SpinnerBackgroundBrush");
            }
        }

        private void SpikeTsOverviewDisplayViewModelOnEvtChannelDisplaySelected(DisplayIdent displayIdent)
        {
            // Reselecting the channel already shown in the zoom view does nothing.
            if (SpikeTsZoomDisplayViewModel.DisplayIdent != displayIdent)
            {
                lock (testLock)
                {
                    // Clears the highlight on the previously zoomed trace, if it still exists in
                    // the overview.
                    if (SpikeTsZoomDisplayViewModel.DisplayIdent != null)
                    {
                        var oldTsTraceData = SpikeTsOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeTsZoomDisplayViewModel.DisplayIdent);
                        if (oldTsTraceData != null)
                        {
                            oldTsTraceData.Selected = false;
                        }
                    }

                    var newTsTraceData = SpikeTsOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
                    newTsTraceData.Selected = true;

                    // Old points are removed first so the new channel's trace does not mix with
                    // the previous one.
                    SpikeTsZoomDisplayViewModel.ClearAllData();
                    CopyTraceDataToZoomView(newTsTraceData);

                    // The ident is set after the copy, inside the lock, so AddElectrodeData and
                    // AppendSpikeData wait for the switch and then feed the new channel.
                    SpikeTsZoomDisplayViewModel.DisplayIdent = newTsTraceData.DisplayIdent;
                    SpikeTsZoomDisplayViewModel.DisplayName = newTsTraceData.DisplayName;
                    SpikeTsZoomDisplayViewModel.HideRisingThreshold = newTsTraceData.HideRisingThreshold;
                    SpikeTsZoomDisplayViewModel.HideFallingThreshold = newTsTraceData.HideFallingThreshold;
                    SpikeTsZoomDisplayViewModel.RisingSpikeThreshold = newTsTraceData.RisingSpikeThreshold;
                    SpikeTsZoomDisplayViewModel.FallingSpikeThreshold = newTsTraceData.FallingSpikeThreshold;
                }
            }
        }

        /// <summary>
        /// Copies a trace's sample series, then its spike series, from the overview into the zoom
        /// view.
        /// </summary>
        private void CopyTraceDataToZoomView(SpikeTraceThresholdsViewModel tsTraceData)
        {
            var xValuesOfChannel = tsTraceData.ChartData.XValues;
            var yValuesOfChannel = tsTraceData.ChartData.YValues;
            SpikeTsZoomDisplayViewModel.AddChannelData(xValuesOfChannel, yValuesOfChannel);

            // With no spike events, only the sample series is copied.
            if (tsTraceData.SpikeEventData.Count == 0)
            {
                return;
            }

            var xValuesOfSpikes = tsTraceData.SpikeEventData.XValues;
            var yValuesOfSpikes = tsTraceData.SpikeEventData.YValues;
            SpikeTsZoomDisplayViewModel.AddSpikeEventData(xValuesOfSpikes, yValuesOfSpikes);

        }
        /// <summary>
        /// Stores the range locally and in both charts, where the zoom view also rebuilds its axis
        /// labels, then refreshes the spinner colour.
        /// </summary>
        protected override void SetVoltageRange(int min, int max)
        {
            VoltageRange = new DoubleRange(min, max);
            SpikeTsOverviewDisplayViewModel.SetVoltageRange(min, max);
            SpikeTsZoomDisplayViewModel.SetVoltageRange(min, max);
            OnChanged("SpinnerBackgroundBrush");
        }

        public void SetXAxisRange(double from, double to)
        {
            SpikeTsOverviewDisplayViewModel.SetXAxisRange(from, to);
            SpikeTsZoomDisplayViewModel.SetXAxisRange(from, to);
        }

        public void ClearSpikeData()
        {
            SpikeTsOverviewDisplayViewModel.ClearSpikeData();
            SpikeTsZoomDisplayViewModel.ClearSpikeData();
        }

        public void ClearAllData()
        {
            SpikeTsOverviewDisplayViewModel.ClearAllData();
            SpikeTsZoomDisplayViewModel.ClearAllData();
        }

        /// <summary>
        /// The overview takes the whole packet; the zoom view takes only the selected channel's
        /// chunk, e.g. a packet with channels 3 and 7 and zoom on 7 passes only Data[7] and
        /// spikes[7].
        /// </summary>
        public void AddElectrodeData(RawDataPacket<int> rawDataPacket, Dictionary<int, List<long>> spikes)
        {
            SpikeTsOverviewDisplayViewModel.AddElectrodeData(rawDataPacket, spikes, ElectrodeSampleRate, ElectrodeAdcStepFactor, GainValues);
            lock (testLock)
            {
                if (SpikeTsZoomDisplayViewModel.DisplayIdent != null)
                {
                    var hardwareId = SpikeTsZoomDisplayViewModel.DisplayIdent.HardwareID;
                    // Packets that lack the zoomed channel add nothing to the zoom view.
                    if (rawDataPacket.Data.ContainsKey(hardwareId))
                    {
                        // A channel with no spike entry gets an empty list, and its calibration
                        // comes from GainValues by hardware ID.
                        SpikeTsZoomDisplayViewModel.AddElectrodeData(rawDataPacket.Data[hardwareId],
                            spikes.ContainsKey(hardwareId) ? spikes[hardwareId] : new List<long>(), ElectrodeSampleRate,
                            GainValues.CalibrationData[hardwareId]);
                    }
                }
            }
        }

        public void SetSpikeDetectorDisplaySettings(SpikeDetectorDisplaySettings spikeDetectorDisplaySettings)
        {
            // not used here
        }

        public void AppendSpikeData(Dictionary<int, List<long>> spikes)
        {
            SpikeTsOverviewDisplayViewModel.AppendSpikeData(spikes);
            lock (testLock)
            {
                // Spikes are appended to the zoom view only when a channel is selected and the
                // dictionary has an entry for it.
                if (SpikeTsZoomDisplayViewModel.DisplayIdent != null && spikes.ContainsKey(SpikeTsZoomDisplayViewModel.DisplayIdent.HardwareID))
                {
                    SpikeTsZoomDisplayViewModel.AppendSpikeData(spikes[SpikeTsZoomDisplayViewModel.DisplayIdent.HardwareID]);
                }
            }
        }

        public void SetThresholds(bool thresholdDetectionActive, bool risingThreshold, bool fallingThreshold,
            Dictionary<int, decimal> risingThresholdValue, Dictionary<int, decimal> fallingThresholdValue)
        {
            SpikeTsOverviewDisplayViewModel.SetThresholds(thresholdDetectionActive, risingThreshold, fallingThreshold, risingThresholdValue, fallingThresholdValue);
            SpikeTsZoomDisplayViewModel.SetThresholds(thresholdDetectionActive, risingThreshold, fallingThreshold, risingThresholdValue, fallingThresholdValue);
        }

        /// <summary>
        /// Fits the zoom X axis to its data, returns both charts to ±voltageResolution, and then
        /// calls ZoomVoltageChanged once the range has been set.
        /// </summary>
        public void ResetZoomRange()
        {
            SpikeTsZoomDisplayViewModel.XScaleToFit();
            SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);

            ZoomVoltageChanged();
        }
    }
}
