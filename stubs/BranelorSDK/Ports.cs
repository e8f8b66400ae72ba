// Stand-in for the missing BranelorSDK library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports.PortTypes;
using BranelorSDK.Core.Streams;
using CaldaNor;

namespace BranelorSDK.Core.Ports.PortTypes
{
    /// <summary>
    /// Direction and kind of a port.
    /// </summary>
    public enum EnPortType
    {
        DataIn,
        DataOut
    }
}

namespace BranelorSDK.Core.Ports
{
    /// <summary>
    /// How many connections a port takes.
    /// </summary>
    public enum EnPortMultiplicity
    {
        Single,
        Infinite
    }

    /// <summary>
    /// Identifies a data port by its instrument, stream kind and direction.
    /// </summary>
    public class PortID
    {
        public PortID(IMultichannelSuiteInstrument parentInstrument, EnStreamType streamType, EnStreamSpecificType streamSpecificType, EnPortType portType)
        {
            ParentInstrument = parentInstrument;
            StreamType = streamType;
            StreamSpecificType = streamSpecificType;
            PortType = portType;
        }

        public IMultichannelSuiteInstrument ParentInstrument { get; }

        public EnStreamType StreamType { get; }

        public EnStreamSpecificType StreamSpecificType { get; }

        public EnPortType PortType { get; }

        public override bool Equals(object obj)
        {
            return obj is PortID other && ReferenceEquals(other.ParentInstrument, ParentInstrument) && other.StreamType == StreamType
                && other.StreamSpecificType == StreamSpecificType && other.PortType == PortType;
        }

        public override int GetHashCode()
        {
            return ((int)StreamType * 31 + (int)StreamSpecificType) * 2 + (int)PortType;
        }
    }

    /// <summary>
    /// Base of the data ports of an instrument.
    /// </summary>
    public abstract class Port
    {
        protected Port(PortID portID, EnPortMultiplicity multiplicity)
        {
            PortID = portID;
            Multiplicity = multiplicity;
        }

        public PortID PortID { get; }

        public IMultichannelSuiteInstrument ParentInstrument => PortID.ParentInstrument;

        public EnPortMultiplicity Multiplicity { get; }
    }

    /// <summary>
    /// Receiving end of a data connection. It keeps a copy of the settings of every stream connected
    /// to it and hands what arrives to its instrument: data to the data processing (continuous work,
    /// or triggered work on a trigger port), explorer packets to the explorer handlers, settings
    /// changes to HandleInPortStreamSettingsChanged.
    /// </summary>
    public class DataInPort : Port
    {
        private readonly List<DataOutPort> connectedOutPorts = new List<DataOutPort>();

        internal DataInPort(PortID portID, EnPortMultiplicity multiplicity, int triggerIndex) : base(portID, multiplicity)
        {
            TriggerIndex = triggerIndex;
            InPortStreamSettings = new List<StreamSettings>();
        }

        /// <summary>
        /// Settings of the streams connected to this port (the receiver's own copies).
        /// </summary>
        public List<StreamSettings> InPortStreamSettings { get; }

        /// <summary>
        /// Index of the trigger this port feeds, or -1 for a data port.
        /// </summary>
        public int TriggerIndex { get; }

        public bool IsTriggerPort => TriggerIndex >= 0;

        public IReadOnlyList<DataOutPort> ConnectedOutPorts => connectedOutPorts;

        /// <summary>
        /// Raised for every data packet (also stop packets) that arrives.
        /// </summary>
        public event Action<DataInPort, DataEventArgs> EvtDataReceived;

        public event Action<DataInPort, ProgressEventArgs> EvtFirstData;

        public event Action<DataInPort, ProgressEventArgs> EvtProgress;

        public event Action<DataInPort, StreamSettingsChangedEventArgs> EvtStreamSettingsChanged;

        internal void AddConnection(DataOutPort outPort)
        {
            if (!connectedOutPorts.Contains(outPort))
            {
                connectedOutPorts.Add(outPort);
            }
        }

        internal void RemoveConnection(DataOutPort outPort)
        {
            connectedOutPorts.Remove(outPort);
        }

