using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using CaldaNor;
using YAXLib;

namespace CommonInstruments.CommonRecorder
{
    /// <summary>
    /// Settings of a recorder in an experiment: its name and whether its window is open. The folder
    /// it records into is a program option, not part of the experiment.
    /// </summary>
    public class RecorderSettings : InstrumentSettings
    {
        public static ResultTuple FromXmlString(string xmlString, out RecorderSettings settings)
        {
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
        }
    }
}
