using AlvaLio.SpikeAnalyzerOfflineDisplay;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using CaldaNor;
using YAXLib;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    /// <summary>
    /// Settings of the spike analyzer: the bin time (ns), the columns of the interspike interval
    /// histogram (width in µs) and the settings of its displays.
    /// </summary>
    public class SpikeAnalyzerSettings : InstrumentSettings
    {
        public long BinTime { get; set; } = 1000000000L;

        public long HistogramColumnWidth { get; set; } = 1000;

        public int HistogramColumns { get; set; } = 100;

        public SpikeAnalyzerDisplaySettings SpikeAnalyzerDisplaySettings { get; set; } = new SpikeAnalyzerDisplaySettings();

        public SpikeAnalyzerDisplaySettings SpikeAnalyzerBinDisplaySettings { get; set; } = new SpikeAnalyzerDisplaySettings();

        public static ResultTuple FromXmlString(string xmlString, out SpikeAnalyzerSettings settings)
        {
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
        }
    }
}