        internal void ReceiveData(DataEventArgs args)
        {
            EvtDataReceived?.Invoke(this, args);
            (ParentInstrument as InstrumentBase)?.ReceiveData(this, args);
        }

        internal void ReceiveFirstData(ProgressEventArgs args)
        {
            EvtFirstData?.Invoke(this, args);
        }

        internal void ReceiveProgress(ProgressEventArgs args)
        {
            EvtProgress?.Invoke(this, args);
        }

        internal void ReceiveExplorerStarted(long startTime)
        {
            (ParentInstrument as InstrumentBase)?.ReceiveExplorerStarted(startTime);
        }

        internal void ReceiveExplorerDataPacket(DataEventArgs args)
        {
            (ParentInstrument as InstrumentBase)?.ReceiveExplorerDataPacket(args);
        }

        internal void ReceiveExplorerFinished()
        {
            (ParentInstrument as InstrumentBase)?.ReceiveExplorerFinished();
        }

        internal void ReceiveExplorerXAxisPosition(ExplorerXAxisPositionEventArgs args)
        {
            (ParentInstrument as InstrumentBase)?.ReceiveExplorerXAxisPosition(args);
        }

        internal void ReceiveExplorerEventDataFromFile(object args)
        {
            (ParentInstrument as InstrumentBase)?.ReceiveExplorerEventDataFromFile(args);
        }

        /// <summary>
        /// Keeps the stream list in step (a copy is added for StreamAdded and removed for
        /// StreamRemoved), then lets the instrument handle the change.
        /// </summary>
        internal void ReceiveStreamSettingsChanged(StreamSettingsChangedEventArgs args)
        {
            if (args.StreamSettings != null)
            {
                int index = InPortStreamSettings.FindIndex(s => s.StreamID.Guid == args.StreamSettings.StreamID.Guid);
                if (args.ChangedAction == EnStreamSettingsChangedAction.StreamAdded)
                {
                    if (index >= 0)
                    {
                        InPortStreamSettings[index] = args.StreamSettings.Copy();
                    }
                    else
                    {
                        InPortStreamSettings.Add(args.StreamSettings.Copy());
                    }
                }
                else if (args.ChangedAction == EnStreamSettingsChangedAction.StreamRemoved && index >= 0)
                {
                    InPortStreamSettings.RemoveAt(index);
                }
            }
            EvtStreamSettingsChanged?.Invoke(this, args);
            (ParentInstrument as InstrumentBase)?.ReceiveStreamSettingsChanged(this, args);
        }
    }

    /// <summary>
    /// Sending end of a data connection. Everything sent goes to each connected in-port in the order
    /// of connection, on the caller's thread.
    /// </summary>
    public class DataOutPort : Port
    {
        private readonly List<DataInPort> connectedInPorts = new List<DataInPort>();

        internal DataOutPort(PortID portID, EnPortMultiplicity multiplicity, StreamSettings streamSettings) : base(portID, multiplicity)
        {
            OutPortStreamSettings = streamSettings;
        }

        /// <summary>
        /// Settings of the stream this port sends.
        /// </summary>
        public StreamSettings OutPortStreamSettings { get; set; }

        public IReadOnlyList<DataInPort> ConnectedInPorts => connectedInPorts;

        /// <summary>
        /// Raised when the owner sends progress, whether or not anything is connected.
        /// </summary>
        public event Action<DataOutPort, ProgressEventArgs> EvtProgress;

