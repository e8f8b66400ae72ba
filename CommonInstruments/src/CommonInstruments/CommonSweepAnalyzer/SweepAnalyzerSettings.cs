using System.Collections.Generic;
using AlvaLio.SweepAnalyzerDisplay;
using AlvaLio.SweepAnalyzerParameterDisplay;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using CaldaNor;
using YAXLib;

namespace CommonInstruments.CommonSweepAnalyzer
{
    /// <summary>
    /// Settings of the sweep analyzer: the regions of interest of every channel, per array (keyed
    /// by the array's serial or name), how many ROIs a channel gets, the kind of layout they were
    /// made for, and the settings of the two displays.
    /// </summary>
    public class SweepAnalyzerSettings : InstrumentSettings
    {
        public SweepAnalyzerSettings()
        {
            Version = 1;
            RoiDictionary = new Dictionary<string, RoiMap> { { "DummySerial", new RoiMap() } };
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiLinearLayout { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiWellLayout { get; set; }

        /// <summary>
        /// ROIs of a new layout's channels: two give the ratios of their parameters too.
        /// </summary>
        public int NumberOfRois { get; set; } = 2;

        [YAXDictionary(EachPairName = "Array", KeyName = "Name", ValueName = "RoiMap", SerializeValueAs = YAXNodeTypes.Element, SerializeKeyAs = YAXNodeTypes.Attribute)]
        public Dictionary<string, RoiMap> RoiDictionary { get; set; }

        public SweepAnalyzerDisplaySettings SweepAnalyzerDisplaySettings { get; set; } = new SweepAnalyzerDisplaySettings();

        public SweepAnalyzerParameterDisplaySettings SweepAnalyzerParameterDisplaySettings { get; set; } = new SweepAnalyzerParameterDisplaySettings();

        public static ResultTuple FromXmlString(string xmlString, out SweepAnalyzerSettings settings)
        {
            ResultTuple result = YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
            if (settings != null && (settings.RoiDictionary == null || settings.RoiDictionary.Count == 0))
            {
                settings.RoiDictionary = new Dictionary<string, RoiMap> { { "DummySerial", new RoiMap() } };
            }
            return result;
        }
    }
}
