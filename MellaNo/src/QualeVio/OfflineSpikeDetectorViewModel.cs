/*
 * Drives the offline spike detector panel, keeping per-channel rising and falling thresholds in
 * sync across four places: the DetectorParameter dictionaries keyed by hardware ID, the zoom
 * display, the overview traces and the text boxes bound to the focused channel. Edits from the
 * zoom display go through the threshold-changed handlers, which update the matching overview trace
 * and dictionary entry and ask the detector to recalculate spikes. Edits from the text boxes go
 * through the absolute-threshold setters, which write the dictionary and then call RefreshGui, and
 * that pushes every threshold back to the displays through SetThresholds. The constructor must
 * create both display view models before it subscribes to their events.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Windows.Controls;
using BranelorSDK.Core.Instruments.Accessories.VisualAppearance;
using CommonInstruments.CommonSpikeDetector;
using UserControl = System.Windows.Controls.UserControl;
using BranelorUserControls;
using Branelor.MeaConfigurations;
using AlvaLio.SpikeOfflineDisplay.CutoutDisplay;
using AlvaLio.SpikeOfflineDisplay.TimestampDisplay;
using AlvaLio.Common;

namespace MellaNo.QualeVio
{
    public class OfflineSpikeDetectorViewModel : SpikeDetectorViewModelBase
    {

        public SpikeTsDisplayViewModel SpikeTsDisplayViewModel { get; }

        public SpikeCutoutDisplayViewModel SpikeCutoutDisplayViewModel { get; }

        /// <summary>
        /// Both string threshold values are overridden as empty; here thresholds are exposed per
        /// channel as decimals instead.
        /// </summary>
        public override string RisingThresholdValue { get { return string.Empty; } }
        public override string FallingThresholdValue { get { return string.Empty; } }

        private bool isDataAcquisitionRunning;
        /// <summary>
        /// The setter raises a change notification on every assignment, even when the value does
        /// not change.
        /// </summary>
        public bool IsDataAcquisitionRunning
        {
            get { return this.isDataAcquisitionRunning; }
            set
            {
                this.isDataAcquisitionRunning = value;
                OnChanged(nameof(IsDataAcquisitionRunning));
            }
        }
        /// <summary>
        /// Reads and writes the focused channel's entry in RisingThresholdValue. With no focused
        /// channel, or no entry for it, the getter returns 0 and the setter does nothing: it
        /// neither adds an entry nor notifies.
        /// </summary>
        public decimal RisingAbsoluteThreshold
        {
            get
            {
                
                if (this.SpikeTsDisplayViewModel.FocusedChannel.HasValue)
                {
                    if (this.DetectorParameter.RisingThresholdValue.ContainsKey(this.SpikeTsDisplayViewModel.FocusedChannel.Value))
                    {
                        return this.DetectorParameter.RisingThresholdValue[this.SpikeTsDisplayViewModel.FocusedChannel.Value];
                    }
                }
                return 0;
            }

            set
            {
                if (this.SpikeTsDisplayViewModel.FocusedChannel.HasValue)
                {
                    if (this.DetectorParameter.RisingThresholdValue.ContainsKey(this.SpikeTsDisplayViewModel.FocusedChannel.Value))
                    {
                        this.DetectorParameter.RisingThresholdValue[this.SpikeTsDisplayViewModel.FocusedChannel.Value] = value;

                        OnChanged(nameof(RisingAbsoluteThreshold));
                        // Pushes the edited value out to the trace displays through SetThresholds.
                        RefreshGui();
                    }
                }
            }
        }
        /// <summary>
        /// Works the same way as RisingAbsoluteThreshold, but on the FallingThresholdValue
        /// dictionary.
        /// </summary>
        public decimal FallingAbsoluteThreshold
        {
            get
            {
                if (this.SpikeTsDisplayViewModel.FocusedChannel.HasValue)
                {
                    if (this.DetectorParameter.FallingThresholdValue.ContainsKey(this.SpikeTsDisplayViewModel.FocusedChannel.Value))
                    {
                        return this.DetectorParameter.FallingThresholdValue[this.SpikeTsDisplayViewModel.FocusedChannel.Value];
                    }
                }
                return 0;
            }

            set
            {
                if (this.SpikeTsDisplayViewModel.FocusedChannel.HasValue)
                {
                    if (this.DetectorParameter.FallingThresholdValue.ContainsKey(this.SpikeTsDisplayViewModel.FocusedChannel.Value))
                    {
                        this.DetectorParameter.FallingThresholdValue[this.SpikeTsDisplayViewModel.FocusedChannel.Value] = value;

                        OnChanged(nameof(FallingAbsoluteThreshold));
                        RefreshGui();
                    }
                }
            }
        }
        /// <summary>
        /// The getter divides this by 1000 to get milliseconds, so the stored value has a finer
        /// unit than milliseconds.
        /// </summary>
        private long realBeginOfStatEstimation = 0;
        public String BeginStatEstimation {
            get {
                // Example: 3,723,456,000 gives 3,723,456 ms, which shows as 01:02:03.456. Hours
                // are not wrapped, so 100 or more hours print with extra digits.
                long timeInMs = this.realBeginOfStatEstimation / 1000;
                var hours = (int)(timeInMs / (3600 * 1000));
                var minutes = (int)((timeInMs / (60 * 1000)) % 60); 
                var seconds = (int)((timeInMs / 1000) % 60);
                var ms = (int)(timeInMs % 1000);

                var timestr = $"{hours:00}:{minutes:00}:{seconds:00}.{ms:000}";
                return "Std. Dev. Calc. Begin: "+ timestr;
            }
        }
        public void UpdateBeginEstimation(long realBeginOfStatEstim)
        {
            this.realBeginOfStatEstimation = realBeginOfStatEstim;
            OnChanged(nameof(BeginStatEstimation));
        }
        /// <summary>
        /// Chains to the main constructor with no detector. Any member that calls spikeDetector
        /// then depends on one having been supplied.
        /// </summary>
        public OfflineSpikeDetectorViewModel() : this(null)
        {

        }


        /// <summary>
        /// The parameterless constructor passes null here; the multiwell layout is then not created.
        /// </summary>
        public OfflineSpikeDetectorViewModel(OfflineSpikeDetector spikeDetector)
        {
            // Created first because the event subscriptions below reach into their child view
            // models.
            SpikeTsDisplayViewModel = new SpikeTsDisplayViewModel();
            SpikeCutoutDisplayViewModel = new SpikeCutoutDisplayViewModel();

            // When a threshold is dragged in the zoom view, these handlers copy the new value into
            // the overview trace and the parameter dictionaries.
            SpikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.EvtRisingThresholdChanged += ZoomDisplay_RisingThresholdChanged;
            SpikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.EvtFallingThresholdChanged += ZoomDisplay_FallingThresholdChanged;
            // A channel clicked in the overview becomes the focused channel whose absolute thresholds the text boxes show.
            SpikeTsDisplayViewModel.SpikeTsOverviewDisplayViewModel.EvtChannelDisplaySelected += d => { OnChanged(nameof(RisingAbsoluteThreshold)); OnChanged(nameof(FallingAbsoluteThreshold)); };
            // The combo box lists the entries in this order.
            AvailableDetectionTypes = new List<DetectionType>()
            {
                DetectionType.Both,
                DetectionType.Negative,
                DetectionType.Positive
            };
            // Physical
            this.spikeDetector = spikeDetector;

            // Visual
            this.spikeDetectorDisplayVMI = SpikeTsDisplayViewModel;

            if (spikeDetector != null)
            {
                // The multiwell layout takes its settings from the detector, so it exists only
                // when a detector was passed in.
                this.MultiwellLayoutViewModel = new MultiwellLayoutViewModel(spikeDetector.SpikeDetectorSettings.MultiwellLayoutSettings);
                this.MultiwellLayoutViewModel.EvtChannelButtonChanged += MultiwellLayoutViewModel_EvtChannelButtonChanged;
            }
        }

        /// <summary>
        /// Only the Checked button state marks the channel as selected; every other state deselects
        /// it.
        /// </summary>
        private void MultiwellLayoutViewModel_EvtChannelButtonChanged(ButtonChangedEventArgs obj)
        {
            this.spikeDetector.UpdateChannelSelected(obj.HardwareID, obj.ButtonState == ButtonPanelItem.EnMeaButtonState.Checked);
        }

        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
            
        }

        /// <summary>
        /// Applies a new electrode layout to the overview, then reapplies the current voltage range
        /// to it.
        /// </summary>
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            SpikeTsDisplayViewModel.SpikeTsOverviewDisplayViewModel.SetLayout(displayLayout);
            SpikeTsDisplayViewModel.SpikeTsOverviewDisplayViewModel.
                SetVoltageRange(SpikeTsDisplayViewModel.VoltageRange.Min, SpikeTsDisplayViewModel.VoltageRange.Max);
            // Reset after the overview gets its new layout, so the zoom display no longer refers
            // to a channel chosen under the old one.
            SpikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.DisplayIdent = null;
            this.SpikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.DisplayName = string.Empty;

            // Cutout displays
            SpikeCutoutDisplayViewModel.SetLayout(displayLayout, this.SelectedArray, 1000);

        }
        /// <summary>
        /// Besides pushing thresholds, this also refreshes the bound estimation-start text.
        /// </summary>
        public void SetThresholds()
        {
            
            OnChanged(nameof(BeginStatEstimation));
            SpikeDetectorParameter spikeDetParameter =  DetectorParameter;
            // Each direction is enabled only when threshold detection as a whole is active. For
            // example, with ThresholdDetectionActive false, rising is passed as false even if
            // RisingThreshold is true.
            SpikeTsDisplayViewModel.SetThresholds(ThresholdDetectionActive, 
                ThresholdDetectionActive && spikeDetParameter.RisingThreshold, 
                ThresholdDetectionActive && spikeDetParameter.FallingThreshold, 
                spikeDetParameter.RisingThresholdValue, spikeDetParameter.FallingThresholdValue);
            
        }

        /// <summary>
        /// Runs after the zoom display changes its rising threshold for a display.
        /// </summary>
        private void ZoomDisplay_RisingThresholdChanged(DisplayIdent display)
        {
            if (display != null)
            {
                var traceViewModel = SpikeTsDisplayViewModel.SpikeTsOverviewDisplayViewModel.GetTraceViewModelForDisplay(display);
                if (traceViewModel != null)
                {
                    // The overview trace is updated even when the dictionary has no entry for this
                    // hardware ID. In that case the detector is not asked to recalculate spikes.
                    traceViewModel.RisingSpikeThreshold = SpikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.RisingSpikeThreshold;
                    if (DetectorParameter.RisingThresholdValue.ContainsKey(display.HardwareID))
                    {
                        DetectorParameter.RisingThresholdValue[display.HardwareID] = (decimal)SpikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.RisingSpikeThreshold;
                        spikeDetector.RecalculateAndDrawSpikes();
                    }
                }
                // Raised whenever the display is not null, even if no trace was found, so the text
                // box rereads the focused channel's value.
                OnChanged(nameof(RisingAbsoluteThreshold));
            }
        }

        /// <summary>
        /// Mirrors the rising handler above for the falling threshold.
        /// </summary>
        private void ZoomDisplay_FallingThresholdChanged(DisplayIdent display)
        {
            if (display != null)
            {
                var traceViewModel = SpikeTsDisplayViewModel.SpikeTsOverviewDisplayViewModel.GetTraceViewModelForDisplay(display);
                if (traceViewModel != null)
                {
                    traceViewModel.FallingSpikeThreshold = SpikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.FallingSpikeThreshold;
                    if (DetectorParameter.FallingThresholdValue.ContainsKey(display.HardwareID))
                    {
                        DetectorParameter.FallingThresholdValue[display.HardwareID] = (decimal)SpikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.FallingSpikeThreshold;
                        spikeDetector.RecalculateAndDrawSpikes();
                    }
                }
                OnChanged(nameof(FallingAbsoluteThreshold));
            }
        }

        public void ApplySpikeDetectorParametersToAllArrays()
        {
            this.spikeDetector.ApplySelectedSpikeDetectorToAllArrays();
        }

        /// <summary>
        /// The base refresh runs first, then thresholds are pushed again. The absolute-threshold
        /// setters depend on this to update the displays.
        /// </summary>
        public override void RefreshGui()
        {
            base.RefreshGui();

            SetThresholds();
        }

        /// <summary>
        /// Unlike SetThresholds, this passes the raw rising and falling flags, without combining
        /// them with ThresholdDetectionActive.
        /// </summary>
        public void ThresholdDetectionStatusChanged()
        {
            this.spikeDetectorDisplayVMI.ThresholdDetectionStatusChanged(
                ThresholdDetectionActive,
                this.DetectorParameter.RisingThreshold,
                this.DetectorParameter.FallingThreshold,
                this.DetectorParameter.RisingThresholdValue,
                this.DetectorParameter.FallingThresholdValue);
        }

        /// <summary>
        /// Passes the focused channel's rising and falling values, or 0 for each when no channel is
        /// focused or has no entry.
        /// </summary>
        public void ApplyAbsoluteThreshold()
        {
            ((OfflineSpikeDetector)this.spikeDetector).ApplyAbsoluteThreshold(this.RisingAbsoluteThreshold, FallingAbsoluteThreshold);
        }
    }
}
