// Stand-in for the missing Syncfusion library: only the members this program calls.
using System.Collections.ObjectModel;

namespace Syncfusion.Windows.Diagram
{
    /// <summary>
    /// What a diagram holds: its nodes and the connectors between their ports. The view draws
    /// whatever is in these collections.
    /// </summary>
    public class DiagramModel
    {
        public ObservableCollection<Node> Nodes { get; } = new ObservableCollection<Node>();

        public LineConnectorCollection Connections { get; } = new LineConnectorCollection();
    }

    /// <summary>
    /// The connectors of a diagram. Adding null (a connector that could not be made) adds nothing.
    /// </summary>
    public class LineConnectorCollection : ObservableCollection<LineConnector>
    {
        protected override void InsertItem(int index, LineConnector item)
        {
            if (item != null)
            {
                base.InsertItem(index, item);
            }
        }
    }
}
