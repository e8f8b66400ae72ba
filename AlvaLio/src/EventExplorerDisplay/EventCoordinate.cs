using System.Collections.Generic;

namespace AlvaLio.EventExplorerDisplay
{
    /// <summary>
    /// Start (X1) and end (X2) of one event; times in microseconds, or pixels once a panel has
    /// mapped them for drawing.
    /// </summary>
    public class EventCoordinate
    {
        public EventCoordinate(double x1, double x2)
        {
            X1 = x1;
            X2 = x2;
        }

        public double X1 { get; set; }

        public double X2 { get; set; }

        public double Width => X2 - X1;

        public EventCoordinate Copy()
        {
            return new EventCoordinate(X1, X2);
        }

        public override string ToString()
        {
            return $"{X1} - {X2}";
        }
    }

    /// <summary>
    /// Orders events by start, then by end.
    /// </summary>
    public class EventCoordinateComparer : IComparer<EventCoordinate>
    {
        public int Compare(EventCoordinate x, EventCoordinate y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            int result = x.X1.CompareTo(y.X1);
            return result != 0 ? result : x.X2.CompareTo(y.X2);
        }
    }
}
