using System;
using System.Collections.Generic;
using System.Linq;
using YAXLib;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// Maps each headstage serial number to the list of its channels, where each channel has a
    /// global hardware ID, the offset of its headstage, a name and an electrode type. Lookups by
    /// hardware ID scan every list in turn and return the first match, so hardware IDs are expected
    /// to be unique across headstages. An "index" here means the position of a serial number in the
    /// dictionary's key enumeration, and all the index-based methods use that same order. The
    /// static Create methods build an instance from headstage layout data in one of three ways:
    /// fixed offsets, given hardware IDs with fixed offsets, or given hardware IDs with per-channel
    /// offsets from the layout list.
    /// </summary>
    public class MultiLinearLayoutInfo
    {
        /// <summary>
        /// YAXLib writes each dictionary entry as a "HeadstageInfo" element, with the key as
        /// "SerialNumber" and the list as "MultiLinearChannels".
        /// </summary>
        [YAXDictionary(KeyName = "SerialNumber", ValueName = "MultiLinearChannels", EachPairName = "HeadstageInfo")]
        public Dictionary<string, List<MultiLinearChannel>> MultiLinear { get; set; }

        public class MultiLinearChannel
        {
            public int HwID { get; set; }
            public int Offset { get; set; }
            public string ChannelName { get; set; }
            /// <summary>
            /// When the electrode type is absent from serialized data, YAXLib does not raise an
            /// error and uses Recording.
            /// </summary>
            [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = MeaElectrode.EnElectrodeType.Recording)]
            public MeaElectrode.EnElectrodeType EnElectrodeType { get; set; }


            public MultiLinearChannel() { }

            public MultiLinearChannel(int hwid, int offset, string channelName, MeaElectrode.EnElectrodeType enElectrodeType)
            {

                HwID = hwid;
                Offset = offset;
                ChannelName = channelName;
                EnElectrodeType = enElectrodeType;
            }
        }

        public MultiLinearLayoutInfo()
        {
            MultiLinear = new Dictionary<string, List<MultiLinearChannel>>();
        }

        /// <summary>
        /// Uses the given dictionary itself, so later changes through this object are visible to
        /// the caller, and a null argument makes later calls throw.
        /// </summary>
        public MultiLinearLayoutInfo(Dictionary<string, List<MultiLinearChannel>> multiLinear)
        {
            MultiLinear = multiLinear;
        }

        /// <summary>
        /// Throws ArgumentException when the serial number is already present, so each headstage
        /// can be added only once.
        /// </summary>
        public void Add(string serialNumber, List<MultiLinearChannel> channels)
        {
            MultiLinear.Add(serialNumber, channels);
        }

        /// <summary>
        /// Changes only the first channel found with this hardware ID, then stops; an unknown ID
        /// changes nothing.
        /// </summary>
        public void UpdateElectrodeType(int hwid, MeaElectrode.EnElectrodeType enElectrodeType)
        {
            foreach (var item in MultiLinear)
            {
                MultiLinearChannel mlc = item.Value.Find(c => c.HwID == hwid);
                if (mlc == null)
                {
                    continue;
                }
                mlc.EnElectrodeType = enElectrodeType;
                break;
            }
        }

        /// <summary>
        /// Returns Unknown when no channel has this hardware ID.
        /// </summary>
        public MeaElectrode.EnElectrodeType GetElectrodeTypeFromHardwareID(int hwid)
        {
            foreach (var item in MultiLinear)
            {
                MultiLinearChannel mlc = item.Value.Find(c => c.HwID == hwid);
                if (mlc != null)
                {
                    return mlc.EnElectrodeType;
                }
            }
            return MeaElectrode.EnElectrodeType.Unknown;
        }

        public List<int> GetAllHardwareIDs()
        {
            List<int> result = new List<int>();
            foreach (var item in MultiLinear)
            {
                foreach (var ml in item.Value)
                {
                    result.Add(ml.HwID);
                }
            }
            return result;
        }

        public List<string> GetAllChannelNames()
        {
            List<string> result = new List<string>();
            foreach (var item in MultiLinear)
            {
                foreach (var ml in item.Value)
                {
                    result.Add(ml.ChannelName);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 when the ID is not found, so GetHardwareIDWithoutOffset then returns the ID
        /// unchanged.
        /// </summary>
        public int GetHardwareIDOffset(int hwID)
        {
            foreach (var item in MultiLinear)
            {
                foreach (var ml in item.Value)
                {
                    if (hwID == ml.HwID)
                    {
                        return ml.Offset;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Turns a global ID into a headstage-local one: HwID 70 on a headstage with Offset 64
        /// gives 6.
        /// </summary>
        public int GetHardwareIDWithoutOffset(int hardwareID)
        {
            int offset = GetHardwareIDOffset(hardwareID);
            return hardwareID - offset;
        }

        public List<string> GetSerialNumbers()
        {
            return MultiLinear.Keys.ToList();
        }

        /// <summary>
        /// Returns -1 for an unknown serial number.
        /// </summary>
        public int GetIndexFromSerialNumber(string serialNumber)
        {
            return GetSerialNumbers().IndexOf(serialNumber);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown serial number.
        /// </summary>
        public List<int> GetHardwareIDsForSerialNumber(string serialNumber)
        {
            List<int> result = new List<int>();
            foreach (var item in MultiLinear[serialNumber])
            {
                result.Add(item.HwID);
            }
            return result;
        }

        /// <summary>
        /// Returns the stored IDs, which already include the offset; an index outside the key count
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public List<int> GetHardwareIDsWithOffsetFromIndex(int index)
        {
            List<string> sns = GetSerialNumbers();
            List<MultiLinearChannel> multiLinear = MultiLinear[sns[index]];
            List<int> result = new List<int>();
            for (int i = 0; i < multiLinear.Count; i++)
            {
                result.Add(multiLinear[i].HwID);
            }
            return result;
        }

        /// <summary>
        /// Reverse of GetHardwareIDWithoutOffset within one headstage: for Offset 64, local ID 5
        /// matches the channel with HwID 69, which is returned. Returns -1 when no channel matches.
        /// </summary>
        public int GetHardwareIDWithOffsetFromIndex(int index, int hwid)
        {
            List<string> sns = GetSerialNumbers();
            List<MultiLinearChannel> multiLinear = MultiLinear[sns[index]];
            for (int i = 0; i < multiLinear.Count; i++)
            {
                if (multiLinear[i].HwID - multiLinear[i].Offset == hwid)
                {
                    return multiLinear[i].HwID;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns an empty string when no channel has this hardware ID.
        /// </summary>
        public string GetSerialNumberForHwID(int hwID)
        {
            foreach (var item in MultiLinear)
            {
                foreach (var ml in item.Value)
                {
                    if (ml.HwID == hwID)
                    {
                        return item.Key;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Counts headstages in enumeration order until one holds the ID, so the result matches the
        /// index used by the FromIndex methods; -1 means not found.
        /// </summary>
        public int GetIndexFromHardewareIDWithOffset(int hwid)
        {
            int index = 0;
            foreach (var item in MultiLinear)
            {
                foreach (var ml in item.Value)
                {
                    if (ml.HwID == hwid)
                    {
                        return index;
                    }
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Each tuple is (serial number, channel count, electrode types), and the types list needs
        /// at least as many entries as the count, or indexing throws. IDs are numbered by position:
        /// with headstageOffset 32, the second headstage (number 1) gives its third channel HwID 2
        /// + 32 = 34, Offset 32 and the name "B_3".
        /// </summary>
        public static void CreateLayoutInfoFromHeadstageInfo(List<(string, int, List<MeaElectrode.EnElectrodeType>)> channelLayout, out MultiLinearLayoutInfo multiLinear, int headstageOffset)
        {
            multiLinear = new MultiLinearLayoutInfo();
            int headstageNr = 0;
            foreach ((string, int, List<MeaElectrode.EnElectrodeType>) headstageInfo in channelLayout)
            {
                List<MultiLinearChannel> multiLinearChannels = new List<MultiLinearChannel>();
                for (int elNr = 0; elNr < headstageInfo.Item2; elNr++)
                {
                    int hardwareID = elNr + headstageNr * headstageOffset;
                    // Adding 65 maps headstage 0 to 'A', 1 to 'B' and so on, while the number
                    // after the underscore counts channels from 1.
                    string channelName = string.Format("{0}_{1}", Convert.ToChar(headstageNr + 65), elNr + 1);
                    multiLinearChannels.Add(new MultiLinearChannel(hardwareID, headstageNr * headstageOffset, channelName, headstageInfo.Item3[elNr]));
                }
                multiLinear.Add(headstageInfo.Item1, multiLinearChannels);
                headstageNr++;
            }
        }

        /// <summary>
        /// Takes hardware IDs from the layout data instead of computing them, but the offset still
        /// comes from the headstage's position in the list times headstageOffset.
        /// </summary>
        public static void CreateLayoutInfoFromHeadstageInfoNew(HeadstageChannelLayoutInfoList channelLayout, out MultiLinearLayoutInfo multiLinear, int headstageOffset)
        {
            multiLinear = new MultiLinearLayoutInfo();
            int headstageNr = 0;
            foreach (var headstageInfo in channelLayout)
            {
                List<MultiLinearChannel> multiLinearChannels = new List<MultiLinearChannel>();
                for (int elNr = 0; elNr < headstageInfo.NumberOfChannels; elNr++)
                {
                    int hardwareID = headstageInfo.HeadstageElectrodeInfos[elNr].HardwareID;
                    // The letter follows the electrode's IndexInChannelOrder (0 gives 'A'), not
                    // the headstage's position, so the letter and the offset can point to
                    // different headstages.
                    int chNr = headstageInfo.HeadstageElectrodeInfos[elNr].IndexInChannelOrder + 65;
                    string channelName = string.Format("{0}_{1}", Convert.ToChar(chNr), elNr + 1);
                    multiLinearChannels.Add(new MultiLinearChannel(hardwareID, headstageNr * headstageOffset, channelName, headstageInfo.HeadstageElectrodeInfos[elNr].ElectrodeType));
                }
                multiLinear.Add(headstageInfo.SerialNumber, multiLinearChannels);
                headstageNr++;
            }
        }

        /// <summary>
        /// Like CreateLayoutInfoFromHeadstageInfoNew, except that each channel's offset comes from
        /// channelLayout.GetOffsetFromOrderedList for its IndexInChannelOrder, so headstages do not
        /// need evenly spaced offsets.
        /// </summary>
        public static void CreateLayoutInfoFromHeadstageInfoWithVariableOffset(HeadstageChannelLayoutInfoList channelLayout, out MultiLinearLayoutInfo multiLinear)
        {
            multiLinear = new MultiLinearLayoutInfo();
            int headstageNr = 0;
            foreach (var headstageInfo in channelLayout)
            {
                List<MultiLinearChannel> multiLinearChannels = new List<MultiLinearChannel>();
                for (int elNr = 0; elNr < headstageInfo.NumberOfChannels; elNr++)
                {
                    int hardwareID = headstageInfo.HeadstageElectrodeInfos[elNr].HardwareID;
                    int chNr = headstageInfo.HeadstageElectrodeInfos[elNr].IndexInChannelOrder + 65;
                    string channelName = string.Format("{0}_{1}", Convert.ToChar(chNr), elNr + 1);
                    int offset = channelLayout.GetOffsetFromOrderedList(headstageInfo.HeadstageElectrodeInfos[elNr].IndexInChannelOrder);
                    multiLinearChannels.Add(new MultiLinearChannel(hardwareID, offset, channelName, headstageInfo.HeadstageElectrodeInfos[elNr].ElectrodeType));
                }
                multiLinear.Add(headstageInfo.SerialNumber, multiLinearChannels);
                headstageNr++;
            }
        }
    }
}
