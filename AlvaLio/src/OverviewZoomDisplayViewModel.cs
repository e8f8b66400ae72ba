/*
 * Abstract view model behind an electrode display made of two parts: a grid of per-channel
 * overview traces and one zoom chart for a single focused channel. Raw packets enter through
 * AddElectrodeData. It routes each mapped channel to its overview trace items. While a channel is
 * focused and the zoom is live, it also converts that channel's samples into seconds and
 * calibrated values and appends them to the zoom series under SyncRootZoom. Time and voltage
 * resolution intervals for both views come from display settings, and changing the sample rate or
 * a time resolution recomputes FIFO capacities. SetChannelLayout must run before data arrives,
 * because it builds the display items and the channel-to-item map that routing and focusing rely
 * on. Focusing a channel while acquisition is stopped copies its overview data into the zoom chart
 * and marks the zoom offline.
 */
using AlvaLio.Common;
using WelraTra.Helper;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Core;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using SciChart.Data.Numerics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WpfTools.MVVM;
using Branelor.DataStream;
using AlvaLio.WpfHelper.ChartCustomization;
using CaldaNor;
using GalteLio;

namespace AlvaLio
{
    /// <summary>
    /// Derived classes supply the layout through SetChannelLayout and can override the zoom hooks,
    /// ClearZoomedView and GetTraceDisplayViewModel.
    /// </summary>
    public abstract class OverviewZoomDisplayViewModel : ViewModelBase
    {

        #region fields

        /// <summary>
        /// Divisor for packet timestamps in AddChannelDataToZoomView. With a sampling period in
        /// microseconds, dividing by 1000000 gives x values in seconds, the same unit as the zoom
        /// interval's seconds value.
        /// </summary>
        protected readonly long timeBase = 1000000;

        /// <summary>
        /// Backing field whose setter also drives ZoomOffline and the overview pause flag.
        /// </summary>
        private bool isDataAcquisitionRunning;

        /// <summary>
        /// Samples per second, set to 1000 in OverviewZoomDisplaySettingsInit; TimeSamplePoints,
        /// ZoomTimeSamplePoints and the uniform x step all derive from it.
        /// </summary>
        private decimal electrodeSampleRate;

        /// <summary>
        /// Channel id shown in the zoom chart, or null when none. AddElectrodeData reads it under
        /// syncRootZoom, and ResetFocusedChannel clears it without going through the property.
        /// </summary>
        private int? focusedChannel;

        private bool isElectrodeDataDisplayPaused;

        protected decimal electrodeAdcStepFactor;

        protected ObservableCollection<DaqTraceDisplayViewModel> displayItems;

        /// <summary>
        /// Maps a channel id to every overview item showing it; it holds a list because one channel
        /// can fill several slots of a layout. Built in SetChannelLayout.
        /// </summary>
        protected Dictionary<int, List<DaqTraceDisplayViewModel>> idxChannelIdToDisplayVM;

        private TimeResolutionInterval timeResolutionInterval;

        private VoltageResolutionInterval voltageResolution;

        private DoubleRange voltageRange;

        /// <summary>
        /// Serialises live appends to the zoom series with focus changes and the offline copy;
        /// derived classes reach it through SyncRootZoom.
        /// </summary>
        private readonly object syncRootZoom = new object();

        /// <summary>
        /// Reused x buffer for one zoom append, reallocated only when a packet's sample count for
        /// the channel changes.
        /// </summary>
        private double[] time;

        private double[] value;

        private string zoomChannelName;

        private bool zoomOffline;

        private TimeAxisLabelFormatter zoomTimeAxisLabelFormatter;

        protected TimeResolutionInterval zoomTimeResolutionInterval;

        private VoltageAxisLabelFormatter zoomVoltageAxisLabelFormatter;

        protected VoltageResolutionInterval zoomVoltageResolution;

        private DoubleRange zoomVoltageRange;

        private bool isHeadstageSelected;

        #endregion

        #region properties

        /// <summary>
        /// Calibration per channel: conversion factors and offsets used for zoom values, and handed
        /// on to overview items in AddChannelDataToOverview.
        /// </summary>
        public ElectrodeGains GainValues { get; set; }

        /// <summary>
        /// White while the overview range is exactly the symmetric plus-minus range of the current
        /// resolution, yellow once it differs, for example after CmdApplyToOverview copies an
        /// asymmetric zoom range. Each read creates a new brush, and the VoltageRange setter raises
        /// the change for it.
        /// </summary>
        public Brush SpinnerBackgroundBrush
        {
            get
            {
                if (VoltageRange.Min == -voltageResolution.ActualValueInMicroVolt &&
                    VoltageRange.Max == voltageResolution.ActualValueInMicroVolt)
                {
                    return new SolidColorBrush(Colors.White);
                }

                return new SolidColorBrush(Colors.Yellow);
            }
        }

        /// <summary>
        /// Set only by the settings-based constructor; the parameterless constructor leaves it
        /// false.
        /// </summary>
        protected bool TestMode { get; }

        public ICommand CmdPauseOverviewDisplay { get; set; }

        public ICommand CmdApplyToOverview { get; set; }

        public ICommand CmdResetOverview { get; set; }

        public ICommand CmdResetZoom { get; set; }

        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels { get; }

        #region common properties for overview display related files (time and voltage) and zoomed display related files (time and volatage)


        #region DaqTraceViewModel related

