/*
 * Builds the list of selectable explorer time ranges, each value paired with a display label, and
 * exposes it to TimeResolutionIntervalBase through TimeRange. The values 1, 2.5, 5 and 10 are
 * always present. The longer test-mode values follow them only when the constructor gets testMode
 * true.
 */
using System;
using System.Collections.Generic;
using YAXLib;

namespace AlvaLio.ExplorerDisplay
{
    public class ExplorerTimeRangeInterval : TimeResolutionIntervalBase
    {
        private readonly List<Tuple<decimal, string>> timeRange;
        protected override List<Tuple<decimal, string>> TimeRange => timeRange;

        private readonly List<decimal> timeValues = new List<decimal>()
        {
            (decimal)1,
            (decimal)2.5,
            (decimal)5,
            (decimal)10
        };

        private readonly List<decimal> testModeTimeValues = new List<decimal>()
        {
            (decimal)15,
            (decimal)30,
            (decimal)60,
            (decimal)300,
            (decimal)600
        };

        public ExplorerTimeRangeInterval() : this(testMode:false) { }

        public ExplorerTimeRangeInterval(bool testMode)
        {
            timeRange = new List<Tuple<decimal, string>>();
            foreach (decimal item in timeValues)
            {
                timeRange.Add(new Tuple<decimal, string>(item, BuildTimeString(item)));
            }

            if (testMode)
            {
                foreach (decimal item in testModeTimeValues)
                {
                    timeRange.Add(new Tuple<decimal, string>(item, BuildTimeString(item)));
                }
            }
        }
        
        /// <summary>
        /// Chooses the unit by size, using the current culture. Below 60 the value stays in seconds
        /// with at most one decimal (2.5 gives "2.5 s"). Below 3600 it is divided by 60 (300 gives
        /// "5 min"), and below 86400 it is divided by 3600 into hours. Values below 1 or from 86400
        /// upward are printed unformatted in seconds.
        /// </summary>
        private static string BuildTimeString(decimal value)
        {
            if(value < decimal.One)
                return string.Format("{0} s", value);
            else if (value < 60)
                return string.Format("{0:0.#} s", value);
            else if (value < 3600)
                return string.Format("{0:0.#} min", value / 60);
            else if (value < 86400) // 24h * 3600s/h
                return string.Format("{0:0.#} h", value / 3600);
            else 
                return string.Format("{0} s", value);
        }
    }
}
