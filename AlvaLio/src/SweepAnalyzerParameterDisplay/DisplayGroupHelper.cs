/*
 * Maps sweep-analyzer parameters to display groups by kind of unit: voltage, time, voltage per
 * time or dimensionless. It returns each group once, in the order its first parameter appears,
 * using a static table shared by all callers.
 */
using System.Collections.Generic;

using GalteLio.Parameter;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
    public class DisplayGroupHelper
    {
        /// <summary>
        /// For example, [Gain, StartOffset, Pause, EndOffset] gives [Dimensionless, Voltage, Time].
        /// An empty list gives an empty result, and a parameter missing from the table throws
        /// KeyNotFoundException. The table has four distinct groups, so the result never holds more
        /// than four.
        /// </summary>
        public static List<DisplayGroup> GetDisplayGroups(List<EnSweepAnalyzerParameter> parameters)
        {
            var groups = new List<DisplayGroup>();
            foreach (var parameter in parameters)
            {
                if (groups.Contains(DisplayGroupDictionary[parameter]))
                    continue;
                groups.Add(DisplayGroupDictionary[parameter]);
            }
            return groups;
        }
        /// <summary>
        /// Holds 18 entries. A new EnSweepAnalyzerParameter value needs an entry here before it can
        /// be passed to GetDisplayGroups. Being static, the table is initialized before
        /// GetDisplayGroups first runs, even though it is declared after the method.
        /// </summary>
        private static readonly Dictionary< EnSweepAnalyzerParameter, DisplayGroup> DisplayGroupDictionary = new Dictionary< EnSweepAnalyzerParameter, DisplayGroup> {
            { EnSweepAnalyzerParameter.StartOffset, DisplayGroup.Voltage },
            { EnSweepAnalyzerParameter.EndOffset, DisplayGroup.Voltage },
            { EnSweepAnalyzerParameter.StepSize, DisplayGroup.Voltage },
            { EnSweepAnalyzerParameter.Pause, DisplayGroup.Time },
            { EnSweepAnalyzerParameter.Stimulus, DisplayGroup.Time },
            { EnSweepAnalyzerParameter.ScanSpeed, DisplayGroup.VoltagePerTime },
            { EnSweepAnalyzerParameter.RampOffset1, DisplayGroup.VoltagePerTime },
            { EnSweepAnalyzerParameter.RampOffset2, DisplayGroup.VoltagePerTime },
            { EnSweepAnalyzerParameter.RampSlew, DisplayGroup.VoltagePerTime },
            { EnSweepAnalyzerParameter.Gain, DisplayGroup.Dimensionless },
            { EnSweepAnalyzerParameter.Channel, DisplayGroup.Dimensionless },
            { EnSweepAnalyzerParameter.ImpedanceElectrode, DisplayGroup.Dimensionless },
            { EnSweepAnalyzerParameter.TransmitControl, DisplayGroup.Dimensionless },
            { EnSweepAnalyzerParameter.TransmitBaseline, DisplayGroup.Dimensionless },
            { EnSweepAnalyzerParameter.TransmitPolarity1, DisplayGroup.Dimensionless },
            { EnSweepAnalyzerParameter.TransmitPolarity2, DisplayGroup.Dimensionless },
            { EnSweepAnalyzerParameter.TransmitConnection1, DisplayGroup.Dimensionless },
            { EnSweepAnalyzerParameter.TransmitConnection2, DisplayGroup.Dimensionless },
        };
    }
}