        /// <summary>
        /// Ties three states together. Starting acquisition makes the zoom live, which clears it,
        /// and unpauses the overview. Stopping acquisition marks the zoom offline and pauses the
        /// overview.
        /// </summary>
        public virtual bool IsDataAcquisitionRunning
        {
            get { return isDataAcquisitionRunning; }
            set
            {
                isDataAcquisitionRunning = value;
                ZoomOffline = !isDataAcquisitionRunning;
                IsElectrodeDataDisplayPaused = !IsDataAcquisitionRunning;
                OnChanged(nameof(IsDataAcquisitionRunning));
            }
        }

        public bool IsHeadstageSelected
        {
            get
            {
                return isHeadstageSelected;
            }
            set
            {
                isHeadstageSelected = value;
                           
                OnChanged(nameof(IsHeadstageSelected));
            }
        }

        public virtual decimal ElectrodeSampleRate
        {
            get { return electrodeSampleRate; }
            set
            {
                // On an actual change, the zoom FIFO is resized to the new ZoomTimeSamplePoints
                // and both views are emptied, because samples stored at the old rate would not fit
                // the new x step.
                if (electrodeSampleRate != value)
                {
                    electrodeSampleRate = value;
                    OnChanged(nameof(ElectrodeSampleRate));
                    ZoomChannelData.FifoCapacity = ZoomTimeSamplePoints;
                    ClearZoomedView();
                    UpdateOverviewDataSeries();
                }
            }
        }


        /// <summary>
        /// Only a setter is offered; the value is kept in the protected field
        /// electrodeAdcStepFactor.
        /// </summary>
        public virtual decimal ElectrodeAdcStepFactor
        {
            set
            {
                if (electrodeAdcStepFactor != value)
                {
                    electrodeAdcStepFactor = value;
                    OnChanged(nameof(ElectrodeAdcStepFactor));
                }
            }
        }

        public bool IsElectrodeDataDisplayPaused
        {
            get { return isElectrodeDataDisplayPaused; }
            set
            {
                isElectrodeDataDisplayPaused = value;
                OnChanged(nameof(IsElectrodeDataDisplayPaused));
            }
        }

        #endregion

        #region overview related properties
        #region time

        public string TimeResolution
        {
            get { return timeResolutionInterval.ActualDescription; }
            // Accepts only descriptions the interval knows, and silently ignores any other string.
            // A valid change resizes the overview FIFOs before notifying, so bindings to
            // TimeRangeInterval and TimeInterval read the new interval.
            set
            {
                if (timeResolutionInterval.ContainsDescription(value))
                {
                    timeResolutionInterval.SelectTimeRange(value);
                    UpdateOverviewDataSeries();
                    OnChanged(nameof(TimeResolution));
                    OnChanged(nameof(TimeRangeInterval));
                    OnChanged(nameof(TimeInterval));
                }
            }
        }

        public double TimeInterval => timeResolutionInterval.ActualValueInSecondsD;

        /// <summary>
        /// Overview samples per trace: interval seconds times the rate, rounded up, with a minimum
        /// of one. For 0.0125 s at 1000 Hz the product is 12.5, giving 13; for 0.0005 s it is 0.5,
        /// giving 1.
        /// </summary>
        private int TimeSamplePoints
        {
            get
            {
                double samplePoints = timeResolutionInterval.ActualValueInSecondsD * (double)electrodeSampleRate;

                if (samplePoints < 1)
                    return 1;

                return (int)Math.Ceiling(samplePoints);
            }
        }

        /// <summary>
        /// X range of an overview trace, from 0 to the interval length in seconds;
        /// ClearChannelOverview applies it when resetting traces.
        /// </summary>
        private IRange<double> TimeRangeInterval =>
            new DoubleRange(0, timeResolutionInterval.ActualValueInSecondsD);

        public List<string> TimeResolutionList => timeResolutionInterval.GetAllDescriptions();

        #endregion

        #region voltage

        public string VoltageResolution => voltageResolution.ActualDescription;

        /// <summary>
        /// Steps to the next resolution when one exists and resets the overview to its symmetric
        /// range. The VoltageRange setter already pushes the range to items with a DisplayIdent;
        /// the loop after it also sets the range on the empty slots.
        /// </summary>
        public void IncreaseVoltageResolution()
        {
            if (voltageResolution.HasSuccessor)
            {
                voltageResolution++;

                OnChanged(nameof(VoltageResolution));
                VoltageRange =
                    new DoubleRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);

                foreach (var channel in displayItems)
                {
                    channel.VoltageRange =
                      new DoubleRange(-voltageResolution.ActualValueInMicroVolt,
                          voltageResolution.ActualValueInMicroVolt);
                }
            }
        }

