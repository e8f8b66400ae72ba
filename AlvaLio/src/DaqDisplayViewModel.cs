/*
 * Backs a data-acquisition display: it streams electrode samples, spike events and feedback bits
 * into an overview and zoom chart, and auxiliary analog samples into a separate plot. It forwards
 * sample rate and time resolution to the child view models for gyroscope, accelerometer and
 * opto-stimulation current, which are subscribed to this object's PropertyChanged in the
 * constructor. Spike thresholds live in the shared IArraySpikeThresholds object; this class reads
 * and writes them for the focused channel and keeps double-valued copies for binding. Zoom-view
 * updates happen under SyncRootZoom and are skipped while ZoomOffline is set.
 */
using AlvaLio.SpikeDetectorOnlineDisplay;
using Branelor.DataStream;
using WelraTra.Plots.CommonControls;
using System.Collections.Generic;
using AlvaLio.Infrastructure;
using WelraTra.Plots;
using WelraTra.Plots.Target;
using WelraTra.Plots.Zoom;
using System;
using System.Linq;
using CaldaNor;
using WelraTra.Plots.Numerics;
using WelraTra.Plots.Series;
using WelraTra.Plots.Utilities;
using SciChart.Charting;
using SciChart.Charting.HistoryManagers;
using SciChart.Charting.Visuals.PointMarkers;
using Convert = CaldaNor.Convert;
using CaldaNor = CaldaNor;
using BranelorShared.Wpf.Extensions;
using System.Windows.Input;
using SciChart.Charting.Common.Helpers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using WelraTra.Plots.Series.Model;
using SciChart.Charting.ViewportManagers;
using WelraTra.WpfHelper.Types;
using WpfTools.ViewModel;
using AlvaLio.Tools;
using FrameworkCore.Wpf.ViewModel;

namespace AlvaLio
{
    public class DaqDisplayViewModel : OverviewZoomDisplayViewModel, ISpikeDetectorDisplayViewModel
    {
        #region Private Fields

        /// <summary>
        /// Shared threshold store; the threshold getters, setters and Hide flags read it for the
        /// focused channel.
        /// </summary>
        private readonly IArraySpikeThresholds arraySpikeThresholds;
        private bool realtimeFeedbackOn;
        private DaqDisplay daqDisplayView;
        private bool isImuAvailable;
        private readonly InertialDataViewModel accelerometerViewModel;
        private readonly InertialDataViewModel gyroscopeViewModel;
        private readonly OptoStimCurrentChannelViewModel optoStimCurrentChannelViewModel;
        /// <summary>
        /// Double-valued copies of the store's per-channel thresholds, rebuilt by
        /// NewEstimationOfSpikeThresholds; the Hide...ForChannels flags test whether they are
        /// empty.
        /// </summary>
        private readonly ObservableDictionary<int, double> fallingSpikeThresholdsForChannels;
        private readonly ObservableDictionary<int, double> risingSpikeThresholdsForChannels;
        /// <summary>
        /// Reused buffers for one Append to ZoomSpikeEventData; they are reallocated only when the
        /// event count changes.
        /// </summary>
        private double[] spikeTime;
        private double[] spikeValue;
        /// <summary>
        /// Reused buffers for one Append to ZoomFeedbackData; they are reallocated only when
        /// dataLength changes.
        /// </summary>
        private double[] feedbackTime;
        private double[] feedbackValue;
        private IDataSeries<double, double> zoomSpikeEventData;
        private IDataSeries<double, double> zoomFeedbackData;
        private decimal auxSampleRate;
        private decimal auxAdcStepFactor;
        private BufferedChannelSeriesSet<long, int> auxChannelSeriesSet;
        private string auxChannelPlotTitle;
        private TimeResolutionInterval auxTimeResolutionInterval;
        private VoltageResolutionInterval auxVoltageResolution;
        /// <summary>
        /// Symmetric ±resolution range that is changed in place; callers get a clone through
        /// AuxVoltageRange.
        /// </summary>
        private DoubleRange auxVoltageRange;
        private ViewportManager viewportManager = new ViewportManager();

        #endregion Private Fields

