// Stand-in for the missing BranelorSDK library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports;

namespace BranelorSDK.Core.Streams
{
    /// <summary>
    /// Kind of data a stream carries. The first-commit files name one kind under several names; the
    /// second and later names are aliases of the first name of their group (see the README of the
    /// stand-ins), so that a port, a connection or a recorded stream written under one name is found
    /// under the others.
    /// </summary>
    public enum EnStreamType
    {
        /// <summary>Sampled electrode (or analog input) signal.</summary>
        Analog = 0,
        AnalogRawData = Analog,
        AnalogData = Analog,
        AnalogStream = Analog,
        BRANELOR_DATA = Analog,
        SampledData = Analog,
        SampledAnalog = Analog,
        SampledDigitalRaw = Analog,

        /// <summary>High-pass filtered signal of older setups.</summary>
        AnalogHighPass = 1,

        /// <summary>Spike timestamps.</summary>
        Timestamp = 2,
        BRANELOR_SPIKE_TIMESTAMPS = Timestamp,
        eSpikeStream = Timestamp,

        /// <summary>Spike cutouts (waveform segments around a spike).</summary>
        Cutout = 3,
        BRANELOR_SPIKE_WAVEFORMS = Cutout,
        Spike = Cutout,

        /// <summary>Burst streams.</summary>
        eBurstStream = 4,

        /// <summary>Event (trigger) timestamps.</summary>
        Events = 5,
        EventData = Events,
        Event = Events,
        MC_Event = Events,
        Trigger = Events,
        Binary = Events,

        /// <summary>Sweeps: segments cut around triggers.</summary>
        MC_RawData = 6,
        MC_Segment = MC_RawData,
        MEA = MC_RawData,
        Sweep = MC_RawData,
        INSTRUMENT_INTERNAL = MC_RawData,

        /// <summary>Averages of sweeps.</summary>
        MC_RawDataAverager = 7,
        INSTRUMENT_INTERNAL_AVERAGE = MC_RawDataAverager,

        Audio = 8,
        VideoTimeStamp = 9
    }

    /// <summary>
    /// Sub kind of a stream. Aliases as in <see cref="EnStreamType"/>. Any matches every sub kind when
    /// a port is looked up.
    /// </summary>
    public enum EnStreamSpecificType
    {
        Any = 0,

        /// <summary>Electrode raw data.</summary>
        ElectrodeData = 1,
        Raw = ElectrodeData,
        SampledElectrodeRaw = ElectrodeData,
        AnalogRawData = ElectrodeData,

        /// <summary>Analog (auxiliary) inputs.</summary>
        Auxiliary = 2,
        SampledAnalogRaw = Auxiliary,

        /// <summary>Digital inputs.</summary>
        Digital = 3,
        SampledDigitalRaw = Digital,

        Sensor0 = 4,
        Sensor1 = 5,

        /// <summary>Spike timestamps relative to the recording start.</summary>
        RelativeSpikes = 6,
        eSpikeStream = RelativeSpikes,

        /// <summary>Cutouts extracted around spikes.</summary>
        ExtractedCutout = 7,
        SpikeDefault = ExtractedCutout,

        eBurstStream = 8,

        /// <summary>Events.</summary>
        EventData = 9,
        EventDefault = EventData,
        Filtered = EventData,
        MC_Event_Trigger = EventData,
        Trigger = EventData,

        /// <summary>Sweeps.</summary>
        MC_RawData_Sweep = 10,
        Signal = MC_RawData_Sweep,
        SweepDefault = MC_RawData_Sweep,
        INTERNAL_INTERNAL = MC_RawData_Sweep,

        /// <summary>Averages of sweeps.</summary>
        MC_RawData_Average = 11,
        SpikeHunterSerialized = MC_RawData_Average,

        /// <summary>High-pass filtered spike band.</summary>
        Spike = 12,

        /// <summary>Streams made up by an instrument (test signals).</summary>
        Artificial = 13,

        /// <summary>Average sweep outputs that the shell does not reconnect after loading a setup.</summary>
        AverageSweep = 14
    }

    /// <summary>
    /// Identifies one stream: its own Guid, its kind and the instrument it comes from. Two IDs are
    /// equal when their Guids are.
    /// </summary>
    public class StreamID
    {
        public StreamID(EnStreamType streamType, EnStreamSpecificType specificType, string name)
        {
            Guid = Guid.NewGuid();
            StreamType = streamType;
            SpecificType = specificType;
            Name = name ?? string.Empty;
        }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public EnStreamType StreamType { get; set; }

