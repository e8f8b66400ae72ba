/*
 * Drives two line series, one per channel of a channel pair, in a chart series collection shared
 * with other view models. The constructor appends both series, hidden, to the end of that
 * collection and records their starting index as offset, so every later access goes through offset
 * and offset + 1. AddData turns each integer packet into times in seconds and scaled values and
 * appends them to both series, except while offline. SampleRate and TimeResolution together set
 * the FIFO capacity of the series. The resolution step methods reset the y range, and the parent's
 * PropertyChanged handler switches offline mode from the acquisition state.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;

using Branelor.DataStream;
using WpfTools.MVVM;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using SciChart.Data.Numerics;
using CaldaNor;

namespace AlvaLio.DaqDisplay
{
    public class OptoStimCurrentChannelViewModel : ViewModelBase
    {
        public OptoStimCurrentChannelViewModel(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, Tuple<int, int> channelIDs, TimeResolutionInterval timeResolutionInterval, Common.ResolutionIntervalBase valueResolution)
        {
            this.renderableSeriesViewModels = renderableSeriesViewModels;
            // The count is read before the two series are added, so it is the index of the first
            // new series.
            offset = renderableSeriesViewModels.Count;

            this.timeResolutionInterval = timeResolutionInterval;
            this.channelIDs = new Tuple<int, int>(channelIDs.Item1, channelIDs.Item2);

            optoStimCurrentResolution = valueResolution;
            // The y range spans 0 to the base value of the current resolution, or is a default
            // range when no resolution is given.
            OptoStimCurrentRange = valueResolution != null ? new DoubleRange(0.0, (double)optoStimCurrentResolution.ActualValueBaseUnit) : new DoubleRange();

            // This capacity applies only until SampleRate or TimeResolution sets a different one.
            fifoSize = 10000;

            // The red series at offset plots channelIDs.Item1, and the blue one at offset + 1
            // plots Item2. Both stay hidden until selected.
            renderableSeriesViewModels.Add(new LineRenderableSeriesViewModel() { DataSeries = new XyDataSeries<double, double>() { FifoCapacity = fifoSize }, ResamplingMode = ResamplingMode.MinMax, Stroke = System.Windows.Media.Colors.Red, StrokeThickness = 1, YAxisId = "OptoStimCurrentChannelAxis", XAxisId = "XAxis1", IsVisible = false });
            renderableSeriesViewModels.Add(new LineRenderableSeriesViewModel() { DataSeries = new XyDataSeries<double, double>() { FifoCapacity = fifoSize }, ResamplingMode = ResamplingMode.MinMax, Stroke = System.Windows.Media.Colors.Blue, StrokeThickness = 1, YAxisId = "OptoStimCurrentChannelAxis", XAxisId = "XAxis1", IsVisible = false });
        }

        public bool OptoStimCurrentChannel1Selected
        {
            // Selection and visibility are set together, so a series is drawn only while selected.
            get { return renderableSeriesViewModels[offset].IsSelected; }
            set
            {
                renderableSeriesViewModels[offset].IsSelected = value;
                renderableSeriesViewModels[offset].IsVisible = value;
            }
        }

        public bool OptoStimCurrentChannel2Selected
        {
            get { return renderableSeriesViewModels[offset + 1].IsSelected; }
            set
            {
                renderableSeriesViewModels[offset + 1].IsSelected = value;
                renderableSeriesViewModels[offset + 1].IsVisible = value;
            }
        }

        /// <summary>
        /// Both the stimulator flag and the channel flag must be true.
        /// </summary>
        public bool OptoStimCurrentChannelsAvailable { get { return isW2100StimulatorAdded && optoStimCurrentChannelsAvailable; } }

        public decimal SampleRate
        {
            get { return sampleRate; }
            set
            {
                if (sampleRate != value)
                {
                    sampleRate = value;
                    OnChanged(nameof(SampleRate));

                    // The FIFO holds one visible time window of samples. For example, a 0.5 s
                    // window at 20000 Hz gives 10000 points, and Ceiling rounds a fractional count
                    // up.
                    FifoSize = (int)Math.Ceiling((decimal)timeResolutionInterval.ActualValueInSecondsD * SampleRate);
                }
            }
        }

        /// <summary>
        /// This property is write-only. A double copy is cached so the per-sample multiplication in
        /// AddData avoids decimal arithmetic.
        /// </summary>
        public decimal AdcStepFactor
        {
            set
            {
                if (adcStepFactor != value)
                {
                    adcStepFactor = value;
                    adcStepFactorDbl = (double)adcStepFactor;
                    OnChanged(nameof(AdcStepFactor));
                }
            }
        }

        private int FifoSize
        {
            set
            {
                // Negative sizes are ignored, and both series always get the same capacity.
                if (value >= 0 && fifoSize != value)
                {
                    fifoSize = value;
                    renderableSeriesViewModels[offset].DataSeries.FifoCapacity = value;
                    renderableSeriesViewModels[offset + 1].DataSeries.FifoCapacity = value;
                    OnChanged(nameof(FifoSize));
                }
            }
        }

        public void SetChannels(Tuple<int, int> newChannelIDs)
        {
            // Tuple.Equals compares the two items. A real change clears both series so data from
            // the old channels is not mixed with the new.
            if (!channelIDs.Equals(newChannelIDs))
            {
                channelIDs = newChannelIDs;
                Clear();
            }
        }

        public void Clear()
        {
            renderableSeriesViewModels[offset].DataSeries.Clear(false);
            renderableSeriesViewModels[offset + 1].DataSeries.Clear(false);
        }

        /// <summary>
        /// The three buffers are reused across packets and are reallocated only when the packet
        /// length changes.
        /// </summary>
        private void AllocateBuffers(int arrayLength)
        {
            time = new double[arrayLength];
            value_s1 = new double[arrayLength];
            value_s2 = new double[arrayLength];
        }

        public void AddData(RawDataPacket<int> dataPacket)
        {
            // Packets are skipped when offline or when they lack either channel.
            if (OfflineMode || !new[] { channelIDs.Item1, channelIDs.Item2 }.All(ch => dataPacket.Data.ContainsKey(ch)))
            {
                return;
            }

            // The buffer length follows the first channel entry in the packet's data.
            if (time == null || dataPacket.Data.First().Value.Data.Length != time.Length)
            {
                AllocateBuffers(dataPacket.Data.First().Value.Data.Length);
            }

            // The period is in microseconds, so From is treated as microseconds and the sum is
            // divided by 1e6 to give seconds. For example, with From = 1000000, a 50 µs period (20
            // kHz) and i = 2, the time is 1000100 / 1e6 = 1.0001 s.
            double samplingPeriod = CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(SampleRate);

            // Each whole packet is appended at once after the loop. A full FIFO then discards its
            // oldest points.
            for (int i = 0; i < dataPacket.Data.First().Value.Data.Length; i++)
            {
                time[i] = (dataPacket.From + i * samplingPeriod) / 1e6;
                // Raw counts are scaled by the ADC step factor. While AdcStepFactor has not been
                // set, the factor is 0 and every value is 0.
                value_s1[i] = dataPacket.Data[channelIDs.Item1].Data[i] * adcStepFactorDbl;
                value_s2[i] = dataPacket.Data[channelIDs.Item2].Data[i] * adcStepFactorDbl;
            }
            (renderableSeriesViewModels[offset].DataSeries as XyDataSeries<double, double>).Append(time, value_s1);
            (renderableSeriesViewModels[offset + 1].DataSeries as XyDataSeries<double, double>).Append(time, value_s2);
        }

        /// <summary>
        /// This handler is meant to be attached to the parent's PropertyChanged event. It reacts
        /// only to IsDataAcquisitionRunning raised by a DaqDisplayViewModel, and it goes offline
        /// when acquisition stops.
        /// </summary>
        public void ParentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, nameof(DaqDisplayViewModel.IsDataAcquisitionRunning)))
            {
                if (sender is DaqDisplayViewModel daqDisplay)
                {
                    OfflineMode = !daqDisplay.IsDataAcquisitionRunning;
                }
            }
        }

        public string OptoStimCurrentResolution
        {
            get { return optoStimCurrentResolution.ActualDescription; }
        }

        public void IncreaseOptoStimCurrentResolution()
        {
            if (optoStimCurrentResolution.HasSuccessor)
            {
                // The resolution type supplies the ++ step. The range object is changed in place,
                // so OnChanged is raised explicitly to make bindings refresh.
                optoStimCurrentResolution = ++optoStimCurrentResolution;
                OnChanged(nameof(OptoStimCurrentResolution));

                OptoStimCurrentRange.SetMinMax(0.0, (double)optoStimCurrentResolution.ActualValueBaseUnit);
                OnChanged(nameof(OptoStimCurrentRange));
            }
        }

        public void DecreaseOptoStimCurrentResolution()
        {
            if (optoStimCurrentResolution.HasPredecessor)
            {
                // This mirrors the increase method, stepping to the predecessor and resetting the
                // range to 0 up to its base value.
                optoStimCurrentResolution = --optoStimCurrentResolution;
                OnChanged(nameof(OptoStimCurrentResolution));

                OptoStimCurrentRange.SetMinMax(0.0, (double)optoStimCurrentResolution.ActualValueBaseUnit);
                OnChanged(nameof(OptoStimCurrentRange));
            }
        }

        public DoubleRange OptoStimCurrentRange { get; set; }

        public string TimeResolution
        {
            get { return timeResolutionInterval.ActualDescription; }
            set
            {
                // Unknown descriptions are ignored. A valid one also resizes the FIFO using the
                // current sample rate.
                if (timeResolutionInterval.ContainsDescription(value))
                {
                    timeResolutionInterval.SelectTimeRange(value);
                    FifoSize = (int)Math.Ceiling((decimal)timeResolutionInterval.ActualValueInSecondsD * SampleRate);

                    OnChanged(nameof(TimeResolution));
                }
            }
        }

        public bool OfflineMode
        {
            get { return offlineMode; }
            set
            {
                // Going live clears both series and resets the y range, and it does this on every
                // assignment of false. Going offline keeps the plotted data.
                if (!value)
                {
                    // going live
                    Clear();

                    // The null check covers construction without a resolution, where the range
                    // stays at its default.
                    if (optoStimCurrentResolution != null)
                        OptoStimCurrentRange.SetMinMax(0.0, (double)optoStimCurrentResolution.ActualValueBaseUnit);
                    OnChanged(nameof(OptoStimCurrentRange));
                }

                offlineMode = value;
                OnChanged(nameof(OfflineMode));
            }
        }

        public void SetW2100StimulatorAdded(bool isW2100StimulatorAdded)
        {
            this.isW2100StimulatorAdded = isW2100StimulatorAdded;
            OnChanged(nameof(OptoStimCurrentChannelsAvailable));
        }

        public void SetOptoStimCurrentChannelsAvailable(bool isOptoStimCurrentChannelAvailable)
        {
            optoStimCurrentChannelsAvailable = isOptoStimCurrentChannelAvailable;
            OnChanged(nameof(OptoStimCurrentChannelsAvailable));
        }

        public void SetMinMax()
        {
            // The y range is reset to 0 up to the current resolution's base value without raising
            // a change notification.
            OptoStimCurrentRange.SetMinMax(0.0, (double)optoStimCurrentResolution.ActualValueBaseUnit);
        }

        private bool isW2100StimulatorAdded = false;
        private bool optoStimCurrentChannelsAvailable = false;

        private int fifoSize;
        private decimal adcStepFactor;
        private double adcStepFactorDbl;

        private Tuple<int, int> channelIDs;

        private decimal sampleRate;
        private double[] time;
        private readonly TimeResolutionInterval timeResolutionInterval;

        private double[] value_s1;
        private double[] value_s2;

        private Common.ResolutionIntervalBase optoStimCurrentResolution;
        private bool offlineMode;

        /// <summary>
        /// This is the index of the first of this view model's two series in the shared collection.
        /// </summary>
        private readonly int offset;

        private readonly ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels;
    }
}