        /// <summary>
        /// Leaves every field at its default, so members that dereference the child view models,
        /// the threshold store or the data series need the other constructor.
        /// </summary>
        public DaqDisplayViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DaqDisplayViewModel"/> class.
        /// </summary>
        public DaqDisplayViewModel(DaqDisplaySettings displaySettings, int maxSecondsLimit, bool testMode, IArraySpikeThresholds arraySpikeThresholds, bool realtimeFeedbackOn,
            Tuple<int, int, int> accelerometerChannelIDsForTimeSlot, Tuple<int, int, int> gyroscopeChannelIDsForTimeSlot, Tuple<int, int> optoStimChannelIDsForTimeSlot) : base(displaySettings, maxSecondsLimit, testMode)
        {
            this.arraySpikeThresholds = arraySpikeThresholds;
            this.realtimeFeedbackOn = realtimeFeedbackOn;
            // FifoCapacity null leaves the spike series unbounded; old events are removed by
            // RemoveOldSpikeEventDataFromZoomView instead.
            ZoomSpikeEventData = new XyDataSeries<double, double> { FifoCapacity = null };
            // The feedback series is a FIFO the size of the zoom window in samples;
            // ZoomTimeResolution and ElectrodeSampleRate resize it when they change.
            ZoomFeedbackData = new XyDataSeries<double, double> { FifoCapacity = ZoomTimeSamplePoints };
            fallingSpikeThresholdsForChannels = new ObservableDictionary<int, double>();
            risingSpikeThresholdsForChannels = new ObservableDictionary<int, double>();
            auxChannelPlotTitle = "Analog Channels";
            auxTimeResolutionInterval = displaySettings.AuxDisplayTimeResolutionInterval;
            auxVoltageResolution = displaySettings.AuxDisplayVoltageResolutionInterval;
            // The auxiliary y-range starts as ±the selected resolution; for a resolution of 500 µV
            // it would be -500..500.
            auxVoltageRange = new DoubleRange((double)-auxVoltageResolution.ActualValueInMicroVolt, (double)auxVoltageResolution.ActualValueInMicroVolt);

            CmdDefineDisplayLayout = new ActionCommand(OnCmdSetupCommand, OnCmdDefineDisplayLayoutCanExecutete);
            CmdResetZoom = new ActionCommand(OnCmdZoomReset, OnCmdResetZoomCanExecute);
            ZoomHistoryManager = new ZoomHistoryManager();

            // Each inertial child gets a fixed ADC step factor, which scales raw ADC counts for
            // its own plot.
            gyroscopeViewModel = new InertialDataViewModel(gyroscopeChannelIDsForTimeSlot, Tuple.Create("Ωx", "Ωy", "Ωz"), displaySettings.GyroDisplayInertialTimeResolutionInterval, displaySettings.GyroDisplayAngularVelocityResolutionInterval)
            {
                AdcStepFactor = 0.06097561m
            };
            // Subscribing the children to this object's PropertyChanged lets them react to parent
            // property changes without further calls from this class.
            PropertyChanged += gyroscopeViewModel.ParentViewModel_PropertyChanged;

            accelerometerViewModel = new InertialDataViewModel(accelerometerChannelIDsForTimeSlot, Tuple.Create("x", "y", "z"), displaySettings.AccDisplayInertialTimeResolutionInterval, displaySettings.AccDisplayAccelerationResolutionInterval)
            {
                AdcStepFactor = 0.0002441406m
            };
            PropertyChanged += accelerometerViewModel.ParentViewModel_PropertyChanged;

            // The opto-stim child shares the zoom time resolution, and later changes to
            // ZoomTimeResolution are copied to it.
            optoStimCurrentChannelViewModel = new OptoStimCurrentChannelViewModel(optoStimChannelIDsForTimeSlot, zoomTimeResolutionInterval, displaySettings.OptoStimCurrentChannelResolutionInterval)
            {
                AdcStepFactor = 1
            };

            PropertyChanged += optoStimCurrentChannelViewModel.ParentViewModel_PropertyChanged;

            // Set after the children exist; DaqDisplayView is still null here, so the setter does
            // not touch the view.
            IsImuAvailable = false;
        }

        #region Public Events

        public event Action<EventArgs> EvtDefineDisplayLayoutClicked;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Gets or sets the command to define the display layout
        /// </summary>
        public ICommand CmdDefineDisplayLayout { get; set; }

        /// <summary>
        /// Gets or sets the reset zoom command
        /// </summary>
        public ICommand CmdResetZoom { get; set; }

        /// <summary>
        /// Must be assigned before ChannelPlot, ResetAuxiliaryChannelView, AddAuxilaryData or
        /// AddSpikeEventData are used, because they read it without a null check.
        /// </summary>
        public DaqDisplay DaqDisplayView
        {
            get => daqDisplayView;
            set => daqDisplayView = value;
        }

        /// <summary>
        /// Gets or set the zoom history manager
        /// </summary>
        public IZoomHistoryManager ZoomHistoryManager { get; set; }

        /// <summary>
        ///     Gets or sets the default viewport manager for the chart.
        /// </summary>
        public IViewportManager ViewportManager
        {
            get => viewportManager;
            set
            {
                // The setter casts to the concrete ViewportManager, so any other IViewportManager
                // implementation throws InvalidCastException.
                viewportManager = (ViewportManager)value;
                OnChanged(nameof(ViewportManager));
            }
        }

        #endregion Public Properties

