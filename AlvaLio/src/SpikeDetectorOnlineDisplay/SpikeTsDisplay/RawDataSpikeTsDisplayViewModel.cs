/*
 * Extends the overview/zoom raw-data display with detected spikes and spike thresholds.
 * AddElectrodeData sends each packet to the zoom view for the focused channel under SyncRootZoom,
 * and to the overview traces unless the overview is paused. Spike timestamps go to a second
 * scatter series in the zoom view, drawn as tall markers, and to each channel's trace view models
 * in the overview. After each packet, markers older than the zoom data's first x value are
 * trimmed. Thresholds live in the shared IArraySpikeThresholds dictionaries keyed by channel id.
 * The Rising/FallingSpikeThreshold properties read and write the focused channel's entry and copy
 * the values to that channel's traces.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Branelor.DataStream;
using WelraTra.Helper;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Numerics;
using Point = System.Windows.Point;

namespace AlvaLio.SpikeDetectorOnlineDisplay.SpikeTsDisplay
{
    public class RawDataSpikeTsDisplayViewModel : OverviewZoomDisplayViewModel, ISpikeDetectorDisplayViewModel
    {
        /// <summary>
        /// Passed to the base constructor as its maximum seconds limit.
        /// </summary>
        static int defaultMaxSecondsLimit = 60;
        public readonly IArraySpikeThresholds arraySpikeThresholds;
        private RawDataSpikeTsDisplay spikeDetectorDisplayView;
        /// <summary>
        /// Reusable buffers for one packet's zoom markers. They are reallocated only when the spike
        /// count differs from the previous packet's.
        /// </summary>
        private double[] spikeTime;
        private double[] spikeValue;

        /// <summary>
        /// Returns a new collection on each get, copied from the base items and cast to the spike
        /// trace type that GetTraceDisplayViewModel creates. Adding to or removing from it does not
        /// change the base list.
        /// </summary>
        public new ObservableCollection<RawDataSpikeTsTraceDisplayViewModel> DisplayItems
        {
            get
            {
                if (displayItems == null)
                {
                    return new ObservableCollection<RawDataSpikeTsTraceDisplayViewModel>();
                }
                return new ObservableCollection<RawDataSpikeTsTraceDisplayViewModel>(displayItems.Cast<RawDataSpikeTsTraceDisplayViewModel>());
            }
        }

        public RawDataSpikeTsDisplay SpikeDetectorDisplayView
        {
            get { return this.spikeDetectorDisplayView; }
            set { this.spikeDetectorDisplayView = value; }
        }


        /// <summary>
        /// Index 1 is the scatter series the constructor adds. The constructor adds that series
        /// before it first assigns this property.
        /// </summary>
        private IDataSeries<double, double> ZoomSpikeEventData
        {
            get => (IDataSeries<double, double>)RenderableSeriesViewModels[1].DataSeries;
            set
            {
                RenderableSeriesViewModels[1].DataSeries = value;
                OnChanged("ZoomSpikeEventData");
            }
        }


        /// <summary>
        /// The threshold values are re-raised along with the zoom voltage change.
        /// </summary>
        protected override void ZoomVoltageChanged()
        {
            base.ZoomVoltageChanged();

            OnChanged("RisingSpikeThreshold");

            OnChanged("FallingSpikeThreshold");
        }

        /// <summary>
        /// Every threshold property depends on FocusedChannel, so all of them are re-raised when it
        /// changes.
        /// </summary>
        protected override void FocusedChannelChanged()
        {
            base.FocusedChannelChanged();
            OnChanged("RisingSpikeThreshold");
            OnChanged("HideRisingThreshold");
            OnChanged("HideFallingThreshold");
            OnChanged("FallingSpikeThreshold");
        }

        /// <summary>
        /// A null or empty list adds nothing. Each timestamp is divided by timeBase for the zoom x
        /// axis. For example, with a timeBase of 1000, the value 25000 becomes 25.
        /// </summary>
        private void SetSpikeData(List<long> spikeTimesPerSample)
        {
            if (spikeTimesPerSample == null)
            {
                return;
            }
            int spikeCount = spikeTimesPerSample.Count;
            if (spikeCount <= 0)
            {
                return;
            }
            if (spikeTime == null || spikeTimesPerSample.Count != spikeTime.Length)
            {
                this.ResizeSpikeData(spikeTimesPerSample.Count);
            }
            for (int j = 0; j < spikeTimesPerSample.Count; j++)
            {
                this.spikeTime[j] = (double)spikeTimesPerSample[j] / (double)this.timeBase;
                // Every marker is placed at the fixed height 0.1 on the second y axis.
                this.spikeValue[j] = 0.1;
            }
            // All markers from one packet are appended in a single batch call.
            this.ZoomSpikeEventData.Append(this.spikeTime, new double[][]
            {
            this.spikeValue
            });
        }

        protected override void ClearZoomedView()
        {
            base.ClearZoomedView();
            ZoomSpikeEventData.Clear();
        }

        private void ResizeSpikeData(int size)
        {
            this.spikeTime = new double[size];
            this.spikeValue = new double[size];
        }

        /// <summary>
        /// Returns NaN when no channel is focused or the focused channel has no rising threshold
        /// entry.
        /// </summary>
        public double RisingSpikeThreshold
        {
            get
            {
                if (FocusedChannel != null && arraySpikeThresholds.RisingThresholdValue.ContainsKey(FocusedChannel.Value))
                {
                    return (double)arraySpikeThresholds.RisingThresholdValue[FocusedChannel.Value];
                }
                return double.NaN;
            }

            set
            {
                // The dictionary is changed only for an existing key. The traces below are updated
                // whenever the focused channel has traces, even if it has no threshold entry.
                if (FocusedChannel != null && arraySpikeThresholds.RisingThresholdValue.ContainsKey(FocusedChannel.Value))
                {
                    arraySpikeThresholds.RisingThresholdValue[FocusedChannel.Value] = (decimal)value;
                    OnChanged("RisingSpikeThreshold");
                    arraySpikeThresholds.RisingThresholdChanged();
                }
                if (FocusedChannel != null && idxChannelIdToDisplayVM.ContainsKey(FocusedChannel.Value))
                {
                    foreach (var item in idxChannelIdToDisplayVM[FocusedChannel.Value])
                    {
                        ((RawDataSpikeTsTraceDisplayViewModel)item).RisingThreshold = value;
                    }
                }
            }
        }

        /// <summary>
        /// The threshold line is hidden when detection is off, no channel is focused, or the
        /// focused channel has no rising threshold.
        /// </summary>
        public bool HideRisingThreshold => !arraySpikeThresholds.ThresholdDetectionActive || FocusedChannel == null || !arraySpikeThresholds.RisingThresholdValue.ContainsKey(FocusedChannel.Value);

        /// <summary>
        /// Mirrors RisingSpikeThreshold, using the falling threshold dictionary and
        /// FallingThresholdChanged.
        /// </summary>
        public double FallingSpikeThreshold
        {
            get
            {
                if (FocusedChannel != null && arraySpikeThresholds.FallingThresholdValue.ContainsKey(FocusedChannel.Value))
                {
                    return (double)arraySpikeThresholds.FallingThresholdValue[FocusedChannel.Value];
                }
                return double.NaN;
            }

            set
            {
                if (FocusedChannel != null && arraySpikeThresholds.FallingThresholdValue.ContainsKey(FocusedChannel.Value))
                {
                    arraySpikeThresholds.FallingThresholdValue[FocusedChannel.Value] = (decimal)value;
                    OnChanged("FallingSpikeThreshold");
                    arraySpikeThresholds.FallingThresholdChanged();
                }
                if (FocusedChannel != null && idxChannelIdToDisplayVM.ContainsKey(FocusedChannel.Value))
                {
                    foreach (var item in idxChannelIdToDisplayVM[FocusedChannel.Value])
                    {
                        ((RawDataSpikeTsTraceDisplayViewModel)item).FallingThreshold = value;
                    }
                }
            }
        }
        public bool HideFallingThreshold => !arraySpikeThresholds.ThresholdDetectionActive || FocusedChannel == null || !arraySpikeThresholds.FallingThresholdValue.ContainsKey(FocusedChannel.Value);

        /// <summary>
        /// Each trace's hide flags are set from whether detection is active and whether any channel
        /// has a threshold, not from that trace's own channel.
        /// </summary>
        public void ThresholdDetectionStatusChanged(bool thresholdDetectionActive, bool risingThreshold, bool fallingThreshold, Dictionary<int, decimal> risingThresholdValue, Dictionary<int, decimal> fallingThresholdValue)
        {
            OnChanged("HideRisingThreshold");
            OnChanged("RisingSpikeThreshold");
            OnChanged("HideFallingThreshold");
            OnChanged("FallingSpikeThreshold");
            foreach (var item in DisplayItems)
            {
                item.HideFallingThreshold = (!arraySpikeThresholds.ThresholdDetectionActive || arraySpikeThresholds.FallingThresholdValue.Count == 0);
                item.HideRisingThreshold = (!arraySpikeThresholds.ThresholdDetectionActive || arraySpikeThresholds.RisingThresholdValue.Count == 0);
            }
        }

        /// <summary>
        /// Pushes every stored threshold to the overview traces. Each channel key in the threshold
        /// dictionaries is looked up by indexer in idxChannelIdToDisplayVM.
        /// </summary>
        public void CopySpikeThresholdsToOverview()
        {
            CopyFallingSpikeThresholdsToOverview();
            CopyRisingSpikeThresholdsToOverview();
        }

        private void CopyFallingSpikeThresholdsToOverview()
        {
            foreach (KeyValuePair<int, decimal> item in arraySpikeThresholds.FallingThresholdValue)
            {
                foreach (RawDataSpikeTsTraceDisplayViewModel item2 in idxChannelIdToDisplayVM[item.Key])
                {
                    item2.FallingThreshold = (double)item.Value;
                }
            }
        }

        private void CopyRisingSpikeThresholdsToOverview()
        {
            foreach (KeyValuePair<int, decimal> item in arraySpikeThresholds.RisingThresholdValue)
            {
                foreach (RawDataSpikeTsTraceDisplayViewModel item2 in idxChannelIdToDisplayVM[item.Key])
                {
                    item2.RisingThreshold = (double)item.Value;
                }
            }
        }

        /// <summary>
        /// The marker is 2 px wide and 20 px tall, so each spike shows as a narrow vertical bar.
        /// Resampling is off so that no spike marker is dropped when drawn.
        /// </summary>
        public RawDataSpikeTsDisplayViewModel(RawDataSpikeTsDisplaySetting spikeDetectorDisplaySettings, IArraySpikeThresholds arraySpikeThresholds)
            : base(spikeDetectorDisplaySettings, defaultMaxSecondsLimit, false)
        {

            Color color = (Color)Application.Current.TryFindResource("SpikeEventColor");
            SquarePointMarker pointMarker = new SquarePointMarker
            {
                Width = 2.0,
                Height = 20.0,
                Stroke = color,
                Fill = color
            };
            XyScatterRenderableSeriesViewModel renderableSeriesViewModel = new XyScatterRenderableSeriesViewModel
            {
                DataSeries = new XyDataSeries<double, double>(),
                StyleKey = "ScatterStyle",
                PointMarker = pointMarker,
                Stroke = color,
                XAxisId = "XAxis1",
                YAxisId = "YAxis2",
                ResamplingMode = ResamplingMode.None
            };

            // The series must be added before ZoomSpikeEventData is assigned, because that setter
            // writes into index 1.
            RenderableSeriesViewModels.Add(renderableSeriesViewModel);
            this.arraySpikeThresholds = arraySpikeThresholds;
            // A FifoCapacity of null leaves the series unbounded. Old points are removed only by
            // RemoveOldEventsFromZoomView.
            ZoomSpikeEventData = new XyDataSeries<double, double>()
            {
                FifoCapacity = null
            };
        }

        /// <summary>
        /// Fills missing setting values, depending on TestMode, before applying them to the base
        /// display.
        /// </summary>
        public void SetSpikeDetectorDisplaySettings(RawDataSpikeTsDisplaySetting settings)
        {
            settings.SetDefaultValuesIfNull(TestMode);
            this.SetOverviewZoomDisplaySettings(settings);
        }

        /// <summary>
        /// The zoom path runs only when a channel is focused and the zoom is not offline. The
        /// overview path runs independently whenever the display is not paused.
        /// </summary>
        public void AddElectrodeData(RawDataPacket<int> rawDataPacket, Dictionary<int, List<long>> spikeTimestamps)
        {
            int rawDataPacketChannelId;
            if (FocusedChannel != null)
            {
                if (!ZoomOffline)
                {
                    lock (SyncRootZoom)
                    {
                        // FocusedChannel is read again inside the lock, because it can become null
                        // between the outer check and taking SyncRootZoom.
                        int? focusedChannel = FocusedChannel;
                        if (focusedChannel != null)
                        {
                            rawDataPacketChannelId = focusedChannel.Value;
                            AddChannelDataToZoomView(rawDataPacketChannelId, rawDataPacket);
                            // Trimming uses the zoom channel data's first x value after the new
                            // packet is added, so markers stay within the raw-data window.
                            RemoveOldEventsFromZoomView((double)ZoomChannelData.XMin);
                            if (spikeTimestamps != null)
                            {
                                // Looks up the focused channel's list by indexer, so the
                                // dictionary is expected to hold an entry for that channel.
                                SetSpikeData(spikeTimestamps[rawDataPacketChannelId]);
                            }
                        }
                    }
                }
            }
            if (!IsElectrodeDataDisplayPaused)
            {
                // Channel 0 is passed for the overview, while the zoom path uses the focused
                // channel's id.
                AddChannelDataToOverview(0, rawDataPacket);
                if (spikeTimestamps != null)
                {
                    SetSpikeTimestampData(spikeTimestamps);
                }
            }
        }

        /// <summary>
        /// Channels with no overview traces are skipped. For each trace, spike events in series 1
        /// older than the first x value of its raw series 0 are removed.
        /// </summary>
        private void SetSpikeTimestampData(Dictionary<int, List<long>> spikeTimestamps)
        {
            foreach (KeyValuePair<int, List<long>> kvp in spikeTimestamps)
            {
                if (idxChannelIdToDisplayVM.TryGetValue(kvp.Key, out List<DaqTraceDisplayViewModel> viewModels))
                {
                    foreach (var daqTraceDisplayViewModel in viewModels)
                    {
                        RawDataSpikeTsTraceDisplayViewModel rawDataSpikeTsTraceDisplayViewModel = (RawDataSpikeTsTraceDisplayViewModel)daqTraceDisplayViewModel;
                        rawDataSpikeTsTraceDisplayViewModel.AddSpikeTimestamps(kvp.Value);
                        rawDataSpikeTsTraceDisplayViewModel.RemoveOldEventsFromView(1, (double)rawDataSpikeTsTraceDisplayViewModel.RenderableSeriesViewModels[0].DataSeries.XMin);
                    }
                }
            }
        }

        /// <summary>
        /// Counts the leading markers whose x is below zoomXMin, stopping at the first one that is
        /// not, so it relies on ascending x values. For example, x values [1, 2, 5] with zoomXMin 3
        /// give idx 2, and RemoveRange(0, 2) leaves [5].
        /// </summary>
        private void RemoveOldEventsFromZoomView(double zoomXMin)
        {
            if (ZoomSpikeEventData.Count == 0)
            {
                return;
            }

            var idx = 0;
            while (idx < ZoomSpikeEventData.Count)
            {
                var delta = zoomXMin - ZoomSpikeEventData.XValues[idx];
                if (delta <= 0)
                {
                    break;
                }
                ++idx;
            }

            if (idx > 1)
            {
                ZoomSpikeEventData.RemoveRange(0, idx);
                return;
            }
            // A single stale marker is removed with RemoveAt, and none is removed when idx is 0.
            if (idx == 1)
            {
                ZoomSpikeEventData.RemoveAt(0);
            }
        }
        /// <summary>
        /// The base class creates traces through this factory, which is why DisplayItems and the
        /// threshold methods can cast every trace to the spike trace type.
        /// </summary>
        protected override DaqTraceDisplayViewModel GetTraceDisplayViewModel(bool enableAccelerator, bool enableImpossibleMode, bool enableHighQuality)
        {
            return new RawDataSpikeTsTraceDisplayViewModel(enableAccelerator, enableImpossibleMode, enableHighQuality);
        }

        /// <summary>
        /// DisplayItems is rebuilt on each get, so it is re-raised after the layout creates new
        /// traces.
        /// </summary>
        public new void SetChannelLayout(IChannelLayoutDescription channelLayoutDescription, bool enableAccelerator, bool enableImpossibleMode, bool enableHighQuality)
        {
            base.SetChannelLayout(channelLayoutDescription, enableAccelerator, enableImpossibleMode, enableHighQuality);
            OnChanged("DisplayItems");
        }

        /// <summary>
        /// Only raises notifications, so bindings on the zoom view re-read the focused channel's
        /// current thresholds.
        /// </summary>
        public void CopySpikeThresholdToZoom()
        {
            OnChanged("RisingSpikeThreshold");
            OnChanged("FallingSpikeThreshold");
        }
    }
}
