/*
 * Holds the PSTH display's time, frequency, number and long-time resolution intervals for both the
 * overview and the zoom view, and converts them to and from XML with YAXLib. The alias makes
 * TimeResolutionInterval refer to the SpikeAnalyzerDisplay type. The constructor fills every
 * property, so a new instance has no null intervals.
 */
using YAXLib;
using CaldaNor;
using AlvaLio.Common;
using AlvaLio.SpikeAnalyzerDisplay;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;

namespace AlvaLio.PsthDisplay
{
    using TimeResolutionInterval = AlvaLio.SpikeAnalyzerDisplay.TimeResolutionInterval;
    public class PsthAnalyzerDisplaySettings : ViewSettings
    {
        #region Constructor

        public PsthAnalyzerDisplaySettings()
        {
            // Marks the settings format as version 1 and then fills every property with a default
            // instance.
            Version = 1;
            SetDefaultValuesIfNull();
        }

        #endregion

        #region Properties

        public TimeResolutionInterval OverviewTimeResolution { get; set; }
        public TimeResolutionInterval ZoomTimeResolution { get; set; }
        public FrequencyResolutionInterval OverviewFrequencyResolution { get; set; }
        public FrequencyResolutionInterval ZoomFrequencyResolution { get; set; }
        public NumberResolutionInterval OverviewNumberResolution { get; set; }
        public NumberResolutionInterval ZoomNumberResolution { get; set; }
        public LongTimeResolutionInterval OverviewXTimeResolution { get; set; }
        public LongTimeResolutionInterval ZoomXTimeResolution { get; set; }

        #endregion

        #region Serialization

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        public static ResultTuple FromXmlString(string xmlString, out PsthAnalyzerDisplaySettings settings)
        {
            // With this policy YAXLib throws on both warnings and errors instead of only logging
            // them. The result and the deserialized settings are handed back to the caller.
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        /// <summary>
        /// Sets new instances for all properties that are null.
        /// </summary>
        public void SetDefaultValuesIfNull()
        {
            if (OverviewTimeResolution == null)
            {
                OverviewTimeResolution = new TimeResolutionInterval();
            }

            if (ZoomTimeResolution == null)
            {
                ZoomTimeResolution = new TimeResolutionInterval();
            }

            if (OverviewFrequencyResolution == null)
            {
                OverviewFrequencyResolution = new FrequencyResolutionInterval();
            }

            if (ZoomFrequencyResolution == null)
            {
                ZoomFrequencyResolution = new FrequencyResolutionInterval();
            }

            if (OverviewNumberResolution == null)
            {
                // Both number intervals start from 10. The overview passes an int and the zoom
                // passes a long.
                OverviewNumberResolution = new NumberResolutionInterval(10);
            }

            if (ZoomNumberResolution == null)
            {
                ZoomNumberResolution = new NumberResolutionInterval(10L);
            }

            if (OverviewXTimeResolution == null)
            {
                OverviewXTimeResolution = new LongTimeResolutionInterval();
            }

            if (ZoomXTimeResolution == null)
            {
                ZoomXTimeResolution = new LongTimeResolutionInterval();
            }
        }

        #endregion
    }
}
