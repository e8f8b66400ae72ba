/*
 * Holds the persisted sweeps display settings: voltage and time intervals for the overview and the
 * zoom, plus the overlay count. It writes them to XML and reads them back with YAXLib. After
 * loading, SetDefaultValuesIfNull can fill in any value that was missing or unset.
 */
using CaldaNor;
using AlvaLio.Common;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using YAXLib;

namespace AlvaLio.SweepsDisplay
{
    public class SweepsDisplaySettings : ViewSettings
    {
        public VoltageResolutionInterval OverviewVoltageResolutionInterval { set; get; }
        public VoltageResolutionInterval ZoomVoltageResolutionInterval { set; get; }
        
        public SmallTimeResolutionInterval OverviewTimeResolutionInterval { set; get; }
        public SmallTimeResolutionInterval ZoomTimeResolutionInterval { set; get; }
        
        /// <summary>
        /// If the element is missing from the XML, deserialising does not fail and OverlayNumber
        /// takes the value 1.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 1)]
        public int OverlayNumber { set; get; }

        public SweepsDisplaySettings()
        {
            // Marks settings created by this class as version 2 in the inherited Version property.
            Version = 2;
        }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        public static ResultTuple FromXmlString(string xmlString, out SweepsDisplaySettings settings)
        {
            return YaxSerialization.FromXmlString(xmlString, out settings);
        }

        public ResultTuple LoadFromXmlString(string xmlString)
        {
            // The input is expected to wrap the settings element in an outer element. Only the
            // markup of that outer element's first child node is deserialised.
            var configString = System.Xml.Linq.XElement.Parse(xmlString).FirstNode.ToString();

            var result = FromXmlString(configString, out var o);
            // The values are copied only when deserialising succeeds; on failure this object keeps
            // its current values.
            if (result.IsOK())
                SetSettingsFromGivenSettings(o);

            return result;
        }

        public void SetDefaultValuesIfNull()
        {
            if (OverviewVoltageResolutionInterval == null)
                OverviewVoltageResolutionInterval = new VoltageResolutionInterval();

            if (ZoomVoltageResolutionInterval == null)
                ZoomVoltageResolutionInterval = new VoltageResolutionInterval();

            if (OverviewTimeResolutionInterval == null)
                OverviewTimeResolutionInterval = new SmallTimeResolutionInterval();

            if (ZoomTimeResolutionInterval == null)
                ZoomTimeResolutionInterval = new SmallTimeResolutionInterval();

            // A value of 0 counts as unset and is replaced by 1, the same as the deserialisation
            // default.
            if (OverlayNumber == 0)
                OverlayNumber = 1;
        }

        public void SetSettingsFromGivenSettings(SweepsDisplaySettings sweepsDisplaySettings)
        {
            // The intervals are assigned by reference, so this object and the source then share
            // the same interval instances.
            OverviewVoltageResolutionInterval = sweepsDisplaySettings.OverviewVoltageResolutionInterval;
            ZoomVoltageResolutionInterval = sweepsDisplaySettings.ZoomVoltageResolutionInterval;
            OverviewTimeResolutionInterval = sweepsDisplaySettings.OverviewTimeResolutionInterval;
            ZoomTimeResolutionInterval = sweepsDisplaySettings.ZoomTimeResolutionInterval;
            OverlayNumber = sweepsDisplaySettings.OverlayNumber;
        }
    }
}
