/*
 * Maps three spike analyzer parameters to display groups: total time range to Time, frequency
 * range to Frequency and number range to Number. GetDisplayGroups hands this table, together with
 * the requested parameters, to the generic DisplayGroupHelper and returns its list.
 */
using System.Collections.Generic;
using GalteLio.Parameter;
using GalteLio.Tools;

namespace AlvaLio.SpikeAnalyzerDisplay;

public static class SpikeAnalyzerDisplayGroupHelper
{
    private static readonly Dictionary<EnAllSpikeAnalyzerParameter, DisplayGroup> Dic =
        new Dictionary<EnAllSpikeAnalyzerParameter, DisplayGroup>()
        {
            { EnAllSpikeAnalyzerParameter.TotalTimeRange, DisplayGroup.Time },
            { EnAllSpikeAnalyzerParameter.FrequencyRange, DisplayGroup.Frequency },
            { EnAllSpikeAnalyzerParameter.NumberRange, DisplayGroup.Number }
        };

    /// <summary>
    /// Creates <see cref="DisplayGroup"/> objects from the given list of <see cref="EnAllSpikeAnalyzerParameter"/> values.
    /// </summary>
    public static List<DisplayGroup> GetDisplayGroups(List<EnAllSpikeAnalyzerParameter> parameters)
    {
        return DisplayGroupHelper<EnAllSpikeAnalyzerParameter, DisplayGroup>.GetDisplayGroups(parameters, Dic);
    }
}
