using System.Linq;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.Instruments;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;

namespace CommonInstruments
{
    /// <summary>
    /// What the spike detector and the filter share: one in-port for sampled electrode data, the
    /// copies of the incoming stream settings kept in it, the out-ports that send on with the same
    /// layout and channels, and the display layout of the selected array.
    /// </summary>
    public abstract class SampledDataInstrumentBase : DataProcessingInstrumentBase
    {
        protected bool isOfflineInstrument;

        protected readonly ProgressHandler progressHandler = new ProgressHandler();

        /// <summary>
        /// The array (well) shown and processed.
        /// </summary>
        protected int SelectedArrayIndex { get; private set; }

        /// <summary>
        /// The settings of the stream connected to the data in-port, or null.
        /// </summary>
        public StreamSettings GetInPortStreamSettings()
        {
            return Ports.GetDataInPorts().FirstOrDefault()?.InPortStreamSettings.FirstOrDefault();
        }

        protected SampledDataStreamSettings InPortSampledSettings => GetInPortStreamSettings() as SampledDataStreamSettings;

        /// <summary>
        /// Sample rate of the input (Hz), or 0 when unknown.
        /// </summary>
        protected decimal InPortSampleRate => InPortSampledSettings?.PhysicalUnitInfoHandler?.GetSampleRate() ?? 0;

        protected DataOutPort AddDataOutPort(StreamSettings streamSettings)
        {
            DataOutPort port = Ports.AddDataOutPort(this, EnPortMultiplicity.Infinite, streamSettings);
            streamSettings.SetOwnPort(port);
            streamSettings.SetOriginPort(port);
            return port;
        }

        protected void SetInPortChannelStateMap(StreamSettingsChangedEventArgs args)
        {
            StreamSettings settings = FindInPortSettings(args);
            if (settings != null)
            {
                settings.ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();
            }
        }

        protected void SetInPortMeaLayout(StreamSettingsChangedEventArgs args)
        {
            StreamSettings settings = FindInPortSettings(args);
            if (settings != null)
            {
                settings.MeaLayout = args.StreamSettings.MeaLayout;
                settings.CascadedMeaLayout = args.StreamSettings.CascadedMeaLayout;
                settings.DisplayMeaLayout = args.StreamSettings.DisplayMeaLayout;
                settings.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
            }
            SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
        }

        protected void SetInPortSampledStreamSettings(StreamSettingsChangedEventArgs args)
        {
            StreamSettings settings = FindInPortSettings(args);
            if (settings == null)
            {
                return;
            }
            settings.InfoStream = args.StreamSettings.InfoStream;
            settings.DeviceID = args.StreamSettings.DeviceID;
            settings.DoesNotSendProgress = args.StreamSettings.DoesNotSendProgress;
            if (settings is SampledDataStreamSettings sampled && args.StreamSettings is SampledDataStreamSettings incoming)
            {
                sampled.PhysicalUnitInfoHandler = incoming.PhysicalUnitInfoHandler;
            }
        }

        /// <summary>
        /// Gives every out-port the layout, channels and selected array of the incoming stream.
        /// </summary>
        protected virtual void CopySettingsToOutPort(StreamSettingsChangedEventArgs args)
        {
            SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
            foreach (DataOutPort outPort in Ports.GetDataOutPorts())
            {
                StreamSettings settings = outPort.OutPortStreamSettings;
                settings.MeaLayout = args.StreamSettings.MeaLayout;
                settings.CascadedMeaLayout = args.StreamSettings.CascadedMeaLayout;
                settings.DisplayMeaLayout = args.StreamSettings.DisplayMeaLayout;
                settings.ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();
                settings.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
                settings.DeviceID = args.StreamSettings.DeviceID;
                settings.DoesNotSendProgress = args.StreamSettings.DoesNotSendProgress;
                settings.StreamID.SetSourceInstrument(ID);
            }
            MakeInfoFromChannelStateMap();
        }

        /// <summary>
        /// Takes the settings, layout and channels of the incoming stream (a new stream is followed
        /// for its progress), passes them on to the out-ports and shows the layout.
        /// </summary>
        protected void TakeInPortStreamSettings(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, bool isFromDeserialize)
        {
            SetInPortSampledStreamSettings(args);
            SetInPortMeaLayout(args);
            SetInPortChannelStateMap(args);
            if (changedAction == EnStreamSettingsChangedAction.StreamAdded)
            {
                progressHandler.AddStream(GetInPortStreamSettings());
            }
            CopySettingsToOutPort(args);
            SetLayout(isFromDeserialize);
        }

        protected void SetSelectedElectrodeArray(int arrayIndex)
        {
            SelectedArrayIndex = arrayIndex;
            StreamSettings settings = GetInPortStreamSettings();
            if (settings != null)
            {
                settings.SelectedArrayIndex = arrayIndex;
            }
        }

        /// <summary>
        /// Shows the selected array of the incoming layout in the displays.
        /// </summary>
        protected void SetLayout(bool isFromDeserialize)
        {
            MeaLayout meaLayout = GetInPortStreamSettings()?.MeaLayout;
            if (meaLayout == null)
            {
                return;
            }
            int arrayIndex = SelectedArrayIndex < meaLayout.GetNumberOfArrays() ? SelectedArrayIndex : 0;
            InitializeMultiwellLayout(meaLayout);
            UpdateDisplayLayoutTo(meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex));
        }

        /// <summary>
        /// Builds the out-port stream descriptions (and what belongs to them) from the selected channels.
        /// </summary>
        protected abstract void MakeInfoFromChannelStateMap();

        protected abstract void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout);

        /// <summary>
        /// Shows the electrodes of the layout in the instrument's electrode panel.
        /// </summary>
        protected abstract void InitializeMultiwellLayout(MeaLayout meaLayout);

        private StreamSettings FindInPortSettings(StreamSettingsChangedEventArgs args)
        {
            var inPortSettings = Ports.GetDataInPorts().FirstOrDefault()?.InPortStreamSettings;
            if (inPortSettings == null || args.StreamSettings == null)
            {
                return null;
            }
            return inPortSettings.FirstOrDefault(s => s.StreamID.Guid == args.StreamSettings.StreamID.Guid) ?? inPortSettings.FirstOrDefault();
        }
    }
}
