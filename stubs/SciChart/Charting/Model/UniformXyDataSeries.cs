// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>
    /// Settings for the data of a uniform series.
    /// </summary>
    public class UniformDataDistributionArgs<T>
    {
        private readonly bool containsNaN;

        public UniformDataDistributionArgs(bool containsNaN)
        {
            this.containsNaN = containsNaN;
        }
    }

    /// <summary>
    /// A series of Y values at evenly spaced X positions: point n (counted from the first point appended
    /// since the last Clear, dropped points included) lies at XStart + n * XStep.
    /// </summary>
    public class UniformXyDataSeries<TY> : DataSeries<double, TY>
        where TY : IComparable
    {
        private readonly UniformDataDistributionArgs<TY> distributionArgs;
        private double xStart;
        private double xStep = 1.0;
        private long firstIndex;

        public UniformXyDataSeries(int capacity)
            : base(capacity)
        {
        }

        public UniformXyDataSeries(int capacity, UniformDataDistributionArgs<TY> distributionArgs)
            : base(capacity)
        {
            this.distributionArgs = distributionArgs;
        }

        public double XStart
        {
            get => xStart;
            set
            {
                xStart = value;
                RecomputeX();
            }
        }

        public double XStep
        {
            get => xStep;
            set
            {
                xStep = value;
                RecomputeX();
            }
        }

        public void Append(TY y)
        {
            Append(new[] { y });
        }

        public void Append(IEnumerable<TY> y)
        {
            var yList = y.ToList();
            var x = new double[yList.Count];
            for (int i = 0; i < x.Length; i++)
            {
                x[i] = XAt(firstIndex + Count + i);
            }

            AddPoints(x, yList, null);
        }

        public override void Clear()
        {
            base.Clear();
            firstIndex = 0;
        }

        public override IDataSeries Clone()
        {
            var copy = new UniformXyDataSeries<TY>(Count, distributionArgs);
            CopyTo(copy);
            copy.xStart = xStart;
            copy.xStep = xStep;
            copy.firstIndex = firstIndex;
            return copy;
        }

        private protected override void OnOldestDropped(int count)
        {
            firstIndex += count;
        }

        private double XAt(long index)
        {
            return xStart + (index * xStep);
        }

        private void RecomputeX()
        {
            for (int i = 0; i < xValues.Count; i++)
            {
                xValues[i] = XAt(firstIndex + i);
            }
        }
    }
}
