/*
 * Turns raw integer packets into two scrolling XY series: one packet channel goes to S1 and the
 * other to S2. Samples are scaled by the ADC step factor, and time stamps are converted into
 * seconds. Both series are FIFO buffers whose capacity is the selected time window multiplied by
 * the sample rate, so each one holds about one window of samples. When the parent acquisition view
 * model reports that acquisition has stopped, the view model enters offline mode: both series are
 * cleared and later packets are dropped. Each channel is visible only when the stimulator flag,
 * the availability flag and that channel's own selection are all true. The value-axis range starts
 * at zero, and its top follows a stepped resolution that can be moved up or down.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Branelor.DataStream;
using CaldaNor;
using AlvaLio.Common;
using AlvaLio.DaqDisplay;
using SciChart.Charting.HistoryManagers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio
{
    public class OptoStimCurrentChannelViewModel : ViewModelBase
    {
        private bool isW2100StimulatorAdded;
        private bool optoStimCurrentChannelsAvailable;

        private int fifoSize;
        private decimal adcStepFactor;
        private double adcStepFactorDbl;
        private Tuple<int, int> channelIDs;
        private decimal sampleRate;
        private double[] time;
        /// <summary>
        /// Divisor that turns packet times into seconds. For example, a packet starting at
        /// 2,000,000 is plotted at 2.0.
        /// </summary>
        public readonly long TimeBase = 1000000;
        private readonly TimeResolutionInterval timeResolutionInterval;
        /// <summary>
        /// Scratch buffers reused from one packet to the next; they are rebuilt only when a
        /// packet's length differs from the current buffer length.
        /// </summary>
        private double[] value_s1, value_s2;

        private IXyDataSeries<double, double> s1, s2;
        protected ResolutionIntervalBase inertialValueResolution;
        protected DoubleRange inertialValueRange;
        private bool offlineMode;
        private bool optoStimCurrentChannel1Selected;
        private bool optoStimCurrentChannel2Selected;

        public OptoStimCurrentChannelViewModel(Tuple<int, int> channelIDs, TimeResolutionInterval timeResolutionInterval, ResolutionIntervalBase valueResolution)
        {
            this.timeResolutionInterval = timeResolutionInterval;
            // Initial capacity before any sample rate is known.
            this.fifoSize = 10000;
            this.channelIDs = new Tuple<int, int>(channelIDs.Item1, channelIDs.Item2);
            S1 = new XyDataSeries<double, double>() { SeriesName = "s1", FifoCapacity = this.fifoSize };
            S2 = new XyDataSeries<double, double>() { SeriesName = "s2", FifoCapacity = this.fifoSize };
            ZoomHistoryManager = new ZoomHistoryManager();
            inertialValueResolution = valueResolution;
            // The range runs from 0 to the base-unit value of the current resolution step; with no
            // resolution it falls back to a default DoubleRange.
            inertialValueRange = valueResolution != null ? new DoubleRange(0, (double)inertialValueResolution.ActualValueBaseUnit) : new DoubleRange();
            // Both channels start selected, but they stay hidden until SetW2100StimulatorAdded and
            // SetOptoStimCurrentChannelsAvailable have both set their flags to true.
            OptoStimCurrentChannel1Selected = true;
            OptoStimCurrentChannel2Selected = true;
        }

        public bool OptoStimCurrentChannel1Selected
        {
            get => optoStimCurrentChannel1Selected;
            set
            {
                optoStimCurrentChannel1Selected = value;
                OnChanged(nameof(IsOptoStimCurrentChannel1Visible));
            }
        }

        public bool OptoStimCurrentChannel2Selected
        {
            get => optoStimCurrentChannel2Selected;
            set
            {
                optoStimCurrentChannel2Selected = value;
                OnChanged(nameof(IsOptoStimCurrentChannel2Visible));
            }
        }

        /// <summary>
        /// Both flags must be true. Each of the two setters therefore re-raises this property and
        /// both visibility properties, because all three are derived from the flags.
        /// </summary>
        public bool OptoStimCurrentChannelsAvailable => isW2100StimulatorAdded && optoStimCurrentChannelsAvailable;

        public bool IsOptoStimCurrentChannel1Visible => OptoStimCurrentChannelsAvailable && OptoStimCurrentChannel1Selected;

        public bool IsOptoStimCurrentChannel2Visible => OptoStimCurrentChannelsAvailable && OptoStimCurrentChannel2Selected;

        public decimal SampleRate
        {
            get => sampleRate;
            set
            {
                if (sampleRate != value)
                {
                    sampleRate = value;
                    OnChanged(nameof(SampleRate));
                    // Capacity is the window length in seconds times the rate, rounded up. For
                    // example, 0.5 s at 20000 gives 10000 points, and 0.3 s at 1001 gives 300.3,
                    // which rounds to 301.
                    FifoSize = (int)Math.Ceiling((decimal)timeResolutionInterval.ActualValueInSecondsD * SampleRate);
                }
            }
        }

        public virtual decimal AdcStepFactor
        {
            get => adcStepFactor;
            set
            {
                if (adcStepFactor != value)
                {
                    adcStepFactor = value;
                    // A double copy is cached so that AddData can scale every sample without
                    // converting from decimal each time.
                    adcStepFactorDbl = (double)adcStepFactor;
                    OnChanged(nameof(AdcStepFactor));
                }
            }
        }

        public int FifoSize
        {
            get => fifoSize;
            set
            {
                // Negative sizes are ignored.
                if (value != fifoSize && value >= 0)
                {
                    fifoSize = value;
                    s1.FifoCapacity = value;
                    s2.FifoCapacity = value;
                    OnChanged(nameof(FifoSize));
                }
            }
        }

        public IZoomHistoryManager ZoomHistoryManager { get; set; }

        /// <summary>
        /// Set a new Channel ID and clears the plot.
        /// No redraw ist triggered by invoking this function.
        /// </summary>
        /// <param name="newChannelIDs"></param>
        public void SetChannels(Tuple<int, int> newChannelIDs)
        {
            // Tuple.Equals compares the items, so passing the same pair again keeps the plotted
            // data.
            if (!channelIDs.Equals(newChannelIDs))
            {
                channelIDs = newChannelIDs;
                Clear();
            }
        }

        public virtual void Clear()
        {
            // Only the series contents are removed; the FIFO capacity and the scratch buffers stay
            // as they are.
            s1.Clear();
            s2.Clear();
        }

        protected virtual void InitBuffer(int length)
        {
            time = new double[length];
            value_s1 = new double[length];
            value_s2 = new double[length];
        }

        /// <summary>
        /// Add values to the x- and y-buffer
        /// </summary>
        /// <param name="dataPacket"></param>
        public void AddData(RawDataPacket<int> dataPacket)
        {
            var channelIDArray = new[] { channelIDs.Item1, channelIDs.Item2 };
            // The packet is dropped when it lacks either channel, or while acquisition is stopped.
            if (!channelIDArray.All(x => dataPacket.Data.ContainsKey(x)) ||
                (OfflineMode))
                return;

            // if time is null or the signal length is different than the time -> init buffer
            if (time == null || dataPacket.Data.First().Value.Data.Length != time.Length)
                InitBuffer(dataPacket.Data.First().Value.Data.Length);

            var samplingPeriod = CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(SampleRate);
            // Each sample's time is the packet start plus i sampling periods. For example, with
            // From 1,000,000, a period of 50 and i = 3, the time is 1,000,150 / 1,000,000 =
            // 1.00015 s.
            for (var i = 0; i < dataPacket.Data.First().Value.Data.Length; i++)
            {
                time[i] = (dataPacket.From + i * samplingPeriod) / TimeBase;
                // Raw counts are multiplied by the step factor. Until AdcStepFactor is set, the
                // factor is 0, so every plotted value is 0.
                value_s1[i] = dataPacket.Data[channelIDs.Item1].Data[i] * adcStepFactorDbl;
                value_s2[i] = dataPacket.Data[channelIDs.Item2].Data[i] * adcStepFactorDbl;
            }
            // Whole buffers are appended at once; after that, the FIFO capacity drops the oldest
            // points beyond the window.
            s1.Append(time, value_s1);
            s2.Append(time, value_s2);
        }


        /// <summary>
        /// Set Offline mode in case that the DaqDisplay was stopped.
        /// </summary>
        public void ParentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every other property change is ignored, as is any sender that is not a
            // DaqDisplayViewModel.
            if (!string.Equals(e.PropertyName, "IsDataAcquisitionRunning"))
                return;

            if (!(sender is DaqDisplayViewModel daqDisplayViewModel))
                return;
            OfflineMode = !daqDisplayViewModel.IsDataAcquisitionRunning;
        }

        public IXyDataSeries<double, double> S1
        {
            get => s1;
            set
            {
                s1 = value;
                OnChanged(nameof(S1));
            }
        }

        public IXyDataSeries<double, double> S2
        {
            get => s2;
            set
            {
                s2 = value;
                OnChanged(nameof(S2));
            }
        }

        public string InertialValueResolution => inertialValueResolution.ActualDescription;

        /// <summary>
        /// Increase resolution.
        /// </summary>
        public void IncreaseInertialValueResolution()
        {
            // The HasSuccessor check stops the step from moving past the last resolution; the ++
            // operator moves to the next step.
            if (inertialValueResolution.HasSuccessor)
            {
                inertialValueResolution++;
                OnChanged(nameof(InertialValueResolution));
                // The existing range object is changed in place, keeping its minimum at 0, so
                // listeners learn of the change only through the notice that InertialValueChanged
                // raises.
                inertialValueRange.SetMinMax(0, (double)inertialValueResolution.ActualValueBaseUnit);
                InertialValueChanged();
            }
        }

        /// <summary>
        /// Decrease resolution.
        /// </summary>
        public void DecreaseInertialValueResolution()
        {
            // This mirrors the increase: HasPredecessor stops the step at the first resolution.
            if (inertialValueResolution.HasPredecessor)
            {
                inertialValueResolution--;
                OnChanged(nameof(InertialValueResolution));
                inertialValueRange.SetMinMax(0, (double)inertialValueResolution.ActualValueBaseUnit);
                InertialValueChanged();
            }
        }

        public void InertialValueChanged()
        {
            OnChanged(nameof(InertialValueRange));
        }

        /// <summary>
        /// Assigning through this setter raises no change notice; call InertialValueChanged
        /// afterwards if the view must update.
        /// </summary>
        public DoubleRange InertialValueRange { get => inertialValueRange; set => inertialValueRange = value; }

        public string TimeResolution
        {
            get => timeResolutionInterval.ActualDescription;

            set
            {
                // A description that is not known is silently ignored, and the window and FIFO
                // size stay as they were.
                if (timeResolutionInterval.ContainsDescription(value))
                {
                    timeResolutionInterval.SelectTimeRange(value);
                    // This uses the same capacity formula as SampleRate, so changing either the
                    // window or the rate resizes both series.
                    FifoSize = (int)Math.Ceiling((decimal)timeResolutionInterval.ActualValueInSecondsD * SampleRate);

                    OnChanged(nameof(TimeResolution));
                    OnChanged("TimeRangeInterval");
                    OnChanged("TimeInterval");
                }
            }
        }
        public bool OfflineMode
        {
            get => offlineMode; set
            {
                // Only entering offline mode clears the plot and resets the range to the full
                // current step. Leaving offline mode keeps the series empty until new packets
                // arrive.
                if (value)
                {
                    Clear();

                    if (inertialValueResolution != null)
                        inertialValueRange.SetMinMax(0, (double)inertialValueResolution.ActualValueBaseUnit);
                    OnChanged(nameof(InertialValueRange));
                }

                // The flag is stored after clearing; from then on, AddData returns early while it
                // is true.
                offlineMode = value;
                OnChanged(nameof(OfflineMode));
            }
        }

        public void SetW2100StimulatorAdded(bool isW2100StimulatorAdded)
        {
            // Visibility needs this flag and the availability flag together, so the same three
            // notices are raised as in SetOptoStimCurrentChannelsAvailable.
            this.isW2100StimulatorAdded = isW2100StimulatorAdded;
            OnChanged(nameof(OptoStimCurrentChannelsAvailable));
            OnChanged(nameof(IsOptoStimCurrentChannel1Visible));
            OnChanged(nameof(IsOptoStimCurrentChannel2Visible));
        }

        public void SetOptoStimCurrentChannelsAvailable(bool isOptoStimCurrentChannelAvailable)
        {
            this.optoStimCurrentChannelsAvailable = isOptoStimCurrentChannelAvailable;
            OnChanged(nameof(OptoStimCurrentChannelsAvailable));
            OnChanged(nameof(IsOptoStimCurrentChannel1Visible));
            OnChanged(nameof(IsOptoStimCurrentChannel2Visible));
        }
    }
}
