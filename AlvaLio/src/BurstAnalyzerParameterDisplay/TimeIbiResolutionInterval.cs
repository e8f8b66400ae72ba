namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Encapsulates a time value and provides methods to set or get specific attributes.
    /// Examples of such attributes are: the unit name or the factor between this time value and the next smaller unit name.
    /// This class is similar to <see cref="TimeResolutionInterval"/>, but is being used for IBIs with a specific range and resolution.
    /// </summary>
    /// <example>
    /// The time value is stored in micro seconds. If the time value has a value of 3500000, <c>ActualTimeUnit</c> will be <c>s</c>
    /// and <c>ActualUnitFactor</c> will be <c>1000000</c>.
    /// </example>
    public class TimeIbiResolutionInterval : TimeResolutionIntervalBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeIbiResolutionInterval" /> class.
        /// </summary>
        public TimeIbiResolutionInterval()
        {
            // The IBI range is coarser, from 500 ms to 600 s. Entries must stay in ascending order
            // for Increment and Decrement, and every Item1 must fit in an int; 600 s is 600000000
            // µs.
            this.timeRange = new List<Tuple<int, string, string, int>>
                             {
                                 Tuple.Create( 500000, "500 ms", "ms", 1000 ),
                                 Tuple.Create( 1000000, "1 s", "s", 1000000 ),
                                 Tuple.Create( 2000000, "2 s", "s", 1000000 ),
                                 Tuple.Create( 5000000, "5 s", "s", 1000000 ),
                                 Tuple.Create( 10000000, "10 s", "s", 1000000 ),
                                 Tuple.Create( 20000000, "20 s", "s", 1000000 ),
                                 Tuple.Create( 30000000, "30 s", "s", 1000000 ),
                                 Tuple.Create( 60000000, "60 s", "s", 1000000 ),
                                 Tuple.Create( 120000000, "120 s", "s", 1000000 ),
                                 Tuple.Create( 300000000, "300 s", "s", 1000000 ),
                                 Tuple.Create( 600000000, "600 s", "s", 1000000 )
                             };
            // Index 1 is the 1000000 µs ("1 s") entry, one step above the smallest.
            this.actualTime = 1;
        }

        /// <summary>
        /// Increments the specified resolution and returns it.
        /// </summary>
        /// <param name="resolution">The resolution to be incremented.</param>
        /// <returns>
        /// The incremented resolution.
        /// </returns>
        public static TimeIbiResolutionInterval operator ++( TimeIbiResolutionInterval resolution )
        {
            // Changes and returns the same instance, as in TimeResolutionInterval; at 600 s the
            // value stays the same.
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
        public static TimeIbiResolutionInterval operator --( TimeIbiResolutionInterval resolution )
        {
            // At 500 ms the value stays the same, because Decrement stops at index 0.
            resolution.Decrement();
            return resolution;
        }
    }
}
