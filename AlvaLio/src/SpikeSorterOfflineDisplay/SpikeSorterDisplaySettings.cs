/*
 * Holds the spike sorter display settings and converts them to and from XML through
 * YaxSerialization, throwing on both warnings and errors when reading. LoadFromXmlString reads a
 * wrapped settings document into a new object and copies its values into this instance only when
 * the read succeeds.
 */
using System;
using System.Xml.Linq;
using CaldaNor;
using BranelorSDK.Utilities;
using YAXLib;

namespace AlvaLio.SpikeSorterOfflineDisplay
{
    public class SpikeSorterDisplaySettings : AnalyzerOverviewZoomDisplaySettings
    {
        public SpikeSorterDisplaySettings() : base()
        {
            Version = 1;
        }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        public static ResultTuple FromXmlString(string xmlString, out SpikeSorterDisplaySettings settings)
        {
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        public ResultTuple LoadFromXmlString(string xmlString)
        {
            var xElement = XElement.Parse(xmlString);
            SpikeSorterDisplaySettings settingsNew;
            // Only the first child node of the parsed wrapper element is deserialized.
            // XElement.Parse throws on malformed XML instead of returning a failed result.
            var result = FromXmlString(xElement.FirstNode.ToString(), out settingsNew);
            if (result.IsOK())
            {
                SetSettingsFromGivenSettings(settingsNew);
            }

            return result;
        }
    }
}
