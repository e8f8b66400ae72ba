/*
 * Holds a fixed ladder of ten frequency steps, rising from 1 Hz to 1 kHz, and an index that marks
 * the current step. The current step can be chosen by its value in hertz or by its exact label,
 * and the ++ and -- operators move it one step, stopping at either end. Each step carries its
 * value, a label, a unit and a unit factor, and every Actual property reads them from the current
 * index. ActualValueInHertz has no YAXDontSerialize mark, while the label, unit, factor and
 * neighbour flags do.
 */
using System;
using System.Collections.Generic;
using YAXLib;

namespace AlvaLio.SpikeAnalyzerDisplay
{
    /// <summary>
    /// Class for providing the different frequency resolutions.
    /// </summary>
    public class FrequencyResolutionInterval
    {
        /// <summary>
        /// Equals the last entry, so the parameterless constructor starts at the top step, 1 kHz.
        /// </summary>
        private const long DefaultFrequencyResolutionInterval = 1000; // Hz

        /// <summary>
        /// Initializes a new instance of the <see cref="FrequencyResolutionInterval"/> class.
        /// </summary>
        public FrequencyResolutionInterval()
            : this(DefaultFrequencyResolutionInterval)
        {
        }

        /// <summary>
        /// list of frequency resolutions
        /// </summary>
        private readonly List<Tuple<long, string, string, long>> frequencyRange =
            new List<Tuple<long, string, string, long>>
                {
                    Tuple.Create(1L, "1 Hz", "Hz", 1L),
                    Tuple.Create(2L, "2 Hz", "Hz", 1L),
                    Tuple.Create(5L, "5 Hz", "Hz", 1L),
                    Tuple.Create(10L, "10 Hz", "Hz", 1L),
                    Tuple.Create(20L, "20 Hz", "Hz", 1L),
                    Tuple.Create(50L, "50 Hz", "Hz", 1L),
                    Tuple.Create(100L, "100 Hz", "Hz", 1L),
                    Tuple.Create(200L, "200 Hz", "Hz", 1L),
                    Tuple.Create(500L, "500 Hz", "Hz", 1L),
                    Tuple.Create(1000L, "1 kHz", "kHz", 1000L)
               };

        /// <summary>
        /// Initializes a new instance of the <see cref="FrequencyResolutionInterval"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public FrequencyResolutionInterval(long value)
        {
            // A value not in the ladder gives -1 here and falls back to index 0, so 3 Hz yields a
            // 1 Hz instance instead of an error.
            int index = frequencyRange.FindIndex(item => item.Item1 == value);
            actualFrequency = index < 0 ? 0 : index;
        }

        /// <summary>
        /// Kept within 0..Count-1 by every path that changes it, so the getters can index the list
        /// without checks.
        /// </summary>
        private int actualFrequency;

        public long ActualValueInHertz
        {
            get => frequencyRange[actualFrequency].Item1;
            set
            {
                // Unlike the constructor, an unknown value is ignored here and the current step
                // stays as it was.
                int index = frequencyRange.FindIndex(item => item.Item1 == value);

                if (index > -1)
                {
                    actualFrequency = index;
                }
            }
        }

        [YAXDontSerialize]
        public string ActualDescription
        {
            get => frequencyRange[actualFrequency].Item2;
            set
            {
                // Matches the label exactly: "1 kHz" selects the last step, but "1000 Hz" matches
                // nothing and changes nothing.
                int index = frequencyRange.FindIndex(item => item.Item2 == value);

                if (index > -1)
                {
                    actualFrequency = index;
                }
            }
        }

        [YAXDontSerialize]
        public string ActualUnit => frequencyRange[actualFrequency].Item3;

        /// <summary>
        /// 1 for the Hz steps and 1000 for the kHz step, so ActualValueInHertz / ActualUnitFactor
        /// gives the number in ActualUnit, e.g. 1000 / 1000 = 1 kHz.
        /// </summary>
        [YAXDontSerialize]
        public long ActualUnitFactor => frequencyRange[actualFrequency].Item4;

        /// <summary>
        /// True when -- would still move the step, i.e. when the current step is above 1 Hz.
        /// </summary>
        [YAXDontSerialize]
        public bool HasPredecessor => actualFrequency > 0;

        [YAXDontSerialize]
        public bool HasSuccessor => actualFrequency < frequencyRange.Count - 1;

        private void DecreaseFrequency()
        {
            if (actualFrequency > 0)
            {
                actualFrequency--;
            }
        }

        private void IncreaseFrequency()
        {
            if (actualFrequency < frequencyRange.Count - 1)
            {
                actualFrequency++;
            }
        }

        /// <summary>
        /// The int argument is widened to long for the comparison, so ContainsValue(500) is true
        /// and ContainsValue(3) is false.
        /// </summary>
        public bool ContainsValue(int value)
        {
            return frequencyRange.FindIndex(item => item.Item1 == value) > -1;
        }

        public bool ContainsDescription(string description)
        {
            return frequencyRange.FindIndex(item => item.Item2 == description) > -1;
        }

        public override string ToString()
        {
            return ActualDescription;
        }

        /// <summary>
        /// Both operators change the instance they are given and return that same object, so x++
        /// and ++x both leave x on the new step, and the postfix expression also yields the changed
        /// object.
        /// </summary>
        public static FrequencyResolutionInterval operator ++(FrequencyResolutionInterval resolution)
        {
            resolution.IncreaseFrequency();
            return resolution;
        }

        public static FrequencyResolutionInterval operator --(FrequencyResolutionInterval resolution)
        {
            resolution.DecreaseFrequency();
            return resolution;
        }
    }
}
