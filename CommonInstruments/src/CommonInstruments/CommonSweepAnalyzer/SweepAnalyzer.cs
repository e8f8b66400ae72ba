using System;
using System.Collections.Generic;
using System.Linq;
using GalteLio.Parameter;

namespace CommonInstruments.CommonSweepAnalyzer
{
    /// <summary>
    /// The computing of the sweep analyzer: the parameters of a sweep (or average) inside each
    /// region of interest. A ROI is a window in ms relative to the trigger; sample i of a sweep lies
    /// at -pre-trigger + i / sample rate. Per ROI: minimum and maximum (µV), peak-to-peak amplitude,
    /// their times (µs after the trigger), the slope from the first of the two extremes to the
    /// other and the slopes between 10 % and 90 %, 20 % and 80 %, 30 % and 70 % of that rise or
    /// fall (µV/s), and the area under the signal (µV·s). With two ROIs a third result holds the
    /// ratios ROI 2 / ROI 1 of these parameters. A ROI without samples gives NaN everywhere, and so
    /// does a ratio over a zero.
    /// </summary>
    public class SweepAnalyzer
    {
        /// <summary>
        /// The parameters of one ROI, in the order the displays draw them.
        /// </summary>
        public static readonly EnSweepAnalyzerParameter[] RoiParameters =
        {
            EnSweepAnalyzerParameter.VoltageMin,
            EnSweepAnalyzerParameter.VoltageMax,
            EnSweepAnalyzerParameter.PeakAmplitude,
            EnSweepAnalyzerParameter.TimeToVoltageMin,
            EnSweepAnalyzerParameter.TimeToVoltageMax,
            EnSweepAnalyzerParameter.Slope,
            EnSweepAnalyzerParameter.Slope1090,
            EnSweepAnalyzerParameter.Slope2080,
            EnSweepAnalyzerParameter.Slope3070,
            EnSweepAnalyzerParameter.Area
        };

        /// <summary>
        /// The ratios ROI 2 / ROI 1, each of the ROI parameter at the same position.
        /// </summary>
        public static readonly EnSweepAnalyzerParameter[] RatioParameters =
        {
            EnSweepAnalyzerParameter.VoltageMinInRelationToRaster,
            EnSweepAnalyzerParameter.VoltageMaxInRelationToRaster,
            EnSweepAnalyzerParameter.PeakAmplitudeInRelationToRaster,
            EnSweepAnalyzerParameter.TimeToVoltageMinInRelationToRaster,
            EnSweepAnalyzerParameter.TimeToVoltageMaxInRelationToRaster,
            EnSweepAnalyzerParameter.SlopeInRelationToRaster,
            EnSweepAnalyzerParameter.Slope1090InRelationToRaster,
            EnSweepAnalyzerParameter.Slope2080InRelationToRaster,
            EnSweepAnalyzerParameter.Slope3070InRelationToRaster,
            EnSweepAnalyzerParameter.AreaInRelationToRaster
        };

        /// <summary>
        /// The results of one sweep of a channel: one event per ROI, and with two ROIs a third one
        /// with the ratios. All carry the channel and the sweep's timestamp.
        /// </summary>
        /// <param name="samples">AD values of the sweep.</param>
        /// <param name="sampleRate">Hz.</param>
        /// <param name="preTrigger">Time of the sweep before the trigger, µs.</param>
        /// <param name="conversionFactor">µV per AD step.</param>
        /// <param name="offset">AD value of 0 V.</param>
        public List<SweepAnalyzerEvent> Analyze(int hwid, long timestamp, int[] samples, double sampleRate, long preTrigger,
            double conversionFactor, int offset, IList<Roi> rois)
        {
            var events = new List<SweepAnalyzerEvent>();
            double[] times = new double[samples.Length];
            double[] voltages = new double[samples.Length];
            for (int i = 0; i < samples.Length; i++)
            {
                times[i] = -preTrigger + i * 1e6 / sampleRate;
                voltages[i] = (samples[i] - offset) * conversionFactor;
            }
            foreach (Roi roi in rois)
            {
                var roiEvent = new SweepAnalyzerEvent { Hwid = hwid, Timestamp = timestamp };
                foreach (var value in AnalyzeRoi(times, voltages, roi.From * 1000, roi.To * 1000))
                {
                    roiEvent.ParameterValues[value.Key] = value.Value;
                }
                events.Add(roiEvent);
            }
            if (events.Count == 2)
            {
                var ratios = new SweepAnalyzerEvent { Hwid = hwid, Timestamp = timestamp };
                for (int p = 0; p < RoiParameters.Length; p++)
                {
                    double first = events[0].ParameterValues[RoiParameters[p]];
                    double second = events[1].ParameterValues[RoiParameters[p]];
                    ratios.ParameterValues[RatioParameters[p]] = first == 0 ? double.NaN : second / first;
                }
                events.Add(ratios);
            }
            return events;
        }

