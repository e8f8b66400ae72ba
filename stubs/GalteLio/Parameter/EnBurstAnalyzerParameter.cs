// Stand-in for the missing GalteLio library: only the members this program calls.
namespace GalteLio.Parameter
{
    /// <summary>
    /// Results of the burst analyzer per burst. The displays build one series per value (0 to 3); the export switches
    /// on Duration, SpikeCount, SpikeRate and InterBurstInterval. The other names are the names the callers use for
    /// the same four values (aliases); Enum.GetValues lists an alias as a further copy of its value.
    /// </summary>
    public enum EnBurstAnalyzerParameter
    {
        [ParameterDescription("Burst Duration", "µs", "Time")]
        Duration = 0,

        [ParameterDescription("Spike Count", "", "Count")]
        SpikeCount = 1,

        [ParameterDescription("Spike Frequency", "Hz", "Frequency")]
        SpikeFrequency = 2,

        [ParameterDescription("Interburst Interval", "µs", "Time")]
        InterBurstInterval = 3,

        BurstDuration = Duration,
        Burstlength = Duration,
        SpikesPerBurst = SpikeCount,
        SpikeRate = SpikeFrequency,
        BurstFrequency = SpikeFrequency,
        InterburstInterval = InterBurstInterval
    }
}