        /// <summary>
        /// Mirror of IncreaseVoltageResolution, one resolution step back.
        /// </summary>
        public void DecreaseVoltageResolution()
        {
            if (voltageResolution.HasPredecessor)
            {
                voltageResolution--;

                OnChanged(nameof(VoltageResolution));
                VoltageRange =
                    new DoubleRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);

                foreach (var channel in displayItems)
                {
                    channel.VoltageRange =
                        new DoubleRange(-voltageResolution.ActualValueInMicroVolt,
                            voltageResolution.ActualValueInMicroVolt);
                }
            }
        }

        /// <summary>
        /// Both the getter and the setter clone, so a caller cannot change the stored range in
        /// place. Every change has to go through the setter, which also refreshes the brush and the
        /// overview items.
        /// </summary>
        public DoubleRange VoltageRange
        {
            get { return (DoubleRange)voltageRange.Clone(); }
            protected set
            {
                voltageRange = (DoubleRange)value.Clone();
                OnChanged(nameof(VoltageRange));
                OnChanged(nameof(SpinnerBackgroundBrush));
                SetOverviewVoltageRange(voltageRange.Min, voltageRange.Max);
            }
        }

        /// <summary>
        /// Items without a DisplayIdent are empty layout slots and keep their previous range.
        /// </summary>
        protected void SetOverviewVoltageRange(double min, double max)
        {
            foreach (var displayVM in displayItems)
            {
                if (displayVM.DisplayIdent != null)
                {
                    displayVM.VoltageRange = new DoubleRange(min, max);
                }
            }
        }


        #endregion


        #endregion overview

        #region Zoom on channel

        /// <summary>
        /// Unlike UpdateOverviewDataSeries, this restarts uniform series at x = 0 and resets each
        /// trace's x range to [0, interval].
        /// </summary>
        protected void ClearChannelOverview()
        {
            foreach (var daqTrace in displayItems)
            {
                daqTrace.XAxisRange = TimeRangeInterval;
                foreach (var series in daqTrace.RenderableSeriesViewModels)
                {
                    series.DataSeries.Clear();
                    if (series.DataSeries is UniformXyDataSeries<double> uniformSeries)
                    {
                        uniformSeries.XStart = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Lock object shared with derived classes that touch the zoom series.
        /// </summary>
        protected object SyncRootZoom => syncRootZoom;


        /// <summary>
        /// The zoom series is the data of the first renderable series created in the constructor;
        /// the setter swaps that object and notifies bindings.
        /// </summary>
        public IDataSeries<double, double> ZoomChannelData

        {
            get { return (IDataSeries<double, double>)RenderableSeriesViewModels[0].DataSeries; }
            private set
            {
                RenderableSeriesViewModels[0].DataSeries = value;
                OnChanged(nameof(ZoomChannelData));
            }
        }

        public string ZoomChannelName
        {
            get { return zoomChannelName; }
            set
            {
                zoomChannelName = value;
                OnChanged(nameof(ZoomChannelName));
            }
        }

        public bool ZoomOffline
        {
            get { return zoomOffline; }
            // Switching to live (false) first clears the zoom chart, so offline data is not mixed
            // with incoming packets. AddElectrodeData appends to the zoom only while this is
            // false.
            set
            {
                if (value == false)
                {
                    ClearZoomedView();
                    OnChanged(nameof(ZoomVoltageRange));
                }

                zoomOffline = value;
                OnChanged(nameof(ZoomOffline));
            }
        }

        public ILabelProvider ZoomTimeAxisLabelFormatter => zoomTimeAxisLabelFormatter;

        public virtual string ZoomTimeResolution
        {
            get { return zoomTimeResolutionInterval.ActualDescription; }
            // Zoom counterpart of TimeResolution. After a valid change, SetZoomFifoCapacity
            // resizes the zoom FIFO without clearing it.
            set
            {
                if (zoomTimeResolutionInterval.ContainsDescription(value))
                {
                    zoomTimeResolutionInterval.SelectTimeRange(value);
                    OnChanged(nameof(ZoomTimeResolution));
                    OnChanged(nameof(ZoomTimeInterval));
                    SetZoomFifoCapacity();
                }
            }
        }

        /// <summary>
        /// Virtual so derived classes can size their zoom series differently.
        /// </summary>
        protected virtual void SetZoomFifoCapacity()
        {
            ZoomChannelData.FifoCapacity = ZoomTimeSamplePoints;
        }

        /// <summary>
        /// Reconfigures each occupied overview series for the current rate and interval. Uniform
        /// series are cleared, resized to TimeSamplePoints and given a new step. Their start
        /// continues one period after the old last x so time keeps rising: XMax 2.999 at 1000 Hz
        /// gives XStart 3.0, and an empty series (XMax NaN) restarts at 0. Other series are
        /// cleared, and FIFO ones are resized too.
        /// </summary>
        private void UpdateOverviewDataSeries()
        {
            if (displayItems == null)
            {
                return; // in derived classes like AnalogDigitalSignalControlViewModel this member still not set
            }

            //  if there are more or less displayItems than expected then the settings will be updated in SetChannelLayout
            foreach (DaqTraceDisplayViewModel daqTrace in displayItems)
            {
                if (daqTrace.DisplayIdent != null)
                {
                    // Held per trace so that trace's AddData cannot append while its series are
                    // being cleared and resized.
                    lock (daqTrace.syncLock)
                    {
                        for (int index = 0; index < daqTrace.RenderableSeriesViewModels.Count; index++)
                        {
                            IRenderableSeriesViewModel renderableSeriesViewModel =
                                daqTrace.RenderableSeriesViewModels[index];


                            if (renderableSeriesViewModel.DataSeries is UniformXyDataSeries<double> newFifoSeries)
                            {
                                // Computed before Clear, because after clearing the old last x is
                                // no longer available.
                                var newXStart = renderableSeriesViewModel.DataSeries.XMax.ToDouble().IsNaN() ? 0 :
                                    renderableSeriesViewModel.DataSeries.XMax.ToDouble() +
                                    1 / (double)ElectrodeSampleRate;
                                renderableSeriesViewModel.DataSeries.Clear();
                                renderableSeriesViewModel.DataSeries.FifoCapacity = TimeSamplePoints;


                                newFifoSeries.XStart = newXStart;
                                newFifoSeries.XStep = 1 / (double)ElectrodeSampleRate;
                            }
                            else
                            {
                                if (renderableSeriesViewModel.DataSeries.IsFifo)
                                {
                                    renderableSeriesViewModel.DataSeries.Clear();
                                    renderableSeriesViewModel.DataSeries.FifoCapacity = TimeSamplePoints;
                                }
                                else
                                {
                                    renderableSeriesViewModel.DataSeries.Clear();
                                }
                            }
                        }
                    }
                }
            }
        }

        protected double ZoomTimeInterval => zoomTimeResolutionInterval.ActualValueInSecondsD;

        /// <summary>
        /// Same rule as TimeSamplePoints, applied to the zoom interval; for example 2 s at 1000 Hz
        /// gives a zoom FIFO of 2000 points.
        /// </summary>
        protected int ZoomTimeSamplePoints
        {
            get
            {
                double samplePoints = zoomTimeResolutionInterval.ActualValueInSecondsD * (double)electrodeSampleRate;

                if (samplePoints < 1)
                    return 1;

                return (int)Math.Ceiling(samplePoints);
            }
        }

        public List<string> ZoomTimeResolutionList => zoomTimeResolutionInterval.GetAllDescriptions();

        public ILabelProvider ZoomVoltageAxisLabelFormatter => zoomVoltageAxisLabelFormatter;

        /// <summary>
        /// Recomputed on each read from the zoom resolution's unit; ZoomVoltageChanged raises its
        /// change.
        /// </summary>
        public virtual string ZoomVoltageAxisDescription => $@"Voltage ({zoomVoltageResolution.ActualUnit})";

        public string ZoomVoltageResolution => zoomVoltageResolution.ActualDescription;

        /// <summary>
        /// Moves to the next zoom resolution and resets the zoom range in place through SetMinMax.
        /// Because the range object stays the same, ZoomVoltageChanged then raises the change for
        /// ZoomVoltageRange and the axis title.
        /// </summary>
        public void IncreaseZoomVoltageResolution()
        {
            if (zoomVoltageResolution.HasSuccessor)
            {
                zoomVoltageResolution++;

                OnChanged(nameof(ZoomVoltageResolution));
                zoomVoltageRange.SetMinMax(-zoomVoltageResolution.ActualValueInMicroVolt,
                    zoomVoltageResolution.ActualValueInMicroVolt);
                ZoomVoltageChanged();
            }
        }

        /// <summary>
        /// Mirror of IncreaseZoomVoltageResolution, one step back.
        /// </summary>
        public void DecreaseZoomVoltageResolution()
        {
            if (zoomVoltageResolution.HasPredecessor)
            {
                zoomVoltageResolution--;

                OnChanged(nameof(ZoomVoltageResolution));
                zoomVoltageRange.SetMinMax(-zoomVoltageResolution.ActualValueInMicroVolt,
                    zoomVoltageResolution.ActualValueInMicroVolt);
                ZoomVoltageChanged();
            }
        }

        /// <summary>
        /// Derived classes can override this to react after the zoom voltage resolution or range is
        /// reset.
        /// </summary>
        protected virtual void ZoomVoltageChanged()
        {
            OnChanged(nameof(ZoomVoltageRange));
            OnChanged(nameof(ZoomVoltageAxisDescription));
        }

        /// <summary>
        /// Returns the stored object itself, unlike VoltageRange. The setter raises no change
        /// notification.
        /// </summary>
        public DoubleRange ZoomVoltageRange
        {
            get { return zoomVoltageRange; }
            set { zoomVoltageRange = value; }
        }

        public int? FocusedChannel
        {
            get { return focusedChannel; }
            // The setter runs in this order: clear old highlights, store the new id, highlight its
            // items and set the zoom title, rebuild the zoom under syncRootZoom, notify, and call
            // the FocusedChannelChanged hook. Setting the same value does nothing.
            set
            {
                if (focusedChannel != value)
                {
                    // clear selection in overview
                    if (focusedChannel != null)
                    {
                        var highlighted = displayItems.Where((ch) => ch.Selected);
                        foreach (var ch in highlighted)
                        {
                            ch.Selected = false;
                        }
                    }

                    // Moving from no focus to a focus first makes the zoom live, which clears it.
                    if (focusedChannel == null)
                    {
                        ZoomOffline = false;
                    }

          
                    focusedChannel = value;
                    // select new focussed channels
                    if (focusedChannel != null)
                    {
                        // The new id must be a key of idxChannelIdToDisplayVM, or the indexer
                        // throws. Setting null leaves the previous zoom title in place.
                        foreach (var ch in idxChannelIdToDisplayVM[focusedChannel.Value])
                        {
                            ch.Selected = true;
                        }
                        
                        ZoomChannelName = ChannelLayoutDescription.GetDisplayNameOfChannel(focusedChannel.Value);
                    }

                    // CopyFocusedChannelToZoomView takes this lock again on the same thread; C#
                    // locks are re-entrant for the owning thread, so this does not block.
                    lock (syncRootZoom)
                    {
                        ClearZoomedView();

                        // With acquisition stopped no packets arrive, so the zoom is filled from
                        // the overview data already held. The wait cursor covers that copy and is
                        // restored even if the copy throws.
                        if (!IsDataAcquisitionRunning)
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            try
                            {
                                CopyFocusedChannelToZoomView();
                            }
                            finally
                            {
                                Mouse.OverrideCursor = null;
                            }

                            if (!ZoomOffline)
                            {
                                // Marks the zoom offline on a thread-pool task after the copy, so
                                // AddElectrodeData then stops appending to it.
                                Task.Run(() => ZoomOffline = true);
                            }
                        }
                        else
                        {
                            // During acquisition the zoom starts empty and fills from the next
                            // packets.
                            ZoomOffline = false;
                        }
                       
                    }

                    OnChanged(nameof(FocusedChannel));

                    FocusedChannelChanged();
                }
            }
        }



        /// <summary>
        /// Empty hook for derived classes, called after each actual focus change and its
        /// notification.
        /// </summary>
        protected virtual void FocusedChannelChanged()
        {
           
        }


        /// <summary>
        ///   Take raw data and make sure, the time axis of this data is indeed on a regular grid that matches the samplerate.
        ///   Raw data can sometimes not be on the regular grid defined by the samplerate, in particular the
        ///   sample at the FIFO now can have a strange timing is the fifo is not filled, so we have to calculate again the exact
        ///   x values.
        /// </summary>

        private void CopyFocusedChannelToZoomView()
        {
            // Aligns the zoom time resolution with the overview first, so the zoom FIFO, resized
            // by that setter, has the same span as the overview series being copied.
            if (!ZoomTimeResolution.Equals(TimeResolution, StringComparison.Ordinal))
            {
                ZoomTimeResolution = TimeResolution;
            }


            lock (syncRootZoom)
            {
                if (FocusedChannel == null)
                {
                    return;
                }

                // Only the first display item of the channel is read; AddChannelDataToOverview
                // feeds every item of the same id from the same packets.
                if (idxChannelIdToDisplayVM.ContainsKey((int)FocusedChannel) &&
                    idxChannelIdToDisplayVM[(int)FocusedChannel].Any())
                {
                    DaqTraceDisplayViewModel channel = idxChannelIdToDisplayVM[(int)FocusedChannel].First();
                    for (int idx = 0; idx < channel.RenderableSeriesViewModels.Count; idx++)
                    {
                        // Uniform FIFO series are rebuilt point by point with x = XMin + i / rate,
                        // the division done in decimal before conversion. At XMin 3.0 and 1000 Hz,
                        // point 5 gets 3.005. The zoom list needs an XyDataSeries<double, double>
                        // at each such index, as the constructor provides at index 0.
                        if (channel.RenderableSeriesViewModels[idx].DataSeries is UniformXyDataSeries<double> source &&
                            source.IsFifo &&
                            source.FifoCapacity != null)
                        {
                            var target = (XyDataSeries<double, double>)RenderableSeriesViewModels[idx].DataSeries;
                            target.FifoCapacity = source.FifoCapacity;
                            target.Clear();

                            double[] x = new double[source.Count];
                            double[] y = new double[source.Count];

                            for (var i = 0; i < source.Count; i++)
                            {
                                x[i] = source.XMin.ToDouble() + ((decimal)i / ElectrodeSampleRate).ToDouble();

                                y[i] = source.YValues[i];
                            }

                            target.Append(x, y);
                        }
                        else
                        {
                            // Any other series is cloned whole and replaces the zoom series object
                            // at that index.
                            RenderableSeriesViewModels[idx].DataSeries =
                                (DataSeries<double, double>)channel.RenderableSeriesViewModels[idx].DataSeries.Clone();
                        }
                    }
                }
            }
        }

        #endregion Zoom on channel

        #endregion common properties for overview display related files (time and voltage) and zoomed display related files (time and volatage)

        #endregion properties

        #region methods

        /// <summary>
        /// Turns one packet's samples for the given channel into seconds and calibrated values and
        /// appends them to the zoom series. CalibrationData must hold an entry for the channel,
        /// because it is indexed directly; the overview path checks for the entry instead.
        /// </summary>
        protected void AddChannelDataToZoomView(int channelNumber, RawDataPacket<int> rawDataPacket)
        {
            if (rawDataPacket.Data.ContainsKey(channelNumber))
            {
                // A raw data packet can have a different length than the length that was initially defined by
                // the user by setting the frame rate.
                if (time == null || rawDataPacket.Data[channelNumber].Data.Length != time.Length)
                {
                    InitBuffers(rawDataPacket.Data[channelNumber].Data.Length);
                }

                // With From and the period in microseconds, a 1000 microsecond period puts sample
                // 3 of a packet starting at 2000000 at (2000000 + 3000) / 1000000 = 2.003 s.
                var timestep = CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(ElectrodeSampleRate);
                for (var j = 0; j < rawDataPacket.Data[channelNumber].Data.Length; j++)
                {
                    time[j] = (rawDataPacket.From + (j * timestep)) / timeBase;

                    // The raw value has the offset subtracted only when Ge2100OffsetCorrection is
                    // set, then is multiplied by the factor: raw 1200, offset 200 and factor 0.5
                    // give 500.
                    double conversionFactor = GainValues.CalibrationData[channelNumber].ConversionFactor;
                    value[j] = (rawDataPacket.Data[channelNumber].Data[j] - (GainValues.Ge2100OffsetCorrection ? GainValues.CalibrationData[channelNumber].Offset : 0))
                               * conversionFactor;

                    // When GrapheneHeadstageData is present, the same scaled value is passed
                    // through its CalcValue and the result replaces the plain value.
                    if (GainValues.GrapheneHeadstageData != null)
                    {
                        var adcValue = (rawDataPacket.Data[channelNumber].Data[j] - (GainValues.Ge2100OffsetCorrection ? GainValues.CalibrationData[channelNumber].Offset : 0))
                                        * conversionFactor;

                        value[j] = GainValues.GrapheneHeadstageData.CalcValue(adcValue);
                    }
                }

                // The shared buffers are appended whole, so their length must equal the packet's
                // sample count; InitBuffers above keeps it so.
                ZoomChannelData.Append(time, value);


            }
        }

        /// <summary>
        /// Sends each channel of the packet to every overview item mapped to it. Channels missing
        /// from the layout map or from CalibrationData are skipped, and index is passed unchanged
        /// to AddData.
        /// </summary>
        protected void AddChannelDataToOverview(int index, RawDataPacket<int> rawDataPacket)
        {
            foreach (KeyValuePair<int, DataChunk<int>> channel in rawDataPacket.Data)
            {
                if (idxChannelIdToDisplayVM.TryGetValue(channel.Key, out List<DaqTraceDisplayViewModel> displayList))
                {
                    foreach (DaqTraceDisplayViewModel displayItem in displayList)
                    {
                        if (GainValues.CalibrationData.ContainsKey(channel.Key))
                        {
                            displayItem.AddData(index, channel.Value, GainValues.CalibrationData[channel.Key], GainValues.Ge2100OffsetCorrection);
                        }
                    }
                }
            }

          
        }

        /// <summary>
        /// Clears the field directly, bypassing the FocusedChannel setter: overview highlights
        /// stay, the zoom is not cleared, and no FocusedChannel change is raised.
        /// </summary>
        public void ResetFocusedChannel()
        {
            ZoomChannelName = string.Empty;
            focusedChannel = default(int?);
        }

        /// <summary>
        /// Virtual so derived classes with more zoom series can clear those as well.
        /// </summary>
        protected virtual void ClearZoomedView()
        {
            ZoomChannelData.Clear();
        }

        /// <summary>
        /// Called from AddChannelDataToZoomView whenever the packet length changes; the previous
        /// buffer contents are dropped.
        /// </summary>
        private void InitBuffers(int bufferLenght)
        {
            // Fixed Buffer length
            time = new double[bufferLenght];
            value = new double[bufferLenght];
        }
        #endregion


        #region ctor

        /// <summary>
        /// Fills missing settings with defaults, builds the single zoom line series bound to the
        /// axis ids XAxis1 and YAxis1, then runs the setup shared with the parameterless
        /// constructor.
        /// </summary>
        protected OverviewZoomDisplayViewModel(OverviewZoomDisplaySettings displaySettings,
            int maxSecondsLimit,
            bool testMode)
        {
            TestMode = testMode;

            displaySettings.SetDefaultValuesIfNull(maxSecondsLimit, TestMode);

            // Expects the application resources to hold BranelorTrace1 as a Color; the unboxing
            // cast throws otherwise.
            Color branelorTrace1ThemeBrush = (Color)Application.Current.TryFindResource("BranelorTrace1");

            RenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>();
            var zoomRenderableSeries = new LineRenderableSeriesViewModel
            {
                ResamplingMode = ResamplingMode.MinMax,
                Stroke = branelorTrace1ThemeBrush,
                StrokeThickness = 1,
                YAxisId = "YAxis1",
                XAxisId = "XAxis1"
            };

            RenderableSeriesViewModels.Add(zoomRenderableSeries);

            // Must follow adding the series, because the init assigns ZoomChannelData through
            // RenderableSeriesViewModels[0].
            OverviewZoomDisplaySettingsInit(displaySettings);
        }

        /// <summary>
        /// Builds the same zoom series without a theme stroke and takes DaqDisplaySettings
        /// defaults; TestMode stays false here.
        /// </summary>
        protected OverviewZoomDisplayViewModel()
        {
            RenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>
            {
                new LineRenderableSeriesViewModel
                {
                    ResamplingMode = ResamplingMode.MinMax,
                    StrokeThickness = 1,
                    YAxisId = "YAxis1",
                    XAxisId = "XAxis1"
                }
            };
            OverviewZoomDisplaySettings settings = new DaqDisplaySettings();
            settings.SetDefaultValuesIfNull(TestMode);

            OverviewZoomDisplaySettingsInit(settings);
        }

        /// <summary>
        /// State shared by both constructors. The zoom series has to exist before any setter that
        /// can reach ClearZoomedView.
        /// </summary>
        private void OverviewZoomDisplaySettingsInit(OverviewZoomDisplaySettings settings)
        {
            // A starting rate lets ZoomTimeSamplePoints produce a FIFO size before any real rate
            // is set.
            electrodeSampleRate = 1000;
            electrodeAdcStepFactor = 1;

            timeResolutionInterval = settings.OverviewDisplayTimeResolutionInterval;
            voltageResolution = settings.OverviewDisplayVoltageResolutionInterval;

            voltageRange = new DoubleRange(-voltageResolution.ActualValueInMicroVolt,
                voltageResolution.ActualValueInMicroVolt);

            zoomTimeResolutionInterval = settings.ZoomDisplayTimeResolutionInterval;

            zoomTimeAxisLabelFormatter = new TimeAxisLabelFormatter();

            zoomVoltageResolution = settings.ZoomDisplayVoltageResolutionInterval;
            zoomVoltageAxisLabelFormatter = new VoltageAxisLabelFormatter(zoomVoltageResolution);

            zoomVoltageRange = new DoubleRange(-zoomVoltageResolution.ActualValueInMicroVolt,
                zoomVoltageResolution.ActualValueInMicroVolt);

            zoomOffline = false;

            var series = new XyDataSeries<double, double>
            {
                FifoCapacity = ZoomTimeSamplePoints
            };

            ZoomChannelData = series;


            // Returns at once while displayItems is still null; SetChannelLayout runs it again for
            // the real items.
            UpdateOverviewDataSeries(); // set FIFO
            // This setter marks the zoom offline and pauses the overview, and the next line
            // unpauses it. The result is an offline zoom and a running overview.
            IsDataAcquisitionRunning = false;
            IsElectrodeDataDisplayPaused = false;

            GainValues = new GalteLio.ElectrodeGains();
            IsHeadstageSelected = true;

            // The four CanExecute handlers below each return true, so the commands are always
            // enabled.
            CmdPauseOverviewDisplay = new ActionCommand(BtnPauseOverviewDisplayExecuted,
                BtnPauseOverviewDisplayCanExecute
            );
            CmdApplyToOverview = new ActionCommand(CmdApplyToOverviewExecuted,
                CmdApplyToOverviewCanExecute);
            CmdResetOverview = new ActionCommand(CmdResetOverviewExecuted, CmdResetOverviewCanExecute);
            CmdResetZoom = new ActionCommand(CmdResetZoomExecuted, CmdResetZoomCanExecute);
        }

        private bool BtnPauseOverviewDisplayCanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// While paused, AddElectrodeData skips the overview but still feeds a live zoom.
        /// </summary>
        private void BtnPauseOverviewDisplayExecuted(object obj)
        {
            IsElectrodeDataDisplayPaused = !IsElectrodeDataDisplayPaused;
        }

        private bool CmdResetOverviewCanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Restores the symmetric range of the current resolution, which turns the spinner brush
        /// white again.
        /// </summary>
        private void CmdResetOverviewExecuted(object obj)
        {
            VoltageRange =
                new DoubleRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
        }

        private bool CmdResetZoomCanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Asks the parent surface to zoom to fit, then resets the zoom voltage range in place and
        /// raises its change.
        /// </summary>
        protected virtual void CmdResetZoomExecuted(object obj)
        {
            ZoomChannelData.InvalidateParentSurface(RangeMode.ZoomToFit, true);
            zoomVoltageRange.SetMinMax(-zoomVoltageResolution.ActualValueInMicroVolt,
                zoomVoltageResolution.ActualValueInMicroVolt);
            ZoomVoltageChanged();
        }

        private bool CmdApplyToOverviewCanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Copies the zoom voltage limits to the overview; the VoltageRange setter pushes them to
        /// every occupied slot. Both operands read the same zoom range object.
        /// </summary>
        private void CmdApplyToOverviewExecuted(object obj)
        {
            VoltageRange = new DoubleRange(ZoomVoltageRange.Min, zoomVoltageRange.Max);
        }

        #endregion ctor

        #region OverviewZoomDisplaySettings

        protected void SetOverviewZoomDisplaySettings(OverviewZoomDisplaySettings overviewZoomDisplaySettings)
        {
            // Applies new settings after construction. The overview and zoom time intervals are
            // replaced as objects.
            overviewZoomDisplaySettings.SetDefaultValuesIfNull(TestMode);

            timeResolutionInterval = overviewZoomDisplaySettings.OverviewDisplayTimeResolutionInterval;
            voltageResolution = overviewZoomDisplaySettings.OverviewDisplayVoltageResolutionInterval;

            voltageRange = new DoubleRange(-voltageResolution.ActualValueInMicroVolt,
                voltageResolution.ActualValueInMicroVolt);

            zoomTimeResolutionInterval = overviewZoomDisplaySettings.ZoomDisplayTimeResolutionInterval;

            // The zoom voltage resolution is moved in place to the nearest step of the incoming
            // one instead of being replaced. This keeps the instance the zoom voltage label
            // formatter was built with, and the settings object is then given that same instance.
            zoomVoltageResolution.SetToNearestResolutionIntervalOf(overviewZoomDisplaySettings.ZoomDisplayVoltageResolutionInterval);
            overviewZoomDisplaySettings.ZoomDisplayVoltageResolutionInterval = zoomVoltageResolution;

            zoomVoltageRange = new DoubleRange(-zoomVoltageResolution.ActualValueInMicroVolt,
                zoomVoltageResolution.ActualValueInMicroVolt);


            // FIFO sizes follow the new intervals; no property change notifications are raised in
            // this method.
            ZoomChannelData.FifoCapacity = ZoomTimeSamplePoints;
            UpdateOverviewDataSeries();
        }

        #endregion

        #region AddData

        /// <summary>
        /// Two independent checks decide where a packet goes. The zoom gets data only with a
        /// focused channel and a live zoom; the overview only while not paused.
        /// </summary>
        public void AddElectrodeData(RawDataPacket<int> rawDataPacket)
        {
            if (focusedChannel != null)
            {
                if (ZoomOffline == false)
                {
                    lock (syncRootZoom)
                    {
                        // Read once under the lock; ResetFocusedChannel may null the field from
                        // another thread after the check above.
                        int? focussedChannel = focusedChannel;
                        if (focussedChannel != null)
                            AddChannelDataToZoomView((int) focussedChannel, rawDataPacket);
                    }
                }
            }

            if (IsElectrodeDataDisplayPaused == false)
            {
                AddChannelDataToOverview(0, rawDataPacket);
            }
        }


        #endregion

        #region Clear

        /// <summary>
        /// Empties both views; overrides can clear extra series.
        /// </summary>
        public virtual void Clear()
        {
            ClearChannelOverview();
            ClearZoomedView();
        }

        #endregion Clear

        #region Layoutdescription
        public IChannelLayoutDescription ChannelLayoutDescription { get; private set; }

        /// <summary>
        /// Rebuilds the overview grid row by row. Each slot gets an item, so a 2 by 3 layout yields
        /// 6 items, with slot (1,2) at index 1*3+2 = 5. Empty slots are collapsed with a null
        /// DisplayIdent, and other methods skip them.
        /// </summary>
        protected void SetChannelLayout(IChannelLayoutDescription channelLayoutDescription,
            bool enableAccelerator,
            bool enableImpossibleMode,
            bool enableHighQuality)
        {
            ChannelLayoutDescription = channelLayoutDescription;

            Rows = channelLayoutDescription.Rows;
            Cols = channelLayoutDescription.Cols;

            displayItems = new ObservableCollection<DaqTraceDisplayViewModel>();
            idxChannelIdToDisplayVM = new Dictionary<int, List<DaqTraceDisplayViewModel>>();

            for (var row = 0; row < channelLayoutDescription.Rows; row++)
            {
                for (var col = 0; col < channelLayoutDescription.Cols; col++)
                {
                    int? Ident = channelLayoutDescription.GetChannelForSlot(row, col);
                    var displayItem =
                        GetTraceDisplayViewModel(enableAccelerator, enableImpossibleMode, enableHighQuality);

                    if (Ident != null)
                    {
                        displayItem.DisplayIdent = new DisplayIdent(row, col, (int)Ident);
                        displayItem.DisplayName = channelLayoutDescription.GetDisplayNameOfChannel((int)Ident);
                        displayItem.Visibility = Visibility.Visible;
                        displayItem.VoltageRange =
                            new DoubleRange(-voltageResolution.ActualValueInMicroVolt,
                                voltageResolution.ActualValueInMicroVolt);
                        // A channel placed in several slots collects all its items under one key.
                        if (idxChannelIdToDisplayVM.ContainsKey((int)Ident))
                        {
                            idxChannelIdToDisplayVM[(int)Ident].Add(displayItem);
                        }
                        else
                        {
                            idxChannelIdToDisplayVM[(int)Ident] = new List<DaqTraceDisplayViewModel>() { displayItem };
                        }
                    }
                    else
                    {
                        displayItem.DisplayIdent = null;
                        displayItem.DisplayName = null;
                        displayItem.Visibility = Visibility.Collapsed;
                    }

                    displayItems.Add(displayItem);
                }
            }

            // Sizes the new items' series for the current rate and interval.
            UpdateOverviewDataSeries();
        }

        /// <summary>
        /// Factory hook that derived classes can override to supply their own trace view model.
        /// </summary>
        protected virtual DaqTraceDisplayViewModel GetTraceDisplayViewModel(bool enableAccelerator,
            bool enableImpossibleMode,
            bool enableHighQuality)
        {
            return new DaqTraceDisplayViewModel(enableAccelerator, enableImpossibleMode, enableHighQuality);
        }

        #endregion

        #region row and column layout parameters
        private int cols;
        public int Cols
        {
            get { return cols; }
            set
            {
                cols = value;
                OnChanged(nameof(Cols));
            }
        }

        private int rows;
        public int Rows
        {
            get { return rows; }
            set
            {
                rows = value;
                OnChanged(nameof(Rows));
            }
        }

        #endregion

        /// <summary>
        /// For each slot of the old channel, the first channel found at the same slot in the new
        /// layout is returned. A miss stores the new layout's first channel as a fallback but keeps
        /// trying later slots. For example, old channel 5 at (1,2) maps to 9 if the new layout has
        /// 9 there; if that slot is empty and the new channels are [3,4], it maps to 3. An old
        /// channel with no slots gives null.
        /// </summary>
        public static int? GetNewChannelForOldSlotOrValidChannel(IChannelLayoutDescription oldLayout,
            int oldFocusedChannel,
            IChannelLayoutDescription newLayout)
        {
            int? newFocusedChannel = null;
            foreach (Tuple<int, int> slot in oldLayout.GetSlotOfChannel(oldFocusedChannel))
            {
                if (slot != null)
                {
                    newFocusedChannel = newLayout.GetChannelForSlot(slot.Item1, slot.Item2);

                    if (newFocusedChannel != null)
                    {
                        return newFocusedChannel;
                    }
                }

                if (newLayout.Channels.Count > 0)
                {
                    newFocusedChannel = newLayout.Channels[0];
                }
            }

            return newFocusedChannel;
        }
    }
}
