// Stand-in for the missing CommonGui library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using CaldaNor;
using GalteLio.InstrumentManagement;
using GalteLio.Persistence;
using Syncfusion.Windows.Diagram;
using WpfTools;

namespace CommonGui
{
    /// <summary>
    /// Keeps the diagram and the instrument control in step: one node per instrument with a port
    /// per data and sync port of the instrument (data in-ports on the left, data out-ports on the
    /// right, the sync in-port on top, the sync out-port below), and one connector per connection.
    /// A connector the user draws joins the instruments through the instrument control; one the
    /// user deletes is deleted there too.
    /// </summary>
    public class DiagramNodeHandler
    {
        private const double NodeSpacingX = 170;
        private const double NodeSpacingY = 90;
        private const int NodesPerRow = 4;

        private static readonly Brush DataInPortBrush = Brushes.SteelBlue;
        private static readonly Brush DataOutPortBrush = Brushes.DarkOrange;
        private static readonly Brush SyncPortBrush = Brushes.MediumPurple;

        private readonly DiagramControl diagramControl;
        private readonly InstrumentControl instrumentControl;
        private bool connectionsEnabled = true;

        public DiagramNodeHandler(DiagramControl diagramControl, InstrumentControl instrumentControl)
        {
            this.diagramControl = diagramControl ?? throw new ArgumentNullException(nameof(diagramControl));
            this.instrumentControl = instrumentControl ?? throw new ArgumentNullException(nameof(instrumentControl));
            diagramControl.View.ConnectorDrawn += View_ConnectorDrawn;
            diagramControl.View.ConnectorDeleted += View_ConnectorDeleted;
        }

        /// <summary>
        /// Places and sizes of the nodes of a loaded experiment; SetNodeGeometry applies them.
        /// </summary>
        public ExperimentDiagramSettings ExperimentDiagramSettings { get; set; } = new ExperimentDiagramSettings();

        private DiagramModel Model
        {
            get { return diagramControl.Model; }
        }

