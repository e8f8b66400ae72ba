/*
 * Sets up a time resolution interval from a fixed ladder of fourteen millisecond steps, from 10 ms
 * to 1000 ms. It selects the entry that matches the requested time value, and falls back to the 50
 * ms entry when there is no match. The base class reads the ladder through the TimeRange override,
 * together with the unitFactor and actualTimeRangeIndex fields that are set here.
 */
using System;
using System.Collections.Generic;
using AlvaLio.Common;

namespace AlvaLio.SweepsDisplay
{
    /// <summary>
    /// A time resolution interval for the 50 ms default overview
    /// </summary>
    public sealed class SmallTimeResolutionInterval : TimeResolutionIntervalBase
    {
        /// <summary>
        /// This is the fallback value, and it must stay one of the ladder entries, or the fallback
        /// lookup returns -1.
        /// </summary>
        private const decimal DefaultTimeRange = 50;
        private List<Tuple<decimal, string>> timeRange;

        protected override List<Tuple<decimal, string>> TimeRange => timeRange;

        public SmallTimeResolutionInterval()
            : this(DefaultTimeRange)
        {
        }

        public SmallTimeResolutionInterval(decimal timeValueInMilliSeconds)
        {
            InitFromTimeValueMilliSeconds(timeValueInMilliSeconds);
        }

        private void InitFromTimeValueMilliSeconds(decimal timeValueInMilliSeconds)
        {
            // Pairs the base unitFactor with the millisecond values in the ladder below.
            unitFactor = 0.001m;
            timeRange = new List<Tuple<decimal, string>>
            {
               new Tuple<decimal, string>(10, "10 ms"),
               new Tuple<decimal, string>(20, "20 ms"),
               new Tuple<decimal, string>(30, "30 ms"),
               new Tuple<decimal, string>(50, "50 ms"),
               new Tuple<decimal, string>(100, "100 ms"),
               new Tuple<decimal, string>(200, "200 ms"),
               new Tuple<decimal, string>(300, "300 ms"),
               new Tuple<decimal, string>(400, "400 ms"),
               new Tuple<decimal, string>(500, "500 ms"),
               new Tuple<decimal, string>(600, "600 ms"),
               new Tuple<decimal, string>(700, "700 ms"),
               new Tuple<decimal, string>(800, "800 ms"),
               new Tuple<decimal, string>(900, "900 ms"),
               new Tuple<decimal, string>(1000, "1000 ms")
            };

            // The match uses exact decimal equality. For example, 200 gives index 5, while 75 has
            // no entry and falls back to the index of 50, which is 3.
            var actualTimeRangeIndex = timeRange.FindIndex(b => b.Item1 == timeValueInMilliSeconds);
            this.actualTimeRangeIndex = (actualTimeRangeIndex >= 0)? actualTimeRangeIndex : timeRange.FindIndex(b => b.Item1 == DefaultTimeRange);
        }
    }
}
