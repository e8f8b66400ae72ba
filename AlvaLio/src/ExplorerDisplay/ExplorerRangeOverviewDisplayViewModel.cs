/*
 * Keeps the grid of per-channel trace view models for one electrode array and routes resampled
 * data to them. SetLayout rebuilds two things: the ordered item collection, which fills Rows ×
 * Columns cells row by row, and an index from each hardware id to every trace view model showing
 * it. Later data, visibility and lookup calls go through that index. SetLayout and
 * AddResampledChannelData share one lock, so incoming data is never distributed while the index is
 * being rebuilt. Voltage ranges are written to every item and read back from the first item with a
 * valid hardware id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Branelor.MeaConfigurations;
using SciChart.Data.Model;
using Action = System.Action;

namespace AlvaLio.ExplorerDisplay
{
    public class ExplorerRangeOverviewDisplayViewModel : WpfTools.MVVM.ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Maps a hardware id to the trace view models showing it. It holds a list because more
        /// than one grid cell can map to the same id, and all hidden cells with id -1 share one
        /// entry.
        /// </summary>
        private readonly Dictionary<int, List<ExplorerRangeTraceDisplayViewModel>>
            idxChannelIdToDisplayInfoVM;

        private int rows;
        private int columns;
        /// <summary>
        /// Serialises SetLayout, AddResampledChannelData and the read in GetVoltageRange, so data
        /// never meets a half-built index.
        /// </summary>
        private readonly object testLock = new object();

        #endregion

        #region Properties

        public ObservableCollection<ExplorerRangeTraceDisplayViewModel>
            ExplorerRangeOverviewDisplayItems { get; set; }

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

        #endregion

        #region Events

        /// <summary>
        /// Raised with the DisplayIdent of the channel picked in the overview grid; the code-behind
        /// raises it on mouse release over a tagged surface.
        /// </summary>
        public event Action<Common.DisplayIdent> EvtExplorerOverviewDisplayChannelSelected;

        #endregion

        #region Event invokation methods

        public void OnEvtExplorerOverviewDisplayChannelSelected(Common.DisplayIdent obj) =>
            EvtExplorerOverviewDisplayChannelSelected?.Invoke(obj);

        #endregion

        #region Constructor

        public ExplorerRangeOverviewDisplayViewModel()
        {
            ExplorerRangeOverviewDisplayItems = new ObservableCollection<ExplorerRangeTraceDisplayViewModel>();
            idxChannelIdToDisplayInfoVM = new Dictionary<int, List<ExplorerRangeTraceDisplayViewModel>>();
            // Starts as a 1 × 1 grid until SetLayout supplies the array's dimensions.
            Rows = 1;
            Columns = 1;
        }

        #endregion

        #region Methods

        public void SetLayout(MeaLayout meaLayout, int arrayIndex)
        {
            lock (testLock)
            {
                Rows = meaLayout.DisplayGridRows(arrayIndex);

                Columns = meaLayout.DisplayGridColumns(arrayIndex);
                // Both collections are cleared and refilled together, so the index never points at
                // view models that are no longer displayed.
                ExplorerRangeOverviewDisplayItems.Clear();
                idxChannelIdToDisplayInfoVM.Clear();

                // Cells are added row by row. In a grid with 3 columns, the cell at row 1, column
                // 2 is item 1 × 3 + 2 = 5. Every cell gets an item, empty ones included, to keep
                // that order.
                for (var row = 0; row < Rows; ++row)
                    for (var column = 0; column < Columns; ++column)
                    {
                        var electrodeId = meaLayout.GetElectrodeIDFromRowCol(row, column, arrayIndex);
                        var traceViewModel = new ExplorerRangeTraceDisplayViewModel();

                        // An electrode id of -1 marks a cell with no electrode. Such a cell
                        // becomes a placeholder with a null DisplayIdent and is not indexed.
                        if (electrodeId != -1)
                        {
                            var hardwareId = meaLayout.GetHardwareID(arrayIndex, electrodeId);
                            var displayIdent = new Common.DisplayIdent(row, column, hardwareId);

                            traceViewModel.DisplayIdent = displayIdent;
                            // An electrode without a hardware channel (id -1) is still named and
                            // indexed but hidden, so its cell stays occupied.
                            traceViewModel.Visibility =
                                hardwareId == -1 ? Visibility.Hidden : Visibility.Visible;
                            traceViewModel.DisplayName = meaLayout.GetNameFromElectrodeId(electrodeId, arrayIndex);
                            ExplorerRangeOverviewDisplayItems.Add(traceViewModel);

                            // Cells sharing one hardware id are added to the same list, so data
                            // for that id reaches all of them.
                            if (idxChannelIdToDisplayInfoVM.ContainsKey(hardwareId))
                                idxChannelIdToDisplayInfoVM[hardwareId].Add(traceViewModel);
                            else
                                idxChannelIdToDisplayInfoVM[hardwareId] =
                                    new List<ExplorerRangeTraceDisplayViewModel> {traceViewModel};
                        }
                        else
                        {
                            traceViewModel.DisplayIdent = null;
                            ExplorerRangeOverviewDisplayItems.Add(traceViewModel);
                        }
                    }
            }
        }

        public void SetXAxisRange(double from, double to)
        {
            foreach (var channelViewModel in ExplorerRangeOverviewDisplayItems)
                channelViewModel.SetXAxisTotalRange(from, to);
        }

        public void ClearData()
        {
            foreach (var channelViewModel in ExplorerRangeOverviewDisplayItems)
                channelViewModel.ClearData();
        }

        public void AddResampledChannelData(
            Dictionary<int, List<Common.ResampleMinMaxPoint<int>>> resampledChannelData, double adcStepFactor,
            double? voltageAxisMin, double? voltageAxisMax)
        {
            lock (testLock)
            {
                // Each entry pairs a hardware id with its resampled min/max points; AddChannelData
                // drops ids that the current layout does not show.
                foreach (var resample in resampledChannelData)
                    AddChannelData(resample.Key, resample.Value, adcStepFactor, voltageAxisMin, voltageAxisMax);
            }
        }

        private void AddChannelData(int hardwareId, List<Common.ResampleMinMaxPoint<int>> data,
            double adcStepFactor,
            double? voltageAxisMin, double? voltageAxisMax)
        {
            if (!idxChannelIdToDisplayInfoVM.ContainsKey(hardwareId)) return;
            foreach (var traceViewModel in idxChannelIdToDisplayInfoVM[hardwareId])
                traceViewModel.AddResampledChannelData(data, adcStepFactor, voltageAxisMin, voltageAxisMax);
        }

        public ExplorerRangeTraceDisplayViewModel GetTraceViewModelForDisplay(int hardwareID)
        {
            // Returns the first view model registered for the id, or null when the current layout
            // does not contain that id.
            if (idxChannelIdToDisplayInfoVM.ContainsKey(hardwareID))
                return idxChannelIdToDisplayInfoVM[hardwareID].FirstOrDefault();
            return null;
        }

        public void SetVoltageRange(double? min, double? max)
        {
            // Only a complete pair updates the ranges. If either bound is null, nothing changes
            // and no notification is raised. Items whose VoltageRange is null are skipped.
            if (!(min is null) && !(max is null))
            {
                foreach (var channel in ExplorerRangeOverviewDisplayItems)
                    channel.VoltageRange?.SetMinMax(min.Value, max.Value);
                OnChanged(nameof(ExplorerRangeOverviewDisplayItems));
            }
        }

        public void SetVisible(int hwid, bool isVisible)
        {
            // hwid must be a key added by SetLayout; for any other id the dictionary indexer
            // throws KeyNotFoundException.
            foreach (var tvm in idxChannelIdToDisplayInfoVM[hwid]) tvm.IsVisible = isVisible;
        }

        public IRange GetVoltageRange()
        {
            // First throws InvalidOperationException when no item has a valid hardware id;
            // HasAnyValidViewModel lets callers check this beforehand.
            var channel = GetValidTraceDisplayInfoViewModels().First();
            lock (testLock)
            {
                return channel.VoltageRange;
            }
        }

        private List<ExplorerRangeTraceDisplayViewModel> GetValidTraceDisplayInfoViewModels()
        {
            // Valid means a real electrode with a non-negative hardware id, which excludes empty
            // cells and hidden channels with id -1.
            return ExplorerRangeOverviewDisplayItems
                .Where(displayInfo => displayInfo.DisplayIdent != null && displayInfo.DisplayIdent.HardwareID >= 0)
                .ToList();
        }

        public bool HasAnyValidViewModel() => 
            GetValidTraceDisplayInfoViewModels().Any();
        
        #endregion
    }
}