        /// <summary>
        /// Adds an empty node at the next free place of a grid.
        /// </summary>
        public Node CreateNode()
        {
            int index = Model.Nodes.Count;
            var node = new Node
            {
                OffsetX = 20 + (index % NodesPerRow) * NodeSpacingX,
                OffsetY = 20 + (index / NodesPerRow) * NodeSpacingY
            };
            Model.Nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Makes the node stand for the instrument.
        /// </summary>
        public void SetInstrumentNodeContent(Node node, Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrumentDescriptor, ImageSource image)
        {
            node.Content = new InstrumentNodeContent(instrumentDescriptor.Item1, instrumentDescriptor.Item2, image);
            node.ToolTip = instrumentDescriptor.Item1.Description;
        }

        /// <summary>
        /// Moves and sizes the node as the diagram settings keep it for its instrument (a node they
        /// do not know stays as it is).
        /// </summary>
        public void SetNodeGeometry(Node node)
        {
            DiagramNodeSettings settings = ExperimentDiagramSettings?.FindNode((node?.Content as InstrumentNodeContentBase)?.InstrumentIdentifier);
            if (settings == null)
            {
                return;
            }
            node.OffsetX = settings.OffsetX;
            node.OffsetY = settings.OffsetY;
            if (settings.Width > 0 && settings.Height > 0)
            {
                node.Width = settings.Width;
                node.Height = settings.Height;
            }
        }

        /// <summary>
        /// The places and sizes of all instrument nodes now.
        /// </summary>
        public ExperimentDiagramSettings GetCurrentDiagramSettings()
        {
            var settings = new ExperimentDiagramSettings();
            foreach (Node node in Model.Nodes)
            {
                if (node.Content is InstrumentNodeContentBase content)
                {
                    settings.SetNode(content.InstrumentIdentifier, node.OffsetX, node.OffsetY, node.Width, node.Height);
                }
            }
            return settings;
        }

        public List<InstrumentNodeContentBase> GetInstrumentContents()
        {
            return Model.Nodes.Select(n => n.Content).OfType<InstrumentNodeContentBase>().ToList();
        }

        /// <summary>
        /// The node of the instrument with this ID, or null.
        /// </summary>
        public Node GetNodeForInstrument(InstrumentID instrumentID)
        {
            return instrumentID == null
                ? null
                : Model.Nodes.FirstOrDefault(n => n.Content is InstrumentNodeContentBase content && content.InstrumentIdentifier.Equals(instrumentID));
        }

        /// <summary>
        /// Removes the node and its connectors from the diagram (not the instrument).
        /// </summary>
        public void RemoveNode(Node node)
        {
            if (node == null)
            {
                return;
            }
            foreach (LineConnector connector in Model.Connections.Where(c => c.HeadNode == node || c.TailNode == node).ToList())
            {
                Model.Connections.Remove(connector);
            }
            Model.Nodes.Remove(node);
        }

        /// <summary>
        /// Removes all nodes and connectors, and forgets the node places of a loaded experiment.
        /// </summary>
        public void ClearDiagram()
        {
            Model.Connections.Clear();
            Model.Nodes.Clear();
            ExperimentDiagramSettings = new ExperimentDiagramSettings();
        }

        /// <summary>
        /// False locks the diagram while an analysis runs: no connectors are drawn or deleted.
        /// </summary>
        public void EnableConnections(bool enable)
        {
            connectionsEnabled = enable;
            diagramControl.View.IsEditable = enable;
        }

        /// <summary>
        /// Marks the node of the explorer as having a recording open.
        /// </summary>
        public void SetReplayerNodeConnected(Node node)
        {
            if (node != null)
            {
                node.BorderBrush = Brushes.ForestGreen;
            }
        }

        /// <summary>
        /// Adds a port for each data port of the instrument the node does not show yet.
        /// </summary>
        public void CreateDataPorts(Node node, IMultichannelSuiteInstrument instrument)
        {
            List<DataInPort> inPorts = instrument.Ports.GetDataInPorts();
            for (int i = 0; i < inPorts.Count; i++)
            {
                AddPort(node, inPorts[i], 0, (i + 1.0) / (inPorts.Count + 1), false, DataInPortBrush, PortLabel(inPorts[i].PortID, inPorts[i].IsTriggerPort ? "trigger in" : "in"));
            }
            List<DataOutPort> outPorts = instrument.Ports.GetDataOutPorts();
            for (int i = 0; i < outPorts.Count; i++)
            {
                AddPort(node, outPorts[i], 1, (i + 1.0) / (outPorts.Count + 1), true, DataOutPortBrush, PortLabel(outPorts[i].PortID, "out"));
            }
        }

        /// <summary>
        /// Adds the sync in- and out-port of the instrument if the node does not show them yet.
        /// </summary>
        public void CreateSyncPorts(Node node, IMultichannelSuiteInstrument instrument)
        {
            SyncPort inPort = instrument.SyncPorts.GetSyncInPort();
            if (inPort != null)
            {
                AddPort(node, inPort, 0.5, 0, false, SyncPortBrush, $"sync in: {inPort.SyncPortID.SyncChannelType}");
            }
            SyncPort outPort = instrument.SyncPorts.GetSyncOutPort();
            if (outPort != null)
            {
                AddPort(node, outPort, 0.5, 1, true, SyncPortBrush, $"sync out: {outPort.SyncPortID.SyncChannelType}");
            }
        }

        /// <summary>
        /// Removes the data ports of the node with the connectors drawn to them (the instrument
        /// control keeps its connections); the sync ports stay.
        /// </summary>
        public void ClearDataPorts(Node node)
        {
            foreach (ConnectionPort port in node.Ports.Where(p => p.Tag is Port).ToList())
            {
                foreach (LineConnector connector in Model.Connections.Where(c => c.HeadPort == port || c.TailPort == port).ToList())
                {
                    Model.Connections.Remove(connector);
                }
                node.Ports.Remove(port);
            }
        }

        /// <summary>
        /// A connector for the data connection between the ports of the two instrument nodes that
        /// it joins; null if a node or port is missing.
        /// </summary>
        public LineConnector CreateDiagramConnection(Connection connection)
        {
            Node outNode = GetNodeForInstrument(connection.OutPortID?.ParentInstrument?.ID ?? connection.OutInstrument);
            Node inNode = GetNodeForInstrument(connection.InPortID?.ParentInstrument?.ID ?? connection.InInstrument);
            if (outNode == null || inNode == null)
            {
                return null;
            }

            ConnectionPort head = outNode.Ports.FirstOrDefault(p => p.Tag is DataOutPort o && o.PortID.StreamType == connection.OutPortID.StreamType
                    && o.PortID.StreamSpecificType == connection.OutPortID.StreamSpecificType)
                ?? outNode.Ports.FirstOrDefault(p => p.Tag is DataOutPort o && o.PortID.StreamType == connection.OutPortID.StreamType);
            if (head == null)
            {
                return null;
            }

            // The in-port the out-port is joined to, else the first one for the stream.
            var outPort = (DataOutPort)head.Tag;
            ConnectionPort tail = inNode.Ports.FirstOrDefault(p => p.Tag is DataInPort i && outPort.ConnectedInPorts.Contains(i))
                ?? inNode.Ports.FirstOrDefault(p => p.Tag is DataInPort i && i.PortID.StreamType == connection.InPortID.StreamType);
            return tail == null ? null : new LineConnector(head, tail) { Tag = connection };
        }

        /// <summary>
        /// A dashed connector between the sync ports of the two instrument nodes of the sync
        /// connection; null if a node or port is missing.
        /// </summary>
        public LineConnector CreateDiagramSyncConnection(SyncConnection connection)
        {
            Node outNode = GetNodeForInstrument(connection.OutSyncPortID?.ParentInstrument?.ID ?? connection.OutInstrument);
            Node inNode = GetNodeForInstrument(connection.InSyncPortID?.ParentInstrument?.ID ?? connection.InInstrument);
            ConnectionPort head = outNode?.Ports.FirstOrDefault(p => p.Tag is SyncPort s && s.IsOutPort);
            ConnectionPort tail = inNode?.Ports.FirstOrDefault(p => p.Tag is SyncPort s && !s.IsOutPort);
            if (head == null || tail == null)
            {
                return null;
            }
            return new LineConnector(head, tail)
            {
                Tag = connection,
                LineStroke = SyncPortBrush,
                StrokeDashArray = new DoubleCollection(new double[] { 4, 2 })
            };
        }

        private static void AddPort(Node node, object port, double left, double top, bool isOutPort, Brush fill, string label)
        {
            if (node.Ports.Any(p => p.Tag == port))
            {
                return;
            }
            node.Ports.Add(new ConnectionPort(node, left, top, isOutPort) { Tag = port, Fill = fill, Label = label });
        }

        private static string PortLabel(PortID portID, string direction)
        {
            return portID.StreamSpecificType == EnStreamSpecificType.Any
                ? $"{direction}: {portID.StreamType}"
                : $"{direction}: {portID.StreamType} ({portID.StreamSpecificType})";
        }

        /// <summary>
        /// The user drew a line from an out-port to an in-port: join the instruments and draw the
        /// connector, or tell why they cannot be joined.
        /// </summary>
        private void View_ConnectorDrawn(ConnectionPort head, ConnectionPort tail)
        {
            if (!connectionsEnabled)
            {
                return;
            }

            ResultTuple result;
            LineConnector connector = null;
            if (head.Tag is DataOutPort outPort && tail.Tag is DataInPort inPort)
            {
                IMultichannelSuiteInstrument source = outPort.ParentInstrument;
                IMultichannelSuiteInstrument destination = inPort.ParentInstrument;
                bool doUserChanges = false;
                result = inPort.IsTriggerPort
                    ? instrumentControl.ConnectTriggerInstruments(source, outPort.PortID.StreamType, destination, ref doUserChanges)
                    : instrumentControl.ConnectDataProcessingInstruments(source, outPort.PortID.StreamType, outPort.PortID.StreamSpecificType, destination, inPort.PortID, ref doUserChanges);
                if (result.IsOK())
                {
                    Connection connection = instrumentControl.GetConnections().LastOrDefault(c => ReferenceEquals(c.OutPortID.ParentInstrument, source)
                        && ReferenceEquals(c.InPortID.ParentInstrument, destination) && c.OutPortID.StreamType == outPort.PortID.StreamType);
                    connector = connection == null ? null : CreateDiagramConnection(connection);
                }
            }
            else if (head.Tag is SyncPort syncOutPort && tail.Tag is SyncPort syncInPort)
            {
                IMultichannelSuiteInstrument source = syncOutPort.ParentInstrument;
                IMultichannelSuiteInstrument destination = syncInPort.ParentInstrument;
                result = instrumentControl.ConnectSyncInstruments(source, syncOutPort.SyncPortID.SyncPortType, destination, out bool _);
                if (result.IsOK())
                {
                    SyncConnection connection = instrumentControl.GetSyncConnections().LastOrDefault(c => ReferenceEquals(c.OutSyncPortID.ParentInstrument, source)
                        && ReferenceEquals(c.InSyncPortID.ParentInstrument, destination));
                    connector = connection == null ? null : CreateDiagramSyncConnection(connection);
                }
            }
            else
            {
                result = ResultTuple.CreateFailTuple("A data out-port connects to a data in-port, a sync out-port to a sync in-port.");
            }

            if (!result.IsOK())
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(result.Message);
                return;
            }
            if (connector != null && !Model.Connections.Any(c => c.Tag == connector.Tag))
            {
                Model.Connections.Add(connector);
            }
        }

        /// <summary>
        /// The user deleted a connector: delete its connection in the instrument control.
        /// </summary>
        private void View_ConnectorDeleted(LineConnector connector)
        {
            if (connector.Tag is Connection connection)
            {
                instrumentControl.DeleteConnection(connection);
            }
            else if (connector.Tag is SyncConnection syncConnection)
            {
                instrumentControl.DeleteSyncConnection(syncConnection);
            }
        }
    }
}
