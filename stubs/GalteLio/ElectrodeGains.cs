// Stand-in for the missing GalteLio library: only the members this program calls.
using System.Collections.Generic;

namespace GalteLio
{
    /// <summary>
    /// Calibration of all electrodes of a recording: one <see cref="ChannelCalibrationData"/> per channel (hardware) ID.
    /// A display turns an ADC value into a voltage as (adc - Offset) * ConversionFactor.
    /// </summary>
    public class ElectrodeGains
    {
        public Dictionary<int, ChannelCalibrationData> CalibrationData { get; } = new Dictionary<int, ChannelCalibrationData>();

        /// <summary>
        /// True when the offset of each channel is to be subtracted before scaling.
        /// </summary>
        public bool Ge2100OffsetCorrection { get; set; }

        /// <summary>
        /// Extra conversion of the calibrated values for a graphene headstage; null for every other headstage.
        /// </summary>
        public GrapheneHeadstageData GrapheneHeadstageData { get; set; }
    }

    /// <summary>
    /// Gain and offset of one channel.
    /// </summary>
    public class ChannelCalibrationData
    {
        public ChannelCalibrationData(double conversionFactor, int offset)
        {
            ConversionFactor = conversionFactor;
            Offset = offset;
        }

        /// <summary>
        /// Factor from ADC steps (after the offset is removed) to the display unit.
        /// </summary>
        public double ConversionFactor { get; }

        /// <summary>
        /// ADC value that stands for zero.
        /// </summary>
        public int Offset { get; }

        public ChannelCalibrationData Copy()
        {
            return new ChannelCalibrationData(ConversionFactor, Offset);
        }
    }

    /// <summary>
    /// Calibration curve of a graphene headstage: a polynomial in the calibrated value,
    /// CalcValue(x) = c0 + c1 x + c2 x^2 + ... (no coefficients: the value itself).
    /// </summary>
    public class GrapheneHeadstageData
    {
        private readonly double[] coefficients;

        public GrapheneHeadstageData(params double[] coefficients)
        {
            this.coefficients = coefficients ?? new double[0];
        }

        public double CalcValue(double value)
        {
            // Without coefficients the curve is the identity.
            if (coefficients.Length == 0)
            {
                return value;
            }

            // Horner's scheme, highest coefficient first.
            double result = 0;
            for (int i = coefficients.Length - 1; i >= 0; i--)
            {
                result = result * value + coefficients[i];
            }
            return result;
        }
    }
}
