// Stand-in for the missing GalteLio instrument management library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DeviceTools;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using CaldaNor;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// The instruments of one experiment with their data and sync connections. Connecting joins the
    /// out-port of one instrument to the in-port of another through the SDK's ports, so that what the
    /// out-port sends reaches the receiving instrument. An analysis run starts the explorer (the data
    /// source), which announces the start of data processing; the control then starts every data
    /// processing instrument and follows which in-ports still wait for the stop packet of the data
    /// they received.
    /// </summary>
    public class InstrumentControl
    {
        private readonly object syncRoot = new object();
        private readonly List<Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument>> instruments = new List<Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument>>();
        private readonly Dictionary<IMultichannelSuiteInstrument, DeviceID> devices = new Dictionary<IMultichannelSuiteInstrument, DeviceID>();
        private readonly List<Connection> connections = new List<Connection>();
        private readonly List<SyncConnection> syncConnections = new List<SyncConnection>();

        /// <summary>
        /// In-ports of the running instruments; true while data arrived after the last stop packet.
        /// </summary>
        private readonly Dictionary<DataInPort, bool> pendingInPorts = new Dictionary<DataInPort, bool>();

        /// <summary>
        /// Set by the shell while an analysis runs.
        /// </summary>
        public bool IsDataAcquisitionStarted { get; set; }

        /// <summary>
        /// Whether the experiment timer of the recorder is started by hand rather than with the run.
        /// </summary>
        public bool IsExperimentTimerManual { get; set; }

        /// <summary>
        /// The name of an instrument as the palette and the nodes show it: the instrument name alone
        /// without a device, otherwise followed by the device name (<paramref name="deviceName"/> or the
        /// device's own) and its serial number, e.g. "DataAcquisition (Amplifier 1234)".
        /// </summary>
        public static string GetInstrumentNameWithDeviceID(DeviceID deviceID, string instrumentName, string deviceName)
        {
            if (deviceID == null)
            {
                return instrumentName;
            }
            string device = string.IsNullOrEmpty(deviceName) ? deviceID.DeviceName : deviceName;
            string text = string.Join(" ", new[] { device, deviceID.SerialNumber }.Where(s => !string.IsNullOrEmpty(s)));
            return text.Length == 0 ? instrumentName : $"{instrumentName} ({text})";
        }

        #region Instruments

        /// <summary>
        /// Adds an instrument. Its instance number is made unique among the instruments of its kind:
        /// a new instrument gets the lowest free number, a deserialized one keeps its number unless it
        /// is taken. Fails for an instrument of a "Single" cardinality kind that is there already, and
        /// for a device another instrument uses.
        /// </summary>
        public ResultTuple AddInstrument(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrument, bool isFromDeserialize, DeviceID deviceID)
        {
            if (instrument?.Item1 == null || instrument.Item2 == null)
            {
                return ResultTuple.CreateFailTuple("No instrument to add");
            }
            lock (syncRoot)
            {
                if (instruments.Any(t => ReferenceEquals(t.Item2, instrument.Item2)))
                {
                    return ResultTuple.CreateFailTuple($"{instrument.Item1.DisplayName} is already in the experiment");
                }
                if (string.Equals(instrument.Item1.Cardinality, "Single", StringComparison.OrdinalIgnoreCase)
                    && instruments.Any(t => t.Item1.UniqueName == instrument.Item1.UniqueName))
                {
                    return ResultTuple.CreateFailTuple($"Only one {instrument.Item1.DisplayName} can be in the experiment");
                }
                if (deviceID != null && devices.Values.Any(d => d.EqualsWithoutVirtualDevice(deviceID)
                    && d.PropDeviceConfig?.VirtualDevice == deviceID.PropDeviceConfig?.VirtualDevice))
                {
                    return ResultTuple.CreateFailTuple($"The device {deviceID} is used by another instrument");
                }

                var sameKind = instruments.Where(t => t.Item2.ID.Guid == instrument.Item2.ID.Guid).Select(t => t.Item2.ID.Instance).ToList();
                int instance = instrument.Item2.ID.Instance;
                if (!isFromDeserialize || instance < 1 || sameKind.Contains(instance))
                {
                    instance = 1;
                    while (sameKind.Contains(instance))
                    {
                        instance++;
                    }
                }
                if (instance != instrument.Item2.ID.Instance && instrument.Item2 is InstrumentBase instrumentBase)
                {
                    instrumentBase.SetInstrumentID(new InstrumentID(instrument.Item1, instance));
                }

                instruments.Add(instrument);
                if (deviceID != null)
                {
                    devices[instrument.Item2] = deviceID;
                }
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Removes an instrument with its data and sync connections (its ports are disconnected).
        /// </summary>
        public ResultTuple RemoveInstrument(IMultichannelSuiteInstrument instrument)
        {
            if (instrument == null || !GetInstruments().Any(t => ReferenceEquals(t.Item2, instrument)))
            {
                return ResultTuple.CreateFailTuple("The instrument is not in the experiment");
            }
            foreach (Connection connection in GetConnections().Where(c => Involves(c, instrument)))
            {
                DeleteConnection(connection);
            }
            foreach (SyncConnection syncConnection in GetSyncConnections().Where(c => Involves(c, instrument)))
            {
                DeleteSyncConnection(syncConnection);
            }
            foreach (DataOutPort outPort in instrument.Ports.GetDataOutPorts())
            {
                outPort.DisconnectAll();
            }
            foreach (DataInPort inPort in instrument.Ports.GetDataInPorts())
            {
                foreach (DataOutPort outPort in inPort.ConnectedOutPorts.ToList())
                {
                    outPort.Disconnect(inPort);
                }
            }
            lock (syncRoot)
            {
                instruments.RemoveAll(t => ReferenceEquals(t.Item2, instrument));
                devices.Remove(instrument);
                foreach (DataInPort inPort in instrument.Ports.GetDataInPorts())
                {
                    inPort.EvtDataReceived -= OnInPortDataReceived;
                    pendingInPorts.Remove(inPort);
                }
            }
            return ResultTuple.CreateOkTuple();
        }

        public List<Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument>> GetInstruments()
        {
            lock (syncRoot)
            {
                return instruments.ToList();
            }
        }

        public int GetNumberOfInstruments()
        {
            lock (syncRoot)
            {
                return instruments.Count;
            }
        }

        public bool HasExplorer()
        {
            return GetExplorer() != null;
        }

        /// <summary>
        /// The first explorer of the experiment, or null.
        /// </summary>
        public IOfflineExplorer GetExplorer()
        {
            return GetInstruments().Select(t => t.Item2).OfType<IOfflineExplorer>().FirstOrDefault();
        }

        /// <summary>
        /// The instrument the data come from: the first explorer or data acquisition instrument, or null.
        /// </summary>
        public IMultichannelSuiteInstrument GetDataSource()
        {
            return GetInstruments().FirstOrDefault(t => IsDataSource(t.Item1))?.Item2;
        }

        public bool HasRecorderInstrument()
        {
            return GetInstruments().Any(IsRecorder);
        }

        #endregion

        #region Data connections

        /// <summary>
        /// Registers a connection (read from an experiment) without joining the ports; see
        /// ConnectDataProcessingInstrumentsFromConnection. A connection equal to a registered one is
        /// not added twice.
        /// </summary>
        public ResultTuple AddConnection(Connection connection)
        {
            if (connection?.OutPortID == null || connection.InPortID == null)
            {
                return ResultTuple.CreateFailTuple("The connection names no ports");
            }
            lock (syncRoot)
            {
                if (connections.Any(c => ReferenceEquals(c, connection) || IsSameConnection(c, connection)))
                {
                    return ResultTuple.CreateFailTuple("The connection exists already");
                }
                connections.Add(connection);
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Disconnects the ports of a connection and removes it.
        /// </summary>
        public ResultTuple DeleteConnection(Connection connection)
        {
            if (connection == null)
            {
                return ResultTuple.CreateFailTuple("No connection to delete");
            }
            DataOutPort outPort = FindOutPort(connection);
            DataInPort inPort = outPort?.ConnectedInPorts.FirstOrDefault(p => PortMatches(p, connection.InPortID));
            if (inPort != null)
            {
                outPort.Disconnect(inPort);
            }
            lock (syncRoot)
            {
                if (connections.Remove(connection) || connections.RemoveAll(c => IsSameConnection(c, connection)) > 0)
                {
                    return ResultTuple.CreateOkTuple();
                }
            }
            return ResultTuple.CreateFailTuple("The connection is not in the experiment");
        }

        public List<Connection> GetConnections()
        {
            lock (syncRoot)
            {
                return connections.ToList();
            }
        }

        /// <summary>
        /// The connections that go out of the data source (the explorer).
        /// </summary>
        public List<Connection> GetDataSourceConnections()
        {
            IMultichannelSuiteInstrument dataSource = GetDataSource();
            if (dataSource == null)
            {
                return new List<Connection>();
            }
            return GetConnections().Where(c => ReferenceEquals(c.OutPortID.ParentInstrument, dataSource) || dataSource.ID.Equals(c.OutInstrument)).ToList();
        }

        /// <summary>
        /// Joins the out-port of <paramref name="source"/> for the stream to a data in-port of
        /// <paramref name="destination"/> that takes the stream (<paramref name="inPortID"/> names it,
        /// or null for the first free matching one) and registers the connection. The stand-in asks
        /// the user nothing: <paramref name="doUserChanges"/> comes back true when the ports could not
        /// be joined as asked.
        /// </summary>
        public ResultTuple ConnectDataProcessingInstruments(IMultichannelSuiteInstrument source, EnStreamType streamType, EnStreamSpecificType streamSpecificType,
            IMultichannelSuiteInstrument destination, PortID inPortID, ref bool doUserChanges)
        {
            ResultTuple result = Connect(source, streamType, streamSpecificType, destination, inPortID, false);
            doUserChanges = !result.IsOK();
            return result;
        }

        /// <summary>
        /// Joins the out-port of <paramref name="source"/> for the stream to a trigger in-port of
        /// <paramref name="destination"/> and registers the connection; as ConnectDataProcessingInstruments.
        /// </summary>
        public ResultTuple ConnectTriggerInstruments(IMultichannelSuiteInstrument source, EnStreamType streamType, IMultichannelSuiteInstrument destination, ref bool doUserChanges)
        {
            ResultTuple result = Connect(source, streamType, EnStreamSpecificType.Any, destination, null, true);
            doUserChanges = !result.IsOK();
            return result;
        }

        /// <summary>
        /// Joins the ports a registered connection names.
        /// </summary>
        public ResultTuple ConnectDataProcessingInstrumentsFromConnection(Connection connection)
        {
            if (connection?.OutPortID?.ParentInstrument == null || connection.InPortID?.ParentInstrument == null)
            {
                return ResultTuple.CreateFailTuple("The connection names no instruments");
            }
            DataOutPort outPort = FindOutPort(connection);
            if (outPort == null)
            {
                return ResultTuple.CreateFailTuple($"{connection.OutInstrument} has no out-port for {connection.OutPortID.StreamType}");
            }
            DataInPort inPort = FindInPort(connection.InPortID.ParentInstrument, connection.InPortID.StreamType, outPort.PortID.StreamSpecificType, connection.InPortID, null);
            if (inPort == null)
            {
                return ResultTuple.CreateFailTuple($"{connection.InInstrument} has no in-port for {connection.InPortID.StreamType}");
            }
            return outPort.ConnectedInPorts.Contains(inPort) ? ResultTuple.CreateOkTuple() : outPort.Connect(inPort);
        }

        private ResultTuple Connect(IMultichannelSuiteInstrument source, EnStreamType streamType, EnStreamSpecificType streamSpecificType,
            IMultichannelSuiteInstrument destination, PortID inPortID, bool toTriggerPort)
        {
            if (source == null || destination == null)
            {
                return ResultTuple.CreateFailTuple("Both instruments are needed for a connection");
            }
            DataOutPort outPort = source.Ports.GetDataOutPort(streamType, streamSpecificType);
            if (outPort == null)
            {
                return ResultTuple.CreateFailTuple($"{source.ID} has no out-port for {streamType}");
            }
            DataInPort inPort = FindInPort(destination, streamType, outPort.PortID.StreamSpecificType, inPortID, toTriggerPort);
            if (inPort == null)
            {
                return ResultTuple.CreateFailTuple($"{destination.ID} has no {(toTriggerPort ? "trigger" : "data")} in-port for {streamType}");
            }
            if (!outPort.ConnectedInPorts.Contains(inPort))
            {
                ResultTuple result = outPort.Connect(inPort);
                if (!result.IsOK())
                {
                    return result;
                }
            }

            var connection = new Connection(source.ID, outPort.PortID, destination.ID, inPort.PortID, false);
            lock (syncRoot)
            {
                Connection existing = connections.FirstOrDefault(c => IsSameConnection(c, connection));
                if (existing != null)
                {
                    existing.InitializeFromSerialization(source.ID, outPort.PortID, destination.ID, inPort.PortID, existing.IsHidden);
                }
                else
                {
                    connections.Add(connection);
                }
            }
            return ResultTuple.CreateOkTuple();
        }

        private static DataOutPort FindOutPort(Connection connection)
        {
            return connection.OutPortID?.ParentInstrument?.Ports.GetDataOutPort(connection.OutPortID.StreamType, connection.OutPortID.StreamSpecificType);
        }

        /// <summary>
        /// An in-port of the instrument for the stream: the one the port ID names, else one whose
        /// specific type is Any or the stream's; free ports first.
        /// </summary>
        private static DataInPort FindInPort(IMultichannelSuiteInstrument instrument, EnStreamType streamType, EnStreamSpecificType streamSpecificType, PortID wanted, bool? triggerPort)
        {
            var ports = instrument.Ports.GetDataInPorts().Where(p => p.PortID.StreamType == streamType);
            if (triggerPort.HasValue)
            {
                ports = ports.Where(p => p.IsTriggerPort == triggerPort.Value);
            }
            ports = wanted != null
                ? ports.Where(p => p.PortID.StreamSpecificType == wanted.StreamSpecificType)
                : ports.Where(p => p.PortID.StreamSpecificType == EnStreamSpecificType.Any || streamSpecificType == EnStreamSpecificType.Any
                    || p.PortID.StreamSpecificType == streamSpecificType);
            return ports.OrderBy(p => p.ConnectedOutPorts.Count).FirstOrDefault();
        }

        private static bool PortMatches(Port port, PortID portID)
        {
            return portID != null && ReferenceEquals(port.ParentInstrument, portID.ParentInstrument)
                && port.PortID.StreamType == portID.StreamType && port.PortID.StreamSpecificType == portID.StreamSpecificType;
        }

        private static bool IsSameConnection(Connection a, Connection b)
        {
            return SameInstrument(a.OutPortID.ParentInstrument, a.OutInstrument, b.OutPortID.ParentInstrument, b.OutInstrument)
                && SameInstrument(a.InPortID.ParentInstrument, a.InInstrument, b.InPortID.ParentInstrument, b.InInstrument)
                && a.OutPortID.StreamType == b.OutPortID.StreamType && a.OutPortID.StreamSpecificType == b.OutPortID.StreamSpecificType
                && a.InPortID.StreamType == b.InPortID.StreamType && a.InPortID.StreamSpecificType == b.InPortID.StreamSpecificType;
        }

        private static bool SameInstrument(IMultichannelSuiteInstrument a, InstrumentID aID, IMultichannelSuiteInstrument b, InstrumentID bID)
        {
            if (a != null && b != null)
            {
                return ReferenceEquals(a, b);
            }
            return aID != null && aID.Equals(bID);
        }

        private static bool Involves(Connection connection, IMultichannelSuiteInstrument instrument)
        {
            return ReferenceEquals(connection.OutPortID?.ParentInstrument, instrument) || ReferenceEquals(connection.InPortID?.ParentInstrument, instrument)
                || instrument.ID.Equals(connection.OutInstrument) || instrument.ID.Equals(connection.InInstrument);
        }

        #endregion

        #region Sync connections

        /// <summary>
        /// Registers a sync connection (read from an experiment) without joining the ports.
        /// </summary>
        public ResultTuple AddSyncConnection(SyncConnection syncConnection)
        {
            if (syncConnection?.OutSyncPortID == null || syncConnection.InSyncPortID == null)
            {
                return ResultTuple.CreateFailTuple("The sync connection names no ports");
            }
            lock (syncRoot)
            {
                if (syncConnections.Any(c => ReferenceEquals(c, syncConnection) || IsSameSyncConnection(c, syncConnection)))
                {
                    return ResultTuple.CreateFailTuple("The sync connection exists already");
                }
                syncConnections.Add(syncConnection);
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Disconnects the sync ports of a sync connection and removes it.
        /// </summary>
        public ResultTuple DeleteSyncConnection(SyncConnection syncConnection)
        {
            if (syncConnection == null)
            {
                return ResultTuple.CreateFailTuple("No sync connection to delete");
            }
            SyncPort outPort = syncConnection.OutSyncPortID?.ParentInstrument?.SyncPorts.GetSyncOutPort();
            SyncPort inPort = syncConnection.InSyncPortID?.ParentInstrument?.SyncPorts.GetSyncInPort();
            if (outPort != null && inPort != null && outPort.ConnectedPorts.Contains(inPort))
            {
                outPort.Disconnect(inPort);
            }
            lock (syncRoot)
            {
                if (syncConnections.Remove(syncConnection) || syncConnections.RemoveAll(c => IsSameSyncConnection(c, syncConnection)) > 0)
                {
                    return ResultTuple.CreateOkTuple();
                }
            }
            return ResultTuple.CreateFailTuple("The sync connection is not in the experiment");
        }

        public List<SyncConnection> GetSyncConnections()
        {
            lock (syncRoot)
            {
                return syncConnections.ToList();
            }
        }

        /// <summary>
        /// Joins the sync out-port of <paramref name="source"/> (it must be of the given type) to the
        /// sync in-port of <paramref name="destination"/> and registers the sync connection.
        /// <paramref name="doUserChanges"/> is true when they could not be joined.
        /// </summary>
        public ResultTuple ConnectSyncInstruments(IMultichannelSuiteInstrument source, SyncPort.EnSyncPortType syncPortType, IMultichannelSuiteInstrument destination, out bool doUserChanges)
        {
            doUserChanges = true;
            SyncPort outPort = source?.SyncPorts.GetSyncOutPort();
            SyncPort inPort = destination?.SyncPorts.GetSyncInPort();
            if (outPort == null || inPort == null)
            {
                return ResultTuple.CreateFailTuple("A sync connection needs a sync out-port and a sync in-port");
            }
            if (outPort.SyncPortID.SyncPortType != syncPortType)
            {
                return ResultTuple.CreateFailTuple($"{source.ID} has no sync out-port of type {syncPortType}");
            }
            if (!outPort.ConnectedPorts.Contains(inPort))
            {
                ResultTuple result = outPort.Connect(inPort);
                if (!result.IsOK())
                {
                    return result;
                }
            }
            var syncConnection = new SyncConnection(source.ID, outPort.SyncPortID, destination.ID, inPort.SyncPortID, false);
            lock (syncRoot)
            {
                if (!syncConnections.Any(c => IsSameSyncConnection(c, syncConnection)))
                {
                    syncConnections.Add(syncConnection);
                }
            }
            doUserChanges = false;
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Joins the sync ports a registered sync connection names.
        /// </summary>
        public ResultTuple ConnectSyncInstrumentsFromConnection(SyncConnection syncConnection)
        {
            SyncPort outPort = syncConnection?.OutSyncPortID?.ParentInstrument?.SyncPorts.GetSyncOutPort();
            SyncPort inPort = syncConnection?.InSyncPortID?.ParentInstrument?.SyncPorts.GetSyncInPort();
            if (outPort == null || inPort == null)
            {
                return ResultTuple.CreateFailTuple("The sync connection names no sync ports");
            }
            return outPort.ConnectedPorts.Contains(inPort) ? ResultTuple.CreateOkTuple() : outPort.Connect(inPort);
        }

        private static bool IsSameSyncConnection(SyncConnection a, SyncConnection b)
        {
            return SameInstrument(a.OutSyncPortID.ParentInstrument, a.OutInstrument, b.OutSyncPortID.ParentInstrument, b.OutInstrument)
                && SameInstrument(a.InSyncPortID.ParentInstrument, a.InInstrument, b.InSyncPortID.ParentInstrument, b.InInstrument);
        }

        private static bool Involves(SyncConnection connection, IMultichannelSuiteInstrument instrument)
        {
            return ReferenceEquals(connection.OutSyncPortID?.ParentInstrument, instrument) || ReferenceEquals(connection.InSyncPortID?.ParentInstrument, instrument)
                || instrument.ID.Equals(connection.OutInstrument) || instrument.ID.Equals(connection.InInstrument);
        }

        #endregion

        #region Analysis run

        /// <summary>
        /// Starts an analysis run: switches the recorder on and lets the data source start its
        /// acquisition (an explorer starts dispatching its recording and announces the start of data
        /// processing, see StartDataProcessing).
        /// </summary>
        public ResultTuple StartDataAnalysis()
        {
            if (!(GetDataSource() is IDataAcquisition dataSource))
            {
                return ResultTuple.CreateFailTuple("There is no explorer in the experiment to take the data from");
            }
            bool hasRecorder = HasRecorderInstrument();
            if (hasRecorder)
            {
                EnableRecorder(true);
            }
            ResultTuple result = dataSource.StartDataAcquisition() ?? ResultTuple.CreateFailTuple("The data source did not start");
            if (!result.IsOK())
            {
                StopProcessingInstruments(false);
                if (hasRecorder)
                {
                    EnableRecorder(false);
                }
            }
            return result;
        }

        /// <summary>
        /// Starts the data processing of every data processing instrument with the data source's
        /// start arguments, and begins to follow their in-ports. If an instrument fails to start,
        /// the arguments are cancelled and the messages returned.
        /// </summary>
        public ResultTuple StartDataProcessing(StartDataProcessingEventArgs args)
        {
            var processingInstruments = GetProcessingInstruments();
            lock (syncRoot)
            {
                UnfollowInPorts();
                foreach (DataInPort inPort in processingInstruments.SelectMany(i => i.Ports.GetDataInPorts()))
                {
                    pendingInPorts[inPort] = false;
                    inPort.EvtDataReceived += OnInPortDataReceived;
                }
            }

            ResultTuple result = ResultTuple.CreateOkTuple();
            foreach (DataProcessingInstrumentBase instrument in processingInstruments)
            {
                ResultTuple started = instrument.StartDataProcessing(args);
                if (!started.IsOK())
                {
                    result.AddFailMessage($"{instrument.ID}: {started.Message}");
                }
            }
            if (!result.IsOK() && args != null)
            {
                args.Cancel = true;
            }
            return result;
        }

        /// <summary>
        /// Ends an analysis run: stops the data source's acquisition and the data processing of every
        /// running instrument.
        /// </summary>
        public ResultTuple StopDataAcquisition(bool fromRecordingFinished)
        {
            (GetDataSource() as IDataAcquisition)?.StopDataAcquisition();
            return StopProcessingInstruments(fromRecordingFinished);
        }

        /// <summary>
        /// True when no in-port of a running instrument waits for a stop packet: every in-port that
        /// received data in this run has received a stop packet after its last data.
        /// </summary>
        public bool InstrumentsFinishedInAnalyzerMode()
        {
            lock (syncRoot)
            {
                return !pendingInPorts.Values.Any(waiting => waiting);
            }
        }

        /// <summary>
        /// Switches the recorder instruments on or off.
        /// </summary>
        public void EnableRecorder(bool enable)
        {
            foreach (IRecorderInstrument recorder in GetInstruments().Select(t => t.Item2).OfType<IRecorderInstrument>())
            {
                recorder.EnableRecorder(enable);
            }
        }

        /// <summary>
        /// Tells the recorder instruments the folder they record into.
        /// </summary>
        public void RecorderDataFilePathChanged(string recorderDataFilePath)
        {
            foreach (IRecorderInstrument recorder in GetInstruments().Select(t => t.Item2).OfType<IRecorderInstrument>())
            {
                recorder.RecorderDataFilePathChanged(recorderDataFilePath);
            }
        }

        private ResultTuple StopProcessingInstruments(bool fromRecordingFinished)
        {
            lock (syncRoot)
            {
                UnfollowInPorts();
            }
            ResultTuple result = ResultTuple.CreateOkTuple();
            foreach (DataProcessingInstrumentBase instrument in GetProcessingInstruments().Where(i => i.IsDataProcessingRunning))
            {
                ResultTuple stopped = instrument.StopDataProcessing(fromRecordingFinished);
                if (!stopped.IsOK())
                {
                    result.AddFailMessage($"{instrument.ID}: {stopped.Message}");
                }
            }
            return result;
        }

        private List<DataProcessingInstrumentBase> GetProcessingInstruments()
        {
            return GetInstruments().Select(t => t.Item2).OfType<DataProcessingInstrumentBase>().ToList();
        }

        private void UnfollowInPorts()
        {
            foreach (DataInPort inPort in pendingInPorts.Keys)
            {
                inPort.EvtDataReceived -= OnInPortDataReceived;
            }
            pendingInPorts.Clear();
        }

        private void OnInPortDataReceived(DataInPort inPort, DataEventArgs args)
        {
            lock (syncRoot)
            {
                if (pendingInPorts.ContainsKey(inPort))
                {
                    pendingInPorts[inPort] = !(args is StopPacketEventsArgs);
                }
            }
        }

        #endregion

        private static bool IsDataSource(IBranelorExtensionMetadata metadata)
        {
            var category = ExtensionEnumerations.GetDeviceCategoryFromString(metadata.DeviceCategory);
            return category == ExtensionEnumerations.DeviceCategory.Explorer || category == ExtensionEnumerations.DeviceCategory.DataAcquisition;
        }

        private static bool IsRecorder(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrument)
        {
            return instrument.Item2 is IRecorderInstrument
                || ExtensionEnumerations.GetPaletteCategoryFromDisplayString(instrument.Item1.PaletteCategory) == ExtensionEnumerations.PaletteCategory.Recorder;
        }
    }
}
