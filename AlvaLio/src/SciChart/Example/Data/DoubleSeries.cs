/*
 * List of XY points that can also return its X values and its Y values as separate arrays.
 */
using System.Collections.Generic;
using System.Linq;


namespace SciChart.Example.Data
{
    public class DoubleSeries : List<XYPoint>
    {
        public DoubleSeries() { }
        public DoubleSeries(int capacity) : base(capacity) { }

        /// <summary>
        /// Every read builds a new array, so changing that array does not change the list.
        /// </summary>
        public IList<double> XData { get { return this.Select(b => b.X).ToArray(); } }

        public IList<double> YData { get { return this.Select(b => b.Y).ToArray(); } }
    }
}
