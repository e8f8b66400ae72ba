using System.Collections.Generic;
using YAXLib;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    /// <summary>
    /// One output channel of the cross-channel instrument: a weighted sum of input channels
    /// (weights by input hardware ID), with its ID, label and the display cell it is shown in.
    /// </summary>
    public class CrossChannelDefinition
    {
        public int ID { get; set; }

        public string Label { get; set; } = string.Empty;

        public int Row { get; set; }

        public int Column { get; set; }

        [YAXDictionary(EachPairName = "Input", KeyName = "HwID", ValueName = "Weight", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Attribute)]
        public Dictionary<int, double> Weights { get; set; } = new Dictionary<int, double>();
    }
}
