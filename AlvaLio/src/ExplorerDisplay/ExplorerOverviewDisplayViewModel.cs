/*
 * Keeps the grid of trace cells for one electrode array and routes raw data, events, axis ranges
 * and selection to them. SetLayout must run first, because it rebuilds the cells row by row and
 * fills the map from hardware ID to the cells showing that channel. Data for a channel that has no
 * map entry is dropped. AddElectrodeRawData turns a channel's sample blocks into seconds and
 * microvolts via GetDataTrace and hands them to the channel's cells. SetLayout,
 * AddElectrodeRawData and both ClearElectrodeData overloads take dataLock; the event, range and
 * selection methods do not.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using AlvaLio.Common;
using AlvaLio.EventExplorerDisplay;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.Streams;
using GalteLio;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio.ExplorerDisplay
{
    /// <summary>
    /// The overview grid of the raw data explorer: one trace per grid cell of the selected array
    /// (row-major, empty cells included), each showing the explored window of its channel.
    /// </summary>
    public class ExplorerOverviewDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Several cells may show the same hardware ID; each gets the data.
        /// </summary>
        private readonly Dictionary<int, List<ExplorerTraceDisplayViewModel>> idxChannelIdToDisplayInfoVM;
        /// <summary>
        /// Serializes the layout rebuild with the raw data and clear paths, which all touch the
        /// cells and the hardware ID map.
        /// </summary>
        private readonly object dataLock = new object();
        private int rows;
        private int columns;

        public ExplorerOverviewDisplayViewModel()
        {
            ExplorerOverviewDisplayItems = new ObservableCollection<ExplorerTraceDisplayViewModel>();
            idxChannelIdToDisplayInfoVM = new Dictionary<int, List<ExplorerTraceDisplayViewModel>>();
            // The grid is 1 x 1 until the first SetLayout.
            Rows = 1;
            Columns = 1;
        }

        public ObservableCollection<ExplorerTraceDisplayViewModel> ExplorerOverviewDisplayItems { get; }

        public int Rows
        {
            get => rows;
            private set
            {
                rows = value;
                OnChanged(nameof(Rows));
            }
        }

        public int Columns
        {
            get => columns;
            private set
            {
                columns = value;
                OnChanged(nameof(Columns));
            }
        }

        /// <summary>
        /// Carries the row, column and hardware ID of the clicked cell.
        /// </summary>
        public event Action<DisplayIdent> EvtExplorerOverviewDisplayChannelSelected;

        /// <summary>
        /// Called by the view when a cell is clicked.
        /// </summary>
        public void OnEvtExplorerOverviewDisplayChannelSelected(DisplayIdent displayIdent)
        {
            EvtExplorerOverviewDisplayChannelSelected?.Invoke(displayIdent);
        }

        /// <summary>
        /// Rebuilds the grid for one array. A cell is shown when its electrode has a hardware
        /// channel that the stream holds; every trace starts at the explored window (offset and
        /// interval in ms) with the voltage range of the resolution.
        /// </summary>
        public void SetLayout(MeaLayout meaLayout, ChannelStateMap channelStateMap, int arrayIndex,
            long timeOffsetInMilliSec, long timeIntervalInMilliSec, VoltageResolutionInterval voltageResolution)
        {
            lock (dataLock)
            {
                Rows = meaLayout.DisplayGridRows(arrayIndex);
                Columns = meaLayout.DisplayGridColumns(arrayIndex);
                // The old cells leave the view before new ones are added, and data arriving
                // meanwhile waits on the lock.
                ExplorerOverviewDisplayItems.Clear();
                idxChannelIdToDisplayInfoVM.Clear();

                // Cells are added row-major, so the cell at row r and column c sits at index r *
                // Columns + c.
                for (int row = 0; row < Rows; row++)
                {
                    for (int column = 0; column < Columns; column++)
                    {
                        var traceViewModel = new ExplorerTraceDisplayViewModel();
                        // The window in ms becomes seconds on the X axis, so offset 2000 and
                        // interval 500 give 2.0 to 2.5 s. The voltage axis is symmetric around
                        // zero.
                        traceViewModel.SetXAxisRange(timeOffsetInMilliSec / 1000.0, (timeOffsetInMilliSec + timeIntervalInMilliSec) / 1000.0);
                        traceViewModel.SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);

                        int electrodeId = meaLayout.GetElectrodeIDFromRowCol(row, column, arrayIndex);
                        // A grid position without an electrode stays as a hidden placeholder with
                        // no ident and no map entry, and Hidden keeps its place in the grid.
                        if (electrodeId == -1)
                        {
                            traceViewModel.DisplayIdent = null;
                            traceViewModel.Visibility = Visibility.Hidden;
                            ExplorerOverviewDisplayItems.Add(traceViewModel);
                            continue;
                        }

                        int hardwareId = meaLayout.GetHardwareID(arrayIndex, electrodeId);
                        // A null state map counts every channel with a hardware ID as present. A
                        // channel missing from the stream keeps its cell and name but is hidden.
                        bool inStream = hardwareId != -1 && (channelStateMap == null || channelStateMap.ChannelIDs.ContainsKey(hardwareId));
                        traceViewModel.DisplayIdent = new DisplayIdent(row, column, hardwareId);
                        traceViewModel.DisplayName = meaLayout.GetNameFromElectrodeId(electrodeId, arrayIndex);
                        traceViewModel.Visibility = inStream ? Visibility.Visible : Visibility.Hidden;
                        ExplorerOverviewDisplayItems.Add(traceViewModel);

                        // Cells with hardware ID -1 are mapped too, but GetValidTraceViewModels
                        // leaves them out.
                        if (!idxChannelIdToDisplayInfoVM.TryGetValue(hardwareId, out var list))
                        {
                            list = new List<ExplorerTraceDisplayViewModel>();
                            idxChannelIdToDisplayInfoVM[hardwareId] = list;
                        }
                        list.Add(traceViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Times (s) and values (µV) of a channel's data blocks: each block starts at its key (µs)
        /// and holds samples at the sample rate; a value is (sample - offset) * conversion factor.
        /// </summary>
        public Tuple<List<double>, List<double>> GetDataTrace(Dictionary<long, int[]> channelData, decimal sampleRate,
            ChannelCalibrationData calibrationData)
        {
            var xValues = new List<double>();
            var yValues = new List<double>();
            // A sample rate of zero or less gives zero spacing, so all samples of a block land at
            // the block's start time.
            double sampleDistanceInSec = sampleRate > 0 ? 1.0 / (double)sampleRate : 0;
            // Without calibration data the raw values pass through with factor 1 and offset 0.
            double factor = calibrationData?.ConversionFactor ?? 1.0;
            int offset = calibrationData?.Offset ?? 0;

            // Sorting by start key puts the blocks in time order; an empty dictionary gives two
            // empty lists.
            foreach (var block in channelData.OrderBy(b => b.Key))
            {
                double startInSec = block.Key / 1000000.0;
                for (int i = 0; i < block.Value.Length; i++)
                {
                    // A block with key 1,000,000 µs at 10,000 Hz starts at 1.0 s, so sample 3 lies
                    // at 1.0003 s. A raw value of 120 with offset 100 and factor 0.5 gives 10.
                    xValues.Add(startInSec + i * sampleDistanceInSec);
                    yValues.Add((block.Value[i] - offset) * factor);
                }
            }

            return new Tuple<List<double>, List<double>>(xValues, yValues);
        }

        /// <summary>
        /// Replaces the shown data of the channel's cells; channels without a cell are ignored.
        /// </summary>
        public void AddElectrodeRawData(int channel, Dictionary<long, int[]> channelData, decimal sampleRate,
            ChannelCalibrationData calibrationData)
        {
            lock (dataLock)
            {
                // The lookup under the lock uses the map of the current layout.
                if (!idxChannelIdToDisplayInfoVM.TryGetValue(channel, out var traces))
                    return;

                // The trace is built once, and the same two lists go to every cell of the channel.
                var trace = GetDataTrace(channelData, sampleRate, calibrationData);
                foreach (var traceViewModel in traces)
                    traceViewModel.AddChannelData(trace.Item1, trace.Item2);
            }
        }

        public void ClearElectrodeData()
        {
            lock (dataLock)
            {
                // Clears every cell, placeholders included; the overload below clears only the
                // cells of one channel.
                foreach (var traceViewModel in ExplorerOverviewDisplayItems)
                    traceViewModel.ClearData();
            }
        }

        public void ClearElectrodeData(int hardwareId)
        {
            lock (dataLock)
            {
                if (idxChannelIdToDisplayInfoVM.TryGetValue(hardwareId, out var traces))
                {
                    foreach (var traceViewModel in traces)
                        traceViewModel.ClearData();
                }
            }
        }

        public void AddEventData(List<EventCoordinate> eventCoordinates)
        {
            // Only cells with an ident and a hardware ID of 0 or more get events, while
            // ClearEventData covers all cells.
            foreach (var traceViewModel in GetValidTraceViewModels())
                traceViewModel.AddEventData(eventCoordinates);
        }

        public void ClearEventData()
        {
            foreach (var traceViewModel in ExplorerOverviewDisplayItems)
                traceViewModel.ClearEventData();
        }

        public ExplorerTraceDisplayViewModel GetTraceViewModelForDisplay(int hardwareId)
        {
            // Returns the channel's first cell in row-major order, or null when the current layout
            // has no cell for it.
            return idxChannelIdToDisplayInfoVM.TryGetValue(hardwareId, out var traces) ? traces.FirstOrDefault() : null;
        }

        /// <summary>
        /// Marks the channel's cells (de)selected and returns their display idents.
        /// </summary>
        public List<DisplayIdent> SetChannelSelected(int hardwareId, bool selected)
        {
            var idents = new List<DisplayIdent>();
            // An unknown channel changes nothing and yields an empty list.
            if (idxChannelIdToDisplayInfoVM.TryGetValue(hardwareId, out var traces))
            {
                foreach (var traceViewModel in traces)
                {
                    traceViewModel.Selected = selected;
                    idents.Add(traceViewModel.DisplayIdent);
                }
            }

            return idents;
        }

        public void SetXAxisRange(double from, double to)
        {
            foreach (var traceViewModel in ExplorerOverviewDisplayItems)
                traceViewModel.SetXAxisRange(from, to);
        }

        public void SetVoltageRange(double min, double max)
        {
            foreach (var traceViewModel in ExplorerOverviewDisplayItems)
                traceViewModel.VoltageRange = new DoubleRange(min, max);
        }

        /// <summary>
        /// Voltage range of the first cell with a channel; call HasAnyValidViewModel first.
        /// </summary>
        public IRange GetVoltageRange()
        {
            // First throws InvalidOperationException when no cell has a channel.
            return GetValidTraceViewModels().First().VoltageRange;
        }

        public bool HasAnyValidViewModel()
        {
            return GetValidTraceViewModels().Any();
        }

        private IEnumerable<ExplorerTraceDisplayViewModel> GetValidTraceViewModels()
        {
            // A cell counts as valid only when it has an ident and a hardware ID of 0 or more,
            // which excludes placeholders and cells with ID -1.
            return ExplorerOverviewDisplayItems.Where(vm => vm.DisplayIdent != null && vm.DisplayIdent.HardwareID >= 0);
        }
    }
}
