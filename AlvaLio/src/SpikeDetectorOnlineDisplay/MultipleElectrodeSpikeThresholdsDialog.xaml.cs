namespace AlvaLio.SpikeDetectorOnlineDisplay
{
    using System.Collections.Generic;


    /// <summary>
    /// This interface is used by the Dialog where the Thresholds for all Electrodes are defined.
    /// </summary>
    public interface IArraySpikeThresholds
    {
        /// <summary>
        /// Should always return the latest value.
        /// </summary>
        bool ThresholdDetectionActive { get; }

        /// <summary>
        /// return the current Value for rising values
        /// </summary>
        Dictionary<int, decimal> RisingThresholdValue { get; }

        /// <summary>
        /// return the current Value for falling values
        /// </summary>
        Dictionary<int, decimal> FallingThresholdValue { get; }

        /// <summary>
        /// Value for rising Threshold changed.
        /// </summary>
        void RisingThresholdChanged();

        /// <summary>
        /// Value for falling Threshold changed.
        /// </summary>
        void FallingThresholdChanged();
    }
}
