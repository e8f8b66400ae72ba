/*
 * Unit groups for burst analyzer parameter displays.
 */
namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    public enum DisplayGroup
    {
        Time,
        Frequency,
        Count,
        Time2
    }
}
