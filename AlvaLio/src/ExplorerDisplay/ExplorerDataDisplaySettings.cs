/*
 * Holds the explorer view's display settings on top of the shared overview and zoom settings. It
 * adds a time range interval and two voltage resolution intervals, and reads and writes them as
 * XML through YaxSerialization. Intervals missing from the XML stay null after reading, so
 * SetDefaultValuesIfNull should run afterwards to fill them. The stored test-mode flag only
 * affects the time interval that method creates.
 */
using AlvaLio.Common;
using CaldaNor;
using BranelorSDK.Utilities;
using YAXLib;

namespace AlvaLio.ExplorerDisplay
{
    /// <summary>
    /// This class should be used only for storing display settings.
    /// </summary>
    public class ExplorerDataDisplaySettings : AnalyzerOverviewZoomDisplaySettings
    {
        private bool testMode;

        /// <summary>
        /// A missing element is ignored when reading XML and the property stays null, leaving
        /// SetDefaultValuesIfNull to supply it; the same holds for the two voltage intervals below.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public ExplorerTimeRangeInterval ExplorerTimeRangeInterval { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public VoltageResolutionInterval ExplorerAuxVoltageResolutionInterval { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public VoltageResolutionInterval ExplorerRangeVoltageResolutionInterval { get; set; }

        public ExplorerDataDisplaySettings()
        {
            testMode = false;
            Version = 2;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this sets Version to 1 and creates the time
        /// interval up front. That interval gets no test-mode values whatever the argument; the
        /// flag is only kept for SetDefaultValuesIfNull.
        /// </summary>
        public ExplorerDataDisplaySettings(bool testMode)
        {
            this.testMode = testMode;
            this.Version = 1;
            ExplorerTimeRangeInterval = new ExplorerTimeRangeInterval(testMode:false);
        }

        public static ResultTuple FromXmlString(string xmlSettingsNodeString,
            out ExplorerDataDisplaySettings settings)
        {
            return YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings);
        }

        public override string GetXmlString() { return YaxSerialization.ToXmlString(this); }

        /// <summary>
        /// Only intervals created later by SetDefaultValuesIfNull see the new flag; an existing
        /// time interval keeps its values.
        /// </summary>
        public void SetTestMode(bool isTestMode)
        {
            this.testMode = isTestMode;
        }

        /// <summary>
        /// Base defaults are applied first, then each null interval is filled: the time interval
        /// honours testMode, and the range voltage interval is created with 1000 microvolt.
        /// </summary>
        public override void SetDefaultValuesIfNull()
        {
            base.SetDefaultValuesIfNull();
            if (this.ExplorerTimeRangeInterval == null)
                this.ExplorerTimeRangeInterval = new ExplorerTimeRangeInterval(testMode);

            if (this.ExplorerAuxVoltageResolutionInterval == null)
                this.ExplorerAuxVoltageResolutionInterval = new VoltageResolutionInterval();

            if (this.ExplorerRangeVoltageResolutionInterval == null)
                this.ExplorerRangeVoltageResolutionInterval = new VoltageResolutionInterval(voltageValueInMicrovolt: 1000);
        }

        /// <summary>
        /// Base settings are always copied. The three explorer intervals are copied only when the
        /// argument is itself an ExplorerDataDisplaySettings, and then null values are copied too.
        /// </summary>
        public override void SetSettingsFromGivenSettings(AnalyzerOverviewZoomDisplaySettings analyzerOverviewZoomDisplaySettings)
        {
            base.SetSettingsFromGivenSettings(analyzerOverviewZoomDisplaySettings);
            if (analyzerOverviewZoomDisplaySettings is ExplorerDataDisplaySettings explorerDisplaySettings)
            {
                this.ExplorerTimeRangeInterval = explorerDisplaySettings.ExplorerTimeRangeInterval;
                this.ExplorerAuxVoltageResolutionInterval = explorerDisplaySettings.ExplorerAuxVoltageResolutionInterval;
                this.ExplorerRangeVoltageResolutionInterval = explorerDisplaySettings.ExplorerRangeVoltageResolutionInterval;
            }
        }
    }
}
