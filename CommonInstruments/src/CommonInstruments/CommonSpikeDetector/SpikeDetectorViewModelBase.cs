using System.Collections.Generic;
using AlvaLio;
using BranelorSDK.Core.Instruments.Accessories.VisualAppearance;
using BranelorUserControls;
using GalteLio;

namespace CommonInstruments.CommonSpikeDetector
{
    /// <summary>
    /// Base of the spike detector view models: the parameters of the selected array as the window
    /// shows and edits them. A change of the thresholds in use or of the cutout window detects the
    /// spikes again.
    /// </summary>
    public abstract class SpikeDetectorViewModelBase : InstrumentViewModelBase
    {
        protected SpikeDetectorBase spikeDetector;

        /// <summary>
        /// The display that shows the thresholds.
        /// </summary>
        protected ISpikeDetectorDisplayViewModel spikeDetectorDisplayVMI;

        private int selectedArray;

        protected SpikeDetectorViewModelBase() : base("Spike Detector")
        {
        }

        public List<DetectionType> AvailableDetectionTypes { get; set; }

        public MultiwellLayoutViewModel MultiwellLayoutViewModel { get; set; }

        /// <summary>
        /// Gains of the channels, to show and set thresholds in µV.
        /// </summary>
        public ElectrodeGains GainValues { get; set; } = new ElectrodeGains();

        /// <summary>
        /// The range (µV) a manual threshold may take.
        /// </summary>
        public decimal ManualThresholdMinimum { get; set; } = -2500000m;

        public decimal ManualThresholdMaximum { get; set; } = 2500000m;

        public SpikeDetectorParameter DetectorParameter => spikeDetector.GetDetectorSettings(SelectedArray);

        public int SelectedArray
        {
            get => selectedArray;
            set
            {
                selectedArray = value;
                OnChanged(nameof(SelectedArray));
            }
        }

        public bool ThresholdDetectionActive => DetectorParameter.RisingThreshold || DetectorParameter.FallingThreshold;

        public bool RisingThreshold
        {
            get => DetectorParameter.RisingThreshold;
            set
            {
                DetectorParameter.RisingThreshold = value;
                ThresholdsInUseChanged();
            }
        }

        public bool FallingThreshold
        {
            get => DetectorParameter.FallingThreshold;
            set
            {
                DetectorParameter.FallingThreshold = value;
                ThresholdsInUseChanged();
            }
        }

        /// <summary>
        /// Cutout time before the spike, in ms.
        /// </summary>
        public decimal PreTrigger => DetectorParameter.PreTrigger / 1000m;

        /// <summary>
        /// Cutout time after the spike, in ms.
        /// </summary>
        public decimal PostTrigger => DetectorParameter.PostTrigger / 1000m;

        /// <summary>
        /// The rising threshold of the focused channel as text; each view model knows its channel.
        /// </summary>
        public abstract string RisingThresholdValue { get; }

        public abstract string FallingThresholdValue { get; }

        /// <summary>
        /// Measures the noise again and sets the thresholds from it (no longer the absolute ones).
        /// </summary>
        public void RemeasureStatistics(bool forAllArrays)
        {
            DetectorParameter.UseAbsoluteThresholds = false;
            spikeDetector.RemeasureStatisticalValues(forAllArrays);
        }

        public virtual void RefreshGui()
        {
            OnChanged(string.Empty);
        }

        public abstract void ThemeChanged(Theme oldTheme, Theme newTheme);

        private void ThresholdsInUseChanged()
        {
            spikeDetector.UpdateSpikeDetectorSettings();
            spikeDetector.RecalculateAndDrawSpikes();
            RefreshGui();
        }
    }
}
