/*
 * Drives the multiwell overview grid through two linked structures: a flat collection of trace
 * view models, one per grid cell, and an index from hardware ID to the traces that show that
 * channel. SetLayout or OldSetLayout must run first to build both. AddElectrodeRawData then turns
 * each packet's raw integer samples into time/value pairs with GetDataTrace and appends them to
 * every trace indexed under that hardware ID. Changing the time window or sample rate clears all
 * traces and resizes their FIFO buffers. Stepping the voltage resolution pushes a symmetric Y
 * range to each trace.
 */
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using WelraTra.Helper;
using GalteLio;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using WpfTools.MVVM;

namespace AlvaLio.DaqOverviewDisplay
{
    public class DaqOverviewDisplayViewModel : ViewModelBase
    {

        /// <summary>
        /// Filled together with DaqOverviewDisplayItems by the layout methods, and cleared when
        /// they rebuild. Entries are lists because more than one cell can show the same hardware
        /// ID. AddElectrodeRawData skips any hardware ID that is not a key here.
        /// </summary>
        private Dictionary<int, List<TraceDisplayViewModel>> idxChannelIdToDisplayInfoVM;

        /// <summary>
        /// Gets or sets the DaqOverviewDisplayItems
        /// </summary>
        public ObservableCollection<TraceDisplayViewModel> DaqOverviewDisplayItems { get; set; }

        private int rows;
        /// <summary>
        /// Gets or sets the row
        /// </summary>
        public int Rows
        {
            get { return rows; }
            set
            {
                rows = value;
                OnChanged("Rows");
            }
        }

        private int columns;
        /// <summary>
        /// Gets or sets the columns
        /// </summary>
        public int Columns
        {
            get { return columns; }
            set
            {
                columns = value;
                OnChanged("Columns");
            }
        }

        private decimal electrodeSampleRate;

        /// <summary>
        /// Gets or sets the ElectrodeSampleRate
        /// </summary>
        public decimal ElectrodeSampleRate
        {
            get { return electrodeSampleRate; }
            set
            {
                // Setting the same rate again does nothing, so buffered data is not cleared
                // needlessly.
                if (electrodeSampleRate != value)
                {
                    electrodeSampleRate = value;
                    // Points already held were placed on the time axis using the old rate, so they
                    // are dropped before the FIFO is resized.
                    ClearElectrodeData();
                    // The FIFO holds exactly one time window of samples, rounded: a 0.5 s window
                    // at 20000 Hz gives 10000 points. Until a rate is set, the rate is 0 and the
                    // length is 0.
                    int fifoLength = (int)Math.Round(timeResolutionInterval.ActualValueInSeconds * ElectrodeSampleRate);
                    SetTimeAxisFifo(fifoLength);
                    OnChanged("ElectrodeSampleRate");
                }
            }
        }

        private decimal electrodeAdcStepFactor;

        /// <summary>
        /// Gets or sets the ElectrodeAdcStepFactor
        /// </summary>
        public decimal ElectrodeAdcStepFactor
        {
            get { return electrodeAdcStepFactor; }
            set
            {
                // Stores the value and notifies only on change.
                if (electrodeAdcStepFactor != value)
                {
                    electrodeAdcStepFactor = value;
                    OnChanged("ElectrodeAdcStepFactor");
                }
            }
        }

        private bool isMultiWell;

        /// <summary>
        /// Gets or sets whether the layout is a multiwell layout
        /// </summary>
        public bool IsMultiWell
        {
            get { return isMultiWell; }
            set
            {
                isMultiWell = value;
                OnChanged("IsMultiWell");
            }
        }

        /// <summary>
        /// A stepping interval moved by ++ and --. Its current value sets the symmetric Y range
        /// given to new traces in SetLayout.
        /// </summary>
        protected VoltageResolutionInterval voltageResolution;
        /// <summary>
        /// Gets the interval of the actual voltage resolution
        /// </summary>
        public string VoltageResolution
        {
            get
            {
                return voltageResolution.ActualDescription;
            }
        }
        /// <summary>
        /// Gets the interval itself
        /// </summary>
        public VoltageResolutionInterval ActualVoltageResolutionInterval
        {
            get { return voltageResolution; }
        }

        /// <summary>
        /// Increases the voltage range, i.e., the range is enlarged from -100muV....+100muV to -500muV...+500muV
        /// </summary>
        public void IncreaseVoltageResolution()
        {
            // At the largest interval there is no successor, so the call does nothing and no
            // notification is raised.
            if (voltageResolution.HasSuccessor)
            {
                voltageResolution++;
                OnChanged("VoltageResolution");
                // The Y range is symmetric around zero. A current value of 500 µV gives -500 to
                // +500.
                SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
            }
        }

