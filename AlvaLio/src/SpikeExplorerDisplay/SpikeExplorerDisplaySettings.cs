using System;
using CaldaNor;
using AlvaLio.ExplorerDisplay;
using BranelorSDK.Utilities;
using YAXLib;

namespace AlvaLio.SpikeExplorerDisplay
{
    /// <summary>
    /// Contains the persistent settings of the spike explorer display.
    /// </summary>
    public class SpikeExplorerDisplaySettings : AnalyzerOverviewZoomDisplaySettings
    {
        /// <summary>
        /// Standard value for time to show in the past on the x-axis of the zoom display
        /// </summary>
        public const long DefaultPreIntervalInMicroSec = 1_000;

        /// <summary>
        /// Standard value for time range to show after trigger timestamp on the x-axis of the zoom display
        /// </summary>
        public const long DefaultPostIntervalInMicroSec = 3_000;

        /// <summary>
        /// Holds the explorer time window; null after loading old XML until SetDefaultValuesIfNull
        /// fills it.
        /// </summary>
        public ExplorerTimeRangeInterval ExplorerTimeRangeInterval { get; set; }

        /// <summary>
        /// Version is written to XML with the settings.
        /// </summary>
        public SpikeExplorerDisplaySettings() { Version = 1; }


        public override void SetDefaultValuesIfNull()
        {
            // The base defaults are filled first, then the explorer window is filled only if it is
            // missing.
            base.SetDefaultValuesIfNull();
            if (ExplorerTimeRangeInterval == null)
                ExplorerTimeRangeInterval = new ExplorerTimeRangeInterval(false);
        }

        public override void SetSettingsFromGivenSettings(AnalyzerOverviewZoomDisplaySettings analyzerOverviewZoomDisplaySettings)
        {
            // Only ExplorerDataDisplaySettings and SpikeExplorerDisplaySettings supply a time window;
            // other settings leave the current one as it is.
            base.SetSettingsFromGivenSettings(analyzerOverviewZoomDisplaySettings);
            if (analyzerOverviewZoomDisplaySettings is ExplorerDataDisplaySettings settings)
                this.ExplorerTimeRangeInterval = settings.ExplorerTimeRangeInterval;
            else if (analyzerOverviewZoomDisplaySettings is SpikeExplorerDisplaySettings spikeSettings)
                this.ExplorerTimeRangeInterval = spikeSettings.ExplorerTimeRangeInterval;
        }

        /// <summary>
        /// Hides the base FromXmlString so that it yields this settings type; warnings and errors
        /// both throw.
        /// </summary>
        public new static CaldaNor.ResultTuple FromXmlString(string xmlString, out SpikeExplorerDisplaySettings settings)
        {
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString<SpikeExplorerDisplaySettings>(this);
        }
    }
}
