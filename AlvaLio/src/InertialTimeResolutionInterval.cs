/*
 * Offers a fixed list of display time windows, from 5 s to 5 min, and selects one at construction.
 * The parameterless and test-mode constructors start from the 10 s default.
 */
using System;
using System.Collections.Generic;

namespace AlvaLio
{
  public sealed class InertialTimeResolutionInterval : TimeResolutionIntervalBase
  {
    #region Constructors

    public InertialTimeResolutionInterval() : this(DefaultTimeRange, false)
    {
    }

    public InertialTimeResolutionInterval(bool testMode) : this(DefaultTimeRange, testMode)
    {
    }

    public InertialTimeResolutionInterval(decimal timeValueInSeconds, bool testMode)
    {
      CreateTimeResolutionIntervalList(timeValueInSeconds, testMode);
    }

    #endregion


    #region Private methods

    private void CreateTimeResolutionIntervalList(decimal timeValueInSeconds, bool testMode)
    {
      timeRange = new List<Tuple<decimal, string>>
      {
        new Tuple<decimal, string>(5.0m, "5 s"),
        new Tuple<decimal, string>(10.0m, "10 s"),
        new Tuple<decimal, string>(30.0m, "30 s"),
        new Tuple<decimal, string>(60.0m, "1 min"),
        new Tuple<decimal, string>(300.0m, "5 min"),
      };

      if (testMode)
        timeRange.Add(new Tuple<decimal, string>(5.0m, "5 s"));

      // Example: a value of 30 selects index 2. A value not in the list, such as 45, falls back to
      // the 10 s entry at index 1.
      int index = TimeRange.FindIndex(b => b.Item1 == timeValueInSeconds);
      actualTimeRangeIndex = index < 0 ? TimeRange.FindIndex(b => b.Item1 == DefaultTimeRange) : index;
    }

    #endregion


    #region Properties

    /// <summary>
    /// Hands the base class this instance's list, which the constructor builds.
    /// </summary>
    protected override List<Tuple<decimal, string>> TimeRange => timeRange;
    private static readonly decimal DefaultTimeRange = 10.0m;
    private List<Tuple<decimal, string>> timeRange;

    #endregion
  }
}
