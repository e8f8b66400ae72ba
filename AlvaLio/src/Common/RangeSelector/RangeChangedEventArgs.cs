using System.Windows;

namespace AlvaLio.Common.RangeSelector
{
    /// <summary>
    /// Represents the arguments of the <see cref="HorizontalRangeSelector.RangeChanged"/> event.
    /// </summary>
    public class RangeChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets the start (left value) of the range in percent -- (0 - 1).
        /// </summary>
        public double RangeStart { get; private set; }

        /// <summary>
        /// Gets the end (right value) of the range in percent -- (0 - 1).
        /// </summary>
        public double RangeEnd { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeChangedEventArgs"/> class.
        /// </summary>
        /// <param name="start">The start (left value) of the range in percent -- (0 - 1).</param>
        /// <param name="end">The end (right value) of the range in percent -- (0 - 1).</param>
        public RangeChangedEventArgs(double start, double end)
        {
            // Values are fractions from 0 to 1 of the full width, not percents from 0 to 100.
            this.RangeStart = start;
            this.RangeEnd = end;
            // Set here so that raising these args always routes the RangeChanged event.
            this.RoutedEvent = HorizontalRangeSelector.RangeChangedEvent;
        }
    }
}
