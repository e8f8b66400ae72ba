/*
 * Keeps a position in a fixed list of six time spans, 100 ms to 5000 ms, stored in microseconds.
 * It exposes the current span's value, label, unit and unit factor. The position can be set by
 * value or by label, and stepped up or down, stopping at both ends. Only the microsecond value is
 * serialized by YAXLib; the other properties are marked to be skipped.
 */
using System;
using System.Collections.Generic;
using YAXLib;

namespace AlvaLio.SpikeSorterDisplay
{
    public class TimeRangeInterval
    {
        private const int DefaultTimeRangeInterval = 1000000;
        private int actualTime;
        public TimeRangeInterval() : this(DefaultTimeRangeInterval) { }

        /// <summary>
        /// Each entry holds the microseconds, the display label, the unit name and the microseconds
        /// per unit. The list order is the stepping order.
        /// </summary>
        private readonly List<Tuple<int, string, string, int>> timeRange = new List<Tuple<int, string, string, int>>(){
            new Tuple<int, string, string, int>(100_000, "100 ms", "ms", 1000),
            new Tuple<int, string, string, int>(200_000, "200 ms", "ms", 1000),
            new Tuple<int, string, string, int>(500_000, "500 ms", "ms", 1000),
            new Tuple<int, string, string, int>(1_000_000, "1000 ms", "ms", 1000),
            new Tuple<int, string, string, int>(2_000_000, "2000 ms", "ms", 1000),
            new Tuple<int, string, string, int>(5_000_000, "5000 ms", "ms", 1000)
        };

        public TimeRangeInterval(int value)
        {
            var index = timeRange.FindIndex(b => b.Item1 == value);
            // A value not in the list falls back to the first entry, so 300_000 starts at 100 ms.
            // The parameterless constructor passes 1_000_000, which selects the fourth entry.
            actualTime = index < 0 ? 0 : index;
        }


        public List<string> GetAllDescriptions()
        {
            var timeRangeDescriptions = new List<string>();
            timeRange.ForEach(b => timeRangeDescriptions.Add(b.Item2));
            return timeRangeDescriptions;
        }

        public int ActualValueInMicroSeconds
        {
            get { return timeRange[actualTime].Item1; }
            // Unknown values are ignored and keep the current entry, unlike the constructor, which
            // falls back to the first entry.
            set
            {
                int value1 = value;
                int index = timeRange.FindIndex(b => b.Item1 == value1);
                if (index > -1)
                    this.actualTime = index;
            }
        }

        [YAXDontSerialize]
        public string ActualDescription
        {
            get { return timeRange[actualTime].Item2; }
            set
            {
                string value1 = value;
                int index = timeRange.FindIndex(b => b.Item2 == value1);
                if (index > -1)
                    this.actualTime = index;
            }
        }

        [YAXDontSerialize]
        public string ActualUnit => timeRange[actualTime].Item3;

        [YAXDontSerialize]
        public int ActualUnitFactor => timeRange[actualTime].Item4;

        [YAXDontSerialize]
        public bool HasPredecessor => actualTime > 0;

        [YAXDontSerialize]
        public bool HasSuccessor => actualTime < timeRange.Count - 1;


        /// <summary>
        /// Stops at the first entry rather than wrapping around.
        /// </summary>
        public void Decrement()
        {
            if (actualTime > 0)
                actualTime--;
        }

        public void Increment()
        {
            if (actualTime < timeRange.Count - 1)
                actualTime++;
        }

        /// <summary>
        /// Only searches the list and leaves the current entry unchanged.
        /// </summary>
        public bool ContainsValue(int value)
        {
            return timeRange.FindIndex(b => b.Item1 == value) > -1;
        }

        public bool ContainsDescription(string description)
        {
            return timeRange.FindIndex(b => b.Item2 == description) > -1;
        }


        public override string ToString()
        {
            return ActualDescription;
        }

        // Operator Inkrementieren
        public static TimeRangeInterval operator ++(TimeRangeInterval resolution)
        {
            // Changes the given instance in place and returns that same instance, so both x++ and
            // ++x leave x at the next entry.
            resolution.Increment();
            return resolution;
        }

        // Operator Dekrementieren
        public static TimeRangeInterval operator --(TimeRangeInterval resolution)
        {
            resolution.Decrement();
            return resolution;
        }
    }
}
