using System; 
using System.Collections.Generic; 
using YAXLib; 

namespace AlvaLio.SpikeAnalyzerDisplay
{
    /// <summary>
    /// A selectable time step from a fixed table of 500 µs to 1000 ms; actualTime is always a valid
    /// index into that table.
    /// </summary>
    public class TimeResolutionInterval
   {
      private const int DefaultTimeResolutionInterval = 1000000;
      private int actualTime;

      /// <summary>
      /// Initializes a new instance of the <see cref="TimeResolutionInterval"/> class.
      /// </summary>
      public TimeResolutionInterval() : this(DefaultTimeResolutionInterval) { }

      /// <summary>
      /// Sorted ascending, so ++ makes the interval longer and -- makes it shorter.
      /// </summary>
      private readonly List<Tuple<int /* value */, string /* description */, string /* unit */, int /* unit factor */>> timeRange = new List
         <Tuple<int /* value */, string /* description */, string /* unit */, int /* unit factor */>>
                        {
                           Tuple.Create(500, "500 µs", "µs", 1),
                           Tuple.Create(1000, "1 ms", "ms", 1000),
                           Tuple.Create(2000, "2 ms", "ms", 1000),
                           Tuple.Create(5000, "5 ms", "ms", 1000),
                           Tuple.Create(10000, "10 ms", "ms", 1000),
                           Tuple.Create(20000, "20 ms", "ms", 1000),
                           Tuple.Create(50000, "50 ms", "ms", 1000),
                           Tuple.Create(100000, "100 ms", "ms", 1000),
                           Tuple.Create(200000, "200 ms", "ms", 1000),
                           Tuple.Create(500000, "500 ms", "ms", 1000),
                           Tuple.Create(1000000, "1000 ms", "ms", 1000)
                        };

      public TimeResolutionInterval(int value)
      {
         int index = timeRange.FindIndex(b => b.Item1 == value);
         // An unknown value falls back to the first entry, 500 µs, and not to the default.
         actualTime = index < 0 ? 0 : index;
      }

      /// <summary>
      /// Gets or sets the actual interval value (in µs) of the current.
      /// </summary>
      /// <value>
      /// The actual interval value.
      /// </value>
      public int ActualValueInMicroSeconds
      {
         get { return timeRange[actualTime].Item1; }
         // Only ActualValueInMicroSeconds is serialized; an unknown value leaves the current
         // selection unchanged.
         set
         {
            int index = timeRange.FindIndex(b => b.Item1 == value);
            if (index > -1)
               actualTime = index;
         }
      }

      /// <summary>
      /// Gets or sets the actual time resolution interval.
      /// </summary>
      /// <value>
      /// The actual interval.
      /// </value>
      [YAXDontSerialize]
      public string ActualDescription
      {

         get { return timeRange[actualTime].Item2; }
         set
         {
            // Match is by exact description text, e.g. "1 ms".
            int index = timeRange.FindIndex(b => b.Item2 == value);
            if (index > -1)
               actualTime = index;
         }
      }

      [YAXDontSerialize]
      public string ActualUnit => timeRange[actualTime].Item3;

      [YAXDontSerialize]
      public int ActualUnitFactor => timeRange[actualTime].Item4;

      [YAXDontSerialize]
      public bool HasPredecessor => actualTime > 0;

      [YAXDontSerialize]
      public bool HasSuccessor => actualTime < timeRange.Count - 1;

      private void MovePredecessor()
      {
         if (actualTime > 0)
            actualTime--;
      }

      private void MoveSuccessor()
      {
         if (actualTime < timeRange.Count - 1)
            actualTime++;
      }

      /// <summary>
      /// Determines whether there exist a <see cref="TimeResolutionInterval"/> with the specified value.
      /// </summary>
      /// <param name="value">The value.</param>
      /// <returns>
      ///   <c>true</c> if exist; otherwise, <c>false</c>.
      /// </returns>
      public bool ContainsValue(int value)
      {
         return timeRange.FindIndex(b => b.Item1 == value) > -1;
      }

      /// <summary>
      /// Determines whether there exist a <see cref="TimeResolutionInterval"/> with the specified description.
      /// </summary>
      /// <param name="description">The description.</param>
      /// <returns><c>true</c> if exist; otherwise, <c>false</c>.</returns>
      public bool ContainsDescription(string description)
      {
         return timeRange.FindIndex(b => b.Item2 == description) > -1;
      }

      public override string ToString()
      {
         return ActualDescription;
      }

      /// <summary>
      /// Changes this instance in place and returns it, so every holder of the reference sees the
      /// new step; at the last entry it stays put.
      /// </summary>
      public static TimeResolutionInterval operator ++(TimeResolutionInterval resolution)
      {
         resolution.MoveSuccessor();
         return resolution;
      }

      public static TimeResolutionInterval operator --(TimeResolutionInterval resolution)
      {
         resolution.MovePredecessor();
         return resolution;
      }
   }
}
