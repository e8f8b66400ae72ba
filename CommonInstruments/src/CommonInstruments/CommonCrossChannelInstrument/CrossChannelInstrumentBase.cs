using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using CaldaNor;
using WelraTra.Helper;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    /// <summary>
    /// Base of the cross-channel instruments: raw electrode data comes in, and out go channels
    /// made across the input channels, each a weighted sum of them (<see cref="CrossChannelOperation"/>);
    /// by default the common average reference of the selected channels of the shown array. The
    /// output stream describes the output channels; their layout is shown next to the input's.
    /// </summary>
    public abstract class CrossChannelInstrumentBase : SampledDataInstrumentBase
    {
        protected CrossChannelInstrumentViewModelBase crossChannelInstrumentViewModel;
        protected SampledDataStreamSettings crossChannelStreamSettings;

        public CrossChannelSettings CrossChannelSettings
        {
            get => (CrossChannelSettings)Settings;
            set => Settings = value;
        }

        /// <summary>
        /// The display cells and names of the output channels; null before an input is connected.
        /// </summary>
        public IChannelLayoutDescription OutputChannelLayout { get; private set; }

        /// <summary>
        /// The output channels made now.
        /// </summary>
        public List<CrossChannelDefinition> OutputChannels { get; private set; } = new List<CrossChannelDefinition>();

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            ResultTuple result = CrossChannelSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out CrossChannelSettings settings);
            if (settings != null)
            {
                CrossChannelSettings = settings;
                UserDefinedInstrumentName = settings.UserDefinedName;
                if (crossChannelInstrumentViewModel != null)
                {
                    crossChannelInstrumentViewModel.UserDefinedInstrumentName = settings.UserDefinedName;
                }
            }
            return result;
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            if (crossChannelInstrumentViewModel != null)
            {
                crossChannelInstrumentViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
            }
        }

        /// <summary>
        /// The in-port for electrode data and the out-port for the output channels.
        /// </summary>
        protected void InitializeStreams()
        {
            Ports.AddDataInPort(this, EnPortMultiplicity.Single, EnStreamType.Analog);
            crossChannelStreamSettings = new SampledDataStreamSettings(EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Cross-Channel Data", false)
            {
                InfoStream = new InfoStreamAnalog { DataSubType = enAnalogSubType.Signal }
            };
            AddDataOutPort(crossChannelStreamSettings);
        }

        /// <summary>
        /// The output channels of a packet of input data.
        /// </summary>
        protected DataPacketEventArgs GetCrossChannelData(RawDataPacket<int> dataPacket)
        {
            return new DataPacketEventArgs(crossChannelStreamSettings.StreamID, CrossChannelOperation.Apply(dataPacket, OutputChannels));
        }

        protected override void CopySettingsToOutPort(StreamSettingsChangedEventArgs args)
        {
            PhysicalUnitInfoHandler units = (args.StreamSettings as SampledDataStreamSettings)?.PhysicalUnitInfoHandler;
            crossChannelStreamSettings.PhysicalUnitInfoHandler = units == null ? null
                : new PhysicalUnitInfoHandler { SampleRate = units.GetSampleRate(), ConversionFactor = units.GetConversionFactor() };
            base.CopySettingsToOutPort(args);
        }

        /// <summary>
        /// Makes the output channels: the common average reference of the selected input channels
        /// of the shown array, or the channels of the settings when they are used and fit the
        /// input; and describes them: stream entities (with
        /// the first input's sample interval and conversion factor, and the weighted sum of the
        /// input offsets), all channels selected, and their display layout.
        /// </summary>
        protected override void MakeInfoFromChannelStateMap()
        {
            StreamSettings inPortSettings = GetInPortStreamSettings();
            var info = new InfoStreamAnalog { DataSubType = enAnalogSubType.Signal, Stream = crossChannelStreamSettings.StreamID.Guid };
            var inputs = inPortSettings?.InfoStream as InfoStreamAnalog;
            if (inputs == null)
            {
                crossChannelStreamSettings.InfoStream = info;
                OutputChannels = new List<CrossChannelDefinition>();
                OutputChannelLayout = null;
                return;
            }
            info.SourceStream = inputs.Stream;

            ChannelStateMap map = inPortSettings.ChannelStateMap;
            DisplayElectrodeArrayLayout displayLayout = inPortSettings.MeaLayout?.GetDisplayElectrodeArrayLayout(SelectedArrayIndex);
            Dictionary<int, List<Tuple<int, int>>> slots = displayLayout?.GetChannelSlotLayout(false) ?? new Dictionary<int, List<Tuple<int, int>>>();
            List<int> channels = inputs.Entities
                .Where(c => map == null || (map.ChannelIDs.TryGetValue(c.ID, out var state) && state == ChannelStateMap.EnChannelState.Selected))
                .Where(c => displayLayout == null || slots.ContainsKey(c.ID))
                .Select(c => c.ID).ToList();
            OutputChannels = !CrossChannelSettings.UseCommonAverageReference && CrossChannelOperation.Fits(CrossChannelSettings.OutputChannels, channels)
                ? CrossChannelSettings.OutputChannels
                : CrossChannelOperation.CommonAverageReference(channels,
                    id => inputs.Entities.GetItem(id).Label,
                    id => slots.TryGetValue(id, out var cells) ? cells.First() : Tuple.Create(0, channels.IndexOf(id)));

            foreach (CrossChannelDefinition definition in OutputChannels)
            {
                InfoChannel first = inputs.Entities.GetItem(definition.Weights.Keys.First());
                info.Entities.Add(new InfoChannel
                {
                    ID = definition.ID,
                    GroupID = first.GroupID,
                    Label = definition.Label,
                    Tick = first.Tick,
                    ConversionFactor = first.ConversionFactor,
                    Offset = (int)Math.Round(definition.Weights.Sum(w => w.Value * inputs.Entities.GetItem(w.Key).Offset))
                });
            }
            crossChannelStreamSettings.InfoStream = info;
            crossChannelStreamSettings.ChannelStateMap = new ChannelStateMap(OutputChannels.Select(d => d.ID), ChannelStateMap.EnChannelState.Selected);
            SetInfoStreamLabel(crossChannelStreamSettings);

            var layout = new ChannelLayoutDescription();
            List<CrossChannelDefinition> outputs = OutputChannels;
            layout.SetAllData(outputs.Count == 0 ? 0 : outputs.Max(d => d.Row) + 1, outputs.Count == 0 ? 0 : outputs.Max(d => d.Column) + 1,
                outputs.ToDictionary(d => d.ID, d => new List<Tuple<int, int>> { Tuple.Create(d.Row, d.Column) }),
                outputs.ToDictionary(d => d.ID, d => d.Label));
            OutputChannelLayout = layout;
        }

        /// <summary>
        /// Shows the input array and the output channels.
        /// </summary>
        protected override void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout)
        {
            if (crossChannelInstrumentViewModel == null)
            {
                return;
            }
            string arrayName = GetInPortStreamSettings()?.MeaLayout?.GetArrayNameFromArrayIndex(SelectedArrayIndex) ?? string.Empty;
            IChannelLayoutDescription outputLayout = OutputChannelLayout;
            UIAction.Invoke(() =>
            {
                crossChannelInstrumentViewModel.InputChannelLayoutChangedTo(displayLayout, arrayName);
                crossChannelInstrumentViewModel.OutputChannelLayoutChangeTo(outputLayout);
            });
        }

        /// <summary>
        /// The window has no electrode panel.
        /// </summary>
        protected override void InitializeMultiwellLayout(MeaLayout meaLayout)
        {
        }
    }
}
