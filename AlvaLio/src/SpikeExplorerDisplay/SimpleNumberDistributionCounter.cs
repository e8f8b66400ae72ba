/*
 * Counts how often each long value has been added, with the tallies readable through a read-only
 * dictionary view.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CaldaNor;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.Axes;
using Xceed.Wpf.Toolkit;

namespace AlvaLio.SpikeExplorerDisplay
{
    public class SimpleNumberDistributionCounter
    {
        private Dictionary<long, long> numberCounts;
        public IReadOnlyDictionary<long, long> NumberCounts => numberCounts;

        public bool IsEmpty => numberCounts.Count == 0;

        public SimpleNumberDistributionCounter()
        {
            numberCounts = new Dictionary<long, long>();
        }

        /// <summary>
        /// Returns the count after this addition, so adding 7 for the first time returns 1 and
        /// adding it again returns 2.
        /// </summary>
        public long Add(long number)
        {
            if (!numberCounts.ContainsKey(number))
                numberCounts[number] = 1;
            else
                numberCounts[number]++;
            return numberCounts[number];
        }

        public void Reset()
        {
            // Swaps in a new dictionary instead of clearing, so a NumberCounts reference taken
            // earlier keeps its old tallies.
            numberCounts = new Dictionary<long, long>();
        }
    }
}
