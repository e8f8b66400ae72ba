/*
 * Settings for the timestamp display, built on the overview/zoom display settings, stamped as
 * version 1 and turned to and from XML through YaxSerialization.
 */
using BranelorSDK.Utilities;
using CaldaNor;
using YAXLib;

namespace AlvaLio.SpikeOfflineDisplay.TimestampDisplay
{
    public class SpikeTsDisplaySettings : AnalyzerOverviewZoomDisplaySettings
    {
        public SpikeTsDisplaySettings() : base()
        {
            Version = 1;
        }

        public static ResultTuple FromXmlString(string xmlString, out SpikeOfflineDisplaySettings settings)
        {
            // Warnings and errors both raise exceptions under this policy, and the parse outcome
            // comes back as a ResultTuple with the object in the out parameter.
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }


        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }
    }
}
