/*
 * Defines a fixed table of display time spans, each a number of seconds with a label, from 10 s up
 * to 10 h. In test mode an extra 5 s entry is added. The constructor picks the starting entry by
 * an exact match on a requested number of seconds and falls back to 10 s. The chosen position goes
 * into actualTimeRangeIndex, which is inherited from TimeResolutionIntervalBase, and the table is
 * exposed to that base class through the TimeRange override.
 */
using System;
using System.Collections.Generic;

namespace AlvaLio.Common
{
    /// <summary>
    /// Represents the time resolution interval for displays with long time spans.
    /// This class can be used for all streaming data: Timed snippets, Spike data, or event data
    /// </summary>
    public sealed class LongTimeResolutionInterval : TimeResolutionIntervalBase
    {
        /// <summary>
        /// Each entry is a pair of seconds and display label, one list per instance.
        /// </summary>
        private List<Tuple<decimal, string>> timeRange;
        /// <summary>
        /// Fallback span, used both by the parameterless constructors and when a requested value is
        /// not in the table.
        /// </summary>
        private const decimal defaultTimeRange = 10.0m;
        public LongTimeResolutionInterval() : this(defaultTimeRange, false)
        {
        }

        public LongTimeResolutionInterval(bool testMode) : this(defaultTimeRange, testMode)
        {
        }


        public LongTimeResolutionInterval(decimal timeValueInSeconds, bool testMode)
        {
            this.timeRange = new List<Tuple<decimal, string>>
                        {
                            new Tuple<decimal, string>(10.0m, "10 s"),
                            new Tuple<decimal, string>(30.0m, "30 s"),
                            new Tuple<decimal, string>(60.0m, "1 min"),
                            new Tuple<decimal, string>(300.0m, "5 min"),
                            new Tuple<decimal, string>(600.0m, "10 min"),
                            new Tuple<decimal, string>(1200.0m, "20 min"),
                            new Tuple<decimal, string>(1800.0m, "30 min"),
                            new Tuple<decimal, string>(3600.0m, "1 h"),
                            new Tuple<decimal, string>(7200.0m, "2 h"),
                            new Tuple<decimal, string>(18000.0m, "5 h"),
                            new Tuple<decimal, string>(36000.0m, "10 h")
                        };

            // The 5 s entry is appended after 10 h, so in test mode the list is no longer in
            // ascending order and 5 s sits at index 11.
            if (testMode)
            {
                // 5 s
                this.timeRange.Add(new Tuple<decimal, string>(5.0m, "5 s"));
            }

            // The match must be exact: 300 selects index 3 ("5 min"), while 45 finds nothing and
            // falls back to the 10 s entry at index 0. The lookup goes through TimeRange, which
            // already returns the list built above.
            int index = this.TimeRange.FindIndex(x => x.Item1 == timeValueInSeconds);
            this.actualTimeRangeIndex = index < 0 ? this.TimeRange.FindIndex(x => x.Item1 == defaultTimeRange) : index;
        }

        protected override List<Tuple<decimal, string>> TimeRange
        {
            get
            {
                return this.timeRange;
            }
        }
    }
}
