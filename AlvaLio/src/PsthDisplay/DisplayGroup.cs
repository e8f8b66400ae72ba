/*
 * Unit groups for PSTH parameter displays.
 */
using AlvaLio.Common.RangeSelector;

namespace AlvaLio.PsthDisplay
{
    public enum DisplayGroup
    {
        Time,
        Frequency,
        Number
    }
}
