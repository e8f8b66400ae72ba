/*
 * Maps PSTH analyzer parameters to display groups. GetDisplayGroups passes the given parameters
 * and this map to the shared generic helper, which does the grouping.
 */
using System.Collections.Generic;
using GalteLio.Parameter;
using GalteLio.Tools;

namespace AlvaLio.PsthDisplay
{
    public static class PsthAnalyzerDisplayGroupHelper
    {
        /// <summary>
        /// Only the three overview resolution parameters have entries.
        /// </summary>
        private static readonly Dictionary<EnPsthAnalyzerParameter, DisplayGroup> Dic =
            new Dictionary<EnPsthAnalyzerParameter, DisplayGroup>
            {
                {EnPsthAnalyzerParameter.OverviewNumberResolution, DisplayGroup.Number},
                {EnPsthAnalyzerParameter.OverviewFrequencyResolution, DisplayGroup.Frequency},
                {EnPsthAnalyzerParameter.OverviewTimeResolution, DisplayGroup.Time}
            };

        public static List<DisplayGroup> GetDisplayGroups(List<EnPsthAnalyzerParameter> parameters)
        {
            return DisplayGroupHelper<EnPsthAnalyzerParameter, DisplayGroup>.GetDisplayGroups(parameters, Dic);
        }
    }
}
