/*
 * Adapts a StreamSettings object to IStreamSettings so export code can ask for the selected
 * channels, electrode names, the stream Guid and the entity that carries a channel's events. Each
 * method reads the wrapped settings when it is called.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using BranelorSDK.Core.Streams;
using Branelor.DataStream;

namespace ExplorerPlugins.EvraNo.Export
{
    internal class StreamSettingsWrapper : IStreamSettings
    {
        private readonly StreamSettings settings;

        public StreamSettingsWrapper(StreamSettings aSettings)
        {
            settings = aSettings;
        }

        public List<int> GetSelectedChannelIDs()
        {
            return settings.ChannelStateMap.GetSelectedChannelIDs();
        }

        /// <summary>
        /// Keeps only the selected channels whose array, from MeaLayout.GetArrayFromHardwareID,
        /// equals SelectedArrayIndex, in the order GetSelectedChannelIDs gives them. The result is
        /// empty when none match.
        /// </summary>
        public List<int> GetSelectedChannelIDsForSelectedArray()
        {
            List<int> filteredIDs = new List<int>();

            foreach (int id in settings.ChannelStateMap.GetSelectedChannelIDs())
            {
                if (settings.MeaLayout.GetArrayFromHardwareID(id) != settings.SelectedArrayIndex)
                {
                    continue;
                }
                filteredIDs.Add(id);
            }

            return filteredIDs;
        }

        public string GetNameForElectrodeHardwareID(int id)
        {
            return settings.MeaLayout.GetElectrodeFromHardwareID(id).Name;
        }

        public Guid GetStreamGuid()
        {
            return settings.StreamID.Guid;
        }

        /// <summary>
        /// For timestamp and segment detection streams, returns the key of the first entity whose
        /// SourceChannels contain the hardware ID. For other stream types, or when no entity
        /// matches, the hardware ID itself is returned. Example: if entity 4 lists channel 12 as a
        /// source, 12 maps to 4, while an unlisted channel 13 maps to 13.
        /// </summary>
        public int GetEntityIDForHardwareID(int id)
        {
            switch (settings.InfoStream.StreamType)
            {
                case enStreamType.DETECT_TIMESTAMPS:
                    KeyValuePair<int, InfoTimeStamp> entityForChPair = ((InfoStreamTimeStamp)settings.InfoStream).Entities.GetItems().FirstOrDefault(aKeyValue => aKeyValue.Value.SourceChannels.ContainsKey(id)) ;
                    // FirstOrDefault yields the default pair when nothing matches, so equality
                    // with the default pair marks the no-match case.
                    if (!entityForChPair.Equals(default(KeyValuePair<int, InfoTimeStamp>)))
                    {
                        return entityForChPair.Key;
                    }
                    break;
                case enStreamType.DETECT_SEGMENTS:
                    KeyValuePair<int, InfoSegment> entityForChSegment = ((InfoStreamSegment)settings.InfoStream).Entities.GetItems().FirstOrDefault(aKeyValue => aKeyValue.Value.SourceChannels.ContainsKey(id));
                    if (!entityForChSegment.Equals(default(KeyValuePair<int, InfoSegment>)))
                    {
                        return entityForChSegment.Key;
                    }
                    break;
                default:
                    break;
            }

            return id;
        }
    }
}
