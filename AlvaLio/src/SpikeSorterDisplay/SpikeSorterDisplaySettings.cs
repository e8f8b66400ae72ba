/*
 * Holds the spike-sorter display's saved settings and reads and writes them as XML through YAXLib.
 * It extends the inherited overview/zoom display settings with one overlay time-range interval.
 * Defaults are filled only where a value is null. Copying from another settings object takes the
 * interval only when that object is also of this type.
 */
using BranelorSDK.Utilities;
using YAXLib;

namespace AlvaLio.SpikeSorterDisplay
{
    public class SpikeSorterDisplaySettings : AnalyzerOverviewZoomDisplaySettings
    {
        /// <summary>
        /// If this element is missing, YAXLib reports a warning. FromXmlString's policy throws
        /// warnings as well as errors.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public TimeRangeInterval TimeRangeInterval { get; set; }

        public SpikeSorterDisplaySettings()
        {
            Version = 1;
        }

        public override void SetDefaultValuesIfNull()
        {
            base.SetDefaultValuesIfNull();
            // Only creates an interval when none is set, after the base defaults are applied.
            if (TimeRangeInterval == null)
                TimeRangeInterval = new TimeRangeInterval();
        }

        public override void SetSettingsFromGivenSettings(AnalyzerOverviewZoomDisplaySettings analyzerOverviewZoomDisplaySettings)
        {
            base.SetSettingsFromGivenSettings(analyzerOverviewZoomDisplaySettings);
            if (analyzerOverviewZoomDisplaySettings is SpikeSorterDisplaySettings spikeSorterDisplaySettings)
            {
                // The interval object is shared rather than copied, so a later change made through
                // either settings object shows in both.
                TimeRangeInterval = spikeSorterDisplaySettings.TimeRangeInterval;
            }
        }

        public static CaldaNor.ResultTuple FromXmlString(string xmlString, out SpikeSorterDisplaySettings settings)
        {
            // The returned tuple carries the parse status, and the parsed object comes back
            // through settings.
            return YaxSerialization.FromXmlString<SpikeSorterDisplaySettings>(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString<SpikeSorterDisplaySettings>(this);
        }
    }
}
