/*
 * Unit groups for sweep analyzer parameter displays.
 */
namespace AlvaLio.SweepAnalyzerParameterDisplay
{
    public enum DisplayGroup
    {
        Dimensionless,
        Voltage,
        Time,
        VoltagePerTime,
        VoltageMultipleTime
    }
}
