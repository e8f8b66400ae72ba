/*
 * Tracks the selected entry in a fixed, ascending table of voltage-times-time scales. Each entry
 * holds a value, a display label, a unit text and a factor relating the value to that unit. The
 * selection is only an index into the table. The value property is serialized by YAXLib, while the
 * label, unit, factor and neighbour flags are derived from the index and skipped. The ++ and --
 * operators step the index within the table's bounds and mutate the instance in place. That is how
 * shared holders, such as the axis label formatter, see the change.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using YAXLib;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
  public class VoltageMultipleTimeResolutionInterval
  {
    /// <summary>
    /// Creates a <see cref="VoltageMultipleTimeResolutionInterval"/> with the default value.
    /// </summary>
    public VoltageMultipleTimeResolutionInterval()
      : this(DefaultVoltageMultipleTimeResolutionInterval)
    { }

    /// <summary>
    /// Creates a <see cref="VoltageMultipleTimeResolutionInterval"/> with the entry matching <paramref name="value"/>,
    /// or with the first entry if there is no match.
    /// </summary>
    /// <param name="value"></param>
    public VoltageMultipleTimeResolutionInterval(long value)
    {
      // A value missing from the table, for example 3000, yields -1 and selects the first entry
      // ("1 µV*ms"). The default 1000 selects the "1 mV*ms" entry at index 9.
      int index = voltageMultipleTimeRange.FindIndex(r => r.Item1 == value);
      actualVoltageMultipleTime = index < 0 ? 0 : index;
    }

    public long ActualValueInMicroVoltMultipleSecond
    {
      get { return voltageMultipleTimeRange[actualVoltageMultipleTime].Item1; }
      set
      {
        // Unlike the constructor, an unknown value here leaves the selection unchanged instead of
        // falling back to the first entry.
        int index = voltageMultipleTimeRange.FindIndex(r => r.Item1 == value);
        if (index > -1)
          actualVoltageMultipleTime = index;
      }
    }

    [YAXDontSerialize]
    public string ActualDescription
    {
      get { return voltageMultipleTimeRange[actualVoltageMultipleTime].Item2; }
      set
      {
        // Matching is exact and case-sensitive on the label, so "2 mV*ms" matches but "2mV*ms"
        // does not.
        int index = voltageMultipleTimeRange.FindIndex(r => r.Item2 == value);
        if (index > -1)
          actualVoltageMultipleTime = index;
      }
    }

    [YAXDontSerialize]
    public string ActualUnit
    {
      get { return voltageMultipleTimeRange[actualVoltageMultipleTime].Item3; }
    }

    [YAXDontSerialize]
    public long ActualUnitFactor
    {
      // The factor is 1 for the µV*ms entries, 1000 for mV*ms and 1000000 for V*ms. Dividing an
      // entry's value by its factor gives the number in its label; for example, 5000 / 1000 = 5
      // for "5 mV*ms".
      get { return voltageMultipleTimeRange[actualVoltageMultipleTime].Item4; }
    }

    [YAXDontSerialize]
    public bool HasPredecessor
    {
      // At index 0 a decrement does nothing, and at index 20, the last of the 21 entries, an
      // increment does nothing; these flags let a caller tell beforehand.
      get { return actualVoltageMultipleTime > 0; }
    }


    [YAXDontSerialize]
    public bool HasSuccessor
    {
      get { return actualVoltageMultipleTime < voltageMultipleTimeRange.Count - 1; }
    }

    /// <summary>
    /// Private, so outside code steps the selection only through the ++ and -- operators or the
    /// setters.
    /// </summary>
    private void DecrementInternal()
    {
      if (actualVoltageMultipleTime > 0)
        actualVoltageMultipleTime--;
    }

    private void IncrementInternal()
    {
      if (actualVoltageMultipleTime < voltageMultipleTimeRange.Count - 1)
        actualVoltageMultipleTime++;
    }

    /// <summary>
    /// The int argument is widened to long for the comparison. Only a lookup; the selection is not
    /// changed.
    /// </summary>
    public bool ContainsValue(int value)
    {
      return voltageMultipleTimeRange.FindIndex(r => r.Item1 == value) > -1;
    }

    public bool ContainsDescription(string description)
    {
      return voltageMultipleTimeRange.FindIndex(r => r.Item2 == description) > -1;
    }

    public override string ToString()
    {
      return ActualDescription;
    }

    /// <summary>
    /// The same mutated instance is returned, so after either x++ or ++x the variable x already
    /// points to the new entry. The postfix result does not keep the old selection.
    /// </summary>
    public static VoltageMultipleTimeResolutionInterval operator ++(VoltageMultipleTimeResolutionInterval resolution)
    {
      resolution.IncrementInternal();
      return resolution;
    }

    public static VoltageMultipleTimeResolutionInterval operator --(VoltageMultipleTimeResolutionInterval resolution)
    {
      resolution.DecrementInternal();
      return resolution;
    }

    /// <summary>
    /// Matches the "1 mV*ms" entry.
    /// </summary>
    private const long DefaultVoltageMultipleTimeResolutionInterval = 1000L;
    private int actualVoltageMultipleTime;

    /// <summary>
    /// Entries ascend in 1-2-5 steps per decade, so each index step moves to the next larger or
    /// smaller scale. The factor changes at 1000 and at 1000000, together with the unit label.
    /// </summary>
    private readonly List<Tuple<long, string, string, long>> voltageMultipleTimeRange
                                                = new List<Tuple<long, string, string, long>>
                                                {
                                                    new Tuple<long, string, string, long>(1, "1 µV*ms", "µV*ms", 1),
                                                    new Tuple<long, string, string, long>(2, "2 µV*ms", "µV*ms", 1),
                                                    new Tuple<long, string, string, long>(5, "5 µV*ms", "µV*ms", 1),
                                                    new Tuple<long, string, string, long>(10, "10 µV*ms", "µV*ms", 1),
                                                    new Tuple<long, string, string, long>(20, "20 µV*ms", "µV*ms", 1),
                                                    new Tuple<long, string, string, long>(50, "50 µV*ms", "µV*ms", 1),
                                                    new Tuple<long, string, string, long>(100, "100 µV*ms", "µV*ms", 1),
                                                    new Tuple<long, string, string, long>(200, "200 µV*ms", "µV*ms", 1),
                                                    new Tuple<long, string, string, long>(500, "500 µV*ms", "µV*ms", 1),
                                                    new Tuple<long, string, string, long>(1000, "1 mV*ms", "mV*ms", 1000),
                                                    new Tuple<long, string, string, long>(2000, "2 mV*ms", "mV*ms", 1000),
                                                    new Tuple<long, string, string, long>(5000, "5 mV*ms", "mV*ms", 1000),
                                                    new Tuple<long, string, string, long>(10000, "10 mV*ms", "mV*ms", 1000),
                                                    new Tuple<long, string, string, long>(20000, "20 mV*ms", "mV*ms", 1000),
                                                    new Tuple<long, string, string, long>(50000, "50 mV*ms", "mV*ms", 1000),
                                                    new Tuple<long, string, string, long>(100000, "100 mV*ms", "mV*ms", 1000),
                                                    new Tuple<long, string, string, long>(200000, "200 mV*ms", "mV*ms", 1000),
                                                    new Tuple<long, string, string, long>(500000, "500 mV*ms", "mV*ms", 1000),
                                                    new Tuple<long, string, string, long>(1000000, "1 V*ms", "V*ms", 1000000),
                                                    new Tuple<long, string, string, long>(2000000, "2 V*ms", "V*ms", 1000000),
                                                    new Tuple<long, string, string, long>(5000000, "5 V*ms", "V*ms", 1000000),
                                                };
  }
}
