/*
 * Holds a position in a fixed, ascending table of time resolutions. Each entry pairs a value in
 * microseconds with a display text, a unit and the divisor for that unit. Every exposed property
 * reads the entry at the current index. The value and description setters look up a matching entry
 * and leave the index unchanged when none matches. Increment, Decrement and the ++/-- operators
 * step the index, stop at either end and mutate the instance itself, so every holder of the
 * reference sees the new entry.
 */
using System;
using System.Collections.Generic;
using YAXLib;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
    public class TimeResolutionInterval
    {
        private readonly List<Tuple<int, string, string, int>> timeRange = new List<Tuple<int, string, string, int>>
        {
            Tuple.Create (500, "±500 µs", "µs", 1),
            Tuple.Create (1000, "±1 ms", "ms", 1000),
            Tuple.Create (2000, "±2 ms", "ms", 1000),
            Tuple.Create (5000, "±5 ms", "ms", 1000),
            Tuple.Create (10000, "±10 ms", "ms", 1000),
            Tuple.Create (20000, "±20 ms", "ms", 1000),
            Tuple.Create (50000, "±50 ms", "ms", 1000),
            Tuple.Create (100000, "±100 ms", "ms", 1000),
        };

        /// <summary>
        /// Selects the "±10 ms" entry.
        /// </summary>
        private const int DefaultTimeResolutionInterval = 10000;

        public int ActualValueInMicroSeconds
        {
            get => timeRange[actualTime].Item1;
            set
            {
                int newIndex = timeRange.FindIndex(b => b.Item1 == value);
                if (newIndex > -1)
                    actualTime = newIndex;
            }
        }

        /// <summary>
        /// The derived properties are marked YAXDontSerialize, so YAXLib persists the selection
        /// through ActualValueInMicroSeconds, whose setter maps it back to an index.
        /// </summary>
        [YAXDontSerialize]
        public string ActualDescription
        {
            get => timeRange[actualTime].Item2;
            set
            {
                // Exact string match, including the "±" sign and the space, e.g. "±2 ms".
                int newIndex = timeRange.FindIndex(b => b.Item2 == value);
                if (newIndex > -1)
                    actualTime = newIndex;
            }
        }

        private int actualTime;

        [YAXDontSerialize]
        public string ActualUnit => timeRange[actualTime].Item3;

        [YAXDontSerialize]
        public int ActualUnitFactor => timeRange[actualTime].Item4;

        public TimeResolutionInterval() : this(DefaultTimeResolutionInterval) { }
        public TimeResolutionInterval(int value)
        {
            int index = timeRange.FindIndex(b => b.Item1 == value);
            // Unlike the setters, an unknown value here falls back to the first entry, so 3000
            // selects "±500 µs".
            actualTime = (index < 0) ? 0 : index;
        }

        [YAXDontSerialize]
        public bool HasPredecessor => actualTime > 0;

        [YAXDontSerialize]
        public bool HasSuccessor => actualTime < timeRange.Count - 1;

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

        public bool ContainsValue(int value)
        {
            int index = timeRange.FindIndex(b => b.Item1 == value);
            return index > -1;
        }

        public bool ContainsDescription(string description)
        {
            int index = timeRange.FindIndex(b => b.Item2 == description);
            return index > -1;
        }

        public override string ToString()
        {
            return ActualDescription;
        }

        /// <summary>
        /// Returns the same mutated instance, so both x++ and ++x advance x itself.
        /// </summary>
        public static TimeResolutionInterval operator ++(TimeResolutionInterval resolution)
        {
            resolution.Increment();
            return resolution;
        }

        public static TimeResolutionInterval operator --(TimeResolutionInterval resolution)
        {
            resolution.Decrement();
            return resolution;
        }
    }
}
