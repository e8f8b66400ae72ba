/*
 * A list of XY points that also exposes its X and Y values as separate arrays.
 */
using System.Collections.Generic;
using System.Linq;

namespace AlvaLio.SpikeOfflineDisplay.TimestampDisplay
{
    public class DoubleSeries : List<XYPoint>
    {
        public DoubleSeries() { }

        public DoubleSeries(int capacity)
            : base(capacity)
        {
        }

        public IList<double> XData
        {
            // Each read builds a new array, so writes to it never reach the list and every read
            // copies the data again.
            get { return this.Select(b => b.X).ToArray(); }
        }

        public IList<double> YData
        {
            get { return this.Select(b => b.Y).ToArray(); }
        }
    }
}
