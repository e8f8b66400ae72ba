/*
 * Maps each sweep analyzer parameter to the display group used to show its value: voltage, time,
 * voltage per time, voltage times time, or dimensionless. Callers pass a list of parameters, and
 * the generic DisplayGroupHelper turns that list into display groups using this table.
 */
using System.Collections.Generic;
using GalteLio.Parameter;
using GalteLio.Tools;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
    /// <summary>
    ///     Helper for display groups in the context of EnSweepAnalyzerParameter.
    /// </summary>
    public static class SweepAnalyzerDisplayGroupHelper
    {
        /// <summary>
        /// Each parameter may appear only once, because the collection initializer calls
        /// Dictionary.Add. A duplicate key would throw when the class is first used, and every call
        /// to GetDisplayGroups would then fail. Several parameters can share one group, such as the
        /// nine dimensionless entries.
        /// </summary>
        private static readonly Dictionary<EnSweepAnalyzerParameter, DisplayGroup> Dic =
            new Dictionary<EnSweepAnalyzerParameter, DisplayGroup>
            {
                { EnSweepAnalyzerParameter.AmplitudeOffset, DisplayGroup.Voltage },
                { EnSweepAnalyzerParameter.SinAmplitude, DisplayGroup.Voltage },
                { EnSweepAnalyzerParameter.TriangleAmplitude, DisplayGroup.Voltage },
                { EnSweepAnalyzerParameter.TriangleStartTime, DisplayGroup.Time },
                { EnSweepAnalyzerParameter.TriangleEndTime, DisplayGroup.Time },
                { EnSweepAnalyzerParameter.TriangleStartSlope, DisplayGroup.VoltagePerTime },
                { EnSweepAnalyzerParameter.TriangleAcceleration, DisplayGroup.VoltagePerTime },
                { EnSweepAnalyzerParameter.TriangleEndSlope, DisplayGroup.VoltagePerTime },
                { EnSweepAnalyzerParameter.TriangleDeceleration, DisplayGroup.VoltagePerTime },
                { EnSweepAnalyzerParameter.AudioAmplitude, DisplayGroup.VoltageMultipleTime },
                { EnSweepAnalyzerParameter.SinDutyCycle, DisplayGroup.Dimensionless },
                { EnSweepAnalyzerParameter.SinOverSampling, DisplayGroup.Dimensionless },
                { EnSweepAnalyzerParameter.SinPhase, DisplayGroup.Dimensionless },
                { EnSweepAnalyzerParameter.SinSineCorrectionType, DisplayGroup.Dimensionless },
                { EnSweepAnalyzerParameter.TriangleAbsoluteSlopeLimit, DisplayGroup.Dimensionless },
                { EnSweepAnalyzerParameter.TriangleNumberOfSegments, DisplayGroup.Dimensionless },
                { EnSweepAnalyzerParameter.CalibrationMode, DisplayGroup.Dimensionless },
                { EnSweepAnalyzerParameter.TriggerType, DisplayGroup.Dimensionless },
                { EnSweepAnalyzerParameter.Diagonal, DisplayGroup.Dimensionless },
                { EnSweepAnalyzerParameter.Shape, DisplayGroup.Dimensionless }
            };

        /// <summary>
        /// Callers only supply the parameters and never need to see the mapping table.
        /// </summary>
        public static List<DisplayGroup> GetDisplayGroups(List<EnSweepAnalyzerParameter> parameters)
        {
            // Hands the fixed table to the shared generic helper. That helper decides how
            // parameters map to groups, how duplicates are handled, and what happens to parameters
            // missing from the table.
            return DisplayGroupHelper<EnSweepAnalyzerParameter, DisplayGroup>.GetDisplayGroups(parameters, Dic);
        }
    }
}
