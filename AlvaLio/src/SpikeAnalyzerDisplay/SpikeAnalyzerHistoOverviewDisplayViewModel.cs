/*
 * Holds one grid of histogram traces per electrode array, plus a lookup from hardware ID to the
 * traces showing that channel. SetLayout builds both from an MeaLayout, creating a trace for every
 * cell but entering only cells with a channel into the lookup, and shows just the selected array.
 * Plot turns per-channel count arrays into chart series through that lookup. The
 * GetTraceViewModelForDisplay overloads let the parent find traces by grid position or hardware
 * ID, and clicks from the view are forwarded as EvtChannelDisplaySelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio.SpikeAnalyzerDisplay
{

    public class SpikeAnalyzerHistoOverviewDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// One array's grid: SpikeAnalyzerHistoDisplayItems holds a trace for every cell in
        /// row-major order, empty cells included, so its length is Rows times Columns.
        /// </summary>
        public class ArrayViewModel : ViewModelBase
        {
            private int rows=1;
            private int columns=1;

            public int Rows
            {
                get => rows;
                set
                {
                    rows = value;
                    OnChanged(nameof(Rows));
                }
            }

            public int Columns
            {
                get => columns;
                set
                {
                    columns = value;
                    OnChanged(nameof(Columns));
                }
            }

            public ObservableCollection<SpikeAnalyzerHistoTraceViewModel> spikeAnalyzerHistoDisplayItems;

            public ObservableCollection<SpikeAnalyzerHistoTraceViewModel> SpikeAnalyzerHistoDisplayItems
            {
                get => spikeAnalyzerHistoDisplayItems;
                set => spikeAnalyzerHistoDisplayItems = value;
            }

            private Visibility visibility;

            public Visibility Visibility
            {
                get => visibility;
                set
                {
                    visibility = value;
                    OnChanged(nameof(Visibility));
                }
            }

            public ArrayViewModel()
            {
                spikeAnalyzerHistoDisplayItems = new ObservableCollection<SpikeAnalyzerHistoTraceViewModel>();
            }
        }

        public ObservableCollection<ArrayViewModel> ArrayViewModels { get; }

        /// <summary>
        /// Keeps a list per hardware ID so an ID met in several cells or arrays keeps every trace;
        /// the lookups below return only the first.
        /// </summary>
        private readonly Dictionary<int, List<SpikeAnalyzerHistoTraceViewModel>> idxChannelIdToDisplayVM;

        public SpikeAnalyzerHistoOverviewDisplayViewModel()
        {
            ArrayViewModels = new ObservableCollection<ArrayViewModel>();
            idxChannelIdToDisplayVM=new Dictionary<int, List<SpikeAnalyzerHistoTraceViewModel>>();
        }

        public event Action<DisplayIdent> EvtChannelDisplaySelected;

        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            EvtChannelDisplaySelected?.Invoke(obj);
        }

        /// <summary>
        /// With reinitialize false, the existing grids are reused and must hold at least as many
        /// arrays as meaLayout reports.
        /// </summary>
        public void SetLayout(bool reinitialize, int selectedArrayIndex, MeaLayout meaLayout)
        {
            if (reinitialize)
            {
                idxChannelIdToDisplayVM.Clear();
                ArrayViewModels.Clear();

                for (var arrayIndex = 0; arrayIndex < meaLayout.GetNumberOfArrays(); ++arrayIndex)
                {
                    var singleArrayVM = new ArrayViewModel
                    {
                        Rows = meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex).DisplayLayoutRows,
                        Columns = meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex).DisplayLayoutColumns
                    };

                    var singleDisplayElectrodeArrayLayout = meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex);
                    var dict = singleDisplayElectrodeArrayLayout.GetChannelDisplayNames(false);

                    for (var row = 0; row < singleDisplayElectrodeArrayLayout.DisplayLayoutRows; row++)
                    {
                        for (var col = 0; col < singleDisplayElectrodeArrayLayout.DisplayLayoutColumns; col++)
                        {
                            // A hardware ID of -1 marks a cell with no channel.
                            var hwID = singleDisplayElectrodeArrayLayout.GetHwIDFromRowColumn(row, col);

                            var displayElementVM = new SpikeAnalyzerHistoTraceViewModel();
                            if (hwID != -1)
                            {
                                var displayIdent = new DisplayIdent(row, col, hwID);
                                displayElementVM.DisplayIdent = displayIdent;
                                displayElementVM.Visibility = hwID == -1 ? Visibility.Hidden : Visibility.Visible;
                                displayElementVM.DisplayName = dict.ContainsKey(hwID) ? dict[hwID] : string.Empty;
                                singleArrayVM.SpikeAnalyzerHistoDisplayItems.Add(displayElementVM);

                                if (idxChannelIdToDisplayVM.ContainsKey(hwID))
                                    idxChannelIdToDisplayVM[hwID].Add(displayElementVM);
                                else
                                    idxChannelIdToDisplayVM[hwID] = new List<SpikeAnalyzerHistoTraceViewModel>{displayElementVM};
                            }
                            else
                            {
                                // Empty cells still get a trace so the grid keeps its shape, but a
                                // null DisplayIdent keeps them out of both lookups.
                                displayElementVM.DisplayIdent = null;
                                singleArrayVM.SpikeAnalyzerHistoDisplayItems.Add(displayElementVM);
                            }
                        }
                    }

                    ArrayViewModels.Add(singleArrayVM);
                }
            }

            // Only the selected array is visible; an index outside the range leaves every array
            // collapsed.
            for (var i = 0; i < meaLayout.GetNumberOfArrays(); i++)
            {
                if (i == selectedArrayIndex)
                    ArrayViewModels[i].Visibility = Visibility.Visible;
                else
                    ArrayViewModels[i].Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Bin i of each count array is plotted at the centre of its time window in milliseconds,
        /// and all traces share one y range from zero to the largest count over every channel, with
        /// a floor of 10.
        /// </summary>
        internal void Plot(Dictionary<int, int> timeStampIdToHwId, long histogramColumnWidthInMicroSecs, Dictionary<int, long[]> histograms)
        {
            // find max index
            long idxMax = 10;

            // For example, if the largest count is 7 the range stays 0 to 10; if it is 25 it
            // becomes 0 to 25.
            foreach (var spike in histograms)
            {
                if (idxMax < spike.Value.Max())
                    idxMax = spike.Value.Max();
            }

            foreach (var hist in histograms)
            {
                var timeStampId = hist.Key;
                // An unmapped time-stamp ID leaves hwId at 0, so the lookup is made for hardware
                // ID 0; histograms with no matching trace are skipped.
                timeStampIdToHwId.TryGetValue(timeStampId, out var hwId);
                var traceViewModel = GetTraceViewModelForDisplay(hwId);

                if (traceViewModel != null)
                {
                    var histogramSeries = new XyDataSeries<double, double>();
                    for (var idxInHist = 0; idxInHist < hist.Value.Length; idxInHist++)
                    {
                        // With a width of 2000 microseconds, bin 0 sits at 1.0 ms and bin 3 at (3
                        // + 0.5) * 2000 / 1000 = 7.0 ms.
                        histogramSeries.Append((idxInHist + 0.5) * histogramColumnWidthInMicroSecs / 1000.0, hist.Value[idxInHist]);
                    }

                    traceViewModel.Histogram = histogramSeries;
                    traceViewModel.VoltageRange = new DoubleRange(0, idxMax);
                }
            }
        }

        /// <summary>
        /// Returns null when no cell with a channel sits at that row and column of the given array.
        /// </summary>
        public SpikeAnalyzerHistoTraceViewModel GetTraceViewModelForDisplay(int selectedArrayIndex, int row, int col)
        {
            return ArrayViewModels[selectedArrayIndex].SpikeAnalyzerHistoDisplayItems.FirstOrDefault(b => (b.DisplayIdent != null) && (b.DisplayIdent.DisplayRow == row && (b.DisplayIdent.DisplayColumn == col)));
        }

        /// <summary>
        /// Matches on hardware ID only; the row and column in displayIdent are ignored.
        /// </summary>
        public SpikeAnalyzerHistoTraceViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            if (idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
                return idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault();

            return null;
        }

        public SpikeAnalyzerHistoTraceViewModel GetTraceViewModelForDisplay(int hardwareID)
        {
            if (idxChannelIdToDisplayVM.ContainsKey(hardwareID))
                return idxChannelIdToDisplayVM[hardwareID].FirstOrDefault();

            return null;
        }

        /// <summary>
        /// Empties the series of each trace in the lookup; empty cells are not in it.
        /// </summary>
        public void ClearAllData()
        {
            foreach (var kvp in idxChannelIdToDisplayVM)
            {
                foreach (var singleChannelDisplayVM in kvp.Value)
                {
                    singleChannelDisplayVM.ClearAllData();
                }
            }
        }
    }
}
