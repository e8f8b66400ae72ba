/*
 * Reduces a channel's raw samples to a screen-sized trace. Each completed run of N samples becomes
 * two points: the run's earliest time with its lowest voltage, and its latest time with its
 * highest voltage. GetUnitReductionFactor picks N so that one window holds about one bucket per
 * pixel of the virtual screen width, and the point buffer is sized to two points per bucket.
 * Bucket state lives in the public count and min/max fields, so it spans chunk boundaries and can
 * be copied into another trace.
 */
#region Using directives

using Branelor.DataStream;
using AlvaLio.DaqOverviewDisplay;
using System.Runtime.CompilerServices;
using System.Windows;

#endregion

namespace AlvaLio.LongtermDisplayDisplay
{
    public class LongtermTraceDisplayViewModel : TraceDisplayViewModel
    {
        #region Private members

        private readonly int virtualScreenWidth;
        protected long maxTimestamp;

        #endregion

        #region Public members
        /// <summary>
        /// These hold the number of samples in the open bucket and its extremes. The extremes start
        /// at the opposite type limits, so the first sample sets all four.
        /// </summary>
        public long count;
        public double xMinValue;
        public double xMaxValue;
        public double yMinValue;
        public double yMaxValue;
        #endregion
        #region Constructor
        private decimal electrodeSampleFrequency;
        public LongtermTraceDisplayViewModel(LongTermTimeResolutionInterval timeResolutionInterval)
        {
            this.TimeResolutionInterval = timeResolutionInterval;
            this.count = 0L;
            this.xMinValue = double.MaxValue;
            this.xMaxValue = double.MinValue;
            this.yMinValue = double.MaxValue;
            this.yMaxValue = double.MinValue;
            this.virtualScreenWidth = (int)SystemParameters.VirtualScreenWidth;
            // Provisional size of two points per screen pixel, used until ElectrodeSampleFrequency
            // sets the real one.
            this.ElectrodeRawData.FifoCapacity = 2 * this.virtualScreenWidth;
        }
        #endregion
        #region Properties

        public LongTermTimeResolutionInterval TimeResolutionInterval { get; set; }

        public decimal ElectrodeSampleFrequency
        {
            get => this.electrodeSampleFrequency;
            // For example, a 3600 s window at 10,000 Hz on a 1920-pixel screen gives N = 18,750
            // and a capacity of 2 × 3600 × 10,000 / 18,750 = 3840 points.
            set
            {
                this.electrodeSampleFrequency = value;
                long unit = GetUnitReductionFactor();
                this.ElectrodeRawData.FifoCapacity = (int)(2 * this.TimeResolutionInterval.ActualValueInSeconds * this.ElectrodeSampleFrequency / unit);
            }
        }

        public GalteLio.ChannelCalibrationData CalibrationData { get; set; }

        #endregion

        #region Public methods

        public void AddChannelData(Branelor.DataStream.DataChunk<int> dataChunk, GalteLio.ChannelCalibrationData calibrationData, bool ge2100OffsetCorrection)
        {
            if (plotSurface != null)
            {
                using (var sus = this.plotSurface.SuspendUpdates())
                {
                    AddChannelDataInt(dataChunk, calibrationData, ge2100OffsetCorrection);
                }
            }
            else
            {
                AddChannelDataInt(dataChunk, calibrationData, ge2100OffsetCorrection);
            }
            
        }

        /// <summary>
        /// Timestamps arrive in microseconds, and each later sample in the chunk is one sample
        /// period later. Voltage is (raw − offset) × ConversionFactor, with the offset applied only
        /// when ge2100OffsetCorrection is set; for example, raw 100, offset 20 and factor 0.5 give
        /// 40. With N = 3 and voltages 4, −2, 7 at t, t+step, t+2·step, the points added are (t,
        /// −2) and (t+2·step, 7).
        /// </summary>
        private void AddChannelDataInt(DataChunk<int> dataChunk, GalteLio.ChannelCalibrationData calibrationData, bool ge2100OffsetCorrection)
        {
            double timeStampSeconds = dataChunk.TimeStamp / 1000000.0;
            double step = 1.0 / (double)ElectrodeSampleFrequency;
            long unit = GetUnitReductionFactor();
            var data = dataChunk.Data;

            var offset = ge2100OffsetCorrection ? calibrationData.Offset : 0;

            for (var valueIndex = 0; valueIndex < data.Length; valueIndex++)
            {
                var yVoltageValue = (data[valueIndex] - offset) * calibrationData.ConversionFactor;
                this.count++;

                if (timeStampSeconds < this.xMinValue)
                {
                    this.xMinValue = timeStampSeconds;
                }

                if (timeStampSeconds > this.xMaxValue)
                {
                    this.xMaxValue = timeStampSeconds;
                }

                if (yVoltageValue < this.yMinValue)
                {
                    this.yMinValue = yVoltageValue;
                }

                if (yVoltageValue > this.yMaxValue)
                {
                    this.yMaxValue = yVoltageValue;
                }

                // The test uses equality, so samples short of a full bucket wait for the next
                // chunk.
                if (this.count == unit)
                {
                    this.ElectrodeRawData.XValues.Add(xMinValue);
                    this.ElectrodeRawData.YValues.Add(yMinValue);
                    this.ElectrodeRawData.XValues.Add(xMaxValue);
                    this.ElectrodeRawData.YValues.Add(yMaxValue);

                    this.count = 0;
                    this.xMinValue = double.MaxValue;
                    this.xMaxValue = double.MinValue;
                    this.yMinValue = double.MaxValue;
                    this.yMaxValue = double.MinValue;
                }

                timeStampSeconds += step;
            }
        }

        /// <summary>
        /// When the window holds fewer samples than screen pixels, there is no reduction: N = 1,
        /// giving two points per sample. Otherwise N is the number of samples per pixel, truncated.
        /// For example, 60 s at 10 Hz on 1920 pixels is only 600 samples, so N = 1.
        /// </summary>
        private long GetUnitReductionFactor()
        {
            long unit;
            if ((decimal)this.virtualScreenWidth > this.TimeResolutionInterval.ActualValueInSeconds * this.ElectrodeSampleFrequency)
            {
                unit = 1;
            }
            else
            {
                unit = (long)(this.TimeResolutionInterval.ActualValueInSeconds * this.ElectrodeSampleFrequency / this.virtualScreenWidth);
            }

            return unit;
        }

        /// <summary>
        /// Also drops the open bucket, so old extremes do not carry over into new data.
        /// </summary>
        public void ClearData()
        {
            base.ClearData();
            this.count = 0;
            this.xMinValue = double.MaxValue;
            this.xMaxValue = double.MinValue;
            this.yMinValue = double.MaxValue;
            this.yMaxValue = double.MinValue;
        }
        #endregion

        internal void SetTimeAxisRange(double min, double max, long maxTimestamp)
        {
            this.XAxisRange = new SciChart.Data.Model.DoubleRange(min, max);
        }
    }
}