        /// <summary>
        /// The ROI parameters of the samples with times (µs) from <paramref name="from"/> to
        /// <paramref name="to"/>; voltages in µV.
        /// </summary>
        public static Dictionary<EnSweepAnalyzerParameter, double> AnalyzeRoi(double[] times, double[] voltages, double from, double to)
        {
            var result = RoiParameters.ToDictionary(p => p, p => double.NaN);
            int start = Array.FindIndex(times, t => t >= from);
            int end = Array.FindLastIndex(times, t => t <= to);
            if (start < 0 || end < start)
            {
                return result;
            }

            int iMin = start;
            int iMax = start;
            double area = 0;
            for (int i = start; i <= end; i++)
            {
                if (voltages[i] < voltages[iMin])
                {
                    iMin = i;
                }
                if (voltages[i] > voltages[iMax])
                {
                    iMax = i;
                }
                if (i > start)
                {
                    area += (voltages[i] + voltages[i - 1]) / 2 * (times[i] - times[i - 1]) / 1e6;
                }
            }

            int first = Math.Min(iMin, iMax);
            int second = Math.Max(iMin, iMax);
            result[EnSweepAnalyzerParameter.VoltageMin] = voltages[iMin];
            result[EnSweepAnalyzerParameter.VoltageMax] = voltages[iMax];
            result[EnSweepAnalyzerParameter.PeakAmplitude] = voltages[iMax] - voltages[iMin];
            result[EnSweepAnalyzerParameter.TimeToVoltageMin] = times[iMin];
            result[EnSweepAnalyzerParameter.TimeToVoltageMax] = times[iMax];
            result[EnSweepAnalyzerParameter.Slope] = SlopeBetween(times, voltages, first, second, 0, 1);
            result[EnSweepAnalyzerParameter.Slope1090] = SlopeBetween(times, voltages, first, second, 0.1, 0.9);
            result[EnSweepAnalyzerParameter.Slope2080] = SlopeBetween(times, voltages, first, second, 0.2, 0.8);
            result[EnSweepAnalyzerParameter.Slope3070] = SlopeBetween(times, voltages, first, second, 0.3, 0.7);
            result[EnSweepAnalyzerParameter.Area] = area;
            return result;
        }

        /// <summary>
        /// Slope (µV/s) between the points where the signal, going from sample i1 to sample i2,
        /// first reaches the fractions <paramref name="lower"/> and <paramref name="upper"/> of the
        /// way from its value at i1 to its value at i2; 0 for a flat ROI.
        /// </summary>
        private static double SlopeBetween(double[] times, double[] voltages, int i1, int i2, double lower, double upper)
        {
            double rise = voltages[i2] - voltages[i1];
            if (i2 == i1 || rise == 0)
            {
                return 0;
            }
            double levelA = voltages[i1] + lower * rise;
            double levelB = voltages[i1] + upper * rise;
            double timeA = CrossingTime(times, voltages, i1, i2, levelA);
            double timeB = CrossingTime(times, voltages, i1, i2, levelB);
            return timeB == timeA ? 0 : (levelB - levelA) / ((timeB - timeA) / 1e6);
        }

        /// <summary>
        /// First time from sample i1 on where the signal reaches the level, linearly interpolated
        /// between the samples around it.
        /// </summary>
        private static double CrossingTime(double[] times, double[] voltages, int i1, int i2, double level)
        {
            bool rising = voltages[i2] > voltages[i1];
            for (int j = i1; j < i2; j++)
            {
                double a = voltages[j];
                double b = voltages[j + 1];
                if (a == level)
                {
                    return times[j];
                }
                if (rising ? (a < level && b >= level) : (a > level && b <= level))
                {
                    return times[j] + (level - a) / (b - a) * (times[j + 1] - times[j]);
                }
            }
            return times[i2];
        }
    }
}
