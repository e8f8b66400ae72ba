// Stand-in for the missing Branelor.DataStream library: only the members this program calls.
using System;
using System.Runtime.InteropServices;

namespace Branelor.DataStream
{
    public static class ChannelLayout
    {
        /// <summary>
        /// The most square grid for count items: (rows, columns, index -> (row, column)), filled row
        /// by row. 10 items give 3 rows of 4 columns; item 5 sits at (1, 1).
        /// </summary>
        public static Tuple<int, int, Func<int, Tuple<int, int>>> OptimalRectangularGridMapping(int count)
        {
            if (count <= 0)
                return Tuple.Create<int, int, Func<int, Tuple<int, int>>>(0, 0, i => Tuple.Create(0, i));
            int columns = (int)Math.Ceiling(Math.Sqrt(count));
            int rows = (count + columns - 1) / columns;
            return Tuple.Create<int, int, Func<int, Tuple<int, int>>>(rows, columns, i => Tuple.Create(i / columns, i % columns));
        }
    }

    public static class TypeHelper
    {
        /// <summary>
        /// Size in bytes of one sample of the given value type (int: 4, short: 2, double: 8, bool: 1).
        /// </summary>
        public static int SizeOf(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (type == typeof(bool))
                return sizeof(bool);
            if (type == typeof(char))
                return sizeof(char);
            return Marshal.SizeOf(type);
        }
    }

    /// <summary>
    /// Sample rate (Hz) and conversion factor of the AD values of a sampled stream, and the voltage
    /// range of its amplifier (0 to 0 when unknown).
    /// </summary>
    public class PhysicalUnitInfoHandler
    {
        public decimal SampleRate { get; set; }
        public decimal ConversionFactor { get; set; }
        public decimal VoltageRangeMinimumInMicroVolt { get; set; }
        public decimal VoltageRangeMaximumInMicroVolt { get; set; }

        public decimal GetSampleRate()
        {
            return SampleRate;
        }

        public decimal GetConversionFactor()
        {
            return ConversionFactor;
        }
    }
}
