/*
 * Holds spike explorer display settings: the overview and zoom settings of the base class plus an
 * explorer time range interval. SetDefaultValuesIfNull fills in the interval when it is missing.
 * SetSettingsFromGivenSettings copies it from explorer data settings or spike explorer settings.
 * The two XML methods turn the object into an XML string and back through YAXLib.
 */
using System;

using YAXLib;

namespace AlvaLio.SpikeDisplay
{
    public class SpikeExplorerDisplaySettings : AnalyzerOverviewZoomDisplaySettings
    {
        public ExplorerDisplay.ExplorerTimeRangeInterval ExplorerTimeRangeInterval { get; set; }

        public SpikeExplorerDisplaySettings()
        {
            Version = 1;
        }

        public override void SetDefaultValuesIfNull()
        {
            // The base defaults are filled first; this class then adds only its own interval.
            base.SetDefaultValuesIfNull();

            if (ExplorerTimeRangeInterval == null)
            {
                ExplorerTimeRangeInterval = new ExplorerDisplay.ExplorerTimeRangeInterval(false);
            }
        }


        public override void SetSettingsFromGivenSettings(AnalyzerOverviewZoomDisplaySettings analyzerOverviewZoomDisplaySettings)
        {
            // The base copies the shared overview and zoom fields, and the checks below then take
            // the interval.
            base.SetSettingsFromGivenSettings(analyzerOverviewZoomDisplaySettings);

            ExplorerDisplay.ExplorerDataDisplaySettings explorerDataDisplaySettings = analyzerOverviewZoomDisplaySettings as ExplorerDisplay.ExplorerDataDisplaySettings;
            // Explorer data settings and spike explorer settings carry an interval; for any other
            // type the current value is kept.
            if(explorerDataDisplaySettings != null)
            {
                ExplorerTimeRangeInterval = explorerDataDisplaySettings.ExplorerTimeRangeInterval;
            }
            else if (analyzerOverviewZoomDisplaySettings is SpikeExplorerDisplaySettings spikeExplorerDisplaySettings)
            {
                ExplorerTimeRangeInterval = spikeExplorerDisplaySettings.ExplorerTimeRangeInterval;
            }
        }

        public static CaldaNor.ResultTuple FromXmlString(string xmlString, out SpikeExplorerDisplaySettings settings)
        {
            // With ThrowWarningsAndErrors, YAXLib throws on warnings as well as errors instead of
            // only logging them.
            return BranelorSDK.Utilities.YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        public override string GetXmlString()
        {
            // Serializes the whole instance, interval included, in a form FromXmlString reads
            // back.
            return BranelorSDK.Utilities.YaxSerialization.ToXmlString(this);
        }
    }
}
