/*
 * Maps each burst analyzer parameter to the display group whose axis it is drawn on, and hands a
 * parameter list plus this fixed map to the generic DisplayGroupHelper to get their display
 * groups.
 */
using System.Collections.Generic;
using GalteLio.Parameter;
using GalteLio.Tools;

namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    public static class BurstAnalyzerDisplayGroupHelper
    {
        /// <summary>
        /// Burstlength and InterBurstInterval go to separate groups, Time and Time2, rather than
        /// sharing one.
        /// </summary>
        private static readonly Dictionary<EnBurstAnalyzerParameter, DisplayGroup> Dic = new Dictionary<EnBurstAnalyzerParameter, DisplayGroup>
        {
            {EnBurstAnalyzerParameter.Burstlength, DisplayGroup.Time},
            {EnBurstAnalyzerParameter.SpikesPerBurst, DisplayGroup.Count},
            {EnBurstAnalyzerParameter.BurstFrequency, DisplayGroup.Frequency},
            {EnBurstAnalyzerParameter.InterBurstInterval, DisplayGroup.Time2}
        };

        public static List<DisplayGroup> GetDisplayGroups(List<EnBurstAnalyzerParameter> parameters)
        {
            return DisplayGroupHelper<EnBurstAnalyzerParameter, DisplayGroup>.GetDisplayGroups(parameters, Dic);
        }
    }
}
