/*
 * Settings for the offline filter display, stored as XML through the YaxSerialization helpers. The
 * constructor sets Version to 1, and FromXmlString hands the parsed instance back through its out
 * parameter, with the outcome in the returned ResultTuple.
 */
using System;
using System.Windows;
using CaldaNor;
using BranelorSDK.Utilities;
using YAXLib;

namespace AlvaLio.FilterAnalyzerDisplay
{
    public class FilterOfflineDisplaySettings : AnalyzerOverviewZoomDisplaySettings
    {
        public FilterOfflineDisplaySettings()
        {
            Version = 1;
        }

        public static ResultTuple FromXmlString(string xmlString, out FilterOfflineDisplaySettings settings)
        {
            // ThrowWarningsAndErrors makes YAXLib raise on warnings as well as on errors while
            // parsing.
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }
    }
}
