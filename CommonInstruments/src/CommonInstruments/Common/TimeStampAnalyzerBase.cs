using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.Instruments;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;

namespace CommonInstruments
{
    /// <summary>
    /// What the spike and burst analyzers share: one in-port for spike timestamps, and the channel
    /// of every timestamp entity of the incoming stream.
    /// </summary>
    public abstract class TimeStampAnalyzerBase : DataProcessingInstrumentBase
    {
        protected bool isOfflineInstrument;

        /// <summary>
        /// Timestamp entity ID of the incoming stream to the hardware ID of its channel.
        /// </summary>
        protected Dictionary<int, int> timeStampIdToHwId = new Dictionary<int, int>();

        protected TimeStampAnalyzerBase()
        {
            Ports.AddDataInPort(this, EnPortMultiplicity.Single, EnStreamType.Timestamp);
        }

        /// <summary>
        /// The settings of the stream connected to the in-port, or null.
        /// </summary>
        public StreamSettings GetInPortStreamSettings()
        {
            return Ports.GetDataInPorts().FirstOrDefault()?.InPortStreamSettings.FirstOrDefault();
        }

        /// <summary>
        /// Maps the timestamp entities of the incoming stream to their channels and shows the
        /// selected array of its layout.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction,
            out bool notifyOutPort, bool isFromDeserialize, Branelor.DeviceTools.DeviceID deviceID)
        {
            notifyOutPort = false;
            if (changedAction == EnStreamSettingsChangedAction.StreamRemoved || args.StreamSettings == null)
            {
                timeStampIdToHwId = new Dictionary<int, int>();
                return;
            }
            var map = new Dictionary<int, int>();
            if (args.StreamSettings.InfoStream is InfoStreamTimeStamp timestamps)
            {
                foreach (InfoTimeStamp entity in timestamps.Entities.Where(e => e.SourceChannels.Count > 0))
                {
                    map[entity.ID] = entity.SourceChannels.Keys.First();
                }
            }
            timeStampIdToHwId = map;
            if (args.StreamSettings.MeaLayout != null)
            {
                ShowLayout(args.StreamSettings.MeaLayout, args.StreamSettings.SelectedArrayIndex);
            }
        }

        /// <summary>
        /// Shows the selected array of the incoming layout.
        /// </summary>
        protected abstract void ShowLayout(MeaLayout meaLayout, int arrayIndex);
    }
}
