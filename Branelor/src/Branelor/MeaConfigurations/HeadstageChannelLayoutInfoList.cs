using System.Collections.Generic;
using MeaConfigurations.Configuration.MeaSystem;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// The connected headstages in list order; each electrode's IndexInChannelOrder gives its
    /// headstage's place in the channel order.
    /// </summary>
    public class HeadstageChannelLayoutInfoList : List<HeadstageChannelLayoutInfo>
    {
        /// <summary>
        /// First hardware ID of the headstage at this place in the channel order: the channels of
        /// all headstages placed before it. With 32- and 16-channel headstages at places 0 and 1,
        /// place 1 gives 32 and place 2 gives 48.
        /// </summary>
        public int GetOffsetFromOrderedList(int indexInChannelOrder)
        {
            int offset = 0;
            foreach (var headstage in this)
            {
                if (headstage.HeadstageElectrodeInfos.Count > 0
                    && headstage.HeadstageElectrodeInfos[0].IndexInChannelOrder < indexInChannelOrder)
                {
                    offset += headstage.NumberOfChannels;
                }
            }
            return offset;
        }
    }
}
