/*
 * Holds the persisted settings of the spike-analyzer offline display. It stores an overview and a
 * zoom resolution for each of time, frequency, spike count and long x-axis time. Settings
 * round-trip through YAXLib XML via GetXmlString and FromXmlString. A freshly constructed instance
 * leaves every resolution null, so SetDefaultValuesIfNull has to run before the properties are
 * used.
 */
using AlvaLio.SpikeAnalyzerDisplay;
using AlvaLio.Common;
using BranelorSDK.Core.Instruments.Accessories;
using
 BranelorSDK.Utilities;

using CaldaNor;

using YAXLib;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
    using TimeResolutionInterval = AlvaLio.SpikeAnalyzerDisplay.TimeResolutionInterval;
    public class SpikeAnalyzerDisplaySettings : ViewSettings
    {
        public SpikeAnalyzerDisplaySettings()
        {
            Version = 1;
        }

        public TimeResolutionInterval OverviewTimeResolution { get; set; }
        public TimeResolutionInterval ZoomTimeResolution { get; set; }

        public FrequencyResolutionInterval OverviewFrequencyResolution { get; set; }
        public FrequencyResolutionInterval ZoomFrequencyResolution { get; set; }

        public NumberResolutionInterval OverviewNumberResolution { get; set; }
        public NumberResolutionInterval ZoomNumberResolution { get; set; }

        public LongTimeResolutionInterval OverviewXTimeResolution { get; set; }
        public LongTimeResolutionInterval ZoomXTimeResolution { get; set; }

        public override string GetXmlString() => YaxSerialization.ToXmlString(this);

        /// <summary>
        /// Does not call SetDefaultValuesIfNull. Callers should do that on the returned settings
        /// before reading any resolution.
        /// </summary>
        public static ResultTuple FromXmlString(string xmlString, out SpikeAnalyzerDisplaySettings settings) => YaxSerialization.FromXmlString(xmlString, out settings);

        /// <summary>
        /// Replaces only null properties with each type's default instance and leaves values
        /// already set or loaded untouched, so calling it more than once is harmless. A defaulted
        /// NumberResolutionInterval starts at the 1000 step.
        /// </summary>
        public void SetDefaultValuesIfNull()
        {
            if (OverviewTimeResolution == null)
                OverviewTimeResolution = new TimeResolutionInterval();

            if (ZoomTimeResolution == null)
                ZoomTimeResolution = new TimeResolutionInterval();

            if (OverviewFrequencyResolution == null)
                OverviewFrequencyResolution = new FrequencyResolutionInterval();

            if (ZoomFrequencyResolution == null)
                ZoomFrequencyResolution = new FrequencyResolutionInterval();

            if (OverviewNumberResolution == null)
                OverviewNumberResolution = new NumberResolutionInterval();

            if (ZoomNumberResolution == null)
                ZoomNumberResolution = new NumberResolutionInterval();

            if (OverviewXTimeResolution == null)
                OverviewXTimeResolution = new LongTimeResolutionInterval();

            if (ZoomXTimeResolution == null)
                ZoomXTimeResolution = new LongTimeResolutionInterval();
        }
    }
}
