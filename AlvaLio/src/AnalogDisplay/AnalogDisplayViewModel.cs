/*
 * Keeps a grid of per-channel trace view models for an analog display and feeds integer sample
 * chunks into them. SetLayout rebuilds DisplayItems from an electrode layout and fills a map from
 * hardware channel id to the displays of that channel. AddAnalogData uses that map to route each
 * chunk, converting samples into second-based timestamps and scaled values with the sample rate
 * and ADC step factor. The selected time range and the sample rate together set how many points
 * online displays keep, and voltage resolution steps set the symmetric Y range pushed to every
 * display. Until SetLayout has run the map is empty, so every incoming chunk is dropped.
 */
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using AlvaLio.WpfHelper.ChartCustomization;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using WpfTools.MVVM;

namespace AlvaLio.AnalogDisplay
{
    public class AnalogDisplayViewModel : ViewModelBase
    {
        #region Private Fields

        private decimal     auxSampleRate;
        private decimal     auxAdcStepFactor;
        private readonly    TimeResolutionIntervalBase                                  auxTimeRange;
        private             VoltageResolutionInterval                                   auxVoltageResolution;
        private             DoubleRange                                                 auxVoltageRange;
        private readonly    VoltageAxisLabelFormatter                                   auxVoltageAxisLabelFormatter;

        /// <summary>
        /// One channel can appear in several grid cells, so each key holds a list. A cell whose
        /// electrode has no hardware channel is stored under key -1 as a hidden display.
        /// </summary>
        private readonly    Dictionary<int, List<AnalogTraceDisplayViewModel>>          idxChannelIdToDisplayInfoVM;

        private             int                 rows;
        private             int                 columns;
        #endregion

        #region Private Properties

        /// <summary>
        /// Number of samples that fit in the selected window, rounded up and at least 1. For
        /// example, 0.5 s at 10000 Hz gives 5000, and 0.00005 s at 10000 Hz gives 0.5, which is
        /// raised to 1.
        /// </summary>
        private int TimeSamplePoints => (int)Math.Ceiling(Math.Max(auxTimeRange.ActualValueInSecondsD * (double)auxSampleRate, 1));

        #endregion

        #region Public Properties

        /// <summary>
        /// Changing the rate resizes the display buffers so that they still span the same time
        /// window.
        /// </summary>
        public decimal AuxSampleRate { set { if (auxSampleRate != value) { auxSampleRate = value; UpdateFifoCapacity(); OnChanged(); } } }
        public decimal AuxAdcStepFactor { set { if (auxAdcStepFactor != value) { auxAdcStepFactor = value; OnChanged(); } } }

        /// <summary>
        /// Walks DisplayItems, so empty grid cells are cleared too, unlike ClearData, which walks
        /// only the channel map.
        /// </summary>
        public void Clear()
        {
            if (DisplayItems != null)
            {
                foreach (AnalogTraceDisplayViewModel display in DisplayItems)
                {
                    display.ClearData();
                }
            }
        }

        public string AuxTimeRange
        {
            get => auxTimeRange.ActualDescription;
            set
            {
                // A description that is not in the interval's list is ignored without any change
                // notification.
                if (auxTimeRange.ContainsDescription(value))
                {
                    auxTimeRange.SelectTimeRange(value);
                    UpdateFifoCapacity();
                    OnChanged(nameof(AuxTimeRange));
                    OnChanged(nameof(AuxTimeRangeActualValueInSeconds));
                }
            }
        }

        private void UpdateFifoCapacity()
        {
            if (DisplayItems != null)
            {
                foreach (AnalogTraceDisplayViewModel display in DisplayItems)
                {
                    // Online displays keep only the newest TimeSamplePoints points, so the trace
                    // scrolls. Offline displays get null, which turns the SciChart FIFO limit off.
                    if (display.IsOnlineDisplay)
                    {
                        display.ElectrodeRawData.FifoCapacity = (int?)TimeSamplePoints;
                    }
                    else
                    {
                        display.ElectrodeRawData.FifoCapacity = null;
                    }
                }
            }
        }

        private double AuxTimeRangeActualValueInSeconds => auxTimeRange.ActualValueInSecondsD;

        public List<string> AuxTimeResolutionList => auxTimeRange.GetAllDescriptions();

        public string AuxVoltageResolution => auxVoltageResolution.ActualDescription;

