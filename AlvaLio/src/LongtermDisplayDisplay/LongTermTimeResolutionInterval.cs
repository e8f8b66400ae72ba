/*
 * Supplies the fixed list of time-window lengths, from 60 s to 72 h in seconds, each paired with a
 * display label, for the long-term trace display, and picks the starting entry. The base class
 * reads the list through TimeRange and tracks the chosen entry through actualTimeRangeIndex.
 */
#region Using directives

using AlvaLio.DaqOverviewDisplay;
using System;
using System.Collections.Generic;

#endregion

namespace AlvaLio.LongtermDisplayDisplay
{
    public sealed class LongTermTimeResolutionInterval : TimeResolutionIntervalBase
    {
        #region Private members
        
        private List<Tuple<decimal, string>> timeRange;

        #endregion

        #region Constructor

        public LongTermTimeResolutionInterval()
        {
            SetInitialValues(defaultTimeRange);
        }

        private void SetInitialValues(decimal timeValueInSeconds)
        {
            this.timeRange = new List<Tuple<decimal, string>>
            {
                new Tuple<decimal, string>(60.0m, "1 min"),
                new Tuple<decimal, string>(300.0m, "5 min"),
                new Tuple<decimal, string>(600.0m, "10 min"),
                new Tuple<decimal, string>(1200.0m, "20 min"),
                new Tuple<decimal, string>(1800.0m, "30 min"),
                new Tuple<decimal, string>(defaultTimeRange, "1 h"),
                new Tuple<decimal, string>(7200.0m, "2 h"),
                new Tuple<decimal, string>(18000.0m, "5 h"),
                new Tuple<decimal, string>(36000.0m, "10 h"),
                new Tuple<decimal, string>(86400.0m, "24 h"),
                new Tuple<decimal, string>(172800.0m, "48 h"),
                new Tuple<decimal, string>(259200.0m, "72 h")
            };
            var idx = this.TimeRange.FindIndex(b => b.Item1 == timeValueInSeconds);
            // A value missing from the list falls back to the 3600 s entry. For example, 45 s
            // finds no match, so the index becomes 5, the "1 h" position.
            this.actualTimeRangeIndex = idx < 0 ? this.TimeRange.FindIndex(b => b.Item1 == defaultTimeRange) : idx;
        }

        #endregion

        #region Properties

        /// <summary>
        /// This constant is also the "1 h" entry in the list, so the fallback lookup always finds a
        /// match.
        /// </summary>
        private const decimal defaultTimeRange = 3600.0m;


        protected override List<Tuple<decimal, string>> TimeRange => this.timeRange;
        #endregion
    }
}
