/*
 * Extends the overview/zoom display with a second, filtered signal. Series index 0 holds the
 * source signal and index 1 the filtered one, and the visibility setters change that index on this
 * view model and on every overview item. AddElectrodeData feeds the focused channel's raw and
 * filtered samples into the zoom view under SyncRootZoom, then, unless paused, feeds both packets
 * to the overview. The zoom FIFO for the filtered data holds the zoom interval multiplied by the
 * filtered sample rate. It is resized whenever the rate, the settings or the base zoom capacity
 * changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Branelor.DataStream;
using WelraTra.Helper;
using GalteLio;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Numerics;

namespace AlvaLio.FilterDisplay
{
    public class FilterDisplayViewModel : OverviewZoomDisplayViewModel
    {
        #region Fields
        private static int defaultMaxSecondsLimit = 60;
        private decimal filteredElectrodeSampleRate;
        private double[] filteredTime;
        private double[] filteredValue;
        #endregion

        #region Properties
        /// <summary>
        /// Each read returns a new collection built from displayItems, so bindings only see a new
        /// layout after the "DisplayItems" notification sent by SetChannelLayout.
        /// </summary>
        public ObservableCollection<FilterTraceDisplayViewModel> DisplayItems
        {
            get
            {
                if (displayItems == null) return new ObservableCollection<FilterTraceDisplayViewModel>();
                // The cast needs every item to be a FilterTraceDisplayViewModel, which the
                // GetTraceDisplayViewModel override provides.
                return new ObservableCollection<FilterTraceDisplayViewModel>(displayItems.Cast<FilterTraceDisplayViewModel>().ToList());
            }
        }
        public FilterDisplay FilterDisplayView { get; set; }

        public bool ShowSourceSignal
        {
            get
            {
                return RenderableSeriesViewModels[0].IsVisible;
            }
            set
            {
                // Items are touched, and a notification is sent, only when the value actually
                // changes.
                if (RenderableSeriesViewModels[0].IsVisible != value)
                {
                    RenderableSeriesViewModels[0].IsVisible = value;
                    foreach (DaqTraceDisplayViewModel daqTraceDisplayViewModel in displayItems)
                    {
                        daqTraceDisplayViewModel.RenderableSeriesViewModels[0].IsVisible = value;
                    }
                    OnChanged("ShowSourceSignal");
                }
            }
        }
        public bool ShowFilteredSignal
        {
            get
            {
                return RenderableSeriesViewModels[1].IsVisible;
            }
            set
            {
                if (RenderableSeriesViewModels[1].IsVisible != value)
                {
                    RenderableSeriesViewModels[1].IsVisible = value;
                    foreach (DaqTraceDisplayViewModel daqTraceDisplayViewModel in displayItems)
                    {
                        daqTraceDisplayViewModel.RenderableSeriesViewModels[1].IsVisible = value;
                    }
                    OnChanged("ShowFilteredSignal");
                }
            }
        }
        public decimal FilteredElectrodeSampleRate
        {
            get 
            { 
                return filteredElectrodeSampleRate;
            }
            set
            {
                if (filteredElectrodeSampleRate != value)
                {
                    filteredElectrodeSampleRate = value;
                    OnChanged("FilteredElectrodeSampleRate");
                    // Resizes the filtered zoom FIFO right away so it matches the new rate.
                    ZoomFilteredData.FifoCapacity = FilteredZoomTimeSamplePoints;
                }
            }
        }
        public override decimal ElectrodeAdcStepFactor
        {
            set
            {
                if (electrodeAdcStepFactor != value)
                {
                    electrodeAdcStepFactor = value;
                    OnChanged("ElectrodeAdcStepFactor");
                }
            }
        }
        public IDataSeries<double, double> ZoomFilteredData 
        { 
            get 
            {
                return (IDataSeries<double, double>)RenderableSeriesViewModels[1].DataSeries;
            } 
            private set
            {
                RenderableSeriesViewModels[1].DataSeries = value;
                OnChanged("ZoomFilteredData");
            }
        }
        #endregion

        #region Overridden Methods
        protected override void SetZoomFifoCapacity()
        {
            base.SetZoomFifoCapacity();
            ZoomFilteredData.FifoCapacity = FilteredZoomTimeSamplePoints;
        }
        #endregion

        #region Private Properties
        private int FilteredZoomTimeSamplePoints
        {
            get
            {
                // The value is rounded up and is at least 1; for example, 0.5 at 2000 gives 1000
                // points, and a rate of 0 (the value before it is set) gives 1.
                double rawPoints = ZoomTimeInterval * (double)filteredElectrodeSampleRate;
                if (rawPoints >= 1)
                {
                    return (int)Math.Ceiling(rawPoints);
                }
                return 1;
            }
        }
        #endregion

        #region Overridden Methods
        protected override void ClearZoomedView()
        {
            base.ClearZoomedView();
            ZoomFilteredData.Clear(false);
        }
        #endregion

        #region Private Methods
        private void InitializeZoomedFilteredData(int capacity)
        {
            filteredTime = new double[capacity];
            filteredValue = new double[capacity];
        }

        private void AddFilteredRawData(int electrodeId, RawDataPacket<int> rawDataPacket)
        {
            if (rawDataPacket.Data.ContainsKey(electrodeId))
            {
                // The buffers are reused across packets and reallocated only when the chunk length
                // changes.
                if (filteredTime == null ||
                    rawDataPacket.Data[electrodeId].Data.Length != filteredTime.Length)
                    InitializeZoomedFilteredData(rawDataPacket.Data[electrodeId].Data.Length);

                double timePeriodInMicrosec = CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(FilteredElectrodeSampleRate);
                double conversionFactor = GainValues.CalibrationData[electrodeId].ConversionFactor;
                for (int i = 0; i < rawDataPacket.Data[electrodeId].Data.Length; i++)
                {
                    // Sample times are spaced one sampling period apart from the packet's From
                    // value and then divided by timeBase.
                    filteredTime[i] = (rawDataPacket.From + i * timePeriodInMicrosec) / timeBase;
                    // The offset is subtracted only when Ge2100OffsetCorrection is set; for
                    // example, raw 1100, offset 1000 and factor 0.5 give 50 with correction and
                    // 550 without.
                    filteredValue[i] = (rawDataPacket.Data[electrodeId].Data[i] - (GainValues.Ge2100OffsetCorrection ? GainValues.CalibrationData[electrodeId].Offset : 0)) * conversionFactor;
                }
                ZoomFilteredData.Append(filteredTime, new[] { filteredValue });
            }
        }
        #endregion

        #region Constructors
        public FilterDisplayViewModel() : this(new FilterDisplaySettings()) { }

        public FilterDisplayViewModel(FilterDisplaySettings filterDisplaySettings)
            : base(filterDisplaySettings,defaultMaxSecondsLimit, false)
        {
            // add filtered signal series
            var electrodeColor = (System.Windows.Media.Color)System.Windows.Application.Current.TryFindResource("BranelorTrace2");
            // Needs a running Application with a Color resource under "BranelorTrace2". The series
            // is added after the source series and relies on landing at index 1.
            LineRenderableSeriesViewModel filteredLineSeries = new LineRenderableSeriesViewModel { ResamplingMode = ResamplingMode.MinMax, Stroke = electrodeColor, StrokeThickness = 1, YAxisId = "YAxis1", XAxisId="XAxis1" };
            RenderableSeriesViewModels.Add(filteredLineSeries);

            // At this point the filtered rate is still 0, so the FIFO starts with a capacity of 1
            // until FilteredElectrodeSampleRate is set.
            XyDataSeries<double, double> zoomFilteredData = new XyDataSeries<double, double> { FifoCapacity = FilteredZoomTimeSamplePoints };
            ZoomFilteredData = zoomFilteredData;
            ShowSourceSignal = true;
            ShowFilteredSignal = true;
        }

        public void SetFilterDisplaySettings(FilterDisplaySettings filterDisplaySettings)
        {
            // Fills missing settings with defaults before applying them, then resizes the filtered
            // FIFO, which depends on the new zoom interval.
            filterDisplaySettings.SetDefaultValuesIfNull(TestMode);
            SetOverviewZoomDisplaySettings(filterDisplaySettings);
            ZoomFilteredData.FifoCapacity = FilteredZoomTimeSamplePoints;
        }
        #endregion

        #region Public Methods
        public void AddElectrodeData(RawDataPacket<int> rawDataPacket, RawDataPacket<int> filteredDataPacket)
        {
            // FocusedChannel is checked without the lock to skip work quickly, then read again
            // inside the lock so the same value is used for both packets.
            if (FocusedChannel != null && !ZoomOffline)
            {
                lock (SyncRootZoom)
                {
                    int? focusedChannel = FocusedChannel;
                    if (focusedChannel != null)
                    {
                        int electrodeId = focusedChannel.Value;
                        AddChannelDataToZoomView(electrodeId, rawDataPacket);
                        if (filteredDataPacket != null)
                            AddFilteredRawData(electrodeId, filteredDataPacket);
                    }
                }
            }

            // Pausing stops only the overview; the zoom view of the focused channel keeps
            // receiving data.
            if (IsElectrodeDataDisplayPaused) return;

            AddChannelDataToOverview(0, rawDataPacket);
            // A null filtered packet updates only the source series.
            if (filteredDataPacket != null)
                AddChannelDataToOverview(1, filteredDataPacket);
        }
        #endregion

        /// <summary>
        /// Makes every overview item a FilterTraceDisplayViewModel so that it has the filtered
        /// series.
        /// </summary>
        protected override DaqTraceDisplayViewModel GetTraceDisplayViewModel(bool enableAccelerator, bool enableImpossibleMode, bool enableHighQuality)
        {
            return new FilterTraceDisplayViewModel(enableAccelerator, enableImpossibleMode, enableHighQuality);
        }

        public void SetChannelLayout(IChannelLayoutDescription channelLayoutDescription, bool enableAccelerator, bool enableImpossibleMode, bool enableHighQuality)
        {
            base.SetChannelLayout(channelLayoutDescription, enableAccelerator, enableImpossibleMode, enableHighQuality);
            OnChanged("DisplayItems");
        }
    }
}
