namespace WelraTra.Plots.Axes
{
    using System;

    /// <summary>
    /// Parameters required to render the axis.
    /// </summary>
    public struct AxisParams : IEquatable<AxisParams>
    {
        /// <summary>
        /// Distance that the axis takes.
        /// </summary>
        internal double Width;

        /// <summary>
        /// Units at the minimum visible point.
        /// </summary>
        internal double VisibleLowerBound;

        /// <summary>
        /// Units at the maximum visible point.
        /// </summary>
        internal double VisibleUpperBound;

        /// <summary>
        /// Orientation of axis.
        /// </summary>
        internal AxisOrientation AxisOrientation;

        /// <summary>
        /// If true, units at minimum visible point will be seen at the upper point
        /// in coordinate plane, and units at maximum visible point
        /// will be seen at the lower point.
        /// If false, units at minimum visible point will be seen at the left point
        /// in coordinate plane, and maximum visible point at 
        /// the right point.
        /// </summary>
        internal bool TurnCoordinates;

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            // The exact type check rejects boxed values of any other type before the unboxing
            // cast, so that cast can never throw.
            return obj.GetType() == typeof(AxisParams) && this.Equals((AxisParams)obj);
        }

        /// <inheritdoc />
        public bool Equals(AxisParams other)
        {
            // double.Equals treats two NaN values as equal, unlike ==, so parameters with NaN
            // bounds still compare equal to themselves and match their hash code.
            return other.Width.Equals(this.Width) && other.VisibleLowerBound.Equals(this.VisibleLowerBound)
                                                 && other.VisibleUpperBound.Equals(this.VisibleUpperBound)
                                                 && other.AxisOrientation.Equals(this.AxisOrientation)
                                                 && other.TurnCoordinates.Equals(this.TurnCoordinates);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Unchecked lets the multiplications wrap on overflow instead of throwing when the
            // build uses checked arithmetic.
            unchecked
            {
                int hashCode = this.Width.GetHashCode();
                // Multiplying by an odd prime before each XOR makes field order count, so swapped
                // lower and upper bounds usually hash differently.
                hashCode = (hashCode * 397) ^ this.VisibleLowerBound.GetHashCode();
                hashCode = (hashCode * 397) ^ this.VisibleUpperBound.GetHashCode();
                hashCode = (hashCode * 397) ^ this.AxisOrientation.GetHashCode();
                hashCode = (hashCode * 397) ^ this.TurnCoordinates.GetHashCode();
                hashCode = (hashCode * 397) ^ this.TurnCoordinates.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>Checks whether left equals right.</summary>
        /// <param name="left">Left</param>
        /// <param name="right">Right</param>
        /// <returns>True if left equals right.</returns>
        public static bool operator ==(AxisParams left, AxisParams right)
        {
            // Both operators go through Equals, so they keep its NaN handling.
            return left.Equals(right);
        }

        /// <summary>Checks whether left does not equal right.</summary>
        /// <param name="left">Left</param>
        /// <param name="right">Right</param>
        /// <returns>True if left does not equal right.</returns>
        public static bool operator !=(AxisParams left, AxisParams right)
        {
            return !(left == right);
        }
    }
}
