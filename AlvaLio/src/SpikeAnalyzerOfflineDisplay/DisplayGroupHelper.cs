/*
 * Maps spike-analyzer parameters to display groups and returns each group once, in the order its
 * first parameter appears. A static lookup table shared by every caller decides the group for each
 * parameter, so the result depends only on the input list.
 */
using AlvaLio.SpikeAnalyzerDisplay;
using System.Collections.Generic;

using GalteLio.Parameter;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
    public class DisplayGroupHelper
    {
        /// <summary>
        /// Only three parameters have an entry; passing any other parameter value to
        /// GetDisplayGroups makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<EnAllSpikeAnalyzerParameter, DisplayGroup> dic = new Dictionary<EnAllSpikeAnalyzerParameter, DisplayGroup>
        {
            { EnAllSpikeAnalyzerParameter.OverviewIntervallLength, DisplayGroup.Time },
            { EnAllSpikeAnalyzerParameter.HighThreshold, DisplayGroup.Frequency },
            { EnAllSpikeAnalyzerParameter.NumberOfSpikes, DisplayGroup.Number }
        };

        public static List<DisplayGroup> GetDisplayGroups(List<EnAllSpikeAnalyzerParameter> parameters)
        {
            var groups = new List<DisplayGroup>();
            foreach (var parameter in parameters)
            {
                // Skips groups already collected, so [NumberOfSpikes, HighThreshold,
                // NumberOfSpikes] yields [Number, Frequency].
                if (groups.Contains(dic[parameter]))
                    continue;
                groups.Add(dic[parameter]);
            }
            return groups;
        }
    }
}
