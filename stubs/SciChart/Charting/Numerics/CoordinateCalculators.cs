// Stand-in for the missing SciChart library: only the members this program calls.
using System;

namespace SciChart.Charting.Numerics.CoordinateCalculators
{
    /// <summary>
    /// Maps data values of an axis to pixel coordinates and back.
    /// </summary>
    public interface ICoordinateCalculator<T> where T : IComparable
    {
        /// <summary>
        /// Writes the pixel coordinate of the first count values (each plus offset) to coordinates.
        /// </summary>
        void GetCoordinates(T[] dataValues, double[] coordinates, int count, double offset);

        T GetDataValue(double pixelCoordinate);
    }

    /// <summary>
    /// Linear mapping of the range min..max onto 0..size pixels; flipped for vertical axes (max at the top).
    /// </summary>
    internal sealed class LinearCoordinateCalculator : ICoordinateCalculator<double>
    {
        private readonly double min;
        private readonly double max;
        private readonly double size;
        private readonly bool flip;

        public LinearCoordinateCalculator(double min, double max, double size, bool flip)
        {
            this.min = min;
            this.max = max;
            this.size = size;
            this.flip = flip;
        }

        public void GetCoordinates(double[] dataValues, double[] coordinates, int count, double offset)
        {
            for (int i = 0; i < count; i++)
            {
                coordinates[i] = GetCoordinate(dataValues[i] + offset);
            }
        }

        public double GetDataValue(double pixelCoordinate)
        {
            if (size <= 0)
            {
                return min;
            }

            double fraction = pixelCoordinate / size;
            if (flip)
            {
                fraction = 1 - fraction;
            }

            return min + (fraction * (max - min));
        }

        private double GetCoordinate(double value)
        {
            double span = max - min;
            double fraction = span == 0 ? 0 : (value - min) / span;
            if (flip)
            {
                fraction = 1 - fraction;
            }

            return fraction * size;
        }
    }
}
