/*
 * Holds an ascending table of voltage display ranges from ±1 µV to ±5 V and an index selecting the
 * current one. Each entry gives the value in microvolts, a label, a unit name and the number of
 * microvolts per unit. The getters read fields of the selected entry. The setters, Increment,
 * Decrement and the ++ and -- operators move the index without ever leaving the table. AddVoltage
 * inserts custom entries in sorted order and keeps the same selection, and
 * SetToNearestResolutionIntervalOf copies the closest match from another instance. Apart from
 * ActualValueInMicroVolt, the public properties are excluded from YAXLib serialization.
 */
using System;
using System.Collections.Generic;
using YAXLib;

namespace AlvaLio.Common
{
    public class VoltageResolutionInterval
    {
        /// <summary>
        /// 100 µV is at index 6 of the built-in table.
        /// </summary>
        private const int DefaultVoltageResolutionInterval = 100;

        /// <summary>
        /// Index into voltageRange; every member that changes it keeps it between 0 and Count - 1.
        /// </summary>
        private int actualVoltage;

        public int ActualValueInMicroVolt
        {
            get
            {
                return this.voltageRange[this.actualVoltage].Item1;
            }

            // Only exact table values are accepted: setting 150 leaves the selection unchanged
            // unless 150 was added with AddVoltage.
            set
            {
                var index = this.voltageRange.FindIndex(x => x.Item1 == value);
                if (index > -1)
                {
                    this.actualVoltage = index;
                }
            }
        }

        [YAXDontSerialize]
        public string ActualDescription
        {
            get
            {
                return this.voltageRange[this.actualVoltage].Item2;
            }

            // Selects by exact label match, such as "±2 mV"; unknown labels are ignored.
            set
            {
                var index = this.voltageRange.FindIndex(x => x.Item2 == value);
                if (index > -1)
                {
                    this.actualVoltage = index;
                }
            }
        }

        [YAXDontSerialize]
        public string ActualUnit
        {
            get
            {
                return this.voltageRange[this.actualVoltage].Item3;
            }
        }

        /// <summary>
        /// Microvolts per displayed unit: the entry for 2000 has factor 1000, so it shows as 2 mV.
        /// </summary>
        [YAXDontSerialize]
        public int ActualUnitFactor
        {
            get
            {
                return this.voltageRange[this.actualVoltage].Item4;
            }
        }

        /// <summary>
        /// Mirrors the bound checked by Decrement, so a true value means Decrement will move the
        /// selection.
        /// </summary>
        [YAXDontSerialize]
        public bool HasPredecessor
        {
            get
            {
                return this.actualVoltage > 0;
            }
        }

        [YAXDontSerialize]
        public bool HasSuccessor
        {
            get
            {
                return this.actualVoltage < this.voltageRange.Count - 1;
            }
        }

        public VoltageResolutionInterval()
            : this(DefaultVoltageResolutionInterval)
        {
        }

        /// <summary>
        /// Kept sorted ascending by microvolt value; AddVoltage relies on this order to place new
        /// entries. The initializer runs before the constructor body, so the lookup there sees the
        /// full table.
        /// </summary>
        private List<Tuple<int, string, string, int>> voltageRange = new List<Tuple<int, string, string, int>>
            {
              new Tuple<int, string, string, int>(1, "±1 µV", "µV", 1),
              new Tuple<int, string, string, int>(2, "±2 µV", "µV", 1),
              new Tuple<int, string, string, int>(5, "±5 µV", "µV", 1),
              new Tuple<int, string, string, int>(10, "±10 µV", "µV", 1),
              new Tuple<int, string, string, int>(20, "±20 µV", "µV", 1),
              new Tuple<int, string, string, int>(50, "±50 µV", "µV", 1),
              new Tuple<int, string, string, int>(100, "±100 µV", "µV", 1),
              new Tuple<int, string, string, int>(200, "±200 µV", "µV", 1),
              new Tuple<int, string, string, int>(500, "±500 µV", "µV", 1),
              new Tuple<int, string, string, int>(1000, "±1 mV", "mV", 1000),
              new Tuple<int, string, string, int>(2000, "±2 mV", "mV", 1000),
              new Tuple<int, string, string, int>(3000, "±3 mV", "mV", 1000),
              new Tuple<int, string, string, int>(4000, "±4 mV", "mV", 1000),
              new Tuple<int, string, string, int>(5000, "±5 mV", "mV", 1000),
              new Tuple<int, string, string, int>(10000, "±10 mV", "mV", 1000),
              new Tuple<int, string, string, int>(20000, "±20 mV", "mV", 1000),
              new Tuple<int, string, string, int>(50000, "±50 mV", "mV", 1000),
              new Tuple<int, string, string, int>(100000, "±100 mV", "mV", 1000),
              new Tuple<int, string, string, int>(200000, "±200 mV", "mV", 1000),
              new Tuple<int, string, string, int>(500000, "±500 mV", "mV", 1000),
              new Tuple<int, string, string, int>(1000000, "±1 V", "V", 1000000),
              new Tuple<int, string, string, int>(2000000, "±2 V", "V", 1000000),
              new Tuple<int, string, string, int>(5000000, "±5 V", "V", 1000000),
            };

