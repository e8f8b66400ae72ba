/*
 * Groups regions of interest by hardware channel ID, and YAXLib writes each channel as a Roi
 * element with the ID as an attribute and its list of regions as an element.
 */
using AlvaLio.Common;
using GalteLio.Parameter;
using System.Collections.Generic;
using YAXLib;

namespace CommonInstruments.CommonSweepAnalyzer
{
    public class RoiMap
    {
        [YAXSerializeAs("Rois")]
        [YAXDictionary(EachPairName = "Roi", KeyName = "HwID", ValueName = "ListOfRois", SerializeValueAs = YAXNodeTypes.Element, SerializeKeyAs = YAXNodeTypes.Attribute)]
        public Dictionary<int, List<Roi>> RoisPerChannel { get; set; }

        public RoiMap()
        {
            RoisPerChannel = new Dictionary<int, List<Roi>>();
        }
    }
}