        public override string ZoomTimeResolution
        {
            get => base.ZoomTimeResolution;
            set
            {
                base.ZoomTimeResolution = value;
                OptoStimCurrentChannelViewModel.TimeResolution = value;
                // Runs after the base setter so the new ZoomTimeSamplePoints value sizes the
                // feedback FIFO.
                ZoomFeedbackData.FifoCapacity = ZoomTimeSamplePoints;
            }
        }

        public bool IsImuAvailable
        {
            get => isImuAvailable;
            set
            {
                // Notifies only on a real change; switching to true with a view attached also
                // selects the analog channels tab.
                if (isImuAvailable != value)
                {
                    if (value && DaqDisplayView != null)
                    {
                        DaqDisplayView.AnalogChannels.IsSelected = true;
                    }

                    isImuAvailable = value;

                    OnChanged(nameof(IsImuAvailable));
                }
            }
        }

        protected override ChannelPlot ChannelPlot => daqDisplayView.ChannelPlot;

        public InertialDataViewModel AccelerometerViewModel => accelerometerViewModel;

        public InertialDataViewModel GyroscopeViewModel => gyroscopeViewModel;

        public OptoStimCurrentChannelViewModel OptoStimCurrentChannelViewModel => optoStimCurrentChannelViewModel;

        public override decimal ElectrodeSampleRate
        {
            get => base.ElectrodeSampleRate;
            set
            {
                // The base value is set first so the ZoomTimeSamplePoints read for the FIFO
                // capacity reflects the new rate.
                base.ElectrodeSampleRate = value;
                GyroscopeViewModel.SampleRate = value;
                AccelerometerViewModel.SampleRate = value;
                OptoStimCurrentChannelViewModel.SampleRate = value;
                ZoomFeedbackData.FifoCapacity = ZoomTimeSamplePoints;
            }
        }

        public ObservableDictionary<int, double> FallingSpikeThresholdsForChannels => fallingSpikeThresholdsForChannels;

        /// <summary>
        /// Hidden unless realtime feedback and threshold detection are both on; even then it stays
        /// hidden while no per-channel thresholds are stored.
        /// </summary>
        public bool HideFallingSpikeThresholdsForChannels
        {
            get
            {
                if (realtimeFeedbackOn && ThresholdDetection)
                    return fallingSpikeThresholdsForChannels.Count == 0;
                else
                    return true;
            }
        }

        public ObservableDictionary<int, double> RisingSpikeThresholdsForChannels => risingSpikeThresholdsForChannels;

        public bool HideRisingSpikeThresholdsForChannels
        {
            get
            {
                if (realtimeFeedbackOn && ThresholdDetection)
                    return risingSpikeThresholdsForChannels.Count == 0;
                else
                    return true;
            }
        }

        public IDataSeries<double, double> ZoomSpikeEventData
        {
            get => zoomSpikeEventData;
            set
            {
                zoomSpikeEventData = value;
                OnChanged(nameof(ZoomSpikeEventData));
            }
        }

        public IDataSeries<double, double> ZoomFeedbackData
        {
            get => zoomFeedbackData;
            set
            {
                zoomFeedbackData = value;
                OnChanged(nameof(ZoomFeedbackData));
            }
        }

        /// <summary>
        /// Re-notifies both threshold properties so bound threshold lines are read again after the
        /// zoom voltage scale changes.
        /// </summary>
        protected override void ZoomVoltageChanged()
        {
            base.ZoomVoltageChanged();
            OnChanged(nameof(RisingSpikeThreshold));
            OnChanged(nameof(FallingSpikeThreshold));
        }

        /// <summary>
        /// Thresholds and their visibility depend on the focused channel, so all four are
        /// re-notified before listeners get the new channel number.
        /// </summary>
        protected override void FocusedChannelChanged()
        {
            base.FocusedChannelChanged();

            OnChanged(nameof(HideRisingThreshold));
            OnChanged(nameof(RisingSpikeThreshold));
            OnChanged(nameof(HideFallingThreshold));
            OnChanged(nameof(FallingSpikeThreshold));
            OnEvtFocusedChannelChanged(FocusedChannel);
        }

        protected override void CopyChannelBufferToZoomView()
        {
            base.CopyChannelBufferToZoomView();
            // Series 1 of ChannelSeriesSet holds buffered spike events keyed by channel; the base
            // call has already copied the samples.
            var allBufferedSpikeEventTimeStamps = ((IBufferedEventSeries)ChannelSeriesSet.Get(1)).GetAllBufferedEventTimeStamps();

            lock (SyncRootZoom)
            {
                // Only the focused channel's events are copied, and nothing is copied if that
                // channel has no entry.
                if (allBufferedSpikeEventTimeStamps.ContainsKey(FocusedChannel.Value))
                {
                    CopySpikeEventsToZoomView(allBufferedSpikeEventTimeStamps);
                }
            }
        }

