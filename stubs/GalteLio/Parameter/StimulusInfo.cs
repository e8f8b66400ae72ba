// Stand-in for the missing GalteLio library: only the members this program calls.
using System.Collections.Generic;

namespace GalteLio.Parameter
{
    /// <summary>
    /// Which instrument drives an output bit.
    /// </summary>
    public enum EnDigitalOutInstrument
    {
        None,
        Digital
    }

    /// <summary>
    /// One output bit of a (virtual) device and the instrument that drives it.
    /// </summary>
    public class BitInfo
    {
        public int Bit { get; set; }

        public int VirtualVirtualDevice { get; set; }

        public EnDigitalOutInstrument DigitalOutInstrument { get; set; }
    }

    /// <summary>
    /// The pulse pattern of one output: lines of pulses played one after the other, and groups that repeat a run of
    /// lines.
    /// </summary>
    public class StimulusInfo
    {
        public List<DigitalOutPulseLine> DigitalOutPulseLines { get; } = new List<DigitalOutPulseLine>();

        public List<StimulusGroup> Groups { get; } = new List<StimulusGroup>();
    }

    /// <summary>
    /// Lines Begin to End (inclusive; End null: Begin and the line after it) played Repeat times (null: once).
    /// </summary>
    public class StimulusGroup
    {
        public int Begin { get; set; }

        public int? End { get; set; }

        public int? Repeat { get; set; }
    }

    /// <summary>
    /// A row of pulses, played RowRepeat times (null: once).
    /// </summary>
    public class DigitalOutPulseLine
    {
        public List<DigitalOutPulse> DigitalOutPulses { get; } = new List<DigitalOutPulse>();

        public int? RowRepeat { get; set; }
    }

    /// <summary>
    /// One level held for Duration * UnitFactor µs (UnitFactor: µs per unit of Duration, e.g. 1000 for ms).
    /// A pulse without Duration or Value is not played.
    /// </summary>
    public class DigitalOutPulse
    {
        public long? Duration { get; set; }

        public long UnitFactor { get; set; } = 1;

        public int? Value { get; set; }
    }
}
