// Stand-in for the missing GalteLio library: only the members this program calls.
namespace GalteLio.Parameter
{
    /// <summary>
    /// Results of the spike analyzer per spike or bin: interspike interval, firing frequency and spike count. The
    /// displays build one series per value (0, 1, 2). The other names are the names the callers use for the same
    /// three values (aliases); note that Enum.GetValues lists an alias as a further copy of its value.
    /// </summary>
    public enum EnAllSpikeAnalyzerParameter
    {
        [ParameterDescription("Interspike Interval", "µs", "Time")]
        ISI = 0,

        [ParameterDescription("Frequency", "Hz", "Frequency")]
        Frequency = 1,

        [ParameterDescription("Number of Spikes", "", "Number")]
        Spikes = 2,

        // The time-valued parameter.
        TotalTimeRange = ISI,
        OverviewIntervallLength = ISI,

        // The frequency-valued parameter.
        frequency = Frequency,
        FiringRate = Frequency,
        FrequencyRange = Frequency,
        HighThreshold = Frequency,

        // The count-valued parameter.
        number = Spikes,
        NumberOfSpikes = Spikes,
        SpikeCount = Spikes,
        DetectedSpikes = Spikes,
        SPIKE_ANALYZER_SPIKE = Spikes,
        RoiNumber = Spikes,
        NumberRange = Spikes
    }
}
