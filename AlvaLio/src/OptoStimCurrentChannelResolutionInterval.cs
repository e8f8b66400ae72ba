/*
 * Defines the selectable current ranges for this channel type, from 1 mA to 1000 mA, with 200 mA
 * as the default.
 */
using System;
using System.Collections.Generic;

namespace AlvaLio
{
  public class OptoStimCurrentChannelResolutionInterval : Common.ResolutionIntervalBase
  {
    private const int defaultResolutionInterval = 200;

    protected override int DefaultResolutionInterval => defaultResolutionInterval;

    public OptoStimCurrentChannelResolutionInterval() : this(200)
    {
    }

    /// <summary>
    /// Each entry holds the numeric value, its display text and its unit. Entries run in ascending
    /// order, in steps of 1, 2 and 5 per decade.
    /// </summary>
    protected override List<Tuple<int, string, string, int>> ResolutionRange { get; } = new List<Tuple<int, string, string, int>>
    {
      new Tuple<int, string, string, int>(1, "1 mA", "mA", 1),
      new Tuple<int, string, string, int>(2, "2 mA", "mA", 1),
      new Tuple<int, string, string, int>(5, "5 mA", "mA", 1),
      new Tuple<int, string, string, int>(10, "10 mA", "mA", 1),
      new Tuple<int, string, string, int>(20, "20 mA", "mA", 1),
      new Tuple<int, string, string, int>(50, "50 mA", "mA", 1),
      new Tuple<int, string, string, int>(100, "100 mA", "mA", 1),
      new Tuple<int, string, string, int>(200, "200 mA", "mA", 1),
      new Tuple<int, string, string, int>(500, "500 mA", "mA", 1),
      new Tuple<int, string, string, int>(1000, "1000 mA", "mA", 1),
    };

    /// <summary>
    /// The value is passed unchanged to the base constructor.
    /// </summary>
    public OptoStimCurrentChannelResolutionInterval(int currentValue) : base(currentValue)
    {
    }
  }
}
