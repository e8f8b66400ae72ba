/*
 * Keeps an ascending list of window widths supplied by a derived class, plus the index of the
 * selected one. A width can be selected by its value in seconds, by its display text, or by
 * stepping with Increment and Decrement. Each lookup leaves the index unchanged when nothing
 * matches. FindIndexOfDescription turns a display text back into seconds, so a description matches
 * by value and not by exact text.
 */
using CaldaNor;
using System;
using System.Collections.Generic;
using YAXLib;

namespace AlvaLio
{
    public abstract class TimeResolutionIntervalBase
    {
        protected abstract List<Tuple<decimal, string>> TimeRange { get; }

        /// <summary>
        /// Divides the unit multipliers in FindIndexOfDescription; it stays 1 unless a derived
        /// class changes it.
        /// </summary>
        protected decimal unitFactor;

        /// <summary>
        /// Position in TimeRange of the selected width; the getters index the list with it
        /// directly.
        /// </summary>
        protected int actualTimeRangeIndex;

        protected TimeResolutionIntervalBase()
        {
            unitFactor = decimal.One;
        }

        public double ActualValueInSecondsD
        {
            get { return (double)ActualValueInSeconds; }
        }

        public decimal ActualValueInSeconds
        {
            get { return TimeRange[actualTimeRangeIndex].Item1; }
            set
            {
                // Only an exact decimal match counts; a value that is not in the list leaves the
                // selection as it was.
                int index = TimeRange.FindIndex(b => b.Item1 == value);
                if (index > -1)
                    actualTimeRangeIndex = index;
            }
        }

        /// <summary>
        /// Left out of the YAXLib output; the selection is stored through ActualValueInSeconds.
        /// </summary>
        [YAXDontSerialize]
        public string ActualDescription
        {
            get { return TimeRange[actualTimeRangeIndex].Item2; }
            set
            {
                int index = FindIndexOfDescription(value);
                if (index > -1)
                    actualTimeRangeIndex = index;
            }
        }

        [YAXDontSerialize]
        public bool HasPredecessor
        {
            get { return actualTimeRangeIndex > 0; }
        }

        [YAXDontSerialize]
        public bool HasSuccessor
        {
            get { return actualTimeRangeIndex < TimeRange.Count - 1; }
        }

        /// <summary>
        /// Increment and Decrement stop at the ends of the list instead of wrapping around.
        /// </summary>
        public void Decrement()
        {
            if (actualTimeRangeIndex > 0)
            {
                actualTimeRangeIndex--;
            }
        }

        public void Increment()
        {
            if (actualTimeRangeIndex < (TimeRange.Count - 1))
            {
                actualTimeRangeIndex++;
            }
        }

        public bool ContainsTimeValueInSeconds(decimal value)
        {
            return TimeRange.FindIndex(b => b.Item1 == value) > -1;
        }

        public bool ContainsDescription(string description)
        {
            return FindIndexOfDescription(description) > -1;
        }

        private int FindIndexOfDescription(string description)
        {
            // Splits the text into number and unit at a space. "2.5 min" gives 2.5 × 60 = 150 and
            // "20 ms" gives 0.02, and each result is then looked up as seconds. An unknown or
            // missing unit leaves the factor at 1.
            string[] s = description.Split(new[] { ' ' });
            if (s.Length == 0)
                return -1;

            decimal factor = decimal.One;
            if (s.Length > 1)
            {
                switch (s[1])
                {
                    case "s":
                        factor = decimal.One / unitFactor;
                        break;
                    case "min":
                        factor = 60 / unitFactor;
                        break;
                    case "h":
                        factor = 3600 / unitFactor;
                        break;
                    case "ms":
                        factor = 0.001M / unitFactor;
                        break;
                }
            }

            // A null result means the number part could not be parsed, so -1 is returned.
            decimal? targetTimeValue = CaldaNor.StringTools.ParseDecimalStringForAnyCulture(s[0]);
            if (targetTimeValue == null)
                return -1;
            return TimeRange.FindIndex(b => b.Item1 == targetTimeValue * factor);
        }

        /// <summary>
        /// Returns false for negative values, blank descriptions and duplicates by value or by
        /// description.
        /// </summary>
        public bool AddTimeRange(decimal timeValueInSeconds, string description)
        {
            if (timeValueInSeconds < 0 || string.IsNullOrWhiteSpace(description))
                return false;

            if (ContainsTimeValueInSeconds(timeValueInSeconds) || ContainsDescription(description))
                return false;

            // The selected value is remembered before the insert and the index is found again from
            // it afterwards. This keeps the same width selected even when its position shifts.
            decimal actualValueInSeconds = TimeRange[actualTimeRangeIndex].Item1;

            // Inserting before the first larger value keeps the list ascending; when no value is
            // larger, the entry goes at the end.
            int insertPos = TimeRange.FindIndex(b => timeValueInSeconds < b.Item1);
            if (insertPos == -1)
                TimeRange.Add(new Tuple<decimal, string>(timeValueInSeconds, description));
            else
                TimeRange.Insert(insertPos, new Tuple<decimal, string>(timeValueInSeconds, description));

            actualTimeRangeIndex = TimeRange.FindIndex(b => b.Item1 == actualValueInSeconds);

            return true;
        }

        public void SelectTimeRange(string description)
        {
            int timeRangeIndex = FindIndexOfDescription(description);
            if (timeRangeIndex > -1)
            {
                actualTimeRangeIndex = timeRangeIndex;
            }
        }

        public List<string> GetAllDescriptions()
        {
            List<string> timeRangeDescriptions = new List<string>();
            // Builds a new list in TimeRange order, so callers can change it without touching
            // TimeRange.
            TimeRange.ForEach(b => timeRangeDescriptions.Add(b.Item2));
            return timeRangeDescriptions;
        }

        public override string ToString()
        {
            return ActualDescription;
        }
    }
}
