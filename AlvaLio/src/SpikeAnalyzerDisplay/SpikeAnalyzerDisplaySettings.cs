/*
 * Holds the saved view settings for the spike analyzer display: an overview step and a zoom step
 * for each of four axis kinds, written to and read from XML through YAXLib. The constructor sets
 * Version to 1 but leaves all eight steps null. A new instance, or one read from XML whose steps
 * may still be null, therefore needs SetDefaultValuesIfNull before the steps are used.
 */
using AlvaLio.Common;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using CaldaNor;
using YAXLib;

namespace AlvaLio.SpikeAnalyzerDisplay
{
    public class SpikeAnalyzerDisplaySettings : ViewSettings
    {
        public SpikeAnalyzerDisplaySettings()
        {
            base.Version = 1;
        }

        public TimeResolutionInterval OverviewTimeResolution { get; set; }

        public TimeResolutionInterval ZoomTimeResolution { get; set; }

        public FrequencyResolutionInterval OverviewFrequencyResolution { get; set; }

        public FrequencyResolutionInterval ZoomFrequencyResolution { get; set; }
        
        public NumberResolutionInterval OverviewNumberResolution { get; set; }

        public NumberResolutionInterval ZoomNumberResolution { get; set; }

        public LongTimeResolutionInterval OverviewXTimeResolution { get; set; }

        public LongTimeResolutionInterval ZoomXTimeResolution { get; set; }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        public static ResultTuple FromXmlString(string xmlString, out SpikeAnalyzerDisplaySettings settings)
        {
            // The ThrowWarningsAndErrors policy tells YAXLib to throw on warnings as well as on
            // errors instead of skipping them; the outcome comes back as the ResultTuple.
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        /// <summary>
        /// Fills each null step with its parameterless default and leaves existing ones alone. For
        /// the number steps that default is 1000.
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
                OverviewNumberResolution = new NumberResolutionInterval();
            }

            if (ZoomNumberResolution == null)
            {
                ZoomNumberResolution = new NumberResolutionInterval();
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
    }
}
