using System.Collections.Generic;
using System.Linq;
using YAXLib;

namespace CommonInstruments.CommonSpikeDetector
{
    /// <summary>
    /// The detection settings of one array: which thresholds are used, how they are set (a factor of
    /// the noise standard deviation, or absolute), the resulting threshold per channel (µV, by hardware
    /// ID), the dead time and the cutout window (µs).
    /// </summary>
    public class SpikeDetectorParameter
    {
        public bool RisingThreshold { get; set; }

        public bool FallingThreshold { get; set; } = true;

        /// <summary>
        /// Rising threshold = noise mean + factor * standard deviation.
        /// </summary>
        public decimal RisingStdDevFactor { get; set; } = 5m;

        /// <summary>
        /// Falling threshold = noise mean + factor * standard deviation (a negative factor).
        /// </summary>
        public decimal FallingStdDevFactor { get; set; } = -5m;

        /// <summary>
        /// True when every channel takes the absolute thresholds instead of those from its noise.
        /// </summary>
        public bool UseAbsoluteThresholds { get; set; }

        public decimal AbsoluteRisingThreshold { get; set; } = 20m;

        public decimal AbsoluteFallingThreshold { get; set; } = -20m;

        public long DeadTime { get; set; } = 1000;

        public long PreTrigger { get; set; } = 1000;

        public long PostTrigger { get; set; } = 2000;

        public Dictionary<int, decimal> RisingThresholdValue { get; set; } = new Dictionary<int, decimal>();

        public Dictionary<int, decimal> FallingThresholdValue { get; set; } = new Dictionary<int, decimal>();

        /// <summary>
        /// The thresholds in use as one value.
        /// </summary>
        [YAXDontSerialize]
        public DetectionType DetectionType
        {
            get => RisingThreshold && FallingThreshold ? DetectionType.Both : RisingThreshold ? DetectionType.Positive : DetectionType.Negative;
            set
            {
                RisingThreshold = value != DetectionType.Negative;
                FallingThreshold = value != DetectionType.Positive;
            }
        }

        public SpikeDetectorParameter Copy()
        {
            var copy = (SpikeDetectorParameter)MemberwiseClone();
            copy.RisingThresholdValue = RisingThresholdValue.ToDictionary(p => p.Key, p => p.Value);
            copy.FallingThresholdValue = FallingThresholdValue.ToDictionary(p => p.Key, p => p.Value);
            return copy;
        }
    }
}
