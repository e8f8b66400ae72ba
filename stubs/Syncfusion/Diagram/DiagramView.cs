// Stand-in for the missing Syncfusion library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Syncfusion.Windows.Diagram
{
    /// <summary>
    /// Draws the nodes and connectors of a model on a canvas and lets the user work with them:
    /// click selects, dragging a node moves it, dragging from an out-port to an in-port of another
    /// node asks for a connector (ConnectorDrawn), Delete removes the selected items, a symbol
    /// palette item dropped on the view becomes a new node (NodeDrop).
    /// </summary>
    public class DiagramView : Canvas
    {
        private const double PortSize = 9;

        private readonly HashSet<Node> watchedNodes = new HashSet<Node>();
        private DiagramModel model;
        private ConnectionPort dragPort;
        private Line dragLine;
        private Node movingNode;
        private Vector grabOffset;
        private Size extent;

        public DiagramView()
        {
            Background = Brushes.White;
            AllowDrop = true;
            Focusable = true;
            ClipToBounds = true;
        }

        public DiagramModel Model
        {
            get { return model; }
            set
            {
                if (model != null)
                {
                    model.Nodes.CollectionChanged -= Model_CollectionChanged;
                    model.Connections.CollectionChanged -= Model_CollectionChanged;
                }
                model = value;
                if (model != null)
                {
                    model.Nodes.CollectionChanged += Model_CollectionChanged;
                    model.Connections.CollectionChanged += Model_CollectionChanged;
                }
                SelectionList.Clear();
                Model_CollectionChanged(this, null);
            }
        }

        /// <summary>
        /// The selected nodes and connectors.
        /// </summary>
        public List<object> SelectionList { get; } = new List<object>();

        /// <summary>
        /// False locks the diagram: no new connectors, no deleting, no dropped nodes.
        /// </summary>
        public bool IsEditable { get; set; } = true;

        /// <summary>
        /// A palette item was dropped: the node is already in the model, at the drop point.
        /// </summary>
        public event Action<Node, SymbolPaletteItem> NodeDrop;

        /// <summary>
        /// The user drew a line from an out-port (first) to an in-port of another node (second).
        /// The handler adds a connector to the model if the connection is wanted.
        /// </summary>
        public event Action<ConnectionPort, ConnectionPort> ConnectorDrawn;

        /// <summary>
        /// A node was removed with the Delete key (its connectors were removed before it).
        /// </summary>
        public event Action<Node> NodeDeleted;

        /// <summary>
        /// A connector was removed with the Delete key, or because its node was deleted.
        /// </summary>
        public event Action<LineConnector> ConnectorDeleted;

        public event Action<Node> NodeDoubleClick;

        /// <summary>
        /// Follows the nodes of the model (their moves redraw the view), drops what left the model
        /// from the selection and redraws.
        /// </summary>
        private void Model_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var nodes = new HashSet<Node>(model?.Nodes ?? Enumerable.Empty<Node>());
            foreach (Node node in watchedNodes.Where(n => !nodes.Contains(n)).ToList())
            {
                node.LayoutChanged -= Node_LayoutChanged;
                watchedNodes.Remove(node);
            }
            foreach (Node node in nodes.Where(n => !watchedNodes.Contains(n)))
            {
                node.LayoutChanged += Node_LayoutChanged;
                watchedNodes.Add(node);
            }
            SelectionList.RemoveAll(item => !nodes.Contains(item as Node) && !(model?.Connections.Contains(item as LineConnector) ?? false));
            Render();
        }

        private void Node_LayoutChanged(object sender, EventArgs e)
        {
            Render();
        }

        /// <summary>
        /// Draws everything anew: connectors first, then the nodes with their ports on top.
        /// </summary>
        private void Render()
        {
            Children.Clear();
            if (model == null)
            {
                return;
            }

            double right = 0;
            double bottom = 0;
            foreach (LineConnector connector in model.Connections)
            {
                Point from = connector.HeadPort.Position;
                Point to = connector.TailPort.Position;
                var line = new Line
                {
                    X1 = from.X,
                    Y1 = from.Y,
                    X2 = to.X,
                    Y2 = to.Y,
                    Stroke = SelectionList.Contains(connector) ? Brushes.RoyalBlue : connector.LineStroke,
                    StrokeThickness = SelectionList.Contains(connector) ? 3 : 1.5,
                    StrokeDashArray = connector.StrokeDashArray,
                    Tag = connector
                };
                Children.Add(line);
            }

            foreach (Node node in model.Nodes)
            {
                node.BorderThickness = new Thickness(SelectionList.Contains(node) ? 2 : 1);
                SetLeft(node, node.OffsetX);
                SetTop(node, node.OffsetY);
                Children.Add(node);
                foreach (ConnectionPort port in node.Ports)
                {
                    Point position = port.Position;
                    var ellipse = new Ellipse
                    {
                        Width = PortSize,
                        Height = PortSize,
                        Fill = port.Fill,
                        Stroke = Brushes.Black,
                        StrokeThickness = 0.5,
                        ToolTip = port.Label,
                        Tag = port
                    };
                    SetLeft(ellipse, position.X - PortSize / 2);
                    SetTop(ellipse, position.Y - PortSize / 2);
                    Children.Add(ellipse);
                }
                right = Math.Max(right, node.OffsetX + node.Width);
                bottom = Math.Max(bottom, node.OffsetY + node.Height);
            }

            // Lets a surrounding scroll viewer reach every node.
            extent = new Size(right + 50, bottom + 50);
            InvalidateMeasure();
        }

        /// <summary>
        /// The view asks for the room its nodes take (a canvas would ask for none).
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            return extent;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Focus();
            Point position = e.GetPosition(this);

            if (e.OriginalSource is Ellipse ellipse && ellipse.Tag is ConnectionPort port && port.IsOutPort && IsEditable)
            {
                dragPort = port;
                dragLine = new Line
                {
                    X1 = port.Position.X,
                    Y1 = port.Position.Y,
                    X2 = position.X,
                    Y2 = position.Y,
                    Stroke = Brushes.Gray,
                    StrokeThickness = 1.5,
                    IsHitTestVisible = false
                };
                Children.Add(dragLine);
                CaptureMouse();
                e.Handled = true;
                return;
            }

            if (e.OriginalSource is Line line && line.Tag is LineConnector connector)
            {
                Select(connector);
                e.Handled = true;
                return;
            }

            Node node = FindNode(e.OriginalSource as DependencyObject);
            if (node == null)
            {
                Select(null);
                return;
            }

            Select(node);
            if (e.ClickCount == 2)
            {
                NodeDoubleClick?.Invoke(node);
            }
            else
            {
                movingNode = node;
                grabOffset = position - new Point(node.OffsetX, node.OffsetY);
                CaptureMouse();
            }
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point position = e.GetPosition(this);
            if (dragLine != null)
            {
                dragLine.X2 = position.X;
                dragLine.Y2 = position.Y;
            }
            else if (movingNode != null)
            {
                movingNode.OffsetX = Math.Max(0, position.X - grabOffset.X);
                movingNode.OffsetY = Math.Max(0, position.Y - grabOffset.Y);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (dragPort != null)
            {
                ConnectionPort start = dragPort;
                Children.Remove(dragLine);
                dragLine = null;
                dragPort = null;
                ReleaseMouseCapture();

                ConnectionPort target = FindPortAt(e.GetPosition(this));
                if (target != null && !target.IsOutPort && target.Node != start.Node)
                {
                    ConnectorDrawn?.Invoke(start, target);
                }
            }
            else if (movingNode != null)
            {
                movingNode = null;
                ReleaseMouseCapture();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key != Key.Delete || !IsEditable || model == null)
            {
                return;
            }

            foreach (object item in SelectionList.ToList())
            {
                if (item is LineConnector connector && model.Connections.Remove(connector))
                {
                    ConnectorDeleted?.Invoke(connector);
                }
                else if (item is Node node && model.Nodes.Contains(node))
                {
                    foreach (LineConnector attached in model.Connections.Where(c => c.HeadNode == node || c.TailNode == node).ToList())
                    {
                        model.Connections.Remove(attached);
                        ConnectorDeleted?.Invoke(attached);
                    }
                    model.Nodes.Remove(node);
                    NodeDeleted?.Invoke(node);
                }
            }
            SelectionList.Clear();
            Render();
            e.Handled = true;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effects = IsEditable && e.Data.GetDataPresent(typeof(SymbolPaletteItem)) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (!IsEditable || model == null || !(e.Data.GetData(typeof(SymbolPaletteItem)) is SymbolPaletteItem item))
            {
                return;
            }

            Point position = e.GetPosition(this);
            var node = new Node();
            node.OffsetX = Math.Max(0, position.X - node.Width / 2);
            node.OffsetY = Math.Max(0, position.Y - node.Height / 2);
            model.Nodes.Add(node);
            NodeDrop?.Invoke(node, item);
            e.Handled = true;
        }

        private void Select(object item)
        {
            SelectionList.Clear();
            if (item != null)
            {
                SelectionList.Add(item);
            }
            Render();
        }

        private Node FindNode(DependencyObject element)
        {
            while (element != null && element != this)
            {
                if (element is Node node)
                {
                    return node;
                }
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }
            return null;
        }

        private ConnectionPort FindPortAt(Point position)
        {
            ConnectionPort found = null;
            VisualTreeHelper.HitTest(this, null, result =>
            {
                if (result.VisualHit is Ellipse ellipse && ellipse.Tag is ConnectionPort port)
                {
                    found = port;
                    return HitTestResultBehavior.Stop;
                }
                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(position));
            return found;
        }
    }
}
