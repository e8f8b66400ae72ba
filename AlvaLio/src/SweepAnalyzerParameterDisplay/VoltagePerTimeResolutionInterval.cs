using System;
using System.Collections.Generic;
using YAXLib;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
    /// <summary>
    ///     Class that combines the value and the description of <see cref="VoltagePerTimeResolutionInterval" />. The field
    ///     <see cref="ActualValueInMicroVoltPerSecond" /> and <see cref="ActualDescription" /> are kept in sync.
    /// </summary>
    public class VoltagePerTimeResolutionInterval
    {
        /// <summary>
        /// One million µV/s, i.e. the "±1 V/s" entry, so the parameterless constructor starts at
        /// the second step.
        /// </summary>
        private const long DefaultVoltagePerTimeResolutionInterval = 1000000;

        private const long MicroVoltPerSecondMultiplier = 1000000;

        private int actualVoltagePerTime;

        /// <summary>
        /// Entries are value in µV/s, label, display unit, and µV/s per display unit. They stay
        /// sorted ascending, so stepping up or down moves to the next larger or smaller range.
        /// Example: 500000 / 1000 gives 500 mV/s, and 5000000 / 1000000 gives 5 V/s.
        /// </summary>
        private readonly List<Tuple<long, string, string, long>> voltagePerTimeRange =
            new List<Tuple<long, string, string, long>>
            {
                Tuple.Create(500000L, "±500 mV/s", "mV/s", 1000L),
                Tuple.Create(1 * MicroVoltPerSecondMultiplier, "±1 V/s", "V/s", MicroVoltPerSecondMultiplier),
                Tuple.Create(2 * MicroVoltPerSecondMultiplier, "±2 V/s", "V/s", MicroVoltPerSecondMultiplier),
                Tuple.Create(5 * MicroVoltPerSecondMultiplier, "±5 V/s", "V/s", MicroVoltPerSecondMultiplier),
                Tuple.Create(10 * MicroVoltPerSecondMultiplier, "±10 V/s", "V/s", MicroVoltPerSecondMultiplier),
                Tuple.Create(20 * MicroVoltPerSecondMultiplier, "±20 V/s", "V/s", MicroVoltPerSecondMultiplier),
                Tuple.Create(50 * MicroVoltPerSecondMultiplier, "±50 V/s", "V/s", MicroVoltPerSecondMultiplier),
                Tuple.Create(100 * MicroVoltPerSecondMultiplier, "±100 V/s", "V/s", MicroVoltPerSecondMultiplier),
                Tuple.Create(200 * MicroVoltPerSecondMultiplier, "±200 V/s", "V/s", MicroVoltPerSecondMultiplier),
                Tuple.Create(500 * MicroVoltPerSecondMultiplier, "±500 V/s", "V/s", MicroVoltPerSecondMultiplier),
                Tuple.Create(1000 * MicroVoltPerSecondMultiplier, "±1000 V/s", "V/s", MicroVoltPerSecondMultiplier),
                Tuple.Create(2000 * MicroVoltPerSecondMultiplier, "±2000 V/s", "V/s", MicroVoltPerSecondMultiplier),
                Tuple.Create(5000 * MicroVoltPerSecondMultiplier, "±5000 V/s", "V/s", MicroVoltPerSecondMultiplier)
            };

        /// <summary>
        ///     Initializes a new instance of the <see cref="VoltagePerTimeResolutionInterval" /> class with default values.
        /// </summary>
        public VoltagePerTimeResolutionInterval() : this(DefaultVoltagePerTimeResolutionInterval)
        {
        }

        public VoltagePerTimeResolutionInterval(long value)
        {
            // Only exact matches count. A value that is not in the list falls back to the first
            // entry (±500 mV/s), not to the default.
            var index = voltagePerTimeRange.FindIndex(b => b.Item1 == value);
            actualVoltagePerTime = index < 0 ? 0 : index;
        }


        /// <summary>
        ///     Gets or sets the actual value in micro volt per sec. This is a factor of the corresponding display unit.
        /// </summary>
        /// <value>
        ///     The actual value in micro volt per sec.
        /// </value>
        public long ActualValueInMicroVoltPerSecond
        {
            // The index is always kept within the list, so this lookup cannot go out of range.
            get => voltagePerTimeRange[actualVoltagePerTime].Item1;
            // This is the only non-ignored property for YAXLib, so it alone carries the selected
            // step through serialization.
            set
            {
                var index = voltagePerTimeRange.FindIndex(b => b.Item1 == value);
                // An unknown value is ignored and the current step is kept.
                if (index > -1)
                {
                    actualVoltagePerTime = index;
                }
            }
        }

        /// <summary>
        ///     Gets or sets the description of the actual value.
        /// </summary>
        /// <value>
        ///     The actual description.
        /// </value>
        [YAXDontSerialize]
        public string ActualDescription
        {
            get => voltagePerTimeRange[actualVoltagePerTime].Item2;
            set
            {
                // Labels must match exactly, including the "±" sign and spacing.
                var index = voltagePerTimeRange.FindIndex(b => b.Item2 == value);
                if (index > -1)
                {
                    actualVoltagePerTime = index;
                }
            }
        }

        /// <summary>
        ///     Gets the unit of the actual value.
        /// </summary>
        /// <value>
        ///     The unit of the actual value.
        /// </value>
        [YAXDontSerialize]
        public string ActualUnit => voltagePerTimeRange[actualVoltagePerTime].Item3;

        /// <summary>
        ///     Gets the display unit factor in the actual unit.
        /// </summary>
        /// <value>
        ///     The display unit factor.
        /// </value>
        [YAXDontSerialize]
        public long ActualUnitFactor => voltagePerTimeRange[actualVoltagePerTime].Item4;

        /// <summary>
        ///     Gets a value indicating whether the instance has value in the list as predecessor
        ///     or whether the actual value is already the smallest in the list.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the instance has a predecessor; otherwise, <c>false</c>.
        /// </value>
        [YAXDontSerialize]
        public bool HasPredecessor => actualVoltagePerTime > 0;

        /// <summary>
        ///     Gets a value indicating whether the instance has value in the list as successor
        ///     or whether the actual value is already the largest in the list.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the instance has a successor; otherwise, <c>false</c>.
        /// </value>
        [YAXDontSerialize]
        public bool HasSuccessor => actualVoltagePerTime < voltagePerTimeRange.Count - 1;

        /// <summary>
        /// Stops at the largest range instead of wrapping around.
        /// </summary>
        private void NextResolution()
        {
            if (actualVoltagePerTime < voltagePerTimeRange.Count - 1)
            {
                actualVoltagePerTime++;
            }
        }

        /// <summary>
        /// Stops at the smallest range instead of wrapping around.
        /// </summary>
        private void PrevResolution()
        {
            if (actualVoltagePerTime > 0)
            {
                actualVoltagePerTime--;
            }
        }

        public bool ContainsValue(int value)
        {
            return voltagePerTimeRange.FindIndex(b => b.Item1 == value) > -1;
        }

        public bool ContainsDescription(string description)
        {
            return voltagePerTimeRange.FindIndex(b => b.Item2 == description) > -1;
        }

        public override string ToString()
        {
            return ActualDescription;
        }

        /// <summary>
        /// The operator changes this instance and returns it, so every reference to it sees the new
        /// step.
        /// </summary>
        public static VoltagePerTimeResolutionInterval operator ++(VoltagePerTimeResolutionInterval resolution)
        {
            resolution.NextResolution();
            return resolution;
        }

        /// <summary>
        /// Mutates in place like ++, and stays at the first entry when already there.
        /// </summary>
        public static VoltagePerTimeResolutionInterval operator --(VoltagePerTimeResolutionInterval resolution)
        {
            resolution.PrevResolution();
            return resolution;
        }
    }
}
