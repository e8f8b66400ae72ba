/*
 * Holds the display settings for the burst analyzer parameter view: one resolution interval for
 * the overview and one for the zoom, for each of five quantities. The settings are turned to and
 * from XML with YAXLib. The constructor stamps the settings as version 2 and fills every interval
 * that is still null. SetDefaultValuesIfNull can be called again later, for example after reading
 * settings from XML, to restore any interval that came back null.
 */
using System;
using CaldaNor;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using YAXLib;

namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    public class BurstAnalyzerParameterDisplaySettings : ViewSettings
    {
        public BurstAnalyzerParameterDisplaySettings()
        {
            this.Version = 2;
            SetDefaultValuesIfNull();
        }

        public Common.LongTimeResolutionInterval OverviewXTimeResolution { get; set; }

        public Common.LongTimeResolutionInterval ZoomXTimeResolution { get; set; }

        public TimeResolutionInterval OverviewTimeResolution { get; set; }

        public TimeResolutionInterval ZoomTimeResolution { get; set; }

        public NumberResolutionInterval OverviewNumberResolution { get; set; }

        public NumberResolutionInterval ZoomNumberResolution { get; set; }

        public FrequencyResolutionInterval OverviewFrequencyResolution { get; set; }

        public FrequencyResolutionInterval ZoomFrequencyResolution { get; set; }

        /// <summary>
        /// An XML string without this element is not reported as an error and the property takes
        /// the default value null, which SetDefaultValuesIfNull then replaces with a fresh
        /// interval.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public TimeIbiResolutionInterval OverviewIbiTimeResolution { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public TimeIbiResolutionInterval ZoomIbiTimeResolution { get; set; }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        public static ResultTuple FromXmlString(string xmlString, out BurstAnalyzerParameterDisplaySettings settings)
        {
            // Uses the ThrowWarningsAndErrors policy, so problems in the XML are treated as
            // failures rather than ignored, apart from the two interval elements marked Ignore;
            // the parsed object comes back through settings.
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        public void SetDefaultValuesIfNull()
        {
            // Each check replaces only a null interval, so values already set by a caller or by
            // deserialization are kept, and calling the method twice changes nothing.
            if (this.OverviewXTimeResolution == null)
            {
                this.OverviewXTimeResolution = new Common.LongTimeResolutionInterval();
            }

            if (this.ZoomXTimeResolution == null)
            {
                this.ZoomXTimeResolution = new Common.LongTimeResolutionInterval();
            }

            if (this.OverviewTimeResolution == null)
            {
                this.OverviewTimeResolution = new TimeResolutionInterval();
            }

            if (this.ZoomTimeResolution == null)
            {
                this.ZoomTimeResolution = new TimeResolutionInterval();
            }

            if (this.OverviewNumberResolution == null)
            {
                this.OverviewNumberResolution = new NumberResolutionInterval();
            }

            if (this.ZoomNumberResolution == null)
            {
                this.ZoomNumberResolution = new NumberResolutionInterval();
            }

            if (this.OverviewFrequencyResolution == null)
            {
                // The two frequency intervals are built with an argument of 100L, while every
                // other interval uses its parameterless constructor.
                this.OverviewFrequencyResolution = new FrequencyResolutionInterval(100L);
            }

            if (this.ZoomFrequencyResolution == null)
            {
                this.ZoomFrequencyResolution = new FrequencyResolutionInterval(100L);
            }

            if (this.OverviewIbiTimeResolution == null)
            {
                this.OverviewIbiTimeResolution = new TimeIbiResolutionInterval();
            }

            if (this.ZoomIbiTimeResolution == null)
            {
                this.ZoomIbiTimeResolution = new TimeIbiResolutionInterval();
            }
        }
    }
}
