/*
 * Checks the headstage map behind multi-linear layouts. The map is built either from a fixed step
 * of hardware IDs per headstage, or from each headstage's own IDs and its place in the channel
 * order. It converts between hardware IDs with and without the headstage offset, headstage
 * indexes, serial numbers and channel names. It also keeps an electrode type per hardware ID.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.MeaConfigurations;
using MeaConfigurations.Configuration.MeaSystem;
using Xunit;

namespace Tests
{
    public class MultiLinearLayoutInfoTests
    {
        [Fact]
        public void HeadstageInfoGivesOffsetsNamesAndLookups()
        {
            var types = Enumerable.Repeat(MeaElectrode.EnElectrodeType.Recording, 3).ToList();
            // With a step of 32, HS-1 covers 0–2 and HS-2 covers 32–34.
            MultiLinearLayoutInfo.CreateLayoutInfoFromHeadstageInfo(
                new List<(string, int, List<MeaElectrode.EnElectrodeType>)> { ("HS-1", 3, types), ("HS-2", 3, types) },
                out var info, 32);

            Assert.Equal(new[] { 0, 1, 2, 32, 33, 34 }, info.GetAllHardwareIDs());
            Assert.Equal("B_3", info.GetAllChannelNames()[5]);
            // Hardware ID 33 belongs to HS-2, so its offset is 32 and its ID without offset is 1.
            // 40 belongs to no headstage and comes back unchanged.
            Assert.Equal(32, info.GetHardwareIDOffset(33));
            Assert.Equal(1, info.GetHardwareIDWithoutOffset(33));
            Assert.Equal(40, info.GetHardwareIDWithoutOffset(40));
            Assert.Equal(34, info.GetHardwareIDWithOffsetFromIndex(1, 2));
            // HS-2 has only 3 channels, so channel index 5 yields -1.
            Assert.Equal(-1, info.GetHardwareIDWithOffsetFromIndex(1, 5));
            Assert.Equal(new[] { 32, 33, 34 }, info.GetHardwareIDsWithOffsetFromIndex(1));
            Assert.Equal(1, info.GetIndexFromHardewareIDWithOffset(34));
            // Hardware ID 3 falls in the gap after HS-1's block 0–2, so it belongs to no
            // headstage.
            Assert.Equal(-1, info.GetIndexFromHardewareIDWithOffset(3));
            Assert.Equal("HS-2", info.GetSerialNumberForHwID(32));
            Assert.Equal(1, info.GetIndexFromSerialNumber("HS-2"));

            // Changing one ID's type leaves the other electrodes of that headstage alone. An ID
            // outside every headstage reports Unknown.
            info.UpdateElectrodeType(33, MeaElectrode.EnElectrodeType.Reference);
            Assert.Equal(MeaElectrode.EnElectrodeType.Reference, info.GetElectrodeTypeFromHardwareID(33));
            Assert.Equal(MeaElectrode.EnElectrodeType.Recording, info.GetElectrodeTypeFromHardwareID(32));
            Assert.Equal(MeaElectrode.EnElectrodeType.Unknown, info.GetElectrodeTypeFromHardwareID(3));
        }

        /// <summary>
        /// Builds a headstage with consecutive hardware IDs from firstHwID. Every electrode carries
        /// the headstage's place in the channel order.
        /// </summary>
        private static HeadstageChannelLayoutInfo Headstage(string serial, int indexInChannelOrder, int firstHwID, int channels)
        {
            var headstage = new HeadstageChannelLayoutInfo { SerialNumber = serial };
            for (int i = 0; i < channels; i++)
            {
                headstage.HeadstageElectrodeInfos.Add(new HeadstageElectrodeInfo
                {
                    HardwareID = firstHwID + i,
                    IndexInChannelOrder = indexInChannelOrder,
                    ElectrodeType = MeaElectrode.EnElectrodeType.Recording,
                });
            }
            return headstage;
        }

        [Fact]
        public void VariableOffsetsFollowTheChannelOrderNotTheListOrder()
        {
            // The 16-channel headstage is listed first but comes second in the channel order.
            var list = new HeadstageChannelLayoutInfoList { Headstage("HS-B", 1, 32, 16), Headstage("HS-A", 0, 0, 32) };

            // Offsets come from each headstage's own IDs, 32 for HS-B and 0 for HS-A. Serial
            // numbers and the flat name list keep the list order, while the letters follow the
            // channel order, so HS-A is "A" and HS-B is "B".
            MultiLinearLayoutInfo.CreateLayoutInfoFromHeadstageInfoWithVariableOffset(list, out var info);

            Assert.Equal(new[] { "HS-B", "HS-A" }, info.GetSerialNumbers());
            Assert.Equal(32, info.GetHardwareIDOffset(40));
            Assert.Equal(0, info.GetHardwareIDOffset(5));
            Assert.Equal("B_9", info.GetAllChannelNames()[8]);
            Assert.Equal("A_1", info.MultiLinear["HS-A"][0].ChannelName);
            // In channel order HS-A covers 0–31 and HS-B covers 32–47, so the slot after them
            // starts at 32 + 16 = 48.
            Assert.Equal(48, list.GetOffsetFromOrderedList(2));
        }
    }
}
