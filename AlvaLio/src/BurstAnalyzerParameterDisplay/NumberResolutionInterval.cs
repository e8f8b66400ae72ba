/*
 * Keeps a count-axis resolution as a position on a fixed 1-2-5 ladder from 1 to 10000. Each step
 * is paired with a display description, a unit sign and a unit factor of 1. ActualValue,
 * ActualDescription, Increment, Decrement and the ++ and -- operators all move one shared index,
 * which always stays within the ladder. ActualValue is the only public property not marked
 * YAXDontSerialize.
 */
using System;
using System.Collections.Generic;
using YAXLib;

namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    public class NumberResolutionInterval
    {
        /// <summary>
        /// Matches the tenth step, so the parameterless constructor starts at 1000.
        /// </summary>
        private const long DefaultNumberResolutionInterval = 1000;
        /// <summary>
        /// Index into numberRange; every property reads the current step through it.
        /// </summary>
        private int actualNumber;


        /// <summary>
        /// Each tuple holds value, description, unit and unit factor, in that order.
        /// </summary>
        private readonly List<Tuple<long, string, string, long>> numberRange = new List<Tuple<long, string, string, long>>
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
            Tuple.Create(2000L, "2000", "-", 1L),
            Tuple.Create(5000L, "5000", "-", 1L),
            Tuple.Create(10000L, "10000", "-", 1L)
        };

        public NumberResolutionInterval() : this(DefaultNumberResolutionInterval)
        {
        }

        /// <summary>
        /// An unknown value falls back to the first step, 1. The ActualValue setter behaves
        /// differently and keeps the current step.
        /// </summary>
        public NumberResolutionInterval(long value)
        {
            var unitIndex = numberRange.FindIndex(b => b.Item1 == value);
            actualNumber = unitIndex < 0 ? 0 : unitIndex;
        }

        public long ActualValue
        {
            get => numberRange[actualNumber].Item1;
            set
            {
                // Values not on the ladder are ignored; for example, setting 300 leaves the step
                // unchanged.
                var unitIndex = numberRange.FindIndex(b => b.Item1 == value);
                if (unitIndex > -1)
                    actualNumber = unitIndex;
            }
        }

        [YAXDontSerialize]
        public string ActualDescription
        {
            get => numberRange[actualNumber].Item2;
            set
            {
                // Matched by exact, case-sensitive string comparison.
                var unitIndex = numberRange.FindIndex(b => b.Item2 == value);
                if (unitIndex > -1)
                    actualNumber = unitIndex;
            }
        }

        [YAXDontSerialize]
        public string ActualUnit => numberRange[actualNumber].Item3;

        [YAXDontSerialize]
        public long ActualUnitFactor => numberRange[actualNumber].Item4;

        [YAXDontSerialize]
        public bool HasPredecessor => actualNumber > 0;

        /// <summary>
        /// True for every step below 10000. Once this is false, Increment does nothing.
        /// </summary>
        [YAXDontSerialize]
        public bool HasSuccessor => actualNumber < numberRange.Count - 1;

        public void Decrement()
        {
            // Clamped at the first step, so repeated calls stop at 1.
            if (actualNumber > 0)
                actualNumber--;
        }

        public void Increment()
        {
            // Clamped at the last step, so repeated calls stop at 10000.
            if (actualNumber < numberRange.Count - 1)
                actualNumber++;
        }

        /// <summary>
        /// The int argument is widened to long for the comparison.
        /// </summary>
        public bool ContainsValue(int value)
        {
            return numberRange.FindIndex(b => b.Item1 == value) > -1;
        }

        public bool ContainsDescription(string description)
        {
            return numberRange.FindIndex(b => b.Item2 == description) > -1;
        }

        public override string ToString()
        {
            return ActualDescription;
        }

        /**** ++ and — reload for simple use ****/

        public static NumberResolutionInterval operator ++(NumberResolutionInterval resolution)
        {
            // Mutates the operand and returns the same instance. As a result, x++ changes the
            // object for every reference to it, and the prefix and postfix forms yield the same
            // object.
            resolution.Increment();
            return resolution;
        }

        public static NumberResolutionInterval operator --(NumberResolutionInterval resolution)
        {
            // Works like ++, but moves down and is clamped at the first step.
            resolution.Decrement();
            return resolution;
        }
    }
}
