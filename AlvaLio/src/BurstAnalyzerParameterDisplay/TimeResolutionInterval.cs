namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Encapsulates a time value and provides methods to set or get specific attributes.
    /// Examples of such attributes are: the unit name or the factor between this time value and the next smaller unit name. 
    /// </summary>
    /// <example>
    /// The time value is stored in micro seconds. If the time value has a value of 20ms, <c>ActualTimeUnit</c> will be <c>ms</c>
    /// and <c>ActualUnitFactor</c> will be <c>1000</c>.
    /// </example>
    public class TimeResolutionInterval : TimeResolutionIntervalBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeResolutionInterval" /> class.
        /// </summary>
        public TimeResolutionInterval()
        {
            // Entries must stay in ascending order, because Increment and Decrement step by index
            // and expect the next index to be the next larger interval.
            this.timeRange = new List<Tuple<int, string, string, int>>
                             {
                                 Tuple.Create( 500, "500 µs", "µs", 1 ),
                                 Tuple.Create( 1000, "1 ms", "ms", 1000 ),
                                 Tuple.Create( 2000, "2 ms", "ms", 1000 ),
                                 Tuple.Create( 5000, "5 ms", "ms", 1000 ),
                                 Tuple.Create( 10000, "10 ms", "ms", 1000 ),
                                 Tuple.Create( 20000, "20 ms", "ms", 1000 ),
                                 Tuple.Create( 50000, "50 ms", "ms", 1000 ),
                                 Tuple.Create( 100000, "100 ms", "ms", 1000 ),
                                 Tuple.Create( 200000, "200 ms", "ms", 1000 ),
                                 Tuple.Create( 500000, "500 ms", "ms", 1000 ),
                                 Tuple.Create( 1000000, "1 s", "s", 1000000 )
                             };
            // Index 10 is the last entry, 1000000 µs ("1 s"), the same as the base default value.
            this.actualTime = 10;
        }

        /// <summary>
        /// Increments the specified resolution and returns it.
        /// </summary>
        /// <param name="resolution">The resolution to be incremented.</param>
        /// <returns>
        /// The incremented resolution.
        /// </returns>
        public static TimeResolutionInterval operator ++( TimeResolutionInterval resolution )
        {
            // This changes the given instance and returns that same instance, so x++ and ++x both
            // leave x at the next step and no copy is made.
            resolution.Increment();
            return resolution;
        }

        /// <summary>
        /// Decrements the specified resolution and returns it.
        /// </summary>
        /// <param name="resolution">The resolution to be decremented.</param>
        /// <returns>
        /// The decremented resolution.
        /// </returns>
        public static TimeResolutionInterval operator --( TimeResolutionInterval resolution )
        {
            // Changes and returns the same instance; at the first entry (500 µs) the value stays
            // the same.
            resolution.Decrement();
            return resolution;
        }
    }
}
