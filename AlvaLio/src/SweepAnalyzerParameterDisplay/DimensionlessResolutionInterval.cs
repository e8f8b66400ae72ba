/*
 * Holds a selection within a fixed, ordered table of dimensionless display ranges; each entry is a
 * value, a text label and a unit factor. The selection can be stepped up or down, or set by value
 * or by label. Only the value is serialized by YAXLib; the label, unit, factor and neighbour flags
 * come from the current index and are skipped. Setters given an unknown value keep the current
 * entry, while the value constructor falls back to the first entry.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using YAXLib;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
  public class DimensionlessResolutionInterval
  {
    /// <summary>
    /// Creates a <see cref="DimensionlessResolutionInterval"/> with the default value.
    /// </summary>
    public DimensionlessResolutionInterval()
      : this(DefaultDimensionlessResolutionInterval)
    { }

    /// <summary>
    /// Creates a <see cref="DimensionlessResolutionInterval"/> with the entry matching <paramref name="value"/>,
    /// or with the first entry if there is no match.
    /// </summary>
    /// <param name="value"></param>
    public DimensionlessResolutionInterval(long value)
    {
      // A value not in the table, for example 300, gives index -1 and so selects the first entry
      // (100, "±0.1").
      int index = range.FindIndex(r => r.Item1 == value);
      actual = index < 0 ? 0 : index;
    }

    public long ActualValue
    {
      get { return range[actual].Item1; }
      set
      {
        // Unknown values are ignored rather than clamped or reset, so the previously selected
        // entry stays in place.
        int index = range.FindIndex(r => r.Item1 == value);
        if (index > -1)
          actual = index;
      }
    }

    [YAXDontSerialize]
    public string ActualDescription
    {
      get { return range[actual].Item2; }
      set
      {
        int index = range.FindIndex(r => r.Item2 == value);
        if (index > -1)
          actual = index;
      }
    }

    [YAXDontSerialize]
    public string ActualUnit
    {
      get { return range[actual].Item2; }
    }

    [YAXDontSerialize]
    public long ActualUnitFactor
    {
      get { return range[actual].Item3; }
    }

    [YAXDontSerialize]
    public bool HasPredecessor
    {
      // At index 0 Decrement does nothing; this flag and HasSuccessor let a caller know beforehand
      // whether a step will move.
      get { return actual > 0; }
    }

    [YAXDontSerialize]
    public bool HasSuccessor
    {
      get { return actual < range.Count - 1; }
    }

    public void Decrement()
    {
      if (actual > 0)
        actual--;
    }

    public void Increment()
    {
      if (actual < range.Count - 1)
        actual++;
    }

    /// <summary>
    /// Only a lookup; the current selection is not changed.
    /// </summary>
    public bool ContainsValue(int value)
    {
      return range.FindIndex(r => r.Item1 == value) > -1;
    }

    public bool ContainsDescription(string description)
    {
      return range.FindIndex(r => r.Item2 == description) > -1;
    }

    public override string ToString()
    {
      return ActualDescription;
    }

    /// <summary>
    /// Both operators change the operand in place and return the same instance, so stepping a
    /// shared instance also changes what every holder of it sees, including a label formatter.
    /// </summary>
    public static DimensionlessResolutionInterval operator ++(DimensionlessResolutionInterval resolution)
    {
      resolution.Increment();
      return resolution;
    }

    public static DimensionlessResolutionInterval operator --(DimensionlessResolutionInterval resolution)
    {
      resolution.Decrement();
      return resolution;
    }

    /// <summary>
    /// 10000 matches the last table entry, so a default instance shows "±10" and HasSuccessor is
    /// false.
    /// </summary>
    private const long DefaultDimensionlessResolutionInterval = 10000L;

    private int actual;

    /// <summary>
    /// Entries ascend by value, and Increment and Decrement rely on that order to move to the next
    /// larger or smaller range. Every factor is 1000.
    /// </summary>
    private readonly List<Tuple<int, string, int>> range
                                                = new List<Tuple<int, string, int>>
                                                {
                                                    new Tuple<int, string, int>(100, "±0.1", 1000),
                                                    new Tuple<int, string, int>(200, "±0.2", 1000),
                                                    new Tuple<int, string, int>(500, "±0.5", 1000),
                                                    new Tuple<int, string, int>(1000, "±1", 1000),
                                                    new Tuple<int, string, int>(2000, "±2", 1000),
                                                    new Tuple<int, string, int>(5000, "±5", 1000),
                                                    new Tuple<int, string, int>(10000, "±10", 1000),
                                                };
  }
}
