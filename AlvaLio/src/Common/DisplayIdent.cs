/*
 * Event arguments that carry a display row, display column and hardware ID, with value equality
 * over all three fields. Two instances with equal fields compare equal and hash alike.
 */
using System;

namespace AlvaLio.Common
{
    /// <summary>
    /// Event arguments with display row, column and hardware ID.
    /// </summary>
    public class DisplayIdent : EventArgs
    {
        /// <summary>
        /// Gets the display row. For Ux/Flexi.
        /// </summary>
        public int DisplayRow { get; }

        /// <summary>
        /// Gets the display column. For Ux/Flexi.
        /// </summary>
        public int DisplayColumn { get; }

        /// <summary>
        /// Gets the hardware ID.
        /// </summary>
        public int HardwareID { get; }

        public DisplayIdent(int displayRow, int displayColumn, int hardwareID)
        {
            HardwareID = hardwareID;
            DisplayColumn = displayColumn;
            DisplayRow = displayRow;
        }

        /// <summary>
        /// Compares all three fields; it is reached only through Equals(object), which has already
        /// ruled out null and a different runtime type.
        /// </summary>
        protected bool Equals(DisplayIdent other)
        {
            return this.DisplayRow == other.DisplayRow && this.DisplayColumn == other.DisplayColumn && this.HardwareID == other.HardwareID;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact type check means an instance of a derived class never equals a plain
            // DisplayIdent, which keeps equality symmetric.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return this.Equals((DisplayIdent)obj);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiplications wrap on overflow instead of throwing when the
            // project checks arithmetic.
            unchecked
            {
                // Example with row 1, column 2 and ID 3: 1 * 397 ^ 2 = 399, then 399 * 397 ^ 3 =
                // 158403 ^ 3 = 158400.
                var hashCode = this.DisplayRow;
                hashCode = (hashCode * 397) ^ this.DisplayColumn;
                hashCode = (hashCode * 397) ^ this.HardwareID;
                return hashCode;
            }
        }

        public override string ToString()
        {
            return $"Row: {DisplayRow}, Col: {DisplayColumn}, ID: {HardwareID}";
        }
    }
}
