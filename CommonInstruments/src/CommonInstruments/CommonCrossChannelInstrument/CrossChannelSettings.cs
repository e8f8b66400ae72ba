using System.Collections.Generic;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using CaldaNor;
using YAXLib;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    /// <summary>
    /// Settings of the cross-channel instrument: the common average reference of the input
    /// channels, or the output channels given here (when they fit the input).
    /// </summary>
    public class CrossChannelSettings : InstrumentSettings
    {
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = true)]
        public bool UseCommonAverageReference { get; set; } = true;

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public List<CrossChannelDefinition> OutputChannels { get; set; } = new List<CrossChannelDefinition>();

        public static ResultTuple FromXmlString(string xmlString, out CrossChannelSettings settings)
        {
            ResultTuple result = YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
            if (settings != null && settings.OutputChannels == null)
            {
                settings.OutputChannels = new List<CrossChannelDefinition>();
            }
            return result;
        }
    }
}
