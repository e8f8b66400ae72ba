/*
 * Holds the grid of per-channel trace view models for an overview display and routes incoming raw
 * samples to them. SetLayout, or OldSetLayout, rebuilds DaqOverviewDisplayItems in row-major order
 * together with a lookup from hardware ID to the traces showing that channel. AddElectrodeRawData
 * uses that lookup and GetDataTrace to turn each packet into x/y points, which are appended to
 * each matching trace's FIFO series. The sample rate and the selected time window together fix
 * each FIFO's capacity, so changing either one clears the stored data and resizes every FIFO.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using AlvaLio.Common;
using SciChart.Data.Model;
using WpfTools.MVVM;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using Branelor.DeviceTools;

namespace AlvaLio
{
	public class DaqOverviewDisplayViewModel : ViewModelBase
	{
        /// <summary>
        /// Maps a hardware ID to every trace that shows it. The layout methods append to the list
        /// when an ID appears again. Only IDs entered here receive data or can be cleared singly.
        /// </summary>
        private Dictionary<int, List<TraceDisplayViewModel>> idxChannelIdToDisplayInfoVM;

        public ObservableCollection<TraceDisplayViewModel> DaqOverviewDisplayItems { get; set; }

        private int rows;
        private int columns;

        private decimal electrodeSampleRate;

        public decimal ElectrodeSampleRate
        {
            get { return electrodeSampleRate; }
            set 
            {
                if ( electrodeSampleRate != value)
                {
                    electrodeSampleRate = value;

                    // Stored points were spaced for the old rate, so they are dropped before the
                    // FIFO length is recomputed as window seconds × rate. For example, 0.5 s at
                    // 20000 Hz gives 10000 points.
                    ClearElectrodeData();

                    int xFifoLen = (int)Math.Round(timeResolutionInterval.ActualValueInSeconds * ElectrodeSampleRate);
                    this.SetTimeAxisFifo(xFifoLen);
                    this.OnChanged("ElectrodeSampleRate");
                }
            }
        }

        private decimal electrodeAdcStepFactor;
        public decimal ElectrodeAdcStepFactor
        {
            get { return electrodeAdcStepFactor; }
            set 
            {
                if ( electrodeAdcStepFactor != value)
                {
                    electrodeAdcStepFactor = value;
                    this.OnChanged("ElectrodeAdcStepFactor");
                }
            }
        }

        private bool isMultiWell;
        public bool IsMultiWell 
        {
            get { return isMultiWell; }
            set
            {
                // AddElectrodeRawData discards every packet while this is false. SetLayout sets
                // it.
                isMultiWell = value;
                this.OnChanged("IsMultiWell");
            }
        }

        #region Voltage Resolution

        protected VoltageResolutionInterval voltageResolution;
        public string VoltageResolution
        {
            get
            {
                return voltageResolution.ActualDescription;
            }
        }
        public VoltageResolutionInterval ActualVoltageResolutionInterval
        {
            get
            {
                return voltageResolution;
            }
        }
        public void IncreaseVoltageResolution()
        {
            if( voltageResolution.HasSuccessor)
            {
                // Moves to the next interval in the sequence and applies it to every trace as a
                // range symmetric around zero. For example, 50 µV becomes -50..50.
                voltageResolution++;
                this.OnChanged("VoltageResolution");
                SetVoltageRange( -voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
            }
        }
        public void DecreaseVoltageResolution()
        {
            // Counterpart of IncreaseVoltageResolution; it does nothing when there is no
            // predecessor.
            if( voltageResolution.HasPredecessor)
            {
                voltageResolution--;
                this.OnChanged("VoltageResolution");
                SetVoltageRange( -voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
            }
        }

        public void SetVoltageRange(double min, double max)
        {
            foreach (var datum in this.DaqOverviewDisplayItems)
            {
                // Traces whose VoltageRange is null are left untouched. The others keep their
                // range object and only get new bounds through SetMinMax.
                if (datum.VoltageRange != null)
                {
                    IRange<double> actualDisplayYRange = new DoubleRange();
                    actualDisplayYRange.Max = max;
                    actualDisplayYRange.Min = min;

                    datum.VoltageRange.SetMinMax(actualDisplayYRange.Min, actualDisplayYRange.Max);
                }
            }

            // Raised for the collection property so bindings re-read the items, even though the
            // collection itself has not changed.
            this.OnChanged("DaqOverviewDisplayItems");
            return;
        }

        #endregion Voltage Resolution

        #region Time resolution

        private TimeResolutionInterval timeResolutionInterval; 

        public string TimeResolution 
        {
            get
            {
                return timeResolutionInterval.ActualDescription;
            }
            set
            {
                // Descriptions not in the interval's list are ignored without any notification. A
                // valid one clears all traces and resizes their FIFOs to the new window, as the
                // ElectrodeSampleRate setter does, then notifies the three properties derived from
                // the interval.
                if ( timeResolutionInterval.ContainsDescription(value))
                {
                    timeResolutionInterval.SelectTimeRange(value);

                    ClearElectrodeData();
                    int xFifoLen = (int)Math.Round(timeResolutionInterval.ActualValueInSeconds * ElectrodeSampleRate);
                    this.SetTimeAxisFifo(xFifoLen);

                    this.OnChanged("TimeResolution");
                    this.OnChanged("TimeRangeInterval");
                    this.OnChanged("TimeInterval");
                }
            }
        }
        public double TimeInterval
        {
            get 
            { 
                return timeResolutionInterval.ActualValueInSecondsD; 
            }
        }
        /// <summary>
        /// The time axis runs from zero to the window length, and a new range object is created on
        /// each read.
        /// </summary>
        public IRange TimeRangeInterval
        {
            get
            {
                return new DoubleRange(0, timeResolutionInterval.ActualValueInSecondsD);
            }
        }

        public List<string> TimeResolutionList
        {
            get
            {
                return timeResolutionInterval.GetAllDescriptions(); 
            }
        }

        #endregion Time resolution
		
        /// <summary>
        /// Starts as a 1 × 1 grid with no items and a sample rate of 0. Items and FIFO sizes come
        /// later from SetLayout and the rate setter.
        /// </summary>
        public DaqOverviewDisplayViewModel()
        {
            this.DaqOverviewDisplayItems = new ObservableCollection<TraceDisplayViewModel>();
            this.idxChannelIdToDisplayInfoVM = new Dictionary<int, List<TraceDisplayViewModel>>();

            this.Rows = 1;
            this.Columns = 1;

            this.voltageResolution = new VoltageResolutionInterval();

            this.timeResolutionInterval = new TimeResolutionInterval(10, false);
        }

        public int Rows
        {
            get { return rows; }
            set
            {
                rows = value;
                this.OnChanged("Rows");
            }
        }

        public int Columns
        {
            get { return columns; }
            set
            {
                columns = value;
                this.OnChanged("Columns");
            }
        }

        public void SetTimeAxisFifo(int fifoLength)
        {
            foreach (TraceDisplayViewModel channelInfo in this.DaqOverviewDisplayItems)
            {
                // The same capacity is applied to every item, including placeholder cells.
                channelInfo.ElectrodeRawData.FifoCapacity = fifoLength;
            }
        }

        public void SetXAxisRange(double from, double to)
        {
            foreach (TraceDisplayViewModel channelInfo in this.DaqOverviewDisplayItems)
            {
                // Each trace gets its own range instance, so a later change to one trace's range
                // does not reach the others.
                IRange<double> xAxisRange = new DoubleRange(from, to);
                channelInfo.XAxisRange = xAxisRange;
            }
        }

        /// <summary>
        /// Flattens segments keyed by start time into a single x/y trace. Keys are divided by 1e6,
        /// so they are read as microseconds, and sample i of a segment lies at key/1e6 + i/rate
        /// seconds. For example, key 2000000 at 10000 Hz with i = 5 gives 2.0005 s. Each y value is
        /// the ADC count times the step factor.
        /// </summary>
        public Tuple<IEnumerable<double>, IEnumerable<double>> GetDataTrace(Dictionary<long, int[]> channelData, decimal electrodeSampleRate, decimal electrodeAdcStepFactor)
        {
            var xlist = new List<double>();
            var ylist = new List<double>();

            foreach (var valuepair in channelData)
            {
                var segCount = ylist.Count;
                // Before each further segment, the last y already stored is overwritten with NaN
                // so the plotted line breaks between segments. This replaces a real sample rather
                // than adding a gap point. With the single segment that AddElectrodeRawData
                // passes, this branch never runs.
                if (segCount > 0)
                {
                    ylist[segCount - 1] = double.NaN;
                }

                for (int timePointIndex = 0; timePointIndex < valuepair.Value.Length; ++timePointIndex)
                {
                    xlist.Add((double)timePointIndex * 1.0 / (double)electrodeSampleRate + valuepair.Key / 1e6);
                }

                foreach (int y in valuepair.Value)
                {
                    ylist.Add((double)((decimal)y * electrodeAdcStepFactor));
                }
            }

            return new Tuple<IEnumerable<double>, IEnumerable<double>>(xlist, ylist);
        }

        /// <summary>
        /// Converts data as Dictionary&lt;long, int[]&gt; to arrays for displaying in scichart as <see cref="IEnumerable{T}"/>
        /// </summary>
        /// <param name="rawDataPacket">rawDataPacket data convert</param>
        public void AddElectrodeRawData(RawDataPacket<int> rawDataPacket)
        {
            // Data are shown only for multi-well layouts; otherwise the whole packet is dropped.
            if ( !IsMultiWell)
            {
                return;
            }
            foreach (var hardwareIdData in rawDataPacket.Data)
            {
                var hardwareId = hardwareIdData.Key;

                // Each channel's block becomes a one-segment dictionary keyed by the packet's From
                // value, which GetDataTrace reads as microseconds.
                var measurementData = new Dictionary<long, int[]>();
                measurementData[rawDataPacket.From] = hardwareIdData.Value.Data;

                // Channels that have no trace in the current layout are skipped before any
                // conversion.
                if (this.idxChannelIdToDisplayInfoVM.ContainsKey(hardwareId) == false)
                    continue;

                var valueTuple = GetDataTrace(measurementData, ElectrodeSampleRate, ElectrodeAdcStepFactor);

                // The same points go to every trace showing this ID, and empty blocks append
                // nothing. The series keeps at most FifoCapacity points.
                foreach (TraceDisplayViewModel daqDisplayInfo in this.idxChannelIdToDisplayInfoVM[hardwareId])
                {
                    if(valueTuple.Item1.Any())
                    {
                        daqDisplayInfo.ElectrodeRawData.Append(valueTuple.Item1, valueTuple.Item2);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an instance of TraceDisplayViewModel CurrentView for the element with linker hardware id
        /// </summary>
        /// <param name="displayIdent"></param>
        /// <returns>instance of TraceDisplayViewModel CurrentView</returns>
        public TraceDisplayViewModel GetTraceViewModelForDisplay( DisplayIdent displayIdent)
        {
            // Only the first trace for the ID is returned, and null is returned when the ID is not
            // in the layout. The row and column of displayIdent are not used.
            if ( this.idxChannelIdToDisplayInfoVM.ContainsKey( displayIdent.HardwareID) )
            {
                return this.idxChannelIdToDisplayInfoVM[displayIdent.HardwareID].FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Builds a full Rows × Columns grid for one array and sets each trace's time axis from the
        /// millisecond arguments. For example, offset 500 and interval 1000 give 0.5..1.5 s. Unlike
        /// SetLayout, it sets no FIFO capacity, leaves IsMultiWell unchanged, and uses the passed
        /// voltage interval instead of the current one.
        /// </summary>
        public void OldSetLayout(MeaLayout meaLayout, int arrayIndex, int timeOffsetInMilliSec, int timeIntervalInMilliSec, VoltageResolutionInterval voltageRange)
		{
            int rows = meaLayout.DisplayGridRows(arrayIndex);
            int columns = meaLayout.DisplayGridColumns(arrayIndex);

            this.Rows = rows;
            this.Columns = columns;
            this.DaqOverviewDisplayItems.Clear();
            this.idxChannelIdToDisplayInfoVM.Clear();

            for ( int row = 0; row < this.Rows; row++)
            {
                for (int col = 0; col < this.Columns; col++)
                {
                    int electrodeId = meaLayout.GetElectrodeIDFromRowCol(row, col, arrayIndex);

                    TraceDisplayViewModel daqOverviewPlotViewModel = new TraceDisplayViewModel();
                    // A cell without an electrode (-1) still gets an item, with a null
                    // DisplayIdent, so row-major positions stay aligned. Such items are not
                    // entered in the hardware ID map.
                    if ( electrodeId != -1)
                    {
                        int hardwareID = meaLayout.GetHardwareID(arrayIndex, electrodeId);
                        var displayIdent = new DisplayIdent(row, col, hardwareID);
                        daqOverviewPlotViewModel.DisplayIdent = displayIdent;

                        // An electrode with hardware ID -1 stays in the grid but is hidden, and it
                        // is still entered in the map under -1.
                        if (hardwareID == -1)
                        {
                            daqOverviewPlotViewModel.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            daqOverviewPlotViewModel.Visibility = Visibility.Visible;
                        }
                        daqOverviewPlotViewModel.VoltageRange = new DoubleRange(-voltageRange.ActualValueInMicroVolt, voltageRange.ActualValueInMicroVolt);
                        daqOverviewPlotViewModel.XAxisRange = new DoubleRange(timeOffsetInMilliSec / 1000.0, (timeOffsetInMilliSec + timeIntervalInMilliSec) / 1000.0);
                        daqOverviewPlotViewModel.DisplayName = meaLayout.GetNameFromElectrodeId(electrodeId, arrayIndex);

                        this.DaqOverviewDisplayItems.Add(daqOverviewPlotViewModel);
                        if (this.idxChannelIdToDisplayInfoVM.ContainsKey(hardwareID))
                        {
                            this.idxChannelIdToDisplayInfoVM[hardwareID].Add(daqOverviewPlotViewModel);
                        }
                        else
                        {
                            this.idxChannelIdToDisplayInfoVM[hardwareID] = new List<TraceDisplayViewModel> { daqOverviewPlotViewModel };
                        }
                    }
                    else
                    {
                        daqOverviewPlotViewModel.DisplayIdent = null;
                        this.DaqOverviewDisplayItems.Add(daqOverviewPlotViewModel);
                    }
                }           
            }
		}

        /// <summary>
        /// Places the available hardware IDs on the grid returned by
        /// ChannelLayout.OptimalRectangularGridMapping, whose third item maps a running index to a
        /// (row, column) tuple. The grid is sized from the electrode count for the given mode,
        /// while the loop walks the available hardware ID list. Cells beyond that list therefore
        /// stay empty.
        /// </summary>
        private static (int numberOfDisplayItemsForRows, int numberOfDisplayItemsForColums,
            Dictionary<Tuple<int, int>, Tuple<int /*Array index*/, int /*hw id */ >> channelLayout ) 
            GetChannelLayout( MeaLayout meaLayout, bool isScuMultiInstanceMode)
        {
            int numberOfDisplayItems = meaLayout.GetNumberOfAllAvailableElectrodes(isScuMultiInstanceMode);
            List<int> availableHardwareIds = meaLayout.GetAvailableElectrodeHardwareIDs();
            var rectangularGridInfo = ChannelLayout.OptimalRectangularGridMapping(numberOfDisplayItems);
            var channelLayoutMapping = new Dictionary<Tuple<int, int>, Tuple<int, int>>(); // Item1: (row,col), Item2: Item1:  ArrayIndex Item2: HardwareId
            for (int i = 0; i < availableHardwareIds.Count; ++i)
            {
                var rowColum = rectangularGridInfo.Item3(i);
                channelLayoutMapping[rowColum] = new Tuple<int, int>(meaLayout.GetArrayFromHardwareID(availableHardwareIds[i]), availableHardwareIds[i]);
            }
            return (rectangularGridInfo.Item1, rectangularGridInfo.Item2, channelLayoutMapping);
        }

        public void SetLayout(DeviceID deviceID, MeaLayout meaLayout, int selectedArrayIndex )
        {
            if (meaLayout.HasValidMultiWellInfo)
            {
                // Multi-well requires more than one array, and more than one array whose name
                // passes the ME2100 headstage serial number check.
                bool isMultiWell = meaLayout.MultiWellInfo.NumberOfArrays > 1 && 
                    meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.FindAll( b => Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(b.ArrayName)).Count > 1;
                this.IsMultiWell = isMultiWell;
                // Cells missing from the returned mapping get no item at all. Unlike in
                // OldSetLayout, DaqOverviewDisplayItems can therefore hold fewer than Rows ×
                // Columns entries.
                var layout = GetChannelLayout(meaLayout, deviceID.IsScuMultiInstance());
                this.Rows = layout.numberOfDisplayItemsForRows;
                this.Columns = layout.numberOfDisplayItemsForColums;
                this.DaqOverviewDisplayItems.Clear();
                this.idxChannelIdToDisplayInfoVM.Clear();

                for (int row = 0; row < this.Rows; ++row)
                {
                    for (int col = 0; col < this.Columns; ++col)
                    {
                        if( layout.channelLayout.ContainsKey(new Tuple<int,int>(row,col)))
                        {
                            int arrayIndex = layout.channelLayout[new Tuple<int,int>(row,col)].Item1;
                            int hardwareID =  layout.channelLayout[new Tuple<int,int>(row,col)].Item2;

                            int electrodeID = meaLayout.GetElectrodeFromHardwareID(hardwareID).ID;

                            TraceDisplayViewModel daqOverviewPlotViewModel = new TraceDisplayViewModel();
                            // Electrode ID -1 yields a placeholder item with a null DisplayIdent
                            // that is kept out of the hardware ID map.
                            if (electrodeID != -1)
                            {
                                var displayIdent = new DisplayIdent(row, col, hardwareID);
                                daqOverviewPlotViewModel.DisplayIdent = displayIdent;

                                if (hardwareID == -1)
                                {
                                    daqOverviewPlotViewModel.Visibility = Visibility.Hidden;
                                }
                                else
                                {
                                    daqOverviewPlotViewModel.Visibility = Visibility.Visible;
                                }
                                daqOverviewPlotViewModel.VoltageRange = new DoubleRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
                                // The FIFO length is rate × window seconds. While
                                // ElectrodeSampleRate is still 0 this gives 0, until the rate
                                // setter resizes the FIFO.
                                daqOverviewPlotViewModel.ElectrodeRawData.FifoCapacity = (int)Math.Round( this.ElectrodeSampleRate * timeResolutionInterval.ActualValueInSeconds);
                                // For SCU devices the name is prefixed with the 1-based array
                                // index. For example, array index 1 puts "2-" before the electrode
                                // name.
                                if (deviceID != null && deviceID.IsScuDevice())
                                {
                                    daqOverviewPlotViewModel.DisplayName = $"{arrayIndex + 1}-{meaLayout.GetNameFromElectrodeId(electrodeID, arrayIndex)}";
                                }
                                else
                                {
                                    daqOverviewPlotViewModel.DisplayName = meaLayout.GetNameFromElectrodeId(electrodeID, arrayIndex);
                                }

                                this.DaqOverviewDisplayItems.Add(daqOverviewPlotViewModel);

                                if (this.idxChannelIdToDisplayInfoVM.ContainsKey(hardwareID))
                                {
                                    this.idxChannelIdToDisplayInfoVM[hardwareID].Add(daqOverviewPlotViewModel);
                                }
                                else
                                {
                                    this.idxChannelIdToDisplayInfoVM[hardwareID] = new List<TraceDisplayViewModel> { daqOverviewPlotViewModel };
                                }
                            }
                            else
                            {
                                daqOverviewPlotViewModel.DisplayIdent = null;
                                this.DaqOverviewDisplayItems.Add(daqOverviewPlotViewModel);
                            }
                        }
                    }
                }
            }
            else
            {
                // Without valid multi-well info, the existing items and map are kept; only
                // incoming data are blocked.
                this.IsMultiWell = false;
            }
        }

        public void ClearElectrodeData()
        {
            foreach (TraceDisplayViewModel datum in this.DaqOverviewDisplayItems)
            {
                datum.ClearData();
            }
        }

        public void ClearElectrodeData( int hwid)
        {
            // Clears only the traces for one hardware ID. An ID that is not in the map makes the
            // dictionary indexer throw KeyNotFoundException.
            foreach (TraceDisplayViewModel datum in this.idxChannelIdToDisplayInfoVM[hwid])
            {
                datum.ClearData();
            }
        }
    }
}