        /// <summary>
        /// Decreases the voltage range 
        /// </summary>
        public void DecreaseVoltageResolution()
        {
            // At the smallest interval there is no predecessor, so the call does nothing.
            if (voltageResolution.HasPredecessor)
            {
                voltageResolution--;
                OnChanged("VoltageResolution");
                SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
            }
        }

        /// <summary>
        /// Sets the voltage range with a min and max value
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public void SetVoltageRange(double min, double max)
        {
            // Traces whose VoltageRange is null are skipped. The others have their existing range
            // object updated in place through SetMinMax.
            foreach (TraceDisplayViewModel traceDisplayViewModel in DaqOverviewDisplayItems)
            {
                if (traceDisplayViewModel.VoltageRange != null)
                {
                    IRange<double> voltage = new DoubleRange { Min = min, Max = max };
                    traceDisplayViewModel.VoltageRange.SetMinMax(voltage.Min, voltage.Max);
                }
            }
            // Raised for the whole collection because the ranges were changed inside the items.
            OnChanged("DaqOverviewDisplayItems");
        }



        private TimeResolutionInterval timeResolutionInterval;
        /// <summary>
        /// Gets or sets the description of the actual time resolution
        /// </summary>
        public string TimeResolution
        {
            get
            {
                return timeResolutionInterval.ActualDescription;
            }
            set
            {
                // A description that is not in the interval's list is ignored silently, and the
                // data and FIFO stay as they are.
                if (timeResolutionInterval.ContainsDescription(value))
                {
                    timeResolutionInterval.SelectTimeRange(value);
                    // Clearing before resizing keeps the traces from mixing points collected under
                    // the old window length.
                    ClearElectrodeData();
                    int fifoLength = (int)Math.Round(timeResolutionInterval.ActualValueInSeconds * ElectrodeSampleRate);
                    SetTimeAxisFifo(fifoLength);
                    // TimeRangeInterval and TimeInterval both derive from the selected window, so
                    // they are notified along with TimeResolution.
                    OnChanged("TimeResolution");
                    OnChanged("TimeRangeInterval");
                    OnChanged("TimeInterval");
                }
            }
        }
        /// <summary>
        /// Gets the actual time interval in seconds
        /// </summary>
        public double TimeInterval
        {
            get
            {
                return timeResolutionInterval.ActualValueInSecondsD;
            }
        }

        public IRange TimeRangeInterval
        {
            get
            {
                // The range always starts at 0 and spans the selected window, so a 10 s window
                // gives 0 to 10.
                IRange timeRange = new DoubleRange(0, timeResolutionInterval.ActualValueInSecondsD);
                return timeRange;
            }
        }

        /// <summary>
        /// Gets a list of all discription for time resolution
        /// </summary>
        public List<string> TimeResolutionList
        {
            get
            {
                return timeResolutionInterval.GetAllDescriptions();
            }
        }


        /// <summary>
        /// Sets the gain values which are used for calibration of the raw data.
        /// </summary>
        public ElectrodeGains GainValues { get; set; }


        /// <summary>
        /// Sets the time axis to a FIFO of the given length.
        /// </summary>
        public void SetTimeAxisFifo(int fifoLength)
        {
            // Sets the capacity of each trace's XyDataSeries. Once a series is full it discards
            // its oldest points, so each trace keeps at most fifoLength samples.
            foreach (TraceDisplayViewModel traceDisplayViewModel in DaqOverviewDisplayItems)
            {
                traceDisplayViewModel.ElectrodeRawData.FifoCapacity = fifoLength;
            }
        }