        /// <summary>
        /// Converts each timestamp of the focused channel to chart time by dividing by timeBase and
        /// gives every marker the same y value of 0.1. All events in the given dictionary are
        /// appended, so callers remove events that have scrolled out of the zoom window first.
        /// </summary>
        private void CopySpikeEventsToZoomView(Dictionary<int, List<long>> spikeEventTimeStamps)
        {
            // Buffers are reused while the count stays the same and are replaced otherwise, so a
            // change from 5 to 7 events allocates two new arrays of length 7.
            if (spikeTime == null || spikeEventTimeStamps[FocusedChannel.Value].Count != spikeTime.Length)
            {
                var numberOfSpikes = spikeEventTimeStamps[FocusedChannel.Value].Count;
                SetSpikeDataSize(numberOfSpikes);
            }

            int numberOfActuallyBufferedEvents;
            for (numberOfActuallyBufferedEvents = 0; numberOfActuallyBufferedEvents < spikeEventTimeStamps[FocusedChannel.Value].Count; numberOfActuallyBufferedEvents++)
            {
                spikeTime[numberOfActuallyBufferedEvents] = (double)spikeEventTimeStamps[FocusedChannel.Value][numberOfActuallyBufferedEvents] / timeBase;
                spikeValue[numberOfActuallyBufferedEvents] = 0.1;
            }

            ZoomSpikeEventData.Append(spikeTime, new double[][] { spikeValue });
        }

        /// <summary>
        /// Builds dataLength points starting at timestamp from, spaced by one sampling period in
        /// microseconds and divided by timeBase. With from = 1000 and a 50 µs period, index 3 gets
        /// time 1150 / timeBase. When isRtFeedbackOn is false, every value is NaN, which keeps the
        /// timeline advancing without drawing points.
        /// </summary>
        private void CopyChannelFeedbackBufferToZoomView(bool isRtFeedbackOn, int bit, long from, Dictionary<int, int[]> feedbackData, int dataLength)
        {
            if (feedbackTime == null || dataLength != feedbackTime.Length)
            {
                var numberOfActuallyBufferedFeedbacks = dataLength;
                SetFeedbackDataSize(numberOfActuallyBufferedFeedbacks);
            }

            if (isRtFeedbackOn)
            {
                // Computed once outside the loop, since ElectrodeSampleRate does not change inside
                // it.
                var samplingPeriodInMicroSeconds = Convert.GetSamplingPeriodInMicroSeconds(ElectrodeSampleRate);
                int numberOfActuallyBufferedFeedbacks;
                for (numberOfActuallyBufferedFeedbacks = 0; numberOfActuallyBufferedFeedbacks < dataLength; numberOfActuallyBufferedFeedbacks++)
                {
                    feedbackTime[numberOfActuallyBufferedFeedbacks] = (double)(from + numberOfActuallyBufferedFeedbacks * samplingPeriodInMicroSeconds) / timeBase;
                    // Extracts bit number bit of each sample, giving 0 or 1. Example: sample 10
                    // (binary 1010) with bit 3 gives (10 & 8) >> 3 = 1. Samples come from the
                    // focused channel's entry of feedbackData.
                    feedbackValue[numberOfActuallyBufferedFeedbacks] = (double)((feedbackData[FocusedChannel.Value][numberOfActuallyBufferedFeedbacks] & (1 << bit)) >> bit);
                }
            }
            else
            {
                for (int numberOfActuallyBufferedFeedbacks = 0; numberOfActuallyBufferedFeedbacks < dataLength; numberOfActuallyBufferedFeedbacks++)
                {
                    feedbackTime[numberOfActuallyBufferedFeedbacks] = (double)(from + numberOfActuallyBufferedFeedbacks * CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(ElectrodeSampleRate)) / timeBase;
                    feedbackValue[numberOfActuallyBufferedFeedbacks] = double.NaN;
                }
            }

            // The FIFO capacity of ZoomFeedbackData drops the oldest points once the zoom window
            // is full.
            ZoomFeedbackData.Append(feedbackTime, new double[][] { feedbackValue });
        }

        protected override void ResetZoomedView()
        {
            base.ResetZoomedView();
            // Spike, feedback and opto-stim data are cleared together with the base zoom data so
            // the zoomed traces stay aligned in time.
            ZoomSpikeEventData.Clear();
            ZoomFeedbackData.Clear();
            OptoStimCurrentChannelViewModel.Clear();
        }

        private void SetSpikeDataSize(int numberOfSpikeValues)
        {
            spikeTime = new double[numberOfSpikeValues];
            spikeValue = new double[numberOfSpikeValues];
        }

        private void SetFeedbackDataSize(int numberOfFeedbackValues)
        {
            feedbackTime = new double[numberOfFeedbackValues];
            feedbackValue = new double[numberOfFeedbackValues];
        }

