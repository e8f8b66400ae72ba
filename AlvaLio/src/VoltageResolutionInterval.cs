/*
 * Holds the chosen voltage display range as an index into an ascending ladder of ranges measured
 * in microvolts. Each entry pairs the microvolt value with a label, a unit name and the number of
 * microvolts per unit. The properties read the selected entry; setters pick an entry by value or
 * label and ignore unknown ones, while Increment, Decrement and the ++/-- operators step within
 * the ladder's bounds. AddVoltage inserts new entries in order without changing the selection.
 * Only ActualValueInMicroVolt lacks YAXDontSerialize, so it is the one public selection property
 * left for YAXLib serialization.
 */
using System;
using System.Collections.Generic;

namespace AlvaLio
{
	public class VoltageResolutionInterval
	{
		/// <summary>
		/// Sorted ascending by Item1, and AddVoltage keeps it so; Item4 divides the microvolt value
		/// into the display unit, e.g. 2000 / 1000 gives 2 mV.
		/// </summary>
		private List<Tuple<int, string, string, int>> voltageRange = new List<Tuple<int, string, string, int>>()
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
			new Tuple<int, string, string, int>(5000000, "±5 V", "V", 1000000)
		};

		private const int DefaultVoltageResolutionInterval = 100;

		/// <summary>
		/// Index of the selected entry in voltageRange.
		/// </summary>
		private int actualVoltage;

		public int ActualValueInMicroVolt
		{
			get { return voltageRange[actualVoltage].Item1; }
			set
			{
				// A value not in the ladder leaves the selection unchanged.
				var index = voltageRange.FindIndex(b => b.Item1 == value);
				if (index > -1)
				{
					actualVoltage = index;
				}
			}
		}
		[YAXLib.YAXDontSerialize]
		public string ActualDescription
		{
			get { return voltageRange[actualVoltage].Item2; }
			set
			{
				var index = voltageRange.FindIndex(b => b.Item2 == value);
				if (index > -1)
				{
					actualVoltage = index;
				}
			}
		}
		[YAXLib.YAXDontSerialize]
		public string ActualUnit
		{
			get { return voltageRange[actualVoltage].Item3; }
		}
		[YAXLib.YAXDontSerialize]
		public int ActualUnitFactor
		{
			get { return voltageRange[actualVoltage].Item4; }
		}

		[YAXLib.YAXDontSerialize]
		public bool HasPredecessor
		{
			// These two flags tell whether Decrement and Increment can still move.
			get { return actualVoltage > 0; }
		}

		[YAXLib.YAXDontSerialize]
		public bool HasSuccessor
		{
			get { return actualVoltage < voltageRange.Count - 1; }
		}

		public VoltageResolutionInterval() : this(DefaultVoltageResolutionInterval)
		{
		}

		public VoltageResolutionInterval(int voltageValueInMicrovolt)
		{
			var index = voltageRange.FindIndex(b => b.Item1 == voltageValueInMicrovolt);
			// An unknown value such as 150 falls back to the 100 µV entry, index 6 in the built-in
			// ladder.
			actualVoltage = index < 0 ? voltageRange.FindIndex(b => b.Item1 == DefaultVoltageResolutionInterval) : index;
		}

		public void Decrement()
		{
			if (actualVoltage > 0)
			{
				actualVoltage--;
			}
		}

		public void Increment()
		{
			if (actualVoltage < voltageRange.Count - 1)
			{
				actualVoltage++;
			}
		}

		public bool ContainsVoltageValueInMicrovolt(int value)
		{
			return voltageRange.FindIndex(b => b.Item1 == value) > -1;
		}

		public bool ContainsDescription(string description)
		{
			return voltageRange.FindIndex(b => b.Item2 == description) > -1;
		}

		/// <summary>
		/// Adds a new voltage interval to the list. 
		/// </summary>
		/// <param name="voltageValueInMicrovolt">Interval voltage value in microvolt. Must not be negative.</param>
		/// <param name="description">Interval description (like "±50 µV", "±1 mV" etc.). Must not be empty.</param>
		/// <param name="unit">Unit of the interval (like "µV", "mV" etc.). Must not be empty.</param>
		/// <param name="factor">
		/// Factor of the interval which is the voltage value to this unit (like µV --> factor = "1", mV --> factor = "1000"). 
		/// Must be at least "1".
		/// </param>
		/// <returns>True if new interval was successfully added to the list, otherwise false.</returns>
		public bool AddVoltage(int voltageValueInMicrovolt, string description, string unit, int factor)
		{
			// Every check rejects without changing anything; duplicates by value or by label are
			// refused as well.
			if (voltageValueInMicrovolt < 0)
				return false;

			if (string.IsNullOrWhiteSpace(description))
				return false;

			if (string.IsNullOrWhiteSpace(unit) || factor < 1)
				return false;

			if (ContainsVoltageValueInMicrovolt(voltageValueInMicrovolt) || ContainsDescription(description))
				return false;

			// The selected value is remembered because an insert before it shifts its index: with
			// 100 µV at index 6, adding 30 µV lands at index 5 and moves 100 µV to index 7, and
			// the lookup below restores it.
			var actualValueInMicrovolt = voltageRange[actualVoltage].Item1;

			// Try to insert new interval before the first bigger voltage value than the new voltage value
			var index = voltageRange.FindIndex(voltage => voltageValueInMicrovolt < voltage.Item1);
			// No larger value exists, so the new interval becomes the largest and goes at the end.
			if (index == -1)
			{
				voltageRange.Add(new Tuple<int, string, string, int>(voltageValueInMicrovolt, description, unit, factor));
			}
			else
			{
				voltageRange.Insert(index, new Tuple<int, string, string, int>(voltageValueInMicrovolt, description, unit, factor));
			}

			// Set to previous set interval
			actualVoltage = voltageRange.FindIndex(v => v.Item1 == actualValueInMicrovolt);

			return true;
		}

		public void SetToNearestResolutionIntervalOf(VoltageResolutionInterval voltageResolutionInterval)
		{
			if (voltageResolutionInterval.ActualValueInMicroVolt < 1)
			{
				actualVoltage = voltageRange.FindIndex(v => v.Item1 == DefaultVoltageResolutionInterval);
			}
			// Keeps the first entry with the smallest absolute distance, so ties go to the lower
			// entry: 1500 lies 500 from both 1000 and 2000 and selects 1000.
			int smallestDistance = int.MaxValue;
			for (int index = 0; index < voltageRange.Count; index++)
			{
				if (Math.Abs(voltageRange[index].Item1 - voltageResolutionInterval.ActualValueInMicroVolt) < smallestDistance)
				{
					actualVoltage = index;
					smallestDistance = Math.Abs(voltageRange[index].Item1 - voltageResolutionInterval.ActualValueInMicroVolt);
				}
			}
		}

		public override string ToString()
		{
			return ActualDescription;
		}

		/// <summary>
		/// Both operators change and return the same instance, so every reference to it sees the
		/// new selection, whether written prefix or postfix.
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
