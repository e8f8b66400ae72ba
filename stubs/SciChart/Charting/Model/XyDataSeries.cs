// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>
    /// A series of X/Y points, optionally with metadata per point and a FIFO capacity.
    /// </summary>
    public class XyDataSeries<TX, TY> : DataSeries<TX, TY>, IXyDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        public XyDataSeries()
            : base(0)
        {
        }

        public XyDataSeries(int capacity)
            : base(capacity)
        {
        }

        public XyDataSeries(IEnumerable<TX> xValues, IEnumerable<TY> yValues)
            : base(0)
        {
            AddPoints(xValues, yValues, null);
        }

        public void Append(TX x, TY y)
        {
            Append(x, y, null);
        }

        public void Append(TX x, TY y, IPointMetadata pointMetadata)
        {
            AddPoints(new[] { x }, new[] { y }, new[] { pointMetadata });
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            AddPoints(x, y, null);
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y, IEnumerable<IPointMetadata> pointMetadata)
        {
            AddPoints(x, y, pointMetadata);
        }

        public override IDataSeries Clone()
        {
            var copy = new XyDataSeries<TX, TY>(Count);
            CopyTo(copy);
            return copy;
        }
    }
}