        #region ISpikeDetectorDisplayViewModel

        public bool ThresholdDetection => arraySpikeThresholds.ThresholdDetectionActive;

        public double RisingSpikeThreshold
        {
            // Returns NaN when no channel is focused, the store has no rising dictionary, or the
            // focused channel has no entry.
            get => FocusedChannel != null && (arraySpikeThresholds.RisingThresholdValue != null && arraySpikeThresholds.RisingThresholdValue.ContainsKey(FocusedChannel.Value)) ? (double)arraySpikeThresholds.RisingThresholdValue[FocusedChannel.Value] : double.NaN;
            set
            {
                // Only updates channels that already have a rising threshold; no new keys are ever
                // added.
                if (FocusedChannel != null)
                {
                    if (arraySpikeThresholds.RisingThresholdValue.ContainsKey(FocusedChannel.Value))
                    {
                        // Order matters: the store is updated first, then the double copy, then
                        // listeners are told through the event and RisingThresholdChanged, and
                        // bindings are notified last.
                        arraySpikeThresholds.RisingThresholdValue[FocusedChannel.Value] = (decimal)value;

                        if (risingSpikeThresholdsForChannels.ContainsKey(FocusedChannel.Value))
                        {
                            risingSpikeThresholdsForChannels[FocusedChannel.Value] = value;
                        }

                        EvtRisingSpikeThresholdChanged?.Invoke((decimal)value);
                        arraySpikeThresholds.RisingThresholdChanged();
                        OnChanged(nameof(RisingSpikeThresholdsForChannels));
                    }
                }
            }
        }

        /// <summary>
        /// Hidden when feedback is off, detection is off, no channel is focused, or the focused
        /// channel has no rising threshold.
        /// </summary>
        public bool HideRisingThreshold => !realtimeFeedbackOn || !ThresholdDetection || FocusedChannel == null || !arraySpikeThresholds.RisingThresholdValue.ContainsKey(FocusedChannel.Value);

        public double FallingSpikeThreshold
        {
            get => FocusedChannel != null && (arraySpikeThresholds.FallingThresholdValue != null && arraySpikeThresholds.FallingThresholdValue.ContainsKey(FocusedChannel.Value)) ? (double)arraySpikeThresholds.FallingThresholdValue[FocusedChannel.Value] : double.NaN;
            set
            {
                // Same rules as the rising setter: a focused channel with an existing falling
                // entry is required, and the store is updated before the copy, the events and the
                // notifications.
                if (FocusedChannel != null)
                {
                    if (arraySpikeThresholds.FallingThresholdValue.ContainsKey(FocusedChannel.Value))
                    {
                        arraySpikeThresholds.FallingThresholdValue[FocusedChannel.Value] = (decimal)value;

                        if (fallingSpikeThresholdsForChannels.ContainsKey(FocusedChannel.Value))
                        {
                            fallingSpikeThresholdsForChannels[FocusedChannel.Value] = value;
                        }

                        EvtFallingSpikeThresholdChanged?.Invoke((decimal)value);
                        arraySpikeThresholds.FallingThresholdChanged();
                        OnChanged(nameof(FallingSpikeThresholdsForChannels));
                    }
                }
            }
        }

        /// <summary>
        /// Hidden when feedback is off, detection is off, no channel is focused, or the focused
        /// channel has no falling threshold.
        /// </summary>
        public bool HideFallingThreshold => !realtimeFeedbackOn || !ThresholdDetection || FocusedChannel == null || !arraySpikeThresholds.FallingThresholdValue.ContainsKey(FocusedChannel.Value);

        /// <summary>
        /// Makes bindings read every threshold-derived property again from arraySpikeThresholds,
        /// which is the only place these values are read from.
        /// </summary>
        public void ThresholdDetectionStatusChanged(bool risingThreshold, bool fallingThreshold, Dictionary<int, decimal> risingThresholdValue, Dictionary<int, decimal> fallingThresholdValue)
        {
            OnChanged(nameof(ThresholdDetection));
            OnChanged(nameof(HideRisingThreshold));
            OnChanged(nameof(RisingSpikeThreshold));
            OnChanged(nameof(HideFallingThreshold));
            OnChanged(nameof(FallingSpikeThreshold));
            OnChanged(nameof(HideFallingSpikeThresholdsForChannels));
            OnChanged(nameof(HideRisingSpikeThresholdsForChannels));
        }

        /// <summary>
        /// Rebuilds both double-valued copies from the store's current decimal values.
        /// </summary>
        public void NewEstimationOfSpikeThresholds()
        {
            FillFallingThresholdsForChannels();
            FillRisingThresholdsForChannels();
        }

