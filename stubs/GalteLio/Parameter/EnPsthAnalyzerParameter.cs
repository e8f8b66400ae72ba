// Stand-in for the missing GalteLio library: only the members this program calls.
namespace GalteLio.Parameter
{
    /// <summary>
    /// Results of the post-stimulus time histogram analyzer per trigger event. The displays build one series per
    /// value (0, 1, 2 in this order). The other names are the names the callers use for the same three values
    /// (aliases); Enum.GetValues lists an alias as a further copy of its value.
    /// </summary>
    public enum EnPsthAnalyzerParameter
    {
        [ParameterDescription("Number Of Spikes", "", "Number")]
        NumberOfSpikes = 0,

        [ParameterDescription("Mean Spike Frequency", "Hz", "Frequency")]
        MeanSpikeFrequency = 1,

        [ParameterDescription("Relative Time Of First Spike", "µs", "Time")]
        RelativeTimestampOfFirstSpike = 2,

        EnNOS = NumberOfSpikes,
        EnMSF = MeanSpikeFrequency,
        EnRTOF = RelativeTimestampOfFirstSpike,
        OverviewNumberResolution = NumberOfSpikes,
        OverviewFrequencyResolution = MeanSpikeFrequency,
        OverviewTimeResolution = RelativeTimestampOfFirstSpike
    }
}
