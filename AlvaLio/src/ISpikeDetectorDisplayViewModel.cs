namespace AlvaLio
{
    using System.Collections.Generic;


    /// <summary>
    /// Interface used by "LayoutAndThresholdDialog" in order to communicate with ViewModel of SpikeDetectorDisplay.
    /// </summary>
    public interface ISpikeDetectorDisplayViewModel
    {
        /// <summary>
        /// Reports the threshold state to the display; the dictionaries map an id to its threshold
        /// value.
        /// </summary>
        void ThresholdDetectionStatusChanged(bool thresholdDetectionActive, bool risingThreshold, bool fallingThreshold, Dictionary<int, decimal> risingThresholdValue, Dictionary<int, decimal> fallingThresholdValue);
        void CopySpikeThresholdsToOverview();

    }
}
