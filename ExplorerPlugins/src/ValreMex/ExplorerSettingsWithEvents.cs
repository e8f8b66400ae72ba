/*
 * Abstract base for instrument settings that adds file-location paths, a selected array index and
 * a file-dialog option, starting each instance at Version 1. Paths marked YAXDontSerialize are
 * left out of the XML and have to be filled in at runtime. OpenFileWithFileDialog falls back to
 * false when it is missing from the XML. FromXmlString deserializes a settings node into
 * RawDataExplorerSettings under a policy that throws on warnings as well as errors.
 */
#region using

using System;
using System.ComponentModel;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Streams;
using BranelorSDK.Utilities;
using CaldaNor;
using YAXLib;
using Branelor.DataStream;

#endregion

namespace ExplorerPlugins.ValreMex
{
    public abstract class ExplorerSettingsWithEvents : InstrumentSettings
    {
        #region members

        protected ExplorerSettingsWithEvents() : base()
        {
            Version = 1;
        }

        #endregion

        #region public properties

        public string PathToConfigFiles { get; set; }
        public string PathToDataFiles { get; set; }
        [YAXDontSerialize]
        public string PathToCustomLayouts { get; set; }
        [YAXDontSerialize]
        public string PathToCampdenAbetFiles { get; set; }
        [YAXDontSerialize]
        public string PathToCampdenVideoFiles { get; set; }
        [YAXDontSerialize]
        public string PathToPanlabSmartEventFiles { get; set; }
        [YAXDontSerialize]
        public string PathToPanlabVideoFiles { get; set; }
        [YAXDontSerialize]
        public string PathToUserConfig { get; set; }
        [YAXDontSerialize]
        public string PathToAnnotationFile { get; set; }
        public int SelectedArrayIndex { get; set; }


        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool OpenFileWithFileDialog { get; set; }

        #endregion

        public static ResultTuple FromXmlString(string xmlSettingsNodeString, out RawDataExplorerSettings settings)
        {
            return YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }
    }
}
