/*
 * Persisted settings for the PSTH display: a history depth and a bin interval added to the shared
 * overview and zoom settings, and read from or written to XML through YaxSerialization. Defaults
 * come from the constructor, from the attributes when an element is missing from the XML, and from
 * SetDefaultValuesIfNull when a loaded value is zero.
 */
using System.Collections.Generic;
using CaldaNor;
using BranelorSDK.Utilities;
using YAXLib;

namespace AlvaLio.PsthDisplay
{
    public class PsthDisplaySettings : AnalyzerOverviewZoomDisplaySettings
    {
        public const int DefaultHistoryDepth = 10;
        private const int DefaultTimeIntervalOfBinsInMs = 20;

        /// <summary>
        /// If this element is absent from the XML, loading does not fail and uses the default of 10
        /// instead.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = DefaultHistoryDepth)]
        public int HistoryDepth { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = DefaultTimeIntervalOfBinsInMs)]
        public int TimeIntervalOfBinsInMs { get; set; }

        /// <summary>
        /// Choices offered for the history depth, kept out of the XML; the list resolves to 5, 10,
        /// 15, 20, 25 and 30, with 20 coming from the bin interval constant.
        /// </summary>
        [YAXDontSerialize]
        public List<int> AvailableHistoryDepthValues { get; }

        public PsthDisplaySettings()
        {
            this.Version = 1;
            this.AvailableHistoryDepthValues = new List<int> { 5, DefaultHistoryDepth, 15, DefaultTimeIntervalOfBinsInMs, 25, 30 };
            this.HistoryDepth = DefaultHistoryDepth;
            this.TimeIntervalOfBinsInMs = DefaultTimeIntervalOfBinsInMs;
        }

        /// <summary>
        /// Both values are ints and cannot be null, so an unset (zero) value is put back to its
        /// default here.
        /// </summary>
        public override void SetDefaultValuesIfNull()
        {
            base.SetDefaultValuesIfNull();
            if (this.HistoryDepth == 0)
                this.HistoryDepth = DefaultHistoryDepth;
            if (this.TimeIntervalOfBinsInMs == 0)
                this.TimeIntervalOfBinsInMs = DefaultTimeIntervalOfBinsInMs;
        }

        public override void SetSettingsFromGivenSettings(AnalyzerOverviewZoomDisplaySettings analyzerOverviewZoomDisplaySettings)
        {
            base.SetSettingsFromGivenSettings(analyzerOverviewZoomDisplaySettings);

            // A source of any other settings type copies only the base fields; both PSTH values
            // keep their current values.
            if (analyzerOverviewZoomDisplaySettings is PsthDisplaySettings psthDisplaySettings)
            {
                this.HistoryDepth = psthDisplaySettings.HistoryDepth;
                this.TimeIntervalOfBinsInMs = psthDisplaySettings.TimeIntervalOfBinsInMs;
            }
        }

        /// <summary>
        /// Parses the XML into a new object returned through the out parameter, with the outcome
        /// reported in the returned ResultTuple.
        /// </summary>
        public static ResultTuple FromXmlString(string xmlString, out PsthDisplaySettings settings)
        {
            return YaxSerialization.FromXmlString(xmlString, out settings);
        }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString<PsthDisplaySettings>(this);
        }
    }
}
