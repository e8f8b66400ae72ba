// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Globalization;

namespace SciChart.Data.Model
{
    /// <summary>
    /// A range with a lower and an upper bound, read and set as doubles (all ranges of this program are numeric).
    /// </summary>
    public interface IRange
    {
        double Min { get; set; }

        double Max { get; set; }

        IRange SetMinMax(double min, double max);
    }

    /// <summary>
    /// A range whose bounds have the type T.
    /// </summary>
    public interface IRange<T> : IRange where T : IComparable
    {
        new T Min { get; set; }

        new T Max { get; set; }

        IRange<T> SetMinMax(T min, T max);
    }

    /// <summary>
    /// A range of double values.
    /// </summary>
    public class DoubleRange : IRange<double>, ICloneable
    {
        public DoubleRange()
        {
        }

        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }

        public double Max { get; set; }

        public IRange<double> SetMinMax(double min, double max)
        {
            Min = min;
            Max = max;
            return this;
        }

        IRange IRange.SetMinMax(double min, double max)
        {
            return SetMinMax(min, max);
        }

        public object Clone()
        {
            return new DoubleRange(Min, Max);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "DoubleRange {0} to {1}", Min, Max);
        }
    }
}