        /// <summary>
        /// An exact match selects that entry; 150 has no match and falls back to the 100 µV entry
        /// at index 6.
        /// </summary>
        public VoltageResolutionInterval(int voltageValueInMicrovolt)
        {
            var index = this.voltageRange.FindIndex(x => x.Item1 == voltageValueInMicrovolt);
            this.actualVoltage = index < 0 ? this.voltageRange.FindIndex(x => x.Item1 == DefaultVoltageResolutionInterval) : index;
        }

        /// <summary>
        /// Does nothing at the smallest entry, and Increment does nothing at the largest, so
        /// stepping saturates instead of wrapping.
        /// </summary>
        public void Decrement()
        {
            if (this.actualVoltage > 0)
            {
                this.actualVoltage--;
            }
        }

        public void Increment()
        {
            if (this.actualVoltage < this.voltageRange.Count - 1)
            {
                this.actualVoltage++;
            }
        }

        public bool ContainsVoltageValueInMicrovolt(int value)
        {
            return this.voltageRange.FindIndex(x => x.Item1 == value) > -1;
        }

        public bool ContainsDescription(string description)
        {
            return this.voltageRange.FindIndex(x => x.Item2 == description) > -1;
        }

        /// <summary>
        /// Returns false without changing anything for a blank label or unit, a negative value, a
        /// factor below 1, or a value or label already present. A value of 0 is accepted.
        /// </summary>
        public bool AddVoltage(int voltageValueInMicrovolt, string description, string unit, int factor)
        {
            if (string.IsNullOrWhiteSpace(description) ||
                string.IsNullOrWhiteSpace(unit) ||
                voltageValueInMicrovolt < 0 ||
                factor < 1 ||
                this.ContainsVoltageValueInMicrovolt(voltageValueInMicrovolt) ||
                this.ContainsDescription(description))
            {
                return false;
            }

            // The value is kept because the insert shifts later indexes; the selection is found
            // again by value afterwards.
            var actualValueInMicrovolt = this.voltageRange[this.actualVoltage].Item1;
            // New entries go before the first larger value: 150 goes in at index 7 and pushes 200
            // to 8. A selected 500 moves from index 8 to 9 and is found again.
            var voltageIndex = this.voltageRange.FindIndex(x => voltageValueInMicrovolt < x.Item1);
            if (voltageIndex == -1)
            {
                // A value larger than every entry is appended at the end.
                this.voltageRange.Add(new Tuple<int, string, string, int>(voltageValueInMicrovolt, description, unit, factor));
            }
            else
            {
                this.voltageRange.Insert(voltageIndex, new Tuple<int, string, string, int>(voltageValueInMicrovolt, description, unit, factor));
            }

            this.actualVoltage = this.voltageRange.FindIndex(x => x.Item1 == actualValueInMicrovolt);

            return true;
        }

        public void SetToNearestResolutionIntervalOf(VoltageResolutionInterval voltageResolutionInterval)
        {
            if (voltageResolutionInterval.ActualValueInMicroVolt < 1)
            {
                this.actualVoltage = this.voltageRange.FindIndex(x => x.Item1 == DefaultVoltageResolutionInterval);
            }

            // Because diff starts at int.MaxValue, the first entry is always taken before any
            // comparison narrows it.
            var diff = int.MaxValue;

            for (int i = 0; i < this.voltageRange.Count; i++)
            {
                // The strict comparison keeps the lower entry on a tie: a value of 150 is 50 away
                // from both 100 and 200, so 100 is chosen.
                if (Math.Abs(this.voltageRange[i].Item1 - voltageResolutionInterval.ActualValueInMicroVolt) < diff)
                {
                    this.actualVoltage = i;
                    diff = Math.Abs(this.voltageRange[i].Item1 - voltageResolutionInterval.ActualValueInMicroVolt);
                }
            }
        }

        public override string ToString()
        {
            return this.ActualDescription;
        }

        /// <summary>
        /// Both operators change the instance and return it, so x++ and ++x alter the same object
        /// and both give the new selection.
        /// </summary>
        public static VoltageResolutionInterval operator ++(VoltageResolutionInterval voltageResolution)
        {
            voltageResolution.Increment();
            return voltageResolution;
        }

        public static VoltageResolutionInterval operator --(VoltageResolutionInterval voltageResolution)
        {
            voltageResolution.Decrement();
            return voltageResolution;
        }
    }
}
