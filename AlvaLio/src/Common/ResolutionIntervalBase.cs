/*
 * Keeps a selected position in a subclass-supplied list of resolution steps, each a base-unit
 * value, description, unit and factor. The selection can be set by value or description, moved one
 * step up or down, or snapped to whatever is closest to another instance's value. New steps are
 * inserted in ascending value order. Only the base-unit value is serialized, and restoring it goes
 * back through its setter.
 */
using System;
using System.Collections.Generic;
using YAXLib;

namespace AlvaLio.Common
{
    public abstract class ResolutionIntervalBase
    {
        protected abstract List<Tuple<int, string, string, int>> ResolutionRange
        {
            get;
        }

        protected abstract int DefaultResolutionInterval
        {
            get;
        }

        /// <summary>
        /// Index into ResolutionRange; every Actual* property reads through it.
        /// </summary>
        private int actualResolutionInterval;

        //Tuple.Item1 = Value in base unit to employ by calculations e.g. V or s
        //Tuple.Item2 = Description e.g. 10 µV or 10 ms
        //Tuple.Item3 = ActualUnit e.g. µV or ms
        //Tuple.Item4 = Actual Resolution Unit e.g. -> µV = 6 ms = 3
        public int ActualValueBaseUnit
        {
            get { return ResolutionRange[actualResolutionInterval].Item1; }
            set
            {
                // Unknown values are ignored, so the selection is left unchanged.
                var idx = ResolutionRange.FindIndex((element) => element.Item1 == value);
                if (idx > -1)
                {
                    actualResolutionInterval = idx;
                }
            }
        }

        [YAXDontSerialize]
        public string ActualDescription
        {
            get { return ResolutionRange[actualResolutionInterval].Item2; }
            set
            {
                var idx = ResolutionRange.FindIndex((element) => element.Item2 == value);
                if (idx > -1)
                {
                    actualResolutionInterval = idx;
                }
            }
        }

        [YAXDontSerialize]
        public string ActualUnit => ResolutionRange[actualResolutionInterval].Item3;

        [YAXDontSerialize]
        public int ActualUnitFactor => ResolutionRange[actualResolutionInterval].Item4;

        [YAXDontSerialize]
        public bool HasPredecessor => actualResolutionInterval > 0;

        [YAXDontSerialize]
        public bool HasSuccessor => actualResolutionInterval < ResolutionRange.Count - 1;

        /// <summary>
        /// Runs before the derived constructor body, so the overridden ResolutionRange and
        /// DefaultResolutionInterval must already work by this point.
        /// </summary>
        protected ResolutionIntervalBase(int resolutionValueInBaseUnit)
        {
            var index = ResolutionRange.FindIndex((element) => element.Item1 == resolutionValueInBaseUnit);
            // DefaultResolutionInterval is matched against Item1, so it holds a base-unit value,
            // not an index.
            actualResolutionInterval = index < 0 ? ResolutionRange.FindIndex((element) => element.Item1 == DefaultResolutionInterval) : index;
        }

        public void Decrement()
        {
            if (actualResolutionInterval > 0)
            {
                --actualResolutionInterval;
            }
        }
        public void Increment()
        {
            if (actualResolutionInterval < ResolutionRange.Count - 1)
            {
                ++actualResolutionInterval;
            }
        }

        public bool ContainsResolutionValueInBaseUnit(int value) { return ResolutionRange.FindIndex((element) => element.Item1 == value) > -1; }
        public bool ContainsDescription (string description) { return ResolutionRange.FindIndex((element) => element.Item2 == description) > -1; }

        public bool AddResolutionInterval(int valueInBaseUnit, string description, string unit, int factor)
        {
            if(valueInBaseUnit < 0 || string.IsNullOrWhiteSpace(description) || string.IsNullOrWhiteSpace(unit) || factor < 1)
            {
                return false;
            }

            if(ContainsResolutionValueInBaseUnit(valueInBaseUnit) || ContainsDescription(description))
            {
                return false;
            }

            // Remember the selected value because insertion can shift indices.
            var actualValueBaseUnit = ResolutionRange[actualResolutionInterval].Item1;
            // Insert before the first larger value to keep ascending order: with values 1, 10,
            // 100, adding 5 gives index 1.
            var idx = ResolutionRange.FindIndex((element) => valueInBaseUnit < element.Item1);
            if(idx == -1)
            {
                ResolutionRange.Add(new Tuple<int, string, string, int>(valueInBaseUnit, description, unit, factor));
            }
            else
            {
                ResolutionRange.Insert(idx, new Tuple<int, string, string, int>(valueInBaseUnit, description, unit, factor));
            }

            // Re-find the previous selection; with 10 selected at index 1, after adding 5 it is at
            // index 2.
            actualResolutionInterval = ResolutionRange.FindIndex((element) => element.Item1 == actualValueBaseUnit);

            return true;
        }
        public void SetToNearestResolutionIntervalOf(ResolutionIntervalBase resolutionIntervalBase)
        {
            if (resolutionIntervalBase.ActualValueBaseUnit < 1)
            {
                actualResolutionInterval = this.ResolutionRange.FindIndex((b) => b.Item1 == DefaultResolutionInterval);
            }

            int num = int.MaxValue;

            // Picks the smallest absolute distance, and the strict comparison keeps the earlier
            // entry on ties: for a target of 55 with entries 10 and 100, both distances are 45, so
            // 10 wins.
            for (int j = 0; j < this.ResolutionRange.Count; j++)
            {
                if (System.Math.Abs(this.ResolutionRange[j].Item1 - resolutionIntervalBase.ActualValueBaseUnit) < num)
                {
                    num = System.Math.Abs(this.ResolutionRange[j].Item1 - resolutionIntervalBase.ActualValueBaseUnit);
                    actualResolutionInterval = j;
                }
            }
        }

        public override string ToString()
        {
            return ActualDescription;
        }

        /// <summary>
        /// Mutates and returns the same instance, so the prefix and postfix forms both yield the
        /// already-stepped object.
        /// </summary>
        public static ResolutionIntervalBase operator ++(ResolutionIntervalBase resolutionInterval)
        {
            resolutionInterval.Increment();
            return resolutionInterval;
        }

        public static ResolutionIntervalBase operator --(ResolutionIntervalBase resolutionInterval)
        {
            resolutionInterval.Decrement();
            return resolutionInterval;
        }
    }
}