        /// <summary>
        /// Sets the new TimeRange of Axis 
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void SetXAxisRange(double from, double to)
        {
            foreach (TraceDisplayViewModel traceDisplayViewModel in DaqOverviewDisplayItems)
            {
                // A separate range object is created for each trace rather than one shared
                // instance.
                IRange<double> xAxisRange = new DoubleRange(from, to);
                traceDisplayViewModel.XAxisRange = xAxisRange;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DaqOverviewDisplayViewModel()
        {
            // Both collections are created before any setter or layout call can use them.
            DaqOverviewDisplayItems = new ObservableCollection<TraceDisplayViewModel>();
            idxChannelIdToDisplayInfoVM = new Dictionary<int, List<TraceDisplayViewModel>>();

            // The grid starts at 1 × 1 until a layout is applied.
            Rows = 1;
            Columns = 1;

            voltageResolution = new VoltageResolutionInterval();
            timeResolutionInterval = new TimeResolutionInterval(10, false);
        }


        /// <summary>
        /// Converts chunks of raw samples into parallel lists of X values in seconds and calibrated
        /// Y values. Each X is the chunk key divided by 1,000,000 plus the sample index divided by
        /// the sample rate. For example, key 2,000,000 at 1000 Hz gives index 3 an X of 2.003. Each
        /// Y is (raw − Offset) × ConversionFactor, so raw 520 with offset 512 and factor 0.5 gives
        /// 4.0. A sample rate of 0 makes every X after index 0 infinite or NaN.
        /// </summary>
        public static Tuple<IEnumerable<double>, IEnumerable<double>> GetDataTrace(
            Dictionary<long, int[]> channelData,
            decimal sampleRate,
            ChannelCalibrationData calibrationData)
        {
            List<double> arraryOfX = new List<double>();
            List<double> arraryOfY = new List<double>();
            // prepare arrays arraryOfX and arraryOfY to contain all channel signal data
            foreach (var chunk in channelData)
            {
                // Before a new chunk is added, the last Y of the previous chunk is overwritten
                // with NaN. SciChart then draws a gap instead of joining the two chunks with a
                // line. This cannot happen with a single chunk.
                if (arraryOfY.Count > 0)
                {
                    arraryOfY[arraryOfY.Count - 1] = double.NaN;
                }

                // points
                for (int i = 0; i < chunk.Value.Length; i++)
                {

                    arraryOfX.Add((i * 1.0 / (double)sampleRate) + (chunk.Key / 1000000.0));
                }

                // signal
                for (int i = 0; i < chunk.Value.Length;)
                {

                    var chunkElement = chunk.Value[i];

                    arraryOfY.Add(((chunkElement) - calibrationData.Offset) * calibrationData.ConversionFactor);

                    ++i;
                }
            }

            return new Tuple<IEnumerable<double>, IEnumerable<double>>(arraryOfX, arraryOfY);
        }

        /// <summary>
        /// Adds Range Values of electrode to "electrodeRawData in raw data format electrode" 
        /// </summary>
        /// <param name="rawDataPacket"></param>
        public void AddElectrodeRawData(RawDataPacket<int> rawDataPacket)
        {
            // Packets are dropped entirely unless the last SetLayout judged the layout to be
            // multiwell.
            if (!IsMultiWell)
            {
                return;
            }

            foreach (KeyValuePair<int, DataChunk<int>> keyValuePairHWIDDataChunk in rawDataPacket.Data)
            {
                int hwid = keyValuePairHWIDDataChunk.Key;

                // Each hardware ID's chunk is wrapped as a one-entry dictionary keyed by the
                // packet's start time. GetDataTrace therefore sees one chunk per call and never
                // inserts a NaN gap within a packet.
                Dictionary<long, int[]> channelData = new Dictionary<long, int[]>
                {
                    { rawDataPacket.From, keyValuePairHWIDDataChunk.Value.Data }
                };

                // Channels that have no trace are skipped before any conversion work is done.
                if (!idxChannelIdToDisplayInfoVM.ContainsKey(hwid))
                {
                    continue;
                }
                // GainValues must be assigned before data arrives. Calibration is looked up by the
                // same hardware ID used for the index.
                Tuple<IEnumerable<double>, IEnumerable<double>> result = GetDataTrace(channelData, ElectrodeSampleRate, GainValues.CalibrationData[hwid]);

                foreach (TraceDisplayViewModel traceDisplayViewModel in idxChannelIdToDisplayInfoVM[hwid])
                {
                    // An empty chunk produces no points, so nothing is appended.
                    if (result.Item1.Any())
                    {
                        // Without headstage data, the calibrated values are appended as they are.
                        // Otherwise each value is passed through CalcValue before it is appended.
                        // That mapping is recomputed for every trace that shares the hardware ID.
                        if (GainValues.GrapheneHeadstageData==null)
                        {
                            traceDisplayViewModel.ElectrodeRawData.Append(result.Item1, result.Item2);
                        }
                        else
                        {
                            double[] data = result.Item2.ToArray();
                            for (int i = 0; i < data.Length; i++)
                            {
                                data[i] = GainValues.GrapheneHeadstageData.CalcValue(data[i]);
                            }
                            traceDisplayViewModel.ElectrodeRawData.Append(result.Item1, data);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Returns a trace display view model for the hard wear ID able to checked if the HwID is regiter before mouse over is made 
        /// </summary>
        /// <param name="displayIdent"></param>
        /// <returns>trace display view model</returns>
        public TraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            if (idxChannelIdToDisplayInfoVM.ContainsKey(displayIdent.HardwareID))
            {
                // When several traces share the hardware ID, the first one registered is returned.
                // An unregistered ID gives null.
                return idxChannelIdToDisplayInfoVM[displayIdent.HardwareID].FirstOrDefault();
            }

            return null;
        }


        /// <summary>
        /// Sets the layout of the visualization.
        /// </summary>
        /// <param name="meaLayout"></param>
        /// <param name="arrayIndex"></param>
        /// <param name="timeOffsetInMilliSec"></param>
        /// <param name="timeIntervalInMilliSec"></param>
        /// <param name="voltageRange"></param>
        public void OldSetLayout(MeaLayout meaLayout, int arrayIndex, int timeOffsetInMilliSec, int timeIntervalInMilliSec, VoltageResolutionInterval voltageRange)
        {
            // Builds a Rows × Columns grid in row-major order for a single array. It uses the
            // voltage interval and time window passed in, not the instance's own settings.
            Rows = meaLayout.DisplayGridRows(arrayIndex);
            Columns = meaLayout.DisplayGridColumns(arrayIndex);

            DaqOverviewDisplayItems.Clear();
            idxChannelIdToDisplayInfoVM.Clear();
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    int electrodeID = meaLayout.GetElectrodeIDFromRowCol(row, col, arrayIndex);

                    TraceDisplayViewModel newVm = new TraceDisplayViewModel();



                    // Cells with no electrode (-1) still get an item with a null DisplayIdent, so
                    // the collection's order keeps lining up with grid positions.
                    if (electrodeID != -1)
                    {
                        int hwid = meaLayout.GetHardwareID(arrayIndex, electrodeID);
                        DisplayIdent displayIdent = new DisplayIdent(row, col, hwid);
                        newVm.DisplayIdent = displayIdent;
                        // A hardware ID of -1 hides the cell, but the item is still indexed under
                        // the key -1.
                        newVm.Visibility = ((hwid == -1) ? Visibility.Hidden : Visibility.Visible);
                        newVm.VoltageRange = new DoubleRange(-(double)(voltageRange.ActualValueInMicroVolt), (double)(voltageRange.ActualValueInMicroVolt));
                        // Milliseconds are converted to seconds: offset 500 with interval 1000
                        // gives an X range of 0.5 to 1.5.
                        newVm.XAxisRange = new DoubleRange((timeOffsetInMilliSec / 1000.0), ((timeOffsetInMilliSec + timeIntervalInMilliSec) / 1000.0));
                        newVm.DisplayName = meaLayout.GetNameFromElectrodeId(electrodeID, arrayIndex);
                        DaqOverviewDisplayItems.Add(newVm);

                        if (idxChannelIdToDisplayInfoVM.ContainsKey(hwid))
                        {
                            idxChannelIdToDisplayInfoVM[hwid].Add(newVm);
                        }
                        else
                        {
                            idxChannelIdToDisplayInfoVM[hwid] = new List<TraceDisplayViewModel>() { newVm};
                        }

                    }
                    else
                    {
                        newVm.DisplayIdent = null;
                        DaqOverviewDisplayItems.Add(newVm);
                    }
                }
            }
        }


        /// <summary>
        /// Sets the layout of the visualization.
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="meaLayout"></param>
        /// <param name="selectedArrayIndex"></param>

        public void SetLayout(DeviceID deviceID, MeaLayout meaLayout, int selectedArrayIndex)
        {
            // The layout counts as multiwell only if it reports more than one array and more than
            // one array name passes the ME2100 headstage serial check.
            if(meaLayout.HasValidMultiWellInfo)
            {
                IsMultiWell = meaLayout.MultiWellInfo.NumberOfArrays > 1
                    && meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.FindAll(el => Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(el.ArrayName)).Count > 1;
            }else{
                // Returning here leaves the existing grid, items and index untouched. Later
                // packets are still ignored because IsMultiWell is false.
                IsMultiWell=false;
                return;
            }

            int rows, columns;
            Dictionary<Tuple<int,int>,Tuple<int,int>> dict;
            (rows, columns, dict) = ComputeGridMapping(meaLayout, deviceID.IsScuMultiInstance());
            Rows = rows;
            Columns = columns;

            DaqOverviewDisplayItems.Clear();
            idxChannelIdToDisplayInfoVM.Clear();
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    // Cells missing from the map add no item at all. The collection can therefore
                    // hold fewer than Rows × Columns entries, unlike in OldSetLayout.
                    if (dict.ContainsKey(new Tuple<int,int>(row, col)))
                    {
                        int arrayIndex = dict[new Tuple<int, int>(row, col)].Item1;
                        int hwid = dict[new Tuple<int, int>(row, col)].Item2;
                        int electrodeID = meaLayout.GetElectrodeFromHardwareID(hwid).ID;

                        TraceDisplayViewModel newVm = new TraceDisplayViewModel();

                        if (electrodeID != -1)
                        {
                            DisplayIdent displayIdent = new DisplayIdent(row, col, hwid);
                            newVm.DisplayIdent = displayIdent;
                            newVm.Visibility = ((hwid == -1) ? Visibility.Hidden : Visibility.Visible);
                            newVm.VoltageRange = new DoubleRange(-(double)(this.voltageResolution.ActualValueInMicroVolt),
                                                                 (double)(voltageResolution.ActualValueInMicroVolt));
                            // New traces get the same FIFO length that SetTimeAxisFifo would give,
                            // computed from the current rate and time window.
                            newVm.ElectrodeRawData.FifoCapacity = (int)Math.Round(ElectrodeSampleRate * timeResolutionInterval.ActualValueInSeconds);
                            // For SCU devices the name gets a one-based array prefix, so array
                            // index 2 gives "3-" before the electrode name.
                            if (deviceID != null && deviceID.IsScuDevice())
                            {
                                newVm.DisplayName = (arrayIndex + 1) + "-" + meaLayout.GetNameFromElectrodeId(electrodeID, arrayIndex);
                            }
                            else
                            {
                                newVm.DisplayName = meaLayout.GetNameFromElectrodeId(electrodeID, arrayIndex);
                            }
                            DaqOverviewDisplayItems.Add(newVm);

                            if (idxChannelIdToDisplayInfoVM.ContainsKey(hwid))
                            {
                                idxChannelIdToDisplayInfoVM[hwid].Add(newVm);
                            }
                            else
                            {
                                idxChannelIdToDisplayInfoVM[hwid] = new List<TraceDisplayViewModel>() { newVm };
                            }
                        }
                        else
                        {
                            newVm.DisplayIdent = null;
                            DaqOverviewDisplayItems.Add(newVm);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Sizes the grid from the count of available electrodes and places each available hardware
        /// ID, in list order, at the cell that the mapping function returns for its position. The
        /// count and the list length come from separate calls. Tuple keys compare by value, so the
        /// new Tuple lookups in SetLayout find these entries. If two positions map to the same
        /// cell, the later one overwrites the earlier.
        /// </summary>
        private static (int,int,Dictionary<Tuple<int,int>,Tuple<int,int>>) ComputeGridMapping(MeaLayout meaLayout,bool isScuMultiInstance){
            int numberOfAvailableElectrodes = meaLayout.GetNumberOfAllAvailableElectrodes(isScuMultiInstance);
            List<int> availableHardwareEntries = meaLayout.GetAvailableElectrodeHardwareIDs();

            var tuple=ChannelLayout.OptimalRectangularGridMapping(numberOfAvailableElectrodes);
            Dictionary<Tuple<int,int>,Tuple<int,int>> dict=new Dictionary<Tuple<int,int>,Tuple<int,int>>();
            for(int i=0;i< availableHardwareEntries.Count;i++){
                var coord=tuple.Item3(i);
                dict[coord]=new Tuple<int,int>(
                    meaLayout.GetArrayFromHardwareID(availableHardwareEntries[i]),
                    availableHardwareEntries[i]);
            }
            return (tuple.Item1,tuple.Item2,dict);
        }

        /// <summary>
        ///  Clears Electrode Data
        /// </summary>
        public void ClearElectrodeData()
        {
            // Clears every grid item, including those with no DisplayIdent.
            foreach (TraceDisplayViewModel traceDisplayViewModel in DaqOverviewDisplayItems)
            {
                traceDisplayViewModel.ClearData();
            }
        }


        /// <summary>
        /// Clears Electrode Data with given hwid
        /// </summary>
        /// <param name="hwid"></param>
        public void ClearElectrodeData(int hwid)
        {
            // Uses the dictionary indexer, so a hardware ID that is not registered throws
            // KeyNotFoundException.
            foreach(TraceDisplayViewModel viewModel in idxChannelIdToDisplayInfoVM[hwid])
            {
                viewModel.ClearData();
            }
        }
    }
}
