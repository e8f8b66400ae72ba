/*
 * Holds the overview and zoom voltage-resolution intervals of the sweep analyzer and moves them to
 * and from XML through YAXLib. LoadFromXmlString deserializes into a temporary object and copies
 * its intervals in only when the result is OK. SetDefaultValuesIfNull fills any interval still
 * null, so the view model can read both right after construction.
 */
using AlvaLio.Common;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using System.Xml.Linq;
using YAXLib;

namespace AlvaLio.SweepAnalyzerDisplay
{
    public class SweepAnalyzerDisplaySettings : ViewSettings
    {
        public VoltageResolutionInterval OverviewVoltageResolutionInterval {get; private set;}
        public VoltageResolutionInterval ZoomVoltageResolutionInterval {get; private set;}

        public SweepAnalyzerDisplaySettings()
        {
            Version = 1;
        }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        public static CaldaNor.ResultTuple FromXmlString(string xmlString, out SweepAnalyzerDisplaySettings settings)
        {
            // With ThrowWarningsAndErrors, YAXLib throws on deserialization warnings as well as on
            // errors.
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        public CaldaNor.ResultTuple LoadFromXmlString(string xmlString)
        {
            // The outer element is parsed and then dropped; only its first child node is
            // deserialized, so the given string must wrap the settings element in one root
            // element.
            CaldaNor.ResultTuple result = FromXmlString(XElement.Parse(xmlString).FirstNode.ToString(), out var tempSettings);

            if (result.IsOK())
            {
                SetSettingsFromGivenSettings(tempSettings);
            }

            return result;
        }

        public virtual void SetDefaultValuesIfNull()
        {
            if(OverviewVoltageResolutionInterval == null)
            {
                OverviewVoltageResolutionInterval = new VoltageResolutionInterval();
            }

            if(ZoomVoltageResolutionInterval == null)
            {
                ZoomVoltageResolutionInterval = new VoltageResolutionInterval();
            }
        }

        /// <summary>
        /// Copies just the two intervals; a null interval in the source stays null here until
        /// SetDefaultValuesIfNull runs.
        /// </summary>
        public virtual void SetSettingsFromGivenSettings(SweepAnalyzerDisplaySettings sweepAnalyzerDisplaySettings)
        {
            OverviewVoltageResolutionInterval = sweepAnalyzerDisplaySettings.OverviewVoltageResolutionInterval;
            ZoomVoltageResolutionInterval = sweepAnalyzerDisplaySettings.ZoomVoltageResolutionInterval;
        }
    }
}