        private void FillFallingThresholdsForChannels()
        {
            // Cleared first, so a missing falling dictionary leaves the copy empty, and
            // HideFallingSpikeThresholdsForChannels then reports true.
            fallingSpikeThresholdsForChannels.Clear();
            if (arraySpikeThresholds.FallingThresholdValue != null)
            {
                fallingSpikeThresholdsForChannels.Add(arraySpikeThresholds.FallingThresholdValue.Select(b => new KeyValuePair<int, double>(b.Key, (double)b.Value)));
            }
        }

        private void FillRisingThresholdsForChannels()
        {
            risingSpikeThresholdsForChannels.Clear();
            if (arraySpikeThresholds.RisingThresholdValue != null)
            {
                risingSpikeThresholdsForChannels.Add(arraySpikeThresholds.RisingThresholdValue.Select(b => new KeyValuePair<int, double>(b.Key, (double)b.Value)));
            }
        }

        #endregion ISpikeDetectorDisplayViewModel

        #region Auxilary channel

        public decimal AuxSampleRate
        {
            get => auxSampleRate;
            // The change notification fires only on a real change, but the value is pushed to the
            // first inner series whenever that series differs. AuxChannelSeriesSet must already be
            // set because the setter reads it.
            set
            {
                if (auxSampleRate != value)
                {
                    auxSampleRate = value;
                    OnChanged(nameof(AuxSampleRate));
                }
                if (auxChannelSeriesSet.InnerSeries[0] is ISampledDataChannelSeries<long, int, int> sampledDataAuxChannelSeries && sampledDataAuxChannelSeries.SampleRate != auxSampleRate)
                    sampledDataAuxChannelSeries.SampleRate = auxSampleRate;
            }
        }

        public decimal AuxAdcStepFactor
        {
            get => auxAdcStepFactor;
            // Same pattern as AuxSampleRate: notification only on change, and the step factor is
            // written to the first inner series whenever that series differs.
            set
            {
                if (auxAdcStepFactor != value)
                {
                    auxAdcStepFactor = value;
                    OnChanged(nameof(AuxAdcStepFactor));
                }
                if (auxChannelSeriesSet.InnerSeries[0] is ISampledDataChannelSeries<long, int, int> sampledDataAuxChannelSeries && sampledDataAuxChannelSeries.ADCStepFactor != auxAdcStepFactor)
                    sampledDataAuxChannelSeries.ADCStepFactor = auxAdcStepFactor;
            }
        }

        public BufferedChannelSeriesSet<long, int> AuxChannelSeriesSet
        {
            get => auxChannelSeriesSet;
            set
            {
                auxChannelSeriesSet = value;
                // A new series set gets a buffer length equal to the current auxiliary time window
                // in seconds.
                if (auxChannelSeriesSet != null)
                    auxChannelSeriesSet.BufferLength = auxTimeResolutionInterval.ActualValueInSeconds;
                OnChanged(nameof(AuxChannelSeriesSet));
            }
        }

        public string AuxChannelPlotTitle
        {
            get => auxChannelPlotTitle;
            set
            {
                auxChannelPlotTitle = value;
                OnChanged(nameof(AuxChannelPlotTitle));
            }
        }

        public string AuxTimeResolution
        {
            get => auxTimeResolutionInterval.ActualDescription;
            set
            {
                // Descriptions not offered by the interval are ignored; a valid one selects that
                // range, resizes the buffer and notifies the three dependent properties.
                if (auxTimeResolutionInterval.ContainsDescription(value))
                {
                    auxTimeResolutionInterval.SelectTimeRange(value);
                    AuxChannelSeriesSet.BufferLength = (decimal)auxTimeResolutionInterval.ActualValueInSecondsD;
                    OnChanged(nameof(AuxTimeResolution));
                    OnChanged(nameof(AuxTimeRangeInterval));
                    OnChanged(nameof(AuxTimeInterval));
                }
            }
        }

        public double AuxTimeInterval => auxTimeResolutionInterval.ActualValueInSecondsD;

        /// <summary>
        /// The auxiliary x-axis always starts at zero and spans the selected time window.
        /// </summary>
        public IRange AuxTimeRangeInterval => new DoubleRange(0, auxTimeResolutionInterval.ActualValueInSecondsD);

        public List<string> AuxTimeResolutionList => auxTimeResolutionInterval.GetAllDescriptions();

        public string AuxVoltageResolution => auxVoltageResolution.ActualDescription;

        public void IncreaseAuxVoltageResolution()
        {
            if (auxVoltageResolution.HasSuccessor)
            {
                // Moves to the next step and then widens or narrows auxVoltageRange in place to
                // ±the new value; nothing changes at the last step.
                auxVoltageResolution = ++auxVoltageResolution;
                OnChanged(nameof(AuxVoltageResolution));
                auxVoltageRange.LowerBound = -(double)auxVoltageResolution.ActualValueInMicroVolt;
                auxVoltageRange.UpperBound = (double)auxVoltageResolution.ActualValueInMicroVolt;
                OnChanged(nameof(AuxVoltageRange));
            }
        }

