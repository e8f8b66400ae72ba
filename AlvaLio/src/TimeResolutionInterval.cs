/*
 * Supplies the list of window widths that can be selected, each a value in seconds paired with a
 * display text. The list holds the five sub-second values followed by each standard value up to
 * maxSecondsLimit, in ascending order. It is rebuilt whenever MaxSecondsLimit is set. The base
 * class reads it through TimeRange to resolve selections.
 */
using System;
using System.Collections.Generic;
using YAXLib;

namespace AlvaLio
{
    public sealed class TimeResolutionInterval : TimeResolutionIntervalBase
    {
        //One second
        private const decimal DefaultTimeRange = 1.0M;

        private static readonly List<Decimal> testModeTimeValues = new List<decimal>()
        {
                0.02M,

                0.05M,

                0.1M,

                0.2M,

                0.5M,
        };

        private static readonly List<Decimal> timeValues = new List<decimal>()
        {
                1.0M,

                2.5M,

                5.0M,

                10.0M,

                15.0M,

                30.0M,

                60.0M,

                150.0M,

                300.0M,

                600.0M,

                900.0M,

                1800.0M,

                3600.0M,

                9000.0M,

                18000.0M
        };

        private List<Tuple<decimal, string>> timeRange;

        private int maxSecondsLimit;

        /// <summary>
        /// Leaves the list null until MaxSecondsLimit is assigned; members that read TimeRange fail
        /// before then.
        /// </summary>
        public TimeResolutionInterval()
        {
        }

        /// <summary>
        /// Selects 1 s. When 1 s is not in the list, the selection stays at index 0, which is 0.02
        /// s.
        /// </summary>
        public TimeResolutionInterval(int maxSecondsLimit, bool testMode)
            : this(DefaultTimeRange, maxSecondsLimit, testMode)
        {

        }

        public TimeResolutionInterval(decimal timeValueInSeconds, int maxSecondsLimit, bool testMode)
        {
            this.maxSecondsLimit = maxSecondsLimit;
            // The list must exist before ActualValueInSeconds is set, because the setter looks the
            // value up in it.
            InitialiseTimeRange(testMode);
            ActualValueInSeconds = timeValueInSeconds;
        }

        /// <summary>
        /// When the element is missing from the XML, YAXLib supplies 60 instead of raising an
        /// error.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 60)]
        public int MaxSecondsLimit
        {
            get { return maxSecondsLimit; }
            set
            {
                maxSecondsLimit = value;
                // Rebuilding creates a new list, which drops entries added through AddTimeRange.
                // It leaves actualTimeRangeIndex unchanged, so the selection is kept by position.
                InitialiseTimeRange(false);
            }
        }

        /// <summary>
        /// Examples: 0.02 gives "0.02 s", 1.0 gives "1 s", 150 gives "2.5 min" and 9000 gives "2.5
        /// h". Values of 86400 and above fall back to plain seconds.
        /// </summary>
        private static string GetDescription(decimal b)
        {
            if (b < 1)
                return string.Format("{0} s", b);
            if (b < 60)
                return string.Format("{0:0.#} s", b);
            if (b < 3600)
                return string.Format("{0:0.#} min", b / 60);
            if (b < 86400)
                return string.Format("{0:0.#} h", b / 3600);
            return string.Format("{0} s", b);
        }

        private void InitialiseTimeRange(bool testMode)
        {
            timeRange = new List<Tuple<decimal, string>>();

            foreach (decimal testModeTimeValue in testModeTimeValues)
            {
                timeRange.Add(new Tuple<decimal, string>(testModeTimeValue, GetDescription(testModeTimeValue)));
            }

            foreach (decimal timeValue in timeValues)
            {

                // With a limit of 60, standard values up to 60 are kept, which gives 12 entries in
                // all.
                if (timeValue <= maxSecondsLimit)
                {
                    timeRange.Add(new Tuple<decimal, string>(timeValue, GetDescription(timeValue)));
                }
            }
        }

        protected override List<Tuple<decimal, string>> TimeRange
        {
            get { return timeRange; }
        }
    }
}