        public EnStreamSpecificType SpecificType { get; set; }

        /// <summary>
        /// The instrument that sends the stream (null until it is set).
        /// </summary>
        public InstrumentID SourceInstrumentID { get; private set; }

        public void SetSourceInstrument(InstrumentID sourceInstrumentID)
        {
            SourceInstrumentID = sourceInstrumentID;
        }

        public override bool Equals(object obj)
        {
            return obj is StreamID other && other.Guid == Guid;
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        public override string ToString()
        {
            return $"{Name} ({StreamType}/{SpecificType})";
        }
    }

    /// <summary>
    /// Description of a stream as an out-port sends it and an in-port keeps it: ID, layout, channel
    /// states and stream info.
    /// </summary>
    public class StreamSettings
    {
        public StreamSettings(EnStreamType streamType, EnStreamSpecificType specificType, string displayedName, bool isFullyIntegrated)
        {
            StreamID = new StreamID(streamType, specificType, displayedName);
            IsFullyIntegrated = isFullyIntegrated;
        }

        public StreamSettings(EnStreamType streamType, EnStreamSpecificType specificType, string displayedName, PortID originPortID)
            : this(streamType, specificType, displayedName, false)
        {
            OriginPortID = originPortID;
        }

        public StreamID StreamID { get; private set; }

        /// <summary>
        /// True for a stream that is kept only inside an instrument (a cache stream) rather than
        /// offered on its own.
        /// </summary>
        public bool IsFullyIntegrated { get; }

        public InfoStreamBase InfoStream { get; set; }

        public MeaLayout MeaLayout { get; set; }

        public MeaLayout CascadedMeaLayout { get; set; }

        public DisplayElectrodeArrayLayout DisplayMeaLayout { get; set; }

        public ChannelStateMap ChannelStateMap { get; set; }

        public int SelectedArrayIndex { get; set; }

        public DeviceID DeviceID { get; set; }

        /// <summary>
        /// True for a stream that sends no progress events; progress tracking then ignores it.
        /// </summary>
        public bool DoesNotSendProgress { get; set; }

        /// <summary>
        /// The port the stream first came out of.
        /// </summary>
        public PortID OriginPortID { get; private set; }

        /// <summary>
        /// The out-port that sends this stream now.
        /// </summary>
        public PortID OwnPortID { get; private set; }

        public void SetOwnPort(Port port)
        {
            OwnPortID = port?.PortID;
        }

        public void SetOriginPort(Port port)
        {
            OriginPortID = port?.PortID;
        }

        /// <summary>
        /// The first MEA layout found in the settings (the recording's layout), or null.
        /// </summary>
        public static MeaLayout GetMeaLayout(IEnumerable<StreamSettings> allSettings)
        {
            return allSettings?.FirstOrDefault(s => s?.MeaLayout != null)?.MeaLayout;
        }

        /// <summary>
        /// A copy for an in-port: same stream ID, layout and info, own channel state map, so the
        /// receiver can change its copy without touching the sender's settings.
        /// </summary>
        public StreamSettings Copy()
        {
            var copy = (StreamSettings)MemberwiseClone();
            copy.ChannelStateMap = ChannelStateMap?.Copy();
            return copy;
        }
    }

    /// <summary>
    /// Settings of a sampled stream; adds the physical unit handler (sample rate, conversion factor).
    /// </summary>
    public class SampledDataStreamSettings : StreamSettings
    {
        public SampledDataStreamSettings(EnStreamType streamType, EnStreamSpecificType subType, string name, bool isCacheStream)
            : base(streamType, subType, name, isCacheStream)
        {
        }

        public SampledDataStreamSettings(EnStreamType streamType, EnStreamSpecificType specificType, string displayedName)
            : base(streamType, specificType, displayedName, false)
        {
        }

        public PhysicalUnitInfoHandler PhysicalUnitInfoHandler { get; set; }
    }

