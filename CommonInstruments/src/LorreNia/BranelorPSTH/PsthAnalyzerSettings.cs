using System.Collections.Generic;
using AlvaLio.PsthDisplay;
using CommonInstruments.CommonSweepAnalyzer;
using YAXLib;

namespace LorreNia.BranelorPSTH
{
    /// <summary>
    /// Settings of the PSTH analyzer: the regions of interest per channel (From/To in ms after the
    /// trigger) of each array by array name, how many a channel gets, and the analyzer display.
    /// </summary>
    public class PsthAnalyzerSettings
    {
        public const string DefaultArrayName = "DummySerial";

        public int NumberOfRois { get; set; } = 1;

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXDictionary(EachPairName = "Array", KeyName = "Name", SerializeKeyAs = YAXNodeTypes.Attribute)]
        public Dictionary<string, RoiMap> RoiDictionary { get; set; } = new Dictionary<string, RoiMap> { { DefaultArrayName, new RoiMap() } };

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public PsthAnalyzerDisplaySettings PsthAnalyzerDisplaySettings { get; set; } = new PsthAnalyzerDisplaySettings();

        /// <summary>
        /// Gives what an older file lacks its default again.
        /// </summary>
        public void SetDefaultValuesIfNull()
        {
            if (RoiDictionary == null || RoiDictionary.Count == 0)
            {
                RoiDictionary = new Dictionary<string, RoiMap> { { DefaultArrayName, new RoiMap() } };
            }
            if (PsthAnalyzerDisplaySettings == null)
            {
                PsthAnalyzerDisplaySettings = new PsthAnalyzerDisplaySettings();
            }
        }
    }
}
