/*
 * Keeps a selectable step from a fixed ladder of values, 1, 2, 5 and so on up to 1000, stored as
 * an index into the table. The index can be set by value or by description and moved one step with
 * ++ and --. It is clamped so it always points at a valid entry, and unknown values or
 * descriptions leave it unchanged. ActualValue is the only public property without
 * YAXDontSerialize, so a saved copy carries just that value and is restored through its setter.
 */
using System;
using System.Collections.Generic;
using YAXLib;

namespace AlvaLio.SpikeAnalyzerDisplay
{
    public class NumberResolutionInterval
    {
        private const long DefaultNumberResolutionInterval = 1000;
        
        /// <summary>
        /// Each entry holds a value, a description, a unit and a unit factor. Every unit is "-" and
        /// every factor is 1, so the number axis formatter prints values unchanged.
        /// </summary>
        private readonly List<Tuple<long, string, string, long>> numberRange = new()
        {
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

        private int actualNumber;

        public NumberResolutionInterval() : this(DefaultNumberResolutionInterval)
        {
        }

        public NumberResolutionInterval(long value)
        {
            var actualValue = numberRange.FindIndex(x => x.Item1 == value);
            // A value that is not in the table falls back to index 0, so new
            // NumberResolutionInterval(3) starts at 1. The default of 1000 selects the last entry.
            actualNumber = actualValue < 0 ? 0 : actualValue;
        }
        public long ActualValue
        {
            get => numberRange[actualNumber].Item1;
            set
            {
                var index = numberRange.FindIndex(x => x.Item1 == value);
                if (index > -1)
                {
                    actualNumber = index;
                }
            }
        }

        [YAXDontSerialize]
        public string ActualDescription
        {
            get => numberRange[actualNumber].Item2;
            set
            {
                var index = numberRange.FindIndex(x => x.Item2 == value);
                if (index > -1)
                {
                    actualNumber = index;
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
        public bool HasSuccessor => actualNumber < (numberRange.Count - 1);

        private void Down()
        {
            if (actualNumber > 0)
            {
                actualNumber--;
            }
        }

        private void Up()
        {
            if (actualNumber < (numberRange.Count - 1))
            {
                actualNumber++;
            }
        }

        public bool ContainsValue(int value)
        {
            return numberRange.FindIndex(x => x.Item1 == value) > -1;
        }

        public bool ContainsDescription(string description)
        {
            return numberRange.FindIndex(x => x.Item2 == description) > -1;
        }

        public override string ToString()
        {
            return ActualDescription;
        }

        /// <summary>
        /// Both operators change the instance in place and return it, so after x++ the old and new
        /// values are the same object. At either end of the table the step stays where it is.
        /// </summary>
        public static NumberResolutionInterval operator ++(NumberResolutionInterval resolution)
        {
            resolution.Up();
            return resolution;
        }

        public static NumberResolutionInterval operator --(NumberResolutionInterval resolution)
        {
            resolution.Down();
            return resolution;
        }
    }
}
