/*
 * Tracks a current position in a fixed ladder of ten spike-count resolution steps, from 1 up to
 * 1000 in a 1-2-5 pattern. The value, description, unit and unit factor are all read from the
 * table entry at that index. Lookups by value or description move the index: the value constructor
 * falls back to the first step, while the setters ignore unknown input. Increment, Decrement, ++
 * and -- move one step and stop at either end. Among the public properties, only ActualValue lacks
 * YAXDontSerialize.
 */
using System;
using System.Collections.Generic;

using YAXLib;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
    public class NumberResolutionInterval
    {
        /// <summary>
        /// Starts at 1000, the last step, so HasSuccessor is false on a new instance.
        /// </summary>
        public NumberResolutionInterval()
            : this(DefaultNumberResolutionInterval)
        {
        }

        /// <summary>
        /// Each tuple holds (value, description, unit, unit factor). The list order defines
        /// stepping, and HasPredecessor and HasSuccessor test the index against its bounds. Every
        /// unit is "-" and every factor is 1.
        /// </summary>
        private readonly List<Tuple<long, string, string, long>> numberRange = new List<Tuple<long, string, string, long>> {
            Tuple.Create(1L, "1", "-", 1L),
            Tuple.Create(2L, "2", "-", 1L),
            Tuple.Create(5L, "5", "-", 1L),
            Tuple.Create(10L, "10", "-", 1L),
            Tuple.Create(20L, "20", "-", 1L),
            Tuple.Create(50L, "50", "-", 1L),
            Tuple.Create(100L, "100", "-", 1L),
            Tuple.Create(200L, "200", "-", 1L),
            Tuple.Create(500L, "500", "-", 1L),
            Tuple.Create(1000L, "1000", "-", 1L),
        };

        /// <summary>
        /// An unknown value such as 3 falls back to index 0, which is value 1. The setters behave
        /// differently and leave the index unchanged.
        /// </summary>
        public NumberResolutionInterval(long value)
        {
            var actualNumberIndex = numberRange.FindIndex(b => b.Item1 == value);
            actualNumber = actualNumberIndex < 0 ? 0 : actualNumberIndex;
        }

        public long ActualValue
        {
            get { return numberRange[actualNumber].Item1; }
            // A value not in the table, such as 3, is ignored and the current step is kept.
            set
            {
                var actualNumberIndex = numberRange.FindIndex(b => b.Item1 == value);
                if (actualNumberIndex > -1)
                {
                    actualNumber = actualNumberIndex;
                }
            }
        }

        [YAXDontSerialize]
        public string ActualDescription
        {
            get { return numberRange[actualNumber].Item2; }
            // Matches exact strings only, so "1,000" would be ignored and "1000" would select the
            // last step.
            set
            {
                var actualNumberIndex = numberRange.FindIndex(b => b.Item2 == value);
                if (actualNumberIndex > -1)
                {
                    actualNumber = actualNumberIndex;
                }
            }
        }

        [YAXDontSerialize]
        public string ActualUnit => numberRange[actualNumber].Item3;

        [YAXDontSerialize]
        public long ActualUnitFactor => numberRange[actualNumber].Item4;

        [YAXDontSerialize]
        public bool HasPredecessor => actualNumber > 0;

        [YAXDontSerialize]
        public bool HasSuccessor => actualNumber < numberRange.Count - 1;

        public void Decrement()
        {
            if (actualNumber > 0)
            {
                --actualNumber;
            }
        }

        public void Increment()
        {
            if (actualNumber < numberRange.Count - 1)
            {
                ++actualNumber;
            }
        }

        /// <summary>
        /// The int argument widens to long before the comparison with Item1.
        /// </summary>
        public bool ContainsValue(int value) => numberRange.FindIndex(b => b.Item1 == value) > -1;

        public bool ContainsDescription(string description) => numberRange.FindIndex(b => b.Item2 == description) > -1;

        public override string ToString() => ActualDescription;

        /// <summary>
        /// Mutates and returns the same instance, so both x++ and ++x leave the shared object
        /// advanced.
        /// </summary>
        public static NumberResolutionInterval operator ++(NumberResolutionInterval resolution)
        {
            resolution.Increment();
            return resolution;
        }

        public static NumberResolutionInterval operator --(NumberResolutionInterval resolution)
        {
            resolution.Decrement();
            return resolution;
        }

        /// <summary>
        /// Index into numberRange. The constructor, setters and step methods all keep it within 0
        /// to Count-1.
        /// </summary>
        private int actualNumber;
        private const long DefaultNumberResolutionInterval = 1000;
    }
}
