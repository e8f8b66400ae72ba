/*
 * Keeps a selection within a fixed ascending table of time intervals in microseconds, from 500 µs
 * to 10 s. Each entry has a label, a unit and the number of microseconds per unit. The selection
 * is a single index that can be set by value or by description, or stepped with ++ and --, and it
 * always stays within the table. Apart from ActualValueInMicroSeconds, the public properties are
 * marked YAXDontSerialize.
 */
using System;
using System.Collections.Generic;
using YAXLib;

namespace AlvaLio.NetworkBurstAnalyzerParameterDisplay
{
    public class TimeResolutionInterval
    {
        /// <summary>
        /// This is an index into timeRange, not a time. It always stays between 0 and Count-1.
        /// </summary>
        private int actualTime;
        private const int DefaultTimeResolutionInterval = 1000000;
        /// <summary>
        /// The default of 1000000 µs selects the "±1 s" entry, which is index 10.
        /// </summary>
        public TimeResolutionInterval() : this(DefaultTimeResolutionInterval) { }

        /// <summary>
        /// List is sorted ascending according to first value.
        /// </summary>
        private readonly List<Tuple<int, string, string, int>> timeRange = new List<Tuple<int, string, string, int>>
        {
            Tuple.Create(500, "\u00b1500 \u00b5s", "\u00b5s", 1),
            Tuple.Create(1000, "\u00b11 ms", "ms", 1000),
            Tuple.Create(2000, "\u00b12 ms", "ms", 1000),
            Tuple.Create(5000, "\u00b15 ms", "ms", 1000),
            Tuple.Create(10000, "\u00b110 ms", "ms", 1000),
            Tuple.Create(20000, "\u00b120 ms", "ms", 1000),
            Tuple.Create(50000, "\u00b150 ms", "ms", 1000),
            Tuple.Create(100000, "\u00b1100 ms", "ms", 1000),
            Tuple.Create(200000, "\u00b1200 ms", "ms", 1000),            
            Tuple.Create(500000, "\u00b1500 ms", "ms", 1000),
            Tuple.Create(1000000, "\u00b11 s", "s", 1000000),
            Tuple.Create(2000000, "\u00b12 s", "s", 1000000),
            Tuple.Create(5000000, "\u00b15 s", "s", 1000000),
            Tuple.Create(10000000, "\u00b110 s", "s", 1000000),
        };

        /// <summary>
        /// Selects the given value. Selects the first entry if the value is not available.
        /// </summary>        
        public TimeResolutionInterval(int value)
        {
            // Field initializers run before this body, so timeRange is already filled. A value not
            // in the table falls back to index 0. For example, 3000 selects 500 µs.
            int index = timeRange.FindIndex(q => q.Item1 == value);
            actualTime = (index < 0) ? 0 : index;
        }

        public int ActualValueInMicroSeconds
        {
            get { return timeRange[actualTime].Item1; }
            set
            {
                // A value that is not in the table is ignored, and the current selection is kept.
                int index = timeRange.FindIndex(q => q.Item1 == value);
                if (index > -1)
                {
                    actualTime = index;
                }
            }
        }
        
        [YAXDontSerialize]
        public string ActualDescription
        {
            get { return timeRange[actualTime].Item2; }
            set
            {
                // Matching uses the exact label text, including the ± sign and unit.
                int index = timeRange.FindIndex(q => q.Item2 == value);
                if (index > -1)
                {
                    actualTime = index;
                }
            }
        }

        [YAXDontSerialize]
        public string ActualUnit
        {
            get { return timeRange[actualTime].Item3; }
        }

        [YAXDontSerialize]
        public int ActualUnitFactor
        {
            // This is the number of microseconds per displayed unit. For example, 20000 / 1000 =
            // 20 ms.
            get { return timeRange[actualTime].Item4; }
        }

        [YAXDontSerialize]
        public bool HasPredecessor
        {
            get { return actualTime > 0; }
        }

        [YAXDontSerialize]
        public bool HasSuccessor
        {
            get { return actualTime < timeRange.Count - 1; }
        }

        /// <summary>
        /// At index 0 this does nothing, so stepping never goes below 500 µs.
        /// </summary>
        public void Decrement()
        {
            if (actualTime > 0)
            {
                --actualTime;
            }
        }

        /// <summary>
        /// At the last index this does nothing, so stepping never goes above 10 s.
        /// </summary>
        public void Increment()
        {
            if (actualTime < timeRange.Count - 1)
            {
                ++actualTime;
            }
        }

        public bool ContainsValue(int value)
        {
            return timeRange.FindIndex(q => q.Item1 == value) > -1;
        }

        public bool ContainsDescription(string description)
        {
            return timeRange.FindIndex(q => q.Item2 == description) > -1;
        }

        public override string ToString()
        {
            return ActualDescription;
        }

        /// <summary>
        /// The operator changes the instance it receives and returns that same instance. After x++,
        /// x and every other holder of that reference see the new step.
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
