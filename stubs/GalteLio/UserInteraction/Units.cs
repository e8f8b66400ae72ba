// Stand-in for the missing GalteLio library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalteLio.UserInteraction
{
    /// <summary>
    /// A time unit: its name and its length in nanoseconds (e.g. "s", 1000000000).
    /// </summary>
    public class Unit
    {
        public Unit(string name, long nanoSecondsPerUnit)
        {
            if (nanoSecondsPerUnit <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(nanoSecondsPerUnit));
            }
            Name = name;
            NanoSecondsPerUnit = nanoSecondsPerUnit;
        }

        public string Name { get; }

        public long NanoSecondsPerUnit { get; }
    }

    /// <summary>
    /// A time that the user enters as a whole number in one of several units. The time itself is kept in
    /// nanoseconds; Time is that value in the selected unit.
    /// </summary>
    public class Units
    {
        private readonly List<Unit> units = new List<Unit>();
        private Unit selected;
        private long timeInNanoSeconds;

        /// <summary>
        /// Adds a unit; the first one added is selected until another is chosen.
        /// </summary>
        public void Add(Unit unit)
        {
            units.Add(unit);
            if (selected == null)
            {
                selected = unit;
            }
        }

        public List<string> UnitNames => units.Select(u => u.Name).ToList();

        /// <summary>
        /// Name of the selected unit.
        /// </summary>
        public string Unit => selected?.Name;

        /// <summary>
        /// Selects the unit with this name; the time in nanoseconds stays the same. An unknown name changes nothing.
        /// </summary>
        public string SelectedUnit
        {
            set
            {
                Unit unit = units.FirstOrDefault(u => u.Name == value);
                if (unit != null)
                {
                    selected = unit;
                }
            }
        }

        /// <summary>
        /// The time in the selected unit (whole units, rounded down).
        /// </summary>
        public long Time
        {
            get { return timeInNanoSeconds / Factor; }
            set { timeInNanoSeconds = value * Factor; }
        }

        /// <summary>
        /// The time in nanoseconds. Setting it selects the largest unit in which it is a whole number, so that Time
        /// shows it exactly (2000000000 ns: 2 s).
        /// </summary>
        public long TimeInNanoSeconds
        {
            get { return timeInNanoSeconds; }
            set
            {
                timeInNanoSeconds = value;
                if (value != 0)
                {
                    Unit best = units.Where(u => value % u.NanoSecondsPerUnit == 0)
                                     .OrderByDescending(u => u.NanoSecondsPerUnit)
                                     .FirstOrDefault();
                    if (best != null)
                    {
                        selected = best;
                    }
                }
            }
        }

        private long Factor => selected?.NanoSecondsPerUnit ?? 1;
    }

    public static class StringExtensions
    {
        /// <summary>
        /// The text itself if it has at most maxLength characters, otherwise its start followed by "..." so that the
        /// result has maxLength characters.
        /// </summary>
        public static string TruncateWithEllipses(this string text, int maxLength)
        {
            const string ellipses = "...";
            if (text == null || text.Length <= maxLength)
            {
                return text;
            }
            if (maxLength <= ellipses.Length)
            {
                return text.Substring(0, Math.Max(maxLength, 0));
            }
            return text.Substring(0, maxLength - ellipses.Length) + ellipses;
        }
    }
}
