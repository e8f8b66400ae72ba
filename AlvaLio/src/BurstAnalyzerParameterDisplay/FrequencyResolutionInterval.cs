/*
 * Holds one frequency step from a fixed ascending 1-2-5 ladder running from 1 Hz to 1 kHz, stored
 * as an index into that list. The step can be set by hertz or by description and moved one place
 * up or down, clamped at both ends. Description, unit and unit factor all come from the same
 * entry. Among the properties, only ActualValueInHertz is left open to YAXLib serialization, so it
 * carries the persisted choice.
 */
using System;
using System.Collections.Generic;
using YAXLib;

namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    public class FrequencyResolutionInterval
    {
        private const long DefaultFrequencyResolutionInterval = 1000; // 1 kHz

        /// <summary>
        /// Each entry is (value in Hz, description, unit, unit factor). The list order sets the
        /// stepping sequence, and values and descriptions are unique, so a lookup by either finds
        /// one index.
        /// </summary>
        private readonly List<Tuple<long, string, string, long>> frequencyRange = new List<Tuple<long, string, string, long>>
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

        public FrequencyResolutionInterval()
            : this(DefaultFrequencyResolutionInterval)
        {
        }

        public FrequencyResolutionInterval(long value)
        {
            var foundInterval = frequencyRange.FindIndex(b => b.Item1 == value);
            // Values not in the list fall back to index 0 instead of failing: 300 gives 1 Hz,
            // while the default 1000 gives index 9, 1 kHz.
            actualFrequency = foundInterval < 0
                ? 0
                : foundInterval;
        }

        private int actualFrequency;

        public long ActualValueInHertz
        {
            get => frequencyRange[actualFrequency].Item1;

            set
            {
                // Unknown values are ignored and the current step is kept, unlike the
                // constructor's fallback to 1 Hz.
                var foundInterval = frequencyRange.FindIndex(b => b.Item1 == value);
                if (foundInterval > -1)
                {
                    actualFrequency = foundInterval;
                }
            }
        }

        [YAXDontSerialize]
        public string ActualDescription
        {
            get => frequencyRange[actualFrequency].Item2;

            set
            {
                var foundInterval = frequencyRange.FindIndex(b => b.Item2 == value);
                if (foundInterval > -1)
                {
                    actualFrequency = foundInterval;
                }
            }
        }

        [YAXDontSerialize]
        public string ActualUnit => frequencyRange[actualFrequency].Item3;

        /// <summary>
        /// ActualValueInHertz divided by this factor gives the number in the description, e.g. 1000
        /// / 1000 = 1 for "1 kHz" and 500 / 1 = 500 for "500 Hz".
        /// </summary>
        [YAXDontSerialize]
        public long ActualUnitFactor => frequencyRange[actualFrequency].Item4;


        [YAXDontSerialize]
        public bool HasPredecessor => actualFrequency > 0;

        [YAXDontSerialize]
        public bool HasSuccessor => actualFrequency < frequencyRange.Count - 1;

        public void Decrement()
        {
           if (actualFrequency>0)
            {
                actualFrequency--;
            }
        }      

        public void Increment()
        {
            if (actualFrequency < frequencyRange.Count - 1)
            {
                actualFrequency++;
            }
        }


        public bool ContainsValue(int value)
        {
            return frequencyRange.FindIndex(b => b.Item1 == value) > -1;
        }

        public bool ContainsDescription(string description)
        {
            return frequencyRange.FindIndex(b => b.Item2 == description) > -1;
        }

        public override string ToString()
        {
            return ActualDescription;
        }

        /// <summary>
        /// Mutates and returns the same instance, so after y = x++ both x and y refer to the
        /// already incremented object.
        /// </summary>
        public static FrequencyResolutionInterval operator ++(FrequencyResolutionInterval resolution)
        {
            resolution.Increment();
            return resolution;
        }

        public static FrequencyResolutionInterval operator --(FrequencyResolutionInterval resolution)
        {
            resolution.Decrement();
            return resolution;
        }
    }
}
