/*
 * Holds the burst and network burst detection parameters per array, keyed by array name, together
 * with the settings of the three burst displays. The constructor seeds each parameter dictionary
 * with one entry under DefaultArrayName. FromXmlString deserializes with YAXLib and then puts that
 * default entry back into any dictionary that came back null or empty. Code that reads the first
 * entry then finds one after a successful load.
 */
using System.Collections.Generic;
using AlvaLio.BurstAnalyzerDisplay;
using AlvaLio.BurstAnalyzerParameterDisplay;
using AlvaLio.NetworkBurstAnalyzerParameterDisplay;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using CaldaNor;
using YAXLib;

namespace CommonInstruments.CommonBurstAnalyzer
{
    /// <summary>
    /// Settings of the burst analyzer: the burst and network burst detection parameters per array
    /// (by array name; "DummySerial" until a layout names one) and the settings of its displays.
    /// </summary>
    public class BurstAnalyzerSettings : InstrumentSettings
    {
        /// <summary>
        /// Key of the single entry that the constructor creates, and that FromXmlString creates for
        /// a missing or empty dictionary.
        /// </summary>
        public const string DefaultArrayName = "DummySerial";

        public BurstAnalyzerSettings()
        {
            Version = 1;
            // A fresh instance already carries default parameters for one array, so a view model
            // can bind to them before any layout is set.
            DetectorSettings = new Dictionary<string, BurstDetectorSettings> { { DefaultArrayName, new BurstDetectorSettings() } };
            NetworkBurstDetectorSettings = new Dictionary<string, NetworkBurstDetectorSettings> { { DefaultArrayName, new NetworkBurstDetectorSettings() } };
        }

        /// <summary>
        /// Each key/value pair is written as an "Array" element, with its key in a "Name" attribute
        /// rather than a child element.
        /// </summary>
        [YAXDictionary(EachPairName = "Array", KeyName = "Name", SerializeKeyAs = YAXNodeTypes.Attribute)]
        public Dictionary<string, BurstDetectorSettings> DetectorSettings { get; set; }

        [YAXDictionary(EachPairName = "Array", KeyName = "Name", SerializeKeyAs = YAXNodeTypes.Attribute)]
        public Dictionary<string, NetworkBurstDetectorSettings> NetworkBurstDetectorSettings { get; set; }

        /// <summary>
        /// The display settings are created inline, so they are non-null on a new instance; the
        /// view model hands them to its display view models.
        /// </summary>
        public BurstAnalyzerDisplaySettings BurstAnalyzerDisplaySettings { get; set; } = new BurstAnalyzerDisplaySettings();

        public BurstAnalyzerParameterDisplaySettings BurstAnalyzerParameterDisplaySettings { get; set; } = new BurstAnalyzerParameterDisplaySettings();

        public NetworkBurstAnalyzerParameterDisplaySettings NetworkBurstAnalyzerParameterDisplaySettings { get; set; } = new NetworkBurstAnalyzerParameterDisplaySettings();

        public static ResultTuple FromXmlString(string xmlString, out BurstAnalyzerSettings settings)
        {
            ResultTuple result = YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
            // When parsing produced no object, settings stays null and is returned without
            // defaults; callers must check it alongside the result tuple.
            if (settings != null)
            {
                // Both lists are read with First(); an empty one gets the default entry again.
                if (settings.DetectorSettings == null || settings.DetectorSettings.Count == 0)
                {
                    settings.DetectorSettings = new Dictionary<string, BurstDetectorSettings> { { DefaultArrayName, new BurstDetectorSettings() } };
                }
                if (settings.NetworkBurstDetectorSettings == null || settings.NetworkBurstDetectorSettings.Count == 0)
                {
                    settings.NetworkBurstDetectorSettings = new Dictionary<string, NetworkBurstDetectorSettings> { { DefaultArrayName, new NetworkBurstDetectorSettings() } };
                }
            }
            // The result comes from the serializer alone; restoring the default entries does not
            // change it.
            return result;
        }
    }
}
