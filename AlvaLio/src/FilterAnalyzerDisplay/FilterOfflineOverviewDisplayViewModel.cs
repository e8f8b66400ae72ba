/*
 * Turns raw and filtered electrode packets into time/value points and sends them to a grid of
 * FilterTraceDisplayViewModel cells. SetLayout must run first: it rebuilds the cell list in
 * row-major order and fills idxChannelIdToDisplayVM, the map from hardware id to cells.
 * AddElectrodeData and AddFilterData use that map to route each channel's chunk to its cells, and
 * skip channels with no cell. The visibility, axis-range and clear methods apply the same change
 * to every cell. GetAllSignificantTraceViewModels reads the same map to find cells that hold a
 * real channel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using AlvaLio.Common;
using GalteLio;
using WpfTools.MVVM;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using SciChart.Data.Model;

namespace AlvaLio.FilterAnalyzerDisplay
{
    public class FilterOfflineOverviewDisplayViewModel : ViewModelBase
    {
        #region Private Members
        /// <summary>
        /// Maps a hardware id to every cell showing it; a list is used because SetLayout appends
        /// when the same id occupies several grid positions.
        /// </summary>
        private readonly Dictionary<int, List<FilterTraceDisplayViewModel>> idxChannelIdToDisplayVM;
        private int rows;
        private int columns;
        #endregion

        #region Properties
        public ObservableCollection<FilterTraceDisplayViewModel> FilterDisplayItems { get; set; }
        public int Rows
        {
            get { return rows; }
            // Rows and Columns raise change notifications by name, so the bound grid is re-laid
            // out when SetLayout assigns them.
            set { rows = value; OnChanged("Rows"); }
        }
        public int Columns
        {
            get { return columns; }
            set { columns = value; OnChanged("Columns"); }
        }
        #endregion

        #region Events
        public event Action<DisplayIdent> EvtChannelDisplaySelected;
        #endregion

        #region RaiseEvents
        /// <summary>
        /// Raises EvtChannelDisplaySelected; with no subscriber the null-conditional call does
        /// nothing.
        /// </summary>
        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            EvtChannelDisplaySelected?.Invoke(obj);
        }
        #endregion

        #region Constructors
        public FilterOfflineOverviewDisplayViewModel()
        {
            FilterDisplayItems = new ObservableCollection<FilterTraceDisplayViewModel>();
            idxChannelIdToDisplayVM = new Dictionary<int, List<FilterTraceDisplayViewModel>>();
            Rows = 1;
            Columns = 1;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Applies to every cell, including placeholder cells that have no channel.
        /// </summary>
        public void SetSourceSignalVisibility(bool isVisible)
        {
            foreach (FilterTraceDisplayViewModel filterTraceDisplayViewModel in FilterDisplayItems)
            {
                filterTraceDisplayViewModel.ShowSourceSignal = isVisible;
            }
        }

        public void SetFilteredSignalVisibility(bool isVisible)
        {
            foreach (FilterTraceDisplayViewModel filterTraceDisplayViewModel in FilterDisplayItems)
            {
                filterTraceDisplayViewModel.ShowFilteredSignal = isVisible;
            }
        }

        public void ClearAllData()
        {
            foreach (FilterTraceDisplayViewModel filterTraceDisplayViewModel in FilterDisplayItems)
                filterTraceDisplayViewModel.ClearAllData();
        }

        public void ClearFilterData()
        {
            foreach (FilterTraceDisplayViewModel filterTraceDisplayViewModel in FilterDisplayItems)
                filterTraceDisplayViewModel.ClearFilterData();
        }

        /// <summary>
        /// Converts the raw packet into the source trace of each mapped cell, then hands the
        /// filtered packet to AddFilterData, so one call updates both signals.
        /// </summary>
        public void AddElectrodeData(RawDataPacket<int> rawDataPacket, decimal electrodeSampleRate, decimal electrodeAdcStepFactor, RawDataPacket<int> filterDataPacket, decimal filteredElectrodeSampleRate, decimal filteredElectrodeAdcStepFactor, ElectrodeGains gainValues)
        {
            foreach (KeyValuePair<int, DataChunk<int>> dataChunkPair in rawDataPacket.Data)
            {
                // Channels with no cell in the current layout are dropped before any conversion
                // work is done.
                if (idxChannelIdToDisplayVM.ContainsKey(dataChunkPair.Key) == false)
                    continue;

                List<double> time = new List<double>();
                List<double> value = new List<double>();
                for (int i = 0; i < dataChunkPair.Value.Data.Count(); i++)
                {
                    // The chunk timestamp is divided by 1,000,000 and the sample offset is added
                    // as i / rate; for example, timestamp 2,000,000 at 1000 Hz puts sample 3 at
                    // 2.003.
                    time.Add(dataChunkPair.Value.TimeStamp / 1000000.0 + i * 1.0 / (double)electrodeSampleRate);
                    // Calibration subtracts the channel offset and then scales; for example, raw
                    // 1100, offset 1000 and factor 0.5 give 50.
                    value.Add((dataChunkPair.Value.Data[i] - gainValues.CalibrationData[dataChunkPair.Key].Offset) * gainValues.CalibrationData[dataChunkPair.Key].ConversionFactor);
                }
                // Every cell mapped to this hardware id gets the same time and value lists.
                foreach (FilterTraceDisplayViewModel filterTraceDisplayViewModel in idxChannelIdToDisplayVM[dataChunkPair.Key])
                {
                    filterTraceDisplayViewModel.AddChannelData(time, value);
                }
            }
            AddFilterData(filterDataPacket, filteredElectrodeSampleRate, filteredElectrodeAdcStepFactor, gainValues);
        }

        /// <summary>
        /// Same conversion as AddElectrodeData, but uses the filtered sample rate and feeds the
        /// filtered trace of each cell.
        /// </summary>
        public void AddFilterData(RawDataPacket<int> filteredDataPacket, decimal filteredElectrodeSampleRate, decimal filteredElectrodeAdcStepFactor, ElectrodeGains gainValues)
        {
            foreach (KeyValuePair<int, DataChunk<int>> dataChunkPair in filteredDataPacket.Data)
            {
                if (idxChannelIdToDisplayVM.ContainsKey(dataChunkPair.Key) == false)
                    continue;

                List<double> time = new List<double>();
                List<double> value = new List<double>();
                for (int i = 0; i < dataChunkPair.Value.Data.Count(); i++)
                {
                    time.Add(dataChunkPair.Value.TimeStamp / 1000000.0 + i * 1.0 / (double)filteredElectrodeSampleRate);
                    value.Add((dataChunkPair.Value.Data[i] - gainValues.CalibrationData[dataChunkPair.Key].Offset) * gainValues.CalibrationData[dataChunkPair.Key].ConversionFactor);
                }
                foreach (FilterTraceDisplayViewModel filterTraceDisplayViewModel in idxChannelIdToDisplayVM[dataChunkPair.Key])
                {
                    filterTraceDisplayViewModel.AddFilterData(time, value);
                }
            }
        }

        public void SetVoltageRange(double min, double max)
        {
            foreach (FilterTraceDisplayViewModel item in FilterDisplayItems)
                item.VoltageRange.SetMinMax(min, max);
        }

        public void SetXAxisRange(double from, double to)
        {
            foreach (FilterTraceDisplayViewModel filterTraceDisplayViewModel in FilterDisplayItems)
            {
                // A new DoubleRange is built inside the loop, so each cell gets its own range
                // object.
                IRange<double> xAxisRange = new DoubleRange(from, to);
                filterTraceDisplayViewModel.XAxisRange = xAxisRange;
            }
        }

        /// <summary>
        /// Looks up only by HardwareID and returns the first matching cell; row and column are
        /// ignored, and an unmapped id returns null.
        /// </summary>
        public FilterTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            if (idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
                return idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault();
            return null;
        }

        /// <summary>
        /// Replaces the whole layout. Both the cell list and the map are cleared before the grid is
        /// rebuilt, so data routed afterwards only reaches the new cells.
        /// </summary>
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            Rows = displayLayout.DisplayLayoutRows;
            Columns = displayLayout.DisplayLayoutColumns;
            FilterDisplayItems.Clear();
            idxChannelIdToDisplayVM.Clear();
            Dictionary<int, string> electrodeNames = displayLayout.GetChannelDisplayNames(false);
            for (int row = 0; row < displayLayout.DisplayLayoutRows; row++)
            {
                for (int column = 0; column < displayLayout.DisplayLayoutColumns; column++)
                {
                    // A hardware id of -1 marks an empty grid position.
                    int hwId = displayLayout.GetHwIDFromRowColumn(row, column);
                    FilterTraceDisplayViewModel filterTraceDisplayViewModel = new FilterTraceDisplayViewModel();
                    if (hwId != -1)
                    {
                        DisplayIdent displayIdent = new DisplayIdent(row, column, hwId);
                        filterTraceDisplayViewModel.DisplayIdent = displayIdent;
                        filterTraceDisplayViewModel.Visibility = hwId == -1 ? Visibility.Hidden : Visibility.Visible;
                        // New channel cells start with a ±100 voltage range and a 0–5 x-range
                        // until SetVoltageRange or SetXAxisRange changes them.
                        filterTraceDisplayViewModel.VoltageRange = new DoubleRange(-100, 100);
                        filterTraceDisplayViewModel.XAxisRange = new DoubleRange(0, 5);
                        // A channel with no entry in the name table gets an empty display name.
                        filterTraceDisplayViewModel.DisplayName = electrodeNames.ContainsKey(hwId) ? electrodeNames[hwId] : string.Empty;
                        FilterDisplayItems.Add(filterTraceDisplayViewModel);
                        if (idxChannelIdToDisplayVM.ContainsKey(hwId))
                        {
                            idxChannelIdToDisplayVM[hwId].Add(filterTraceDisplayViewModel);
                        }
                        else
                        {
                            idxChannelIdToDisplayVM[hwId] = new List<FilterTraceDisplayViewModel> { filterTraceDisplayViewModel };
                        }
                    }
                    else
                    {
                        // Empty positions still get a cell, with a null DisplayIdent, so each
                        // item's index in FilterDisplayItems still matches its row-major grid
                        // position.
                        filterTraceDisplayViewModel.DisplayIdent = null;
                        FilterDisplayItems.Add(filterTraceDisplayViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the range of the first significant cell; First throws when there is none, so
        /// HasAnyValidViewModel lets a caller check beforehand.
        /// </summary>
        public IRange<double> GetVoltageRange()
        {
            return (IRange<double>)GetAllSignificantTraceViewModels().First().VoltageRange;
        }

        /// <summary>
        /// Collects mapped cells that have a DisplayIdent and a non-negative HardwareID, in the
        /// map's enumeration order.
        /// </summary>
        private List<FilterTraceDisplayViewModel> GetAllSignificantTraceViewModels()
        {
            var significantTraceDisplayViewModels = new List<FilterTraceDisplayViewModel>();
            foreach (var disDataModelPair in idxChannelIdToDisplayVM)
            {
                significantTraceDisplayViewModels.AddRange(disDataModelPair.Value.Where((b) => b.DisplayIdent != null && b.DisplayIdent.HardwareID >= 0));
            }
            return significantTraceDisplayViewModels;
        }

        public bool HasAnyValidViewModel()
        {
            return GetAllSignificantTraceViewModels().Any();
        }
        #endregion
    }
}