        public void IncreaseAuxVoltageResolution()
        {
            // Stepping happens only when a neighbouring step exists, so at the top of the list the
            // call does nothing.
            if (auxVoltageResolution.HasSuccessor)
            {
                this.auxVoltageResolution++;
                OnChanged(nameof(AuxVoltageResolution));
                // The range is symmetric around zero, so a step of 100 µV gives -100 to 100. The
                // AuxVoltageRange setter also pushes this range to every display.
                this.AuxVoltageRange = new DoubleRange((double)-this.auxVoltageResolution.ActualValueInMicroVolt, (double)this.auxVoltageResolution.ActualValueInMicroVolt);
                OnChanged(nameof(AuxVoltageRange));
                OnChanged(nameof(AuxVoltageResolution));
                OnChanged(nameof(AuxVoltageAxisDescription));
            }
        }

        public void DecreaseAuxVoltageResolution()
        {
            // Mirrors IncreaseAuxVoltageResolution, and does nothing at the lowest step.
            if (auxVoltageResolution.HasPredecessor)
            {
                this.auxVoltageResolution--;
                OnChanged(nameof(AuxVoltageResolution));
                this.AuxVoltageRange = new DoubleRange((double)-this.auxVoltageResolution.ActualValueInMicroVolt, (double)this.auxVoltageResolution.ActualValueInMicroVolt);
                OnChanged(nameof(AuxVoltageRange));
                OnChanged(nameof(AuxVoltageResolution));
                OnChanged(nameof(AuxVoltageAxisDescription));
            }
        }

        public DoubleRange AuxVoltageRange
        {
            get => this.auxVoltageRange;
            set
            {
                // Besides storing the value, this applies it to each existing display. The
                // constructor calls it before DisplayItems exists, which the null check in
                // SetVoltageAxis allows.
                this.auxVoltageRange = value;
                SetVoltageAxis(this.auxVoltageRange);
                OnChanged(nameof(AuxVoltageRange));
            }
        }

        public ILabelProvider AuxVoltageAxisLabelFormatter => auxVoltageAxisLabelFormatter;

        /// <summary>
        /// The axis title follows the unit of the current resolution step.
        /// </summary>
        public string AuxVoltageAxisDescription => $"Voltage ({this.auxVoltageResolution.ActualUnit})";

        public ObservableCollection<AnalogTraceDisplayViewModel> DisplayItems { get; set; }

        public int Rows
        {
            get => rows;

            private set
            {
                rows = value;
                OnChanged();
            }
        }

        public int Columns
        {
            get => columns;

            private set
            {
                columns = value;
                OnChanged();
            }
        }

        #endregion

        #region Construction

        public AnalogDisplayViewModel(TimeResolutionIntervalBase auxDisplayTimeRange, VoltageResolutionInterval auxDisplayVoltageResolutionInterval)
        {
            this.auxTimeRange = auxDisplayTimeRange;
            this.auxVoltageResolution = auxDisplayVoltageResolutionInterval;

            // DisplayItems is still null at this point, so this only stores the range.
            this.AuxVoltageRange = new DoubleRange((double)-this.auxVoltageResolution.ActualValueInMicroVolt, (double)this.auxVoltageResolution.ActualValueInMicroVolt);
            this.auxVoltageAxisLabelFormatter = new VoltageAxisLabelFormatter(this.auxVoltageResolution);

            DisplayItems = new ObservableCollection<AnalogTraceDisplayViewModel>();

            this.idxChannelIdToDisplayInfoVM = new Dictionary<int, List<AnalogTraceDisplayViewModel>>();

            // Before any layout is set, the grid is 1 by 1 with no items.
            Rows = 1;
            Columns = 1;
        }
        #endregion

        #region Public Methods

        private void SetVoltageAxis(DoubleRange VoltageRange)
        {
            if (DisplayItems != null)
            {
                foreach (AnalogTraceDisplayViewModel display in DisplayItems)
                {
                    // Displays without a VoltageRange are skipped.
                    display.VoltageRange?.SetMinMax(VoltageRange.Min, VoltageRange.Max);
                }
            }
        }

        public void SetTimeRange(double from, double to)
        {
            // Every display gets the same X window, in seconds, as used by ProcessDataChunk.
            foreach (AnalogTraceDisplayViewModel display in DisplayItems)
            {
                display.XAxisRange = new DoubleRange(from, to);
            }
        }


        private Tuple <IEnumerable<double>, IEnumerable<double>> ProcessDataChunk(DataChunk<int> chunk)
        {
            List<double> timestampList = new List<double>();
            List<double> valueList = new List<double>();

            // At 20000 Hz each sample advances 0.00005 s. A chunk stamped 2,000,000 µs starts at
            // 2.0 s, and a sample of 100 with step 0.5 becomes 50.
            double addSecForDataPoint = 1 / (double)auxSampleRate;
            double adcStep = (double)auxAdcStepFactor;

            double timestamp = chunk.TimeStamp / 1000000.0; //[µs] --> [s]
            foreach (int sample in chunk.Data)
            {
                timestampList.Add(timestamp);

                valueList.Add(sample * adcStep);
                timestamp = timestamp + addSecForDataPoint;
            }
            // Both lists have one entry per sample in the same order.
            return new Tuple<IEnumerable<double>, IEnumerable<double>>(timestampList, valueList);
        }

