using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using CaldaNor;
using YAXLib;

namespace CommonInstruments.CommonSpikeSorter
{
    /// <summary>
    /// Settings of the spike sorter: the most units per channel, the spikes a channel collects
    /// before it is sorted, and the settings of the sorter display.
    /// </summary>
    public class SpikeSorterSettings : InstrumentSettings
    {
        public int MaximalNumberOfUnits { get; set; } = 4;

        public int MinimumNumberOfSpikes { get; set; } = 100;

        public AlvaLio.SpikeSorterDisplay.SpikeSorterDisplaySettings SpikeSorterDisplaySettings { get; set; } = new AlvaLio.SpikeSorterDisplay.SpikeSorterDisplaySettings();

        public static ResultTuple FromXmlString(string xmlString, out SpikeSorterSettings settings)
        {
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
        }
    }
}
