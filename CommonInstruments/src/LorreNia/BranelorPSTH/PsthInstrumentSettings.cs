/*
 * Holds the PSTH instrument's persisted settings and loads or saves them as XML through YAXLib.
 * Members marked YAXErrorIfMissed Ignore may be absent from a file, and after a successful load
 * FromXmlString fills in the offset map and analyzer settings if they came back null. The pre- and
 * post-trigger option lists stay out of the XML, and GetXmlString serializes the whole object.
 */
using AlvaLio.PsthDisplay;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Instruments.TriggerHandling;
using BranelorSDK.Utilities;
using CaldaNor;
using System;
using System.Collections.Generic;
using YAXLib;
using YAXLib.Serializers.ValueSerializers;

namespace LorreNia.BranelorPSTH
{
    public class PsthInstrumentSettings : InstrumentSettings
    {
        /// <summary>
        /// Default pre- and post-trigger values; DefaultPostTrigger also appears in the
        /// post-trigger option list.
        /// </summary>
        public const long DefaultPreTrigger = 0;
        public const long DefaultPostTrigger = 100;
        public const string TriggerEventDefault = "N/A";

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiLinearLayout { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiWellLayout { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXDictionary(EachPairName = "Array", KeyName = "Name", ValueName = "Offset", SerializeValueAs = YAXNodeTypes.Element, SerializeKeyAs = YAXNodeTypes.Attribute)]
        public Dictionary<string, int> HeadstageOffsetDictionary { get; set; }

        /// <summary>
        /// Fixed option lists built in the constructor and excluded from XML, so they are never
        /// read from a file.
        /// </summary>
        [YAXDontSerialize]
        public List<long> AvailablePreTrigger { get; }
        [YAXDontSerialize]
        public List<long> AvailablePostTrigger { get; }

        /// <summary>
        /// The constructor does not create either trigger list, so both stay null unless they are
        /// set or loaded.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXCollection(YAXCollectionSerializationTypes.Recursive,
               EachElementName = "PreTrigger")]
        public List<long> PreTriggers { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXCollection(YAXCollectionSerializationTypes.Recursive,
            EachElementName = "PostTrigger")]
        public List<long> PostTriggers { get; set; }

        public PsthDisplaySettings PsthDisplaySettings { get; private set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXDictionary(EachPairName = "Array", KeyName = "Name", ValueName = "TriggerSetup", SerializeValueAs = YAXNodeTypes.Element, SerializeKeyAs = YAXNodeTypes.Attribute)]
        [YAXSerializeAs("TriggerSetupPerArray")]
        public Dictionary<string, TriggerSetup> TriggerSetupDictionary { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsNotificationVisibleInApplication { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public PsthAnalyzerSettings PsthAnalyzerSettings { get; set; }

        public PsthInstrumentSettings()
        {
            Version = 1;

            //Trigger setup for DummyInstrument serial number
            TriggerSetupDictionary = new Dictionary<string, TriggerSetup>()
            {
                { "DummySerial", new TriggerSetup() }
            };

            AvailablePreTrigger = new List<long> { 0, 1, 2, 5, 10, 20, 30, 40, 50 };

            AvailablePostTrigger = new List<long> { 10, 20, 30, 40, 50, 60, 70, 80, 90, DefaultPostTrigger, 200, 300, 400, 500, 600, 700, 800, 900, 1000 };

            HeadstageOffsetDictionary = new Dictionary<string, int>();

            PsthDisplaySettings = new PsthDisplaySettings();

            PsthAnalyzerSettings = new PsthAnalyzerSettings();
        }

        public static ResultTuple FromXmlString(string xmlSettingsNodeString, out PsthInstrumentSettings settings)
        {
            // The fix-ups below run only when the result is OK; on failure, settings is returned
            // as the deserializer left it.
            ResultTuple r = YaxSerialization.FromXmlString<PsthInstrumentSettings>(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
            if (r.IsOK())
            {
                //Backward compatibility
                if (settings.HeadstageOffsetDictionary == null)
                {
                    settings.HeadstageOffsetDictionary = new Dictionary<string, int>();
                }
                if (settings.PsthAnalyzerSettings == null)
                {
                    settings.PsthAnalyzerSettings = new PsthAnalyzerSettings();
                }
                // Called on every successful load, whether the analyzer settings were read from
                // the file or just created above.
                settings.PsthAnalyzerSettings.SetDefaultValuesIfNull();
            }

            return r;
        }

        public override string GetXmlString()
        {
            // A new serializer for the concrete type is built on each call.
            var ser = new YAXSerializer(typeof(PsthInstrumentSettings));
            return ser.Serialize(this);
        }
    }
}
