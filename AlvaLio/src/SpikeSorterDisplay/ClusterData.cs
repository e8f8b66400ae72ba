/*
 * Bundles three double values X, Y and Z with a Spike object; all four are set once in the
 * constructor and exposed only through read-only internal properties.
 */
using Branelor.NeuroTools;

namespace AlvaLio.SpikeSorterDisplay
{
    public class ClusterData
    {
        public ClusterData(double x, double y, double z, Branelor.NeuroTools.Spike spike)
        {
            X = x;
            Y = y;
            Z = z;
            Spike = spike;
        }

        internal double X { get; }
        internal double Y { get; }
        internal double Z { get; }

        internal Spike Spike { get; }
    }
}