        public void DecreaseAuxVoltageResolution()
        {
            if (auxVoltageResolution.HasPredecessor)
            {
                // Moves to the previous step, with the same in-place range update; nothing changes
                // at the first step.
                auxVoltageResolution = --auxVoltageResolution;
                OnChanged(nameof(AuxVoltageResolution));
                auxVoltageRange.LowerBound = -(double)auxVoltageResolution.ActualValueInMicroVolt;
                auxVoltageRange.UpperBound = (double)auxVoltageResolution.ActualValueInMicroVolt;
                OnChanged(nameof(AuxVoltageRange));
            }
        }

        /// <summary>
        /// Returns a copy so bindings cannot change the internal range, and the change
        /// notifications above make them fetch a fresh copy.
        /// </summary>
        public DoubleRange AuxVoltageRange => (DoubleRange)auxVoltageRange.Clone();

        public bool RealtimeFeedbackOn
        {
            set
            {
                // Write-only; the Hide flags depend on it, so all four are re-notified.
                realtimeFeedbackOn = value;
                OnChanged(nameof(HideRisingThreshold));
                OnChanged(nameof(HideFallingThreshold));
                OnChanged(nameof(HideRisingSpikeThresholdsForChannels));
                OnChanged(nameof(HideFallingSpikeThresholdsForChannels));
            }
        }

        public List<int> FeedbackAssociatedList { get; set; }

        /// <summary>
        /// Updates are suspended so the range change and the clearing of each series redraw once.
        /// </summary>
        public void ResetAuxiliaryChannelView()
        {
            using (daqDisplayView.AuxChannelPlot.SuspendUpdates())
            {
                daqDisplayView.AuxChannelPlot.XAxis.VisibleRange = AuxTimeRangeInterval;
                if (daqDisplayView.AuxChannelPlot.ChannelSeriesSet != null)
                    foreach (IChannelSeries channelSeries in daqDisplayView.AuxChannelPlot.ChannelSeriesSet)
                        channelSeries.Clear();
            }
        }

        #endregion Auxilary channel

        #region Private Methods

        private bool OnCmdResetZoomCanExecute()
        {
            // Zoom reset is offered only while the zoom view is offline.
            return ZoomOffline;
        }

        private void OnCmdZoomReset()
        {
            var xAxis = ZoomChannelData;
            // Fits the x-axis to the data, resets the voltage range to ±the current zoom
            // resolution, then runs ZoomVoltageChanged so threshold bindings refresh.
            xAxis.InvalidateParentSurface(RangeMode.ZoomToFit, true);
            zoomVoltageRange.SetMinMax((double)-zoomVoltageResolution.ActualValueInMicroVolt, (double)zoomVoltageResolution.ActualValueInMicroVolt);
            ZoomVoltageChanged();
        }

        private void OnCmdSetupCommand()
        {
            OnEvtDefineDisplayLayoutClicked();
        }

        private bool OnCmdDefineDisplayLayoutCanExecutete()
        {
            // The layout can be changed only while acquisition is stopped.
            return !IsDataAcquisitionRunning;
        }

        #endregion Private Methods

        /// <summary>
        /// Packets are dropped while the auxiliary plot is hidden or analog display is paused;
        /// nothing buffers them for later.
        /// </summary>
        public void AddAuxilaryData(RawDataPacket<int> rawDataPacket)
        {
            if (DaqDisplayView.AuxChannelPlot.IsVisible && !IsAnalogDataDisplayPaused)
            {
                using (daqDisplayView.AuxChannelPlot.SuspendUpdates())
                {
                    ((ISampledDataChannelSeries<long, int, int>)AuxChannelSeriesSet.Get(0)).AddData(rawDataPacket);
                }
            }
        }

        /// <summary>
        /// Clears the auxiliary view, both IMU children, the overview and the zoomed view;
        /// ResetZoomedView also clears the opto-stim child.
        /// </summary>
        public override void Reset()
        {
            ResetAuxiliaryChannelView();
            AccelerometerViewModel.Reset();
            GyroscopeViewModel.Reset();
            ResetChannelOverview();
            ResetZoomedView();
        }

