using Branelor.DataStream;
using SciChart.Charting.Model.DataSeries;
using System.Collections.Generic;
using System.Linq;
using WpfTools.MVVM;

namespace AlvaLio.DigitalInDisplay
{
    /// <summary>
    ///  ViewModel responsible for the DigitalInputDisplay.
    /// </summary>
    public class DigitalInputDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Number of bit series kept; each sample word is split into this many bits, so it should
        /// not exceed the bit width of the int sample values.
        /// </summary>
        private readonly int numDigitalBits;
        private IDataSeries<double, double>[] eventData;
        private int samplePeriodInMicroSeconds;
        /// <summary>
        /// Taken from the loaded time resolution; together with the sample rate it sets how many points each bit
        /// series keeps.
        /// </summary>
        private decimal xAxisRange = 10;    // the size of the x-Axis in seconds.

        private TimeResolutionInterval timeResolutionInterval;
        private bool enableControls;

        public bool EnableControls
        {
            get { return enableControls; }
            set
            {
                enableControls = value;
                OnChanged("EnableControls");
            }
        }


        public List<string> TimeResolutionList => timeResolutionInterval.GetAllDescriptions();

        public string TimeResolution
        {
            get => timeResolutionInterval.ActualDescription;
            set
            {
                // Descriptions not offered by the interval are ignored, so no change notification
                // or range update happens.
                if (!timeResolutionInterval.ContainsDescription(value))
                {
                    return;
                }
                timeResolutionInterval.SelectTimeRange(value);
                OnChanged("TimeResolution");
                // Runs after the selection so the FIFO capacity follows the newly chosen time
                // window.
                SetXAxisRangeInSeconds(timeResolutionInterval.ActualValueInSeconds);
            }
        }

        /// <summary>
        /// Holding the data to display for every Digital Bit, linking the data to the actual Channel.
        /// </summary>
        public IDataSeries<double, double>[] BitData
        {
            get { return eventData; }
            set
            {
                eventData = value;
                OnChanged("BitData");
            }
        }

        /// <summary>
        ///  Gets or sets the corresponding view.
        /// </summary>
        public DigitalInputDisplay DigitalDisplayView { get; set; }

        /// <summary>
        /// Only a starting capacity; SetSampleRate and SetXAxisRangeInSeconds replace it with rate
        /// times window length.
        /// </summary>
        private int fifoSize = 100000;

        /// <param name="numDigitalBits"><see cref="GalteLio.FrameworkConfiguration"/>, HasInDigital.</param>
        /// <param name="digitalInDisplaySettings"><see cref="DigitalInDisplaySettings"/></param>
        public DigitalInputDisplayViewModel(int numDigitalBits, DigitalInDisplaySettings digitalInDisplaySettings)
        {
            digitalInDisplaySettings.SetDefaultValuesIfNull();
            this.timeResolutionInterval = digitalInDisplaySettings.TimeResolutionInterval;
            xAxisRange = timeResolutionInterval.ActualValueInSeconds;
            this.numDigitalBits = numDigitalBits;
            BitData = new IDataSeries<double, double>[numDigitalBits];
            for (var i = 0; i < numDigitalBits; ++i)
                BitData[i] = new XyDataSeries<double, double>();
            // The series exist only after the loop above, so the capacity is applied here rather
            // than at declaration.
            SetFifoSizeIfAlreadyInitialized();
        }


        private void SetFifoSizeIfAlreadyInitialized()
        {
            for (var i = 0; i < numDigitalBits; ++i)
                BitData[i].FifoCapacity = fifoSize;
        }

        /// <summary>
        /// Expects DigitalDisplayView to be set; each int sample carries all bits, and every bit
        /// series gets one point per sample.
        /// </summary>
        public void AddDigitalData(RawDataPacket<int> data)
        {
            // Suspending updates lets the chart redraw once per packet instead of once per
            // appended point.
            using (DigitalDisplayView.BitChart.SuspendUpdates())
            {
                long timeOffset = 0;
                foreach (var value in data.Data.First().Value.Data)
                /* the number of values for the first digital channel and the total number of digital channels
                   are the same as digital channels are aggregated internally*/
                {
                    for (var i = 0; i < numDigitalBits; ++i)
                    {
                        // Isolates bit i as 0 or 1; for value 5 (binary 101), bit 0 gives 1, bit 1
                        // gives 0, bit 2 gives 1.
                        var channel = ((value & (1 << i)) >> i);
                        // data.From and the offset are in microseconds; dividing by 1e6 gives
                        // seconds for the x axis.
                        BitData[i].XValues.Add((data.From + timeOffset) / 1e6);
                        BitData[i].YValues.Add(channel);
                    }
                    // Until SetSampleRate has been called the period is zero, so all samples of a
                    // packet share one timestamp.
                    timeOffset += samplePeriodInMicroSeconds;
                }
            }
        }

        public void ClearDigitalData()
        {
            for (var i = 0; i < numDigitalBits; ++i)
                BitData[i].Clear(false);
        }

        public void SetSampleRate(decimal rate)
        {
            // Truncated to whole microseconds; a rate of 3000 Hz gives 333 µs. A rate of zero
            // throws on the division.
            samplePeriodInMicroSeconds = (int)(1000000M / rate);
            // Keeps just enough points for one visible window; 1000 Hz over 10 s gives 10000
            // points.
            fifoSize = (int)(rate * xAxisRange);
            SetFifoSizeIfAlreadyInitialized();
        }

        public void SetXAxisRangeInSeconds(decimal range)
        {
            xAxisRange = range;
            // Rate rebuilt from the integer period, so it can differ a little from the set rate; a
            // zero period, before any SetSampleRate, throws here.
            fifoSize = (int)((1000000M / samplePeriodInMicroSeconds) * xAxisRange);
            SetFifoSizeIfAlreadyInitialized();
        }

        public void SetDigitalInDisplaySettings(DigitalInDisplaySettings digitalInDisplaySettings)
        {
            digitalInDisplaySettings.SetDefaultValuesIfNull();
            timeResolutionInterval = digitalInDisplaySettings.TimeResolutionInterval;
            // Only the stored range changes here; the FIFO capacity stays as it was until the rate
            // or range is set again.
            xAxisRange = digitalInDisplaySettings.TimeResolutionInterval.ActualValueInSeconds;

        }

    }
}
