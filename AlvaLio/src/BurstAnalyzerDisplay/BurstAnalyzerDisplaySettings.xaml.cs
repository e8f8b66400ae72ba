/*
 * Holds the time-resolution intervals of the burst analyzer's overview and zoom charts and
 * converts them to and from XML through YaxSerialization.
 */
using System;
using BranelorSDK.Core.Instruments.Accessories;
using YAXLib;
using AlvaLio.Common;
using BranelorSDK.Utilities;

namespace AlvaLio.BurstAnalyzerDisplay
{
    public class BurstAnalyzerDisplaySettings : ViewSettings
    {
        #region ctors

        public BurstAnalyzerDisplaySettings()
        {
            Version = 1;
            // Both intervals start as new LongTimeResolutionInterval objects, so they are not null
            // on a freshly built instance.
            OverviewDisplayTimeResolutionInterval = new LongTimeResolutionInterval();
            ZoomDisplayTimeResolutionInterval = new LongTimeResolutionInterval();
        }

        #endregion

        #region properties of BurstAnalyzerDisplaySettings

        public LongTimeResolutionInterval OverviewDisplayTimeResolutionInterval { get; set; }
        public LongTimeResolutionInterval ZoomDisplayTimeResolutionInterval { get; set; }

        #endregion

        #region methods of BurstAnalyzerDisplaySettings

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        /// <summary>
        /// Parses with the YAXLib policy that throws on warnings as well as errors. The parsed
        /// object comes back through settings, and the outcome comes back in the returned tuple.
        /// </summary>
        public static CaldaNor.ResultTuple FromXmlString(string xmlString, out BurstAnalyzerDisplaySettings settings)
        {
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        #endregion
    }
}