        /// <summary>
        /// Connects an in-port; it receives the stream settings with StreamAdded.
        /// </summary>
        public ResultTuple Connect(DataInPort inPort)
        {
            if (inPort == null)
            {
                return ResultTuple.CreateFailTuple("No in-port to connect");
            }
            if (connectedInPorts.Contains(inPort))
            {
                return ResultTuple.CreateFailTuple("The ports are already connected");
            }
            if (Multiplicity == EnPortMultiplicity.Single && connectedInPorts.Count > 0)
            {
                return ResultTuple.CreateFailTuple("The out-port takes only one connection");
            }
            if (inPort.Multiplicity == EnPortMultiplicity.Single && inPort.ConnectedOutPorts.Count > 0)
            {
                return ResultTuple.CreateFailTuple("The in-port takes only one connection");
            }
            connectedInPorts.Add(inPort);
            inPort.AddConnection(this);
            inPort.ReceiveStreamSettingsChanged(new StreamSettingsChangedEventArgs(OutPortStreamSettings, this, EnStreamSettingsChangedAction.StreamAdded));
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Disconnects an in-port; it receives the stream settings with StreamRemoved first.
        /// </summary>
        public ResultTuple Disconnect(DataInPort inPort)
        {
            if (inPort == null || !connectedInPorts.Contains(inPort))
            {
                return ResultTuple.CreateFailTuple("The ports are not connected");
            }
            inPort.ReceiveStreamSettingsChanged(new StreamSettingsChangedEventArgs(OutPortStreamSettings, this, EnStreamSettingsChangedAction.StreamRemoved));
            connectedInPorts.Remove(inPort);
            inPort.RemoveConnection(this);
            return ResultTuple.CreateOkTuple();
        }

        public void DisconnectAll()
        {
            foreach (DataInPort inPort in connectedInPorts.ToList())
            {
                Disconnect(inPort);
            }
        }

        public void SendEvtNewData(DataPacketEventArgs args) => SendData(args);

        public void SendEvtNewDataSweeps(DataSweepsEventArgs args) => SendData(args);

        public void SendEvtNewDataAverage(DataAverageEventArgs args) => SendData(args);

        public void SendEvtNewSpikeTimestamps(SpikeTimestampsEventArgs args) => SendData(args);

        public void SendEvtNewEventTimestamps(EventTimestampsEventArgs args) => SendData(args);

        public void SendEvtNewTriggerTimestamps(TriggerTimestampsEventArgs args) => SendData(args);

        public void SendEvtStopPacket(StopPacketEventsArgs args) => SendData(args);

        public void SendEvtFirstData(ProgressEventArgs args)
        {
            foreach (DataInPort inPort in connectedInPorts.ToList())
            {
                inPort.ReceiveFirstData(args);
            }
        }

        public void SendEvtProgress(ProgressEventArgs args)
        {
            EvtProgress?.Invoke(this, args);
            foreach (DataInPort inPort in connectedInPorts.ToList())
            {
                inPort.ReceiveProgress(args);
            }
        }

        public void SendEvtExplorerStarted(long startTime)
        {
            foreach (DataInPort inPort in connectedInPorts.ToList())
            {
                inPort.ReceiveExplorerStarted(startTime);
            }
        }

        public void SendEvtExplorerDatapacket(DataEventArgs args)
        {
            foreach (DataInPort inPort in connectedInPorts.ToList())
            {
                inPort.ReceiveExplorerDataPacket(args);
            }
        }

        public void SendEvtExplorerFinished()
        {
            foreach (DataInPort inPort in connectedInPorts.ToList())
            {
                inPort.ReceiveExplorerFinished();
            }
        }

        public void SendEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs args)
        {
            foreach (DataInPort inPort in connectedInPorts.ToList())
            {
                inPort.ReceiveExplorerXAxisPosition(args);
            }
        }

        /// <summary>
        /// Passes events an explorer read from an extra event file.
        /// </summary>
        public void SendEvtExplorerEventDataFromFile(object args)
        {
            foreach (DataInPort inPort in connectedInPorts.ToList())
            {
                inPort.ReceiveExplorerEventDataFromFile(args);
            }
        }

        public void SendEvtStreamSettingsChanged(StreamSettingsChangedEventArgs args)
        {
            foreach (DataInPort inPort in connectedInPorts.ToList())
            {
                inPort.ReceiveStreamSettingsChanged(args);
            }
        }

        private void SendData(DataEventArgs args)
        {
            foreach (DataInPort inPort in connectedInPorts.ToList())
            {
                inPort.ReceiveData(args);
            }
        }
    }

