/*
 * Display settings for the raw data spike view, stored as XML through YAX serialization and marked
 * as version 1. A load copies values into this instance only when deserialization reports OK, so a
 * failed read leaves the current settings unchanged.
 */
using BranelorSDK.Utilities;

namespace AlvaLio.SpikeDetectorOnlineDisplay.SpikeTsDisplay
{
    public class RawDataSpikeTsDisplaySetting : OverviewZoomDisplaySettings
    {
        public RawDataSpikeTsDisplaySetting() : base()
        {
            this.Version = 1;
        }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        public static CaldaNor.ResultTuple FromXmlString(string xmlString, out RawDataSpikeTsDisplaySetting settings)
        {
            return
                BranelorSDK.Utilities.YaxSerialization.FromXmlString<RawDataSpikeTsDisplaySetting>(xmlString, out settings);
        }

        /// <summary>
        /// The given XML must have the settings element as the first child node of its root. Only
        /// that node is passed to FromXmlString.
        /// </summary>
        public CaldaNor.ResultTuple LoadFromXmlString(string xmlString)
        {
            RawDataSpikeTsDisplaySetting readSettings;
            var result = RawDataSpikeTsDisplaySetting.FromXmlString(
                System.Xml.Linq.XElement.Parse(xmlString).FirstNode.ToString(), out readSettings);

            if (result.IsOK())
            {
                this.SetSettingsFromGivenSettings(readSettings);
            }

            return result;
        }
    }
}
