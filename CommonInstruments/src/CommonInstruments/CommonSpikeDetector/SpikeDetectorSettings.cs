using System.Collections.Generic;
using AlvaLio.SpikeDetectorOnlineDisplay;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Streams;
using BranelorSDK.Utilities;
using BranelorUserControls;
using CaldaNor;
using YAXLib;

namespace CommonInstruments.CommonSpikeDetector
{
    /// <summary>
    /// Settings of the spike detector: the detection parameters per array, the measure window of the
    /// noise statistics (µs), the channels the detector sends spikes of (null: all incoming ones) and
    /// its panels.
    /// </summary>
    public class SpikeDetectorSettings : InstrumentSettings
    {
        public SpikeDetectorSettings()
        {
            MakeDummyDetectionParameters();
        }

        public Dictionary<int, SpikeDetectorParameter> DetectorSettings { get; set; }

        public long MeasureTime { get; set; } = 1000000;

        public ChannelStateMap ChannelStateMap { get; set; }

        public MultiwellLayoutSettings MultiwellLayoutSettings { get; set; } = new MultiwellLayoutSettings();

        public SpikeDetectorDisplaySettings SpikeDetectorDisplaySettings { get; set; } = new SpikeDetectorDisplaySettings();

        /// <summary>
        /// Number of arrays with parameters.
        /// </summary>
        public int Count => DetectorSettings.Count;

        /// <summary>
        /// One array with default parameters and no thresholds yet.
        /// </summary>
        public void MakeDummyDetectionParameters()
        {
            DetectorSettings = new Dictionary<int, SpikeDetectorParameter> { { 0, new SpikeDetectorParameter() } };
        }

        public static ResultTuple FromXmlString(string xmlString, out SpikeDetectorSettings settings)
        {
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
        }
    }
}