    /// <summary>
    /// State of each channel (hardware ID) of a stream.
    /// </summary>
    public class ChannelStateMap
    {
        /// <summary>
        /// Channel states. The files use several names for "selected" and for "not selected"; they are
        /// aliases: a channel an explorer marks Selected is ChannelSelectedVisible for the filter and
        /// Enabled for the cross-channel view, and Available, Deselected and NotSelected all mean a
        /// channel that exists but is not selected.
        /// </summary>
        public enum EnChannelState
        {
            Available = 0,
            Deselected = Available,
            NotSelected = Available,

            Selected = 1,
            ChannelSelectedVisible = Selected,
            Enabled = Selected
        }

        public ChannelStateMap()
        {
            ChannelIDs = new Dictionary<int, EnChannelState>();
        }

        /// <summary>
        /// Creates a map of the given channels, all with one state.
        /// </summary>
        public ChannelStateMap(IEnumerable<int> channelIDs, EnChannelState state) : this()
        {
            foreach (int id in channelIDs)
            {
                ChannelIDs[id] = state;
            }
        }

        /// <summary>
        /// State per hardware ID.
        /// </summary>
        public Dictionary<int, EnChannelState> ChannelIDs { get; private set; }

        public ChannelStateMap Copy()
        {
            var copy = new ChannelStateMap();
            foreach (var pair in ChannelIDs)
            {
                copy.ChannelIDs.Add(pair.Key, pair.Value);
            }
            return copy;
        }

        /// <summary>
        /// Sets the state of every channel of this map from the selection of <paramref name="selection"/>:
        /// channels selected there become Selected, all others Available.
        /// </summary>
        public void GenerateMapWithSelection(ChannelStateMap selection)
        {
            foreach (int id in ChannelIDs.Keys.ToList())
            {
                bool selected = selection != null && selection.ChannelIDs.TryGetValue(id, out EnChannelState state) && state == EnChannelState.Selected;
                ChannelIDs[id] = selected ? EnChannelState.Selected : EnChannelState.Available;
            }
        }

        /// <summary>
        /// Hardware IDs of the selected channels, in ascending order.
        /// </summary>
        public List<int> GetSelectedChannelIDs()
        {
            return ChannelIDs.Where(p => p.Value == EnChannelState.Selected).Select(p => p.Key).OrderBy(id => id).ToList();
        }

        public int GetNumberOfChannels()
        {
            return ChannelIDs.Count;
        }
    }

    /// <summary>
    /// A packet of sampled data (one chunk per channel).
    /// </summary>
    public class DataPacketEventArgs : DataEventArgs
    {
        public DataPacketEventArgs(StreamID streamID, RawDataPacket<int> dataPacket) : base(streamID)
        {
            DataPacket = dataPacket;
        }

        public RawDataPacket<int> DataPacket { get; }
    }

    /// <summary>
    /// Segments (sweeps or cutouts) of a time interval, per entity.
    /// </summary>
    public class DataSweepsEventArgs : DataEventArgs
    {
        public DataSweepsEventArgs(StreamID streamID, long from, long to, Dictionary<int, List<DataSegment<int>>> segments) : base(streamID)
        {
            From = from;
            To = to;
            Segments = segments ?? new Dictionary<int, List<DataSegment<int>>>();
        }

        public long From { get; }

        public long To { get; }

        public Dictionary<int, List<DataSegment<int>>> Segments { get; }
    }

    /// <summary>
    /// One segment (sweep) of one entity.
    /// </summary>
    public class DataSegmentEventArgs : DataEventArgs
    {
        public DataSegmentEventArgs(StreamID streamID, DataSegment<int> segment) : base(streamID)
        {
            Segment = segment;
        }

        public DataSegment<int> Segment { get; }
    }

    /// <summary>
    /// One average of sweeps.
    /// </summary>
    public class DataAverageEventArgs : DataEventArgs
    {
        public DataAverageEventArgs(StreamID streamID, DataAverage<int> average) : base(streamID)
        {
            Average = average;
        }

        public DataAverage<int> Average { get; }
    }

    /// <summary>
    /// A stream of a data file as the open-file dialogs list it.
    /// </summary>
    public class FileStreamInfo
    {
        public StreamID StreamID { get; set; }

        public Guid SourceInstrumentGuid { get; set; }

        public int SourceInstrumentInstance { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            return Description ?? string.Empty;
        }
    }

    /// <summary>
    /// A file stream together with a second stream of the same source instrument.
    /// </summary>
    public class ExtendedFileStreamInfo : FileStreamInfo
    {
        public StreamID SecondStreamID { get; set; }
    }
}