    /// <summary>
    /// The data ports of one instrument.
    /// </summary>
    public class PortCollection
    {
        private readonly List<DataInPort> inPorts = new List<DataInPort>();
        private readonly List<DataOutPort> outPorts = new List<DataOutPort>();

        /// <summary>
        /// Adds an out-port sending the given stream.
        /// </summary>
        public DataOutPort AddDataOutPort(IMultichannelSuiteInstrument parentInstrument, EnPortMultiplicity multiplicity, StreamSettings streamSettings)
        {
            var portID = new PortID(parentInstrument, streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType, EnPortType.DataOut);
            var port = new DataOutPort(portID, multiplicity, streamSettings);
            outPorts.Add(port);
            return port;
        }

        /// <summary>
        /// Adds an in-port for data processed continuously.
        /// </summary>
        public DataInPort AddDataInPort(IMultichannelSuiteInstrument parentInstrument, EnPortMultiplicity multiplicity, EnStreamType streamType, EnStreamSpecificType specificType = EnStreamSpecificType.Any)
        {
            var port = new DataInPort(new PortID(parentInstrument, streamType, specificType, EnPortType.DataIn), multiplicity, -1);
            inPorts.Add(port);
            return port;
        }

        /// <summary>
        /// Adds an in-port whose data goes to the triggered work, with the next trigger index.
        /// </summary>
        public DataInPort AddTriggerInPort(IMultichannelSuiteInstrument parentInstrument, EnPortMultiplicity multiplicity, EnStreamType streamType, EnStreamSpecificType specificType = EnStreamSpecificType.Any)
        {
            int triggerIndex = inPorts.Count(p => p.IsTriggerPort);
            var port = new DataInPort(new PortID(parentInstrument, streamType, specificType, EnPortType.DataIn), multiplicity, triggerIndex);
            inPorts.Add(port);
            return port;
        }

        /// <summary>
        /// Removes an out-port after disconnecting it from every in-port.
        /// </summary>
        public void RemoveDataOutPort(Port port)
        {
            if (port is DataOutPort outPort && outPorts.Remove(outPort))
            {
                outPort.DisconnectAll();
            }
        }

        /// <summary>
        /// The first out-port of the stream type, or null.
        /// </summary>
        public DataOutPort GetDataOutPort(EnStreamType streamType)
        {
            return outPorts.FirstOrDefault(p => p.PortID.StreamType == streamType);
        }

        /// <summary>
        /// The first out-port of the stream type and specific type (Any matches every specific type), or null.
        /// </summary>
        public DataOutPort GetDataOutPort(EnStreamType streamType, EnStreamSpecificType specificType)
        {
            return outPorts.FirstOrDefault(p => p.PortID.StreamType == streamType
                && (specificType == EnStreamSpecificType.Any || p.PortID.StreamSpecificType == EnStreamSpecificType.Any || p.PortID.StreamSpecificType == specificType));
        }

        public List<DataOutPort> GetDataOutPorts()
        {
            return outPorts.ToList();
        }

        /// <summary>
        /// The first in-port of the stream type, or null.
        /// </summary>
        public DataInPort GetDataInPort(EnStreamType streamType)
        {
            return inPorts.FirstOrDefault(p => p.PortID.StreamType == streamType);
        }

        public List<DataInPort> GetDataInPorts()
        {
            return inPorts.ToList();
        }
    }

    /// <summary>
    /// What a stream settings change is about. The files name several changes under more than one
    /// name; the later names are aliases of the first name of their group, so that the name an
    /// explorer or the port sends meets the name each receiver's switch handles:
    /// StreamAdded (sent on Connect) = Open (spike detector) = InPortStreamSettingsCreated (PSTH) =
    /// NewConnectionNewMaster (sweep analyzer); StreamRemoved (sent on Disconnect) = Close =
    /// InPortStreamSettingsReset; SelectedArrayChanged (raw data explorer) = SelectedArrayIndex (spike
    /// explorer) = AllowedElectrodesChanged (sweep explorer) = MeaLayoutSet (filter) =
    /// SelectedArrayIndexChanged (PSTH) = NewMeaLayout (sweep analyzer); ChannelSelectionChanged (raw
    /// data explorer) = SelectedChannelMap (spike explorer) = ChannelStateMapChanged (filter);
    /// SettingsChanged (spike detector out-port) = ArrayIndexSelectionChanged (filter) =
    /// AllStreamSettingsChanged (PSTH); StreamChanged (filter) = Measurement (spike detector).
    /// </summary>
    public enum EnStreamSettingsChangedAction
    {
        StreamAdded = 0,
        Open = StreamAdded,
        InPortStreamSettingsCreated = StreamAdded,
        NewConnectionNewMaster = StreamAdded,

