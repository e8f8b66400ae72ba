/*
 * A mutable pair of double coordinates that DoubleSeries stores as points.
 */
namespace SciChart.Example.Data
{
    public class XYPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