        public void AddAnalogData(Dictionary<int, DataChunk<int>> data)
        {
            foreach (KeyValuePair<int, DataChunk<int>> idToDataChunk in data)
            {
                // Chunks for channels that have no display in the current layout are dropped.
                if (!idxChannelIdToDisplayInfoVM.ContainsKey(idToDataChunk.Key))
                {
                    continue;
                }

                // The conversion runs once per chunk, and the result is shared by all displays of
                // that channel.
                Tuple<IEnumerable<double>, IEnumerable<double>> timestampsAndValues = ProcessDataChunk(idToDataChunk.Value);

                foreach (AnalogTraceDisplayViewModel display in idxChannelIdToDisplayInfoVM[idToDataChunk.Key])
                {
                    if (timestampsAndValues.Item1.Any()) // nothing to do if the data chunk is empty
                    {
                        if (display.ElectrodeRawData.Count > 0)  // end all existing channels with a NaN in order to draw now a gap
                        {
                            // The gap point reuses the last existing X value, so X stays
                            // non-decreasing while the NaN Y breaks the line.
                            display.ElectrodeRawData.XValues.Add(display.ElectrodeRawData.XValues.Last());
                            display.ElectrodeRawData.YValues.Add(double.NaN);
                        }

                        display.ElectrodeRawData.Append(timestampsAndValues.Item1, timestampsAndValues.Item2);
                    }
                }
            }
        }

        /// <summary>
        /// Clears all data of each display.
        /// </summary>
        public void ClearData()
        {
            // Only displays registered in the channel map are cleared, so empty cells are left
            // untouched.
            foreach (var viewModelList in this.idxChannelIdToDisplayInfoVM)
            {
                foreach (var viewModel in viewModelList.Value)
                {
                    viewModel.ClearData();
                }
            }
        }

        public void SetLayout(MeaLayout meaLayout, long from, bool isOnlineDisplay)
        {
            // All layout lookups use layer 0.
            Rows    = meaLayout.DisplayGridRows(0);
            Columns = meaLayout.DisplayGridColumns(0);

            // Both the old displays and the old channel mapping are dropped before the grid is
            // rebuilt.
            this.DisplayItems.Clear();
            this.idxChannelIdToDisplayInfoVM.Clear();

            // Every cell adds exactly one item, so a cell's index in DisplayItems is row * Columns
            // + col.
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    int electrodeId = meaLayout.GetElectrodeIDFromRowCol(row, col, 0);

                    AnalogTraceDisplayViewModel displayInfo = new AnalogTraceDisplayViewModel(isOnlineDisplay);

                    // -1 marks a cell with no electrode. It still gets a placeholder item with a
                    // null ident so that grid positions stay aligned.
                    if (electrodeId != -1)
                    {
                        int channelId = meaLayout.GetHardwareID(0, electrodeId);
                        displayInfo.DisplayIdent    = new DisplayIdent(row, col, channelId);
                        // An electrode without a hardware channel still takes its cell but is
                        // hidden.
                        displayInfo.Visibility  = channelId == -1 ? Visibility.Hidden : Visibility.Visible;
                        displayInfo.VoltageRange = new DoubleRange((double)-this.auxVoltageResolution.ActualValueInMicroVolt, (double)this.auxVoltageResolution.ActualValueInMicroVolt);
                        // This placeholder window is replaced by the SetTimeRange call at the end
                        // of this method.
                        displayInfo.XAxisRange   = new DoubleRange(0, 10);
                        displayInfo.DisplayName = meaLayout.GetNameFromElectrodeId(electrodeId, 0);

                        this.DisplayItems.Add(displayInfo);

                        // add display info to dictionary for mapping of channels to displays
                        if (this.idxChannelIdToDisplayInfoVM.ContainsKey(channelId))
                        {
                            this.idxChannelIdToDisplayInfoVM[channelId].Add(displayInfo);
                        }
                        else
                        {
                            this.idxChannelIdToDisplayInfoVM[channelId] = new List<AnalogTraceDisplayViewModel> { displayInfo };
                        }
                    }
                    else
                    {
                        displayInfo.DisplayIdent = null;
                        this.DisplayItems.Add(displayInfo);
                    }
                }
            }

            // For example, a start of 5 with a 2 s range gives a window from 5 to 7.
            SetTimeRange(from, from + auxTimeRange.ActualValueInSecondsD);
            // Runs after the new items exist, so that their buffers are sized for the current rate
            // and window.
            UpdateFifoCapacity();
        }
        #endregion
    }
}