        StreamRemoved = 1,
        Close = StreamRemoved,
        InPortStreamSettingsReset = StreamRemoved,

        SelectedArrayChanged = 2,
        SelectedArrayIndex = SelectedArrayChanged,
        AllowedElectrodesChanged = SelectedArrayChanged,
        MeaLayoutSet = SelectedArrayChanged,
        SelectedArrayIndexChanged = SelectedArrayChanged,
        NewMeaLayout = SelectedArrayChanged,

        ChannelSelectionChanged = 3,
        SelectedChannelMap = ChannelSelectionChanged,
        ChannelStateMapChanged = ChannelSelectionChanged,

        SettingsChanged = 4,
        ArrayIndexSelectionChanged = SettingsChanged,
        AllStreamSettingsChanged = SettingsChanged,

        StreamChanged = 5,
        Measurement = StreamChanged,

        ChannelStateChanged = 6,
        StreamRemovalRequested = 7,
        PhysicalUnitInfoHandlerChanged = 8,
        SampleRateChanged = 9,
        StreamStartStatusChanged = 10,
        StreamStopStatusChanged = 11,
        QueriedByNewInPort = 12,
        UserDefinedNameChanged = 13,
        DoesNotSendProgressChanged = 14,
        MeaLayoutInfoChanged = 15,
        InPortStreamSettingsAppended = 16,
        NewMaster = 17,
        NewMasterConcurrently = 18,
        NotchFilterChanged = 19,
        HighPassFilterChanged = 20,
        LowPassFilterChanged = 21,
        PreTriggerTimesChanged = 22,
        PostTriggerTimesChanged = 23,
        MovingAverageDownsamplingChanged = 24,
        AverageFilterSettingsChanged = 25,
        AverageFilterTriggerChanged = 26,
        FilterSettingsChanged = 27,
        SpikeDetectorSettingsChanged = 28,
        ConfirmationRequested = 29,
        StatusChanged = 30
    }

    /// <summary>
    /// A change of the settings of a stream, sent from an out-port to the connected in-ports.
    /// </summary>
    public class StreamSettingsChangedEventArgs : EventArgs
    {
        public StreamSettingsChangedEventArgs(StreamSettings streamSettings, DataOutPort sourcePort, EnStreamSettingsChangedAction changedAction)
        {
            StreamSettings = streamSettings;
            SourcePort = sourcePort;
            ChangedAction = changedAction;
        }

        public StreamSettings StreamSettings { get; }

        public DataOutPort SourcePort { get; }

        public EnStreamSettingsChangedAction ChangedAction { get; }
    }

    /// <summary>
    /// Time a stream has reached (first data or progress), in microseconds.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(long timeStamp, StreamID streamID)
        {
            TimeStamp = timeStamp;
            StreamID = streamID;
        }

        public long TimeStamp { get; }

