// Stand-in for the missing Syncfusion library: only the members this program calls.
using System;
using System.Windows.Media;

namespace Syncfusion.Windows.Diagram
{
    /// <summary>
    /// A line from a port of the head node to a port of the tail node.
    /// </summary>
    public class LineConnector
    {
        public LineConnector(ConnectionPort headPort, ConnectionPort tailPort)
        {
            HeadPort = headPort ?? throw new ArgumentNullException(nameof(headPort));
            TailPort = tailPort ?? throw new ArgumentNullException(nameof(tailPort));
        }

        public ConnectionPort HeadPort { get; }

        public ConnectionPort TailPort { get; }

        public Node HeadNode
        {
            get { return HeadPort.Node; }
        }

        public Node TailNode
        {
            get { return TailPort.Node; }
        }

        /// <summary>
        /// What the connector stands for (set by the program).
        /// </summary>
        public object Tag { get; set; }

        public Brush LineStroke { get; set; } = Brushes.Black;

        /// <summary>
        /// Dash pattern of the line; null draws it solid.
        /// </summary>
        public DoubleCollection StrokeDashArray { get; set; }
    }
}
