using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using BranelorUserControls;
using LorreNia.BranelorFilterInstrument;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// Base of the filter instruments: raw electrode data comes in, the filtered (and downsampled)
    /// data goes out with the same channels. The computing is done by <see cref="DspFilter"/>, which
    /// keeps the state of each channel from one packet to the next until the filter is set again.
    /// </summary>
    public abstract class FilterInstrumentBase : SampledDataInstrumentBase
    {
        private DspFilter dspFilter;

        protected FilterInstrumentViewModelBase filterInstrumentViewModel;
        protected SampledDataStreamSettings filterStreamSettings;

        public FilterSettings FilterSettings
        {
            get => (FilterSettings)Settings;
            set => Settings = value;
        }

        /// <summary>
        /// The filter of an array.
        /// </summary>
        public virtual FilterParameter GetFilterParameter(int arrayIndex)
        {
            return FilterSettings.FilterParameters.TryGetValue(arrayIndex, out FilterParameter parameter) ? parameter : FilterSettings.FilterParameters.First().Value;
        }

        public virtual void RecalculateAndDrawFilteredData()
        {
        }

        /// <summary>
        /// Sets the filter again after the window changed it, tells the connected instruments (a new
        /// sample rate when the downsampling changed) and filters the shown data again.
        /// </summary>
        public void FilterParameterChanged()
        {
            decimal oldRate = filterStreamSettings.PhysicalUnitInfoHandler?.GetSampleRate() ?? 0;
            SetDspFilter();
            MakeInfoFromChannelStateMap();
            decimal newRate = filterStreamSettings.PhysicalUnitInfoHandler?.GetSampleRate() ?? 0;
            var action = oldRate != newRate ? EnStreamSettingsChangedAction.SampleRateChanged : EnStreamSettingsChangedAction.FilterSettingsChanged;
            DataOutPort outPort = Ports.GetDataOutPort(EnStreamType.Analog);
            outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(filterStreamSettings, outPort, action));
            SetLayout(false);
            RecalculateAndDrawFilteredData();
        }

        /// <summary>
        /// The in-port for electrode data and the out-port for the filtered data.
        /// </summary>
        protected void InitializeStreams()
        {
            Ports.AddDataInPort(this, EnPortMultiplicity.Single, EnStreamType.Analog);
            filterStreamSettings = new SampledDataStreamSettings(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Filtered Data", false)
            {
                InfoStream = new InfoStreamAnalog { DataSubType = enAnalogSubType.Signal }
            };
            AddDataOutPort(filterStreamSettings);
        }

        /// <summary>
        /// Makes the filter of the selected array for the input's sample rate (20 kHz when unknown),
        /// with the state of every channel reset.
        /// </summary>
        protected void SetDspFilter()
        {
            decimal sampleRate = InPortSampleRate > 0 ? InPortSampleRate : 20000;
            dspFilter = new DspFilter(GetFilterParameter(SelectedArrayIndex), (double)sampleRate);
        }

        protected DataPacketEventArgs GetFilteredData(RawDataPacket<int> dataPacket)
        {
            if (dspFilter == null)
            {
                SetDspFilter();
            }
            return new DataPacketEventArgs(filterStreamSettings.StreamID, dspFilter.Filter(dataPacket));
        }

        /// <summary>
        /// Sample rate of the filtered data for the given input rate.
        /// </summary>
        protected decimal GetFilteredSampleRate(decimal sampleRate)
        {
            return sampleRate / System.Math.Max(1, GetFilterParameter(SelectedArrayIndex).DownsamplingFactor);
        }

        /// <summary>
        /// The filtered stream has the selected channels of the input, at the downsampled rate.
        /// </summary>
        protected override void MakeInfoFromChannelStateMap()
        {
            StreamSettings inPortSettings = GetInPortStreamSettings();
            int factor = System.Math.Max(1, GetFilterParameter(SelectedArrayIndex).DownsamplingFactor);
            var info = new InfoStreamAnalog { DataSubType = enAnalogSubType.Signal, Stream = filterStreamSettings.StreamID.Guid };
            if (inPortSettings?.InfoStream is InfoStreamAnalog channels)
            {
                info.SourceStream = channels.Stream;
                ChannelStateMap map = inPortSettings.ChannelStateMap;
                foreach (InfoChannel channel in channels.Entities.Where(c => map == null
                    || (map.ChannelIDs.TryGetValue(c.ID, out var state) && state == ChannelStateMap.EnChannelState.Selected)))
                {
                    info.Entities.Add(new InfoChannel
                    {
                        ID = channel.ID,
                        GroupID = channel.GroupID,
                        Label = channel.Label,
                        Tick = channel.Tick * factor,
                        ConversionFactor = channel.ConversionFactor,
                        Offset = channel.Offset
                    });
                }
            }
            filterStreamSettings.InfoStream = info;
            SetInfoStreamLabel(filterStreamSettings);

            PhysicalUnitInfoHandler input = InPortSampledSettings?.PhysicalUnitInfoHandler;
            filterStreamSettings.PhysicalUnitInfoHandler = input == null ? null
                : new PhysicalUnitInfoHandler { SampleRate = input.GetSampleRate() / factor, ConversionFactor = input.GetConversionFactor() };
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            if (filterInstrumentViewModel != null)
            {
                filterInstrumentViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
            }
        }

        /// <summary>
        /// The electrode panel shows the channels that are filtered.
        /// </summary>
        protected override void InitializeMultiwellLayout(MeaLayout meaLayout)
        {
            if (filterInstrumentViewModel == null)
            {
                return;
            }
            MultiwellLayoutSettings layoutSettings = FilterSettings.MultiwellLayoutSettings;
            layoutSettings.SelectedArrayIndex = SelectedArrayIndex;
            ChannelStateMap map = GetInPortStreamSettings()?.ChannelStateMap;
            layoutSettings.InitButtonStates(meaLayout, map?.GetSelectedChannelIDs(), ButtonPanelItem.EnMeaButtonState.Checked);
            filterInstrumentViewModel.MultiwellLayoutViewModel.InitializeLayout(true, meaLayout, layoutSettings,
                ButtonPanelViewModel.EnButtonPanelType.SelectionPanel, ButtonPanelItem.EnMeaButtonState.Checked);
        }
    }
}
