// Stand-in for the missing GalteLio persistence library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using BranelorSDK.Core.Instruments.Contracts;

namespace GalteLio.Persistence
{
    /// <summary>
    /// Where the node of each instrument sits on the diagram, as an experiment setup keeps it.
    /// </summary>
    public class ExperimentDiagramSettings
    {
        public List<DiagramNodeSettings> Nodes { get; } = new List<DiagramNodeSettings>();

        /// <summary>
        /// The node of the instrument (same Guid and instance), or null.
        /// </summary>
        public DiagramNodeSettings FindNode(InstrumentID instrumentID)
        {
            return instrumentID == null ? null : Nodes.FirstOrDefault(n => n.InstrumentGuid == instrumentID.Guid && n.InstrumentInstance == instrumentID.Instance);
        }

        /// <summary>
        /// Keeps the place and size of the instrument's node, replacing what was kept before.
        /// </summary>
        public void SetNode(InstrumentID instrumentID, double offsetX, double offsetY, double width, double height)
        {
            if (instrumentID == null)
            {
                throw new ArgumentNullException(nameof(instrumentID));
            }
            DiagramNodeSettings node = FindNode(instrumentID);
            if (node == null)
            {
                node = new DiagramNodeSettings { InstrumentGuid = instrumentID.Guid, InstrumentInstance = instrumentID.Instance };
                Nodes.Add(node);
            }
            node.OffsetX = offsetX;
            node.OffsetY = offsetY;
            node.Width = width;
            node.Height = height;
        }
    }

    /// <summary>
    /// Place and size of one instrument node.
    /// </summary>
    public class DiagramNodeSettings
    {
        public Guid InstrumentGuid { get; set; }

        public int InstrumentInstance { get; set; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