        public StreamID StreamID { get; }
    }

    /// <summary>
    /// Spike timestamps of one entity.
    /// </summary>
    public class SpikeTimestampsEventArgs : DataEventArgs
    {
        public SpikeTimestampsEventArgs(StreamID streamID, DataTimeStamp timestamp) : base(streamID)
        {
            Timestamp = timestamp;
        }

        public DataTimeStamp Timestamp { get; }
    }

    /// <summary>
    /// One event, as an event timestamp.
    /// </summary>
    public class EventTimestampsEventArgs : DataEventArgs
    {
        public EventTimestampsEventArgs(StreamID streamID, DataEvent<int> dataEvent) : base(streamID)
        {
            Event = dataEvent;
        }

        public DataEvent<int> Event { get; }
    }

    /// <summary>
    /// One event, as a trigger timestamp.
    /// </summary>
    public class TriggerTimestampsEventArgs : DataEventArgs
    {
        public TriggerTimestampsEventArgs(StreamID streamID, DataEvent<int> dataEvent) : base(streamID)
        {
            Event = dataEvent;
        }

        public DataEvent<int> Event { get; }
    }

    /// <summary>
    /// The time window an explorer shows: offset and range in microseconds, and the trigger it is
    /// aligned to, if any.
    /// </summary>
    public class ExplorerXAxisPositionEventArgs : EventArgs
    {
        public ExplorerXAxisPositionEventArgs(long offset, long range) : this(offset, range, 0, 0)
        {
        }

        public ExplorerXAxisPositionEventArgs(long offset, long range, long triggerStart, long triggerDuration)
        {
            Offset = offset;
            Range = range;
            TriggerStart = triggerStart;
            TriggerDuration = triggerDuration;
        }

        public long Offset { get; }

        public long Range { get; }

        public long TriggerStart { get; }

        public long TriggerDuration { get; }
    }

    /// <summary>
    /// A data connection between an out-port and an in-port, as the experiment stores it.
    /// </summary>
    public class Connection
    {
        public Connection()
        {
        }

        public Connection(InstrumentID outInstrument, PortID outPortID, InstrumentID inInstrument, PortID inPortID, bool isHidden)
        {
            InitializeFromSerialization(outInstrument, outPortID, inInstrument, inPortID, isHidden);
        }

        public InstrumentID OutInstrument { get; private set; }

        public PortID OutPortID { get; private set; }

        public InstrumentID InInstrument { get; private set; }

        public PortID InPortID { get; private set; }

        public bool IsHidden { get; private set; }

        public void InitializeFromSerialization(InstrumentID outInstrument, PortID outPortID, InstrumentID inInstrument, PortID inPortID, bool isHidden)
        {
            OutInstrument = outInstrument;
            OutPortID = outPortID;
            InInstrument = inInstrument;
            InPortID = inPortID;
            IsHidden = isHidden;
        }
    }

    /// <summary>
    /// A sync connection between a sync out-port and a sync in-port.
    /// </summary>
    public class SyncConnection
    {
        public SyncConnection()
        {
        }

        public SyncConnection(InstrumentID outInstrument, SyncPortID outSyncPortID, InstrumentID inInstrument, SyncPortID inSyncPortID, bool isHidden)
        {
            InitializeFromSerialization(outInstrument, outSyncPortID, inInstrument, inSyncPortID);
            IsHidden = isHidden;
        }

        public InstrumentID OutInstrument { get; private set; }

        public SyncPortID OutSyncPortID { get; private set; }

        public InstrumentID InInstrument { get; private set; }

        public SyncPortID InSyncPortID { get; private set; }

        public bool IsHidden { get; private set; }

        public void InitializeFromSerialization(InstrumentID outInstrument, SyncPortID outSyncPortID, InstrumentID inInstrument, SyncPortID inSyncPortID)
        {
            OutInstrument = outInstrument;
            OutSyncPortID = outSyncPortID;
            InInstrument = inInstrument;
            InSyncPortID = inSyncPortID;
        }
    }

    /// <summary>
    /// What a sync message asks for. Aliases where the files use two names for one request: Open and
    /// NavigateToFilename (explorers) = OpenFile (main window) open a video file; TriggerTimeStamp (raw
    /// data explorer) and Set (sweep analyzer) = NavigateToTimestamp (spike explorer) move to a time;
    /// SetLineCursorPosition (raw data explorer) = AddNoteAnnotation (spike explorer) mark a time.
    /// </summary>
    public enum EnSyncMessageAction
    {
        OpenFile = 0,
        Open = OpenFile,
        NavigateToFilename = OpenFile,

        NavigateToTimestamp = 1,
        TriggerTimeStamp = NavigateToTimestamp,
        Set = NavigateToTimestamp,

        AddNoteAnnotation = 2,
        SetLineCursorPosition = AddNoteAnnotation,

        StopPlaying = 3
    }

    /// <summary>
    /// A sync message (video file, time, annotation) passed between sync ports.
    /// </summary>
    public class SyncMessageEventArgs : EventArgs
    {
        public SyncMessageEventArgs(SyncPort sourcePort, EnSyncMessageAction syncMessageAction)
        {
            SourcePort = sourcePort;
            SyncMessageAction = syncMessageAction;
        }

        public SyncPort SourcePort { get; }

        public EnSyncMessageAction SyncMessageAction { get; }

        public string Filename { get; set; }

        public string MessageName { get; set; }

        /// <summary>
        /// Time relative to the recording start in milliseconds.
        /// </summary>
        public long TimeRelative { get; set; }

        /// <summary>
        /// Video time code; 0 when the message carries none.
        /// </summary>
        public int TimeCode { get; set; }
    }

    /// <summary>
    /// Identifies a sync port by its instrument, channel and port type.
    /// </summary>
    public class SyncPortID
    {
        public SyncPortID(IMultichannelSuiteInstrument parentInstrument, SyncPort.EnSyncChannelType syncChannelType, SyncPort.EnSyncPortType syncPortType)
        {
            ParentInstrument = parentInstrument;
            SyncChannelType = syncChannelType;
            SyncPortType = syncPortType;
        }

        public IMultichannelSuiteInstrument ParentInstrument { get; }

        public SyncPort.EnSyncChannelType SyncChannelType { get; }

        public SyncPort.EnSyncPortType SyncPortType { get; set; }
    }

    /// <summary>
    /// Settings of a sync channel; knows the port it belongs to.
    /// </summary>
    public class SyncChannelSettings
    {
        public SyncPort OwnPort { get; private set; }

        public void SetOwnPort(SyncPort port)
        {
            OwnPort = port;
        }
    }

    /// <summary>
    /// A sync port. A message sent on an out-port (OnEvtOutPortMessage) reaches the instruments of the
    /// connected in-ports (HandleSyncOutportMessage); a message sent back on an in-port
    /// (OnEvtInPortMessage) reaches the instruments of the connected out-ports (HandleSyncInportMessage).
    /// </summary>
    public class SyncPort
    {
        /// <summary>
        /// Kind of sync. Internal (raw data explorer) is the video sync the spike explorer calls
        /// Video; File (sweep analyzer) is the file time sync the sweep explorer calls Time.
        /// </summary>
        public enum EnSyncChannelType
        {
            Video = 0,
            Internal = Video,
            File = 1,
            Time = File
        }

        /// <summary>
        /// Kind of sync port. SyncOut (main window) and MultiPort (raw data explorer) are the plain
        /// out-port the spike explorer calls Out.
        /// </summary>
        public enum EnSyncPortType
        {
            Out = 0,
            SyncOut = Out,
            MultiPort = Out,
            SyncFileLoop = 1,
            Timing = 2
        }

        private readonly List<SyncPort> connectedPorts = new List<SyncPort>();

        internal SyncPort(SyncPortID syncPortID, SyncChannelSettings settings, bool isOutPort)
        {
            SyncPortID = syncPortID;
            Settings = settings;
            IsOutPort = isOutPort;
        }

        public SyncPortID SyncPortID { get; }

        public SyncChannelSettings Settings { get; }

        public bool IsOutPort { get; }

        public IMultichannelSuiteInstrument ParentInstrument => SyncPortID.ParentInstrument;

        public IReadOnlyList<SyncPort> ConnectedPorts => connectedPorts;

        /// <summary>
        /// Connects this out-port to a sync in-port.
        /// </summary>
        public ResultTuple Connect(SyncPort inPort)
        {
            if (!IsOutPort || inPort == null || inPort.IsOutPort)
            {
                return ResultTuple.CreateFailTuple("A sync connection goes from a sync out-port to a sync in-port");
            }
            if (connectedPorts.Contains(inPort))
            {
                return ResultTuple.CreateFailTuple("The sync ports are already connected");
            }
            connectedPorts.Add(inPort);
            inPort.connectedPorts.Add(this);
            return ResultTuple.CreateOkTuple();
        }

        public ResultTuple Disconnect(SyncPort inPort)
        {
            if (inPort == null || !connectedPorts.Remove(inPort))
            {
                return ResultTuple.CreateFailTuple("The sync ports are not connected");
            }
            inPort.connectedPorts.Remove(this);
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Sends a message from this out-port to the instruments of the connected in-ports.
        /// </summary>
        public void OnEvtOutPortMessage(SyncMessageEventArgs args)
        {
            foreach (SyncPort inPort in connectedPorts.ToList())
            {
                (inPort.ParentInstrument as InstrumentBase)?.HandleSyncOutportMessage(args);
            }
        }

        /// <summary>
        /// Sends a message from this in-port back to the instruments of the connected out-ports.
        /// </summary>
        public void OnEvtInPortMessage(SyncMessageEventArgs args)
        {
            foreach (SyncPort outPort in connectedPorts.ToList())
            {
                (outPort.ParentInstrument as InstrumentBase)?.HandleSyncInportMessage(args);
            }
        }
    }

    /// <summary>
    /// The sync ports of one instrument.
    /// </summary>
    public class SyncPortCollection
    {
        private readonly List<SyncPort> outPorts = new List<SyncPort>();
        private readonly List<SyncPort> inPorts = new List<SyncPort>();

        public SyncPort AddSyncOutPort(IMultichannelSuiteInstrument parentInstrument, SyncChannelSettings settings, SyncPort.EnSyncChannelType channelType, SyncPort.EnSyncPortType portType)
        {
            var port = new SyncPort(new SyncPortID(parentInstrument, channelType, portType), settings, true);
            outPorts.Add(port);
            return port;
        }

        public SyncPort AddSyncInPort(IMultichannelSuiteInstrument parentInstrument, SyncChannelSettings settings, SyncPort.EnSyncChannelType channelType, SyncPort.EnSyncPortType portType)
        {
            var port = new SyncPort(new SyncPortID(parentInstrument, channelType, portType), settings, false);
            inPorts.Add(port);
            return port;
        }

        /// <summary>
        /// The first sync out-port, or null.
        /// </summary>
        public SyncPort GetSyncOutPort()
        {
            return outPorts.FirstOrDefault();
        }

        /// <summary>
        /// The sync out-port made with these settings, or null.
        /// </summary>
        public SyncPort GetSyncOutPort(SyncChannelSettings settings)
        {
            return outPorts.FirstOrDefault(p => ReferenceEquals(p.Settings, settings));
        }

        public SyncPort GetSyncInPort()
        {
            return inPorts.FirstOrDefault();
        }

        public SyncPort GetSyncInPort(SyncChannelSettings settings)
        {
            return inPorts.FirstOrDefault(p => ReferenceEquals(p.Settings, settings));
        }
    }

    /// <summary>
    /// Facts about the running program every instrument can read.
    /// </summary>
    public class GlobalEnvironment
    {
        public GlobalEnvironment(Version programVersion, BranelorSDK.Core.ThirdPartyVendor thirdPartyVendor, bool testMode, bool debugMode)
        {
            ProgramVersion = programVersion ?? new Version(0, 0);
            ThirdPartyVendor = thirdPartyVendor ?? new BranelorSDK.Core.ThirdPartyVendor(string.Empty);
            TestMode = testMode;
            DebugMode = debugMode;
        }

        public Version ProgramVersion { get; }

        public BranelorSDK.Core.ThirdPartyVendor ThirdPartyVendor { get; }

        public bool TestMode { get; }

        public bool DebugMode { get; }
    }
}

namespace BranelorSDK.Core
{
    /// <summary>
    /// The third-party vendor a program build is made for (empty for none).
    /// </summary>
    public class ThirdPartyVendor
    {
        public ThirdPartyVendor(string name)
        {
            Name = name ?? string.Empty;
        }

        public string Name { get; }

        public bool IsCampden()
        {
            return string.Equals(Name.Trim(), "Campden", StringComparison.OrdinalIgnoreCase);
        }
    }
}