        /// <summary>
        /// Zoom work happens under SyncRootZoom: expired events are removed before the new packet
        /// is appended, so the zoom series holds only events inside the visible window. The nested
        /// lock in RemoveOldSpikeEventDataFromZoomView is on the same monitor and is reentrant.
        /// </summary>
        public void AddSpikeEventData(Dictionary<int, List<long>> spikeDataPacket)
        {
            if (FocusedChannel != null)
            {
                if (!ZoomOffline)
                {
                    lock (SyncRootZoom)
                    {
                        RemoveOldSpikeEventDataFromZoomView();
                        if (spikeDataPacket != null && spikeDataPacket.ContainsKey(FocusedChannel.Value))
                        {
                            CopySpikeEventsToZoomView(spikeDataPacket);
                        }
                    }
                }
            }

            if (!IsElectrodeDataDisplayPaused)
            {
                // Without the IUpdateSuspender the emission of the DataReceived event (~60Hz) can lead
                // to a crash of the application
                using (IUpdateSuspender channelPlotUpdateSuspender = daqDisplayView.ChannelPlot.SuspendUpdates())
                {
                    // The sampled series' XMax is passed as the current time reference when events
                    // are added to the event series.
                    var channelSeries = ((ISampledDataChannelSeries<long, int, int>)ChannelSeriesSet.Get(0));

                    if (spikeDataPacket != null)
                    {
                        ((IEventDataChannelSeries<long, int>)ChannelSeriesSet.Get(1)).AddEventTimeStamps(spikeDataPacket, (long)channelSeries.XMax);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only in TestMode with a focused channel and an online zoom view. If the packet has
        /// no entry for the focused channel, the NaN path is used, so the feedback timeline still
        /// advances by dataLength samples.
        /// </summary>
        public void AddFeedbackData(bool isRtFeedbackOn, int bit, long from, Dictionary<int, int[]> feedbackData, int dataLength)
        {
            if (TestMode && FocusedChannel != null)
            {
                if (!ZoomOffline)
                {
                    lock (SyncRootZoom)
                    {
                        if (feedbackData.ContainsKey(FocusedChannel.Value))
                        {
                            CopyChannelFeedbackBufferToZoomView(isRtFeedbackOn, bit, from, feedbackData, dataLength);
                        }
                        else
                        {
                            CopyChannelFeedbackBufferToZoomView(false, bit, from, feedbackData, dataLength);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first event at or after the left edge of the zoomed channel data and removes
        /// every earlier event. With event times 0.1, 0.2 and 0.5 and XMin 0.3, i ends at 2 and the
        /// first two events are removed. The i == 1 branch removes the same single point as
        /// RemoveRange would.
        /// </summary>
        public void RemoveOldSpikeEventDataFromZoomView()
        {
            if (FocusedChannel != null)
            {
                if (!ZoomOffline)
                {
                    lock (SyncRootZoom)
                    {
                        if (ZoomSpikeEventData.Count != 0)
                        {
                            var xMinChannelSeries = (double)ZoomChannelData.XMin;

                            int i;
                            for (i = 0; i < ZoomSpikeEventData.Count; i++)
                            {
                                if (xMinChannelSeries <= ZoomSpikeEventData.XValues[i])
                                    break;
                            }
                            if (i > 1)
                            {
                                ZoomSpikeEventData.RemoveRange(0, i);
                            }
                            else if (i == 1)
                            {
                                ZoomSpikeEventData.RemoveAt(0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the stimulator flag straight to the opto-stim child view model.
        /// </summary>
        public void SetW2100StimulatorAdded(bool isW2100StimulatorAdded)
        {
            OptoStimCurrentChannelViewModel.SetW2100StimulatorAdded(isW2100StimulatorAdded);
        }

        public void SetOptoStimCurrentChannelsAvailable(bool isOptoStimCurrentChannelAvailable)
        {
            OptoStimCurrentChannelViewModel.SetOptoStimCurrentChannelsAvailable(isOptoStimCurrentChannelAvailable);
        }

        public event Action<int?> EvtFocusedChannelChanged;

        protected virtual void OnEvtFocusedChannelChanged(int? obj)
        {
            EvtFocusedChannelChanged?.Invoke(obj);
        }

        public event Action<decimal> EvtRisingSpikeThresholdChanged;

        protected virtual void OnEvtRisingSpikeThresholdChanged(decimal threshold)
        {
            EvtRisingSpikeThresholdChanged?.Invoke(threshold);
        }

        public event Action<decimal> EvtFallingSpikeThresholdChanged;

        protected virtual void OnEvtFallingSpikeThresholdChanged(decimal threshold)
        {
            EvtFallingSpikeThresholdChanged?.Invoke(threshold);
        }

        /// <summary>
        /// Goes through the property setter, so the focused-channel and existing-key rules and the
        /// notification order apply.
        /// </summary>
        public void SetRisingSpikeThreshold(double y1)
        {
            RisingSpikeThreshold = y1;
        }

        /// <summary>
        /// Goes through the FallingSpikeThreshold setter with the same rules as the rising version.
        /// </summary>
        public void SetFallingSpikeThreshold(double y1)
        {
            FallingSpikeThreshold = y1;
        }

        protected virtual void OnEvtDefineDisplayLayoutClicked()
        {
            EvtDefineDisplayLayoutClicked?.Invoke(EventArgs.Empty);
        }
    }
}
