/*
 * Unit groups for spike analyzer parameter displays.
 */
namespace AlvaLio.SpikeAnalyzerDisplay
{
    public enum DisplayGroup
    {
        Time,
        Frequency,
        Number
    }
}
