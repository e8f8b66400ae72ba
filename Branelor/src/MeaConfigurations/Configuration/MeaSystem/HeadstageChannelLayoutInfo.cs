using System.Collections.Generic;
using Branelor.MeaConfigurations;

namespace MeaConfigurations.Configuration.MeaSystem
{
    /// <summary>
    /// Channels of one connected headstage of the MEA system.
    /// </summary>
    public class HeadstageChannelLayoutInfo
    {
        public string SerialNumber { get; set; }

        public List<HeadstageElectrodeInfo> HeadstageElectrodeInfos { get; set; }

        public int NumberOfChannels => HeadstageElectrodeInfos.Count;

        public HeadstageChannelLayoutInfo()
        {
            SerialNumber = string.Empty;
            HeadstageElectrodeInfos = new List<HeadstageElectrodeInfo>();
        }
    }

    public class HeadstageElectrodeInfo
    {
        public int HardwareID { get; set; }

        /// <summary>
        /// Place of the electrode's headstage in the channel order (0 for 'A').
        /// </summary>
        public int IndexInChannelOrder { get; set; }

        public MeaElectrode.EnElectrodeType ElectrodeType { get; set; }
    }
}
