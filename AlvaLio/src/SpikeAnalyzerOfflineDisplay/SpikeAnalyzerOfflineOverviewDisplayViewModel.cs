/*
 * Builds and drives a grid of per-electrode spike-analyzer plot view models for one or more MEA
 * arrays. SetLayout must first run with reinitialize set, because it creates the ArrayViewModels
 * cells and fills the hardware-ID index that every other method walks. Until then those methods do
 * nothing, and a SetLayout call without reinitialize would index an empty collection. Incoming
 * data, total spike counts, axis ranges and parameter visibility are passed out through that index
 * to each channel view model, while MaxTimestamp slides one time window across all of them. Only
 * the array at the selected index is shown and the rest are collapsed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using AlvaLio.Common;
using GalteLio.Parameter;
using Branelor.MeaConfigurations;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
    public class SpikeAnalyzerOfflineOverviewDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Maps a hardware channel ID to every cell view model that shows it. It holds a list
        /// because SetLayout appends when the same ID appears at more than one row and column.
        /// Empty cells (ID -1) are never entered.
        /// </summary>
        private readonly Dictionary<int, List<SpikeAnalyzerTraceDisplayViewModel>> idxChannelIdToDisplayVm;
        /// <summary>
        /// Width of the visible time window: its ActualValueInSecondsD sets how far back from the
        /// newest timestamp the X axis reaches.
        /// </summary>
        private LongTimeResolutionInterval timeResolutionInterval;
		/// <summary>
		/// Newest timestamp seen, in the same unit as SpikeAnalyzerData timestamps, which are
		/// divided by 1e6 to get seconds.
		/// </summary>
		private long maxTimestamp;
        /// <summary>
        /// Passed to every cell view model that SetLayout creates, where it decides whether total
        /// spike counts can be shown at all.
        /// </summary>
        private readonly bool isTraceDisplay;

        public SpikeAnalyzerOfflineOverviewDisplayViewModel(LongTimeResolutionInterval overviewDisplayTimeResolutionInterval, bool IsTraceDisplay)
        {
            ArrayViewModels = new ObservableCollection<ArrayViewModel>();
            idxChannelIdToDisplayVm = new Dictionary<int, List<SpikeAnalyzerTraceDisplayViewModel>>();
            timeResolutionInterval = overviewDisplayTimeResolutionInterval;
            isTraceDisplay = IsTraceDisplay;
        }

        public ObservableCollection<ArrayViewModel> ArrayViewModels { get; }


		public event Action<DisplayIdent> EvtChannelDisplaySelected;

        public long MaxTimestamp
        {
            get => maxTimestamp;
            set
            {
                // Only zero or a larger value is taken, so the window only moves forward and zero
                // resets it. An equal or smaller nonzero value leaves the axis untouched.
                if (value == 0 || maxTimestamp < value)
                {
                    maxTimestamp = value;
                    UpdateXAxisRange();
                }
            }
        }

        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
		{
			EvtChannelDisplaySelected?.Invoke(obj);
		}

        private void UpdateXAxisRange()
        {
	        // The right edge is never below one window width, so early data still gets a
	        // full-width axis. With a 10 s window, MaxTimestamp 25,000,000 gives 15 s to 25 s, and
	        // MaxTimestamp 3,000,000 gives 0 s to 10 s.
	        var maxTimestampInSecond = Math.Max(MaxTimestamp / 1e6, timeResolutionInterval.ActualValueInSecondsD);
            // The left edge is one window before the right edge and never goes below 0.
            var minTimeStampInSecond = maxTimestampInSecond > timeResolutionInterval.ActualValueInSecondsD ? maxTimestampInSecond - timeResolutionInterval.ActualValueInSecondsD : 0;
            foreach (var item in idxChannelIdToDisplayVm)
            {
                foreach (var vm in item.Value)
                {
                    vm.SetXAxisRange(minTimeStampInSecond, maxTimestampInSecond, MaxTimestamp);
                }
            }
        }

        public void ClearAllData()
        {
            foreach (var item in idxChannelIdToDisplayVm)
            {
                foreach (var vm in item.Value)
                {
                    vm.ClearAllData();
                    // Cleared cells also hide their total spike count until SetTotalSpikeCounts
                    // supplies a new one.
                    vm.IsTotalCountHidden = true;
                }
            }
        }

        public void AddParameterData(int hwid,List<SpikeAnalyzerData> analyzerData)
        {
            // Data for an ID not in the current layout is dropped. A channel drawn in several
            // cells gets the same list appended to each of them.
            if (idxChannelIdToDisplayVm.ContainsKey(hwid))
            {
                foreach (var vm in idxChannelIdToDisplayVm[hwid])
                {
                    vm.AddParameterData(analyzerData);
                }
            }
        }

        public void SetTimeRange(double min, double max)
        {
            foreach (var item in idxChannelIdToDisplayVm)
            {
                foreach (var vm in item.Value)
                {
                    vm.TimeRange = new DoubleRange(min, max);
                }
            }
        }

        public void SetFrequencyRange(double min, double max)
        {
            foreach (var item in idxChannelIdToDisplayVm)
            {
                foreach (var vm in item.Value)
                {
                    vm.FrequencyRange = new DoubleRange(min, max);
                }
            }
        }

        public void SetNumberRange(double min, double max)
        {
            foreach (var item in idxChannelIdToDisplayVm)
            {
                foreach (var vm in item.Value)
                {
                    vm.NumberRange = new DoubleRange(min, max);
                }
            }
        }

        public void SetXAxisRange(double from, double to)
        {
            foreach (var item in idxChannelIdToDisplayVm)
            {
                foreach (var vm in item.Value)
                {
                    vm.XAxisRange = new DoubleRange(from, to);
                }
            }
        }

        /// <summary>
        /// With reinitialize true, discards all cells and the hardware-ID index and rebuilds them
        /// from meaLayout. With false, it only switches which array is visible, which assumes
        /// meaLayout has no more arrays than the last rebuilt layout.
        /// </summary>
        public void SetLayout(bool reinitialize, int selectedArrayIndex, MeaLayout meaLayout)
        {
            if (reinitialize)
            {
                idxChannelIdToDisplayVm.Clear();
                ArrayViewModels.Clear();

                for (int arrayIdx = 0; arrayIdx < meaLayout.GetNumberOfArrays(); arrayIdx++)
                {
                    // Rows and Columns size the grid in the view. They come from the same display
                    // layout that is fetched again below.
                    var arrayVm = new ArrayViewModel()
                    {
                        Rows = meaLayout.GetDisplayElectrodeArrayLayout(arrayIdx).DisplayLayoutRows,
                        Columns = meaLayout.GetDisplayElectrodeArrayLayout(arrayIdx).DisplayLayoutColumns,
                    };
                    var displayElectrodeArrayLayout = meaLayout.GetDisplayElectrodeArrayLayout(arrayIdx);
                    var displayNames = displayElectrodeArrayLayout.GetChannelDisplayNames(false);

                    for (int row = 0; row < displayElectrodeArrayLayout.DisplayLayoutRows; row++)
                    {
                        for (int col = 0; col < displayElectrodeArrayLayout.DisplayLayoutColumns; col++)
                        {
                            var hwid = displayElectrodeArrayLayout.GetHwIDFromRowColumn(row, col);
                            // Every grid position gets a view model, empty ones included, so each
                            // array's cell collection holds Rows*Columns entries in row-major
                            // order.
                            var channelVm = new SpikeAnalyzerTraceDisplayViewModel(isTraceDisplay);
                            // -1 marks a grid position with no electrode.
                            if (hwid != -1)
                            {
                                DisplayIdent displayIdent = new DisplayIdent(row, col, hwid);
                                channelVm.DisplayIdent = displayIdent;
                                channelVm.Visibility = hwid == -1 ? Visibility.Hidden : Visibility.Visible;
                                // A channel that is missing from the display-name table gets an
                                // empty label.
                                channelVm.DisplayName = displayNames.ContainsKey(hwid) ? displayNames[hwid] : string.Empty;
                                arrayVm.spikeAnalyzerDisplayItems.Add(channelVm);

                                if (idxChannelIdToDisplayVm.ContainsKey(hwid))
                                {
                                    idxChannelIdToDisplayVm[hwid].Add(channelVm);
                                }
                                else
                                {
                                    idxChannelIdToDisplayVm[hwid] = new List<SpikeAnalyzerTraceDisplayViewModel>()
                                    { channelVm };
                                }
                            }
                            else
                            {
                                // Empty cells keep a null DisplayIdent and stay out of the index,
                                // so broadcasts and lookups by hardware ID skip them.
                                channelVm.DisplayIdent = null;
                                arrayVm.spikeAnalyzerDisplayItems.Add(channelVm);
                            }
                        }
                    }
                    ArrayViewModels.Add(arrayVm);
                }
            }
            // Runs on every call. Only the selected index becomes visible and the others collapse,
            // so an index outside the range hides every array.
            for (int i = 0; i < meaLayout.GetNumberOfArrays(); i++)
            {
                ArrayViewModels[i].Visibility = (i == selectedArrayIndex ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        public void SetParameters(List<EnAllSpikeAnalyzerParameter> analyzerParameters)
        {
            foreach (var item in idxChannelIdToDisplayVm)
            {
                foreach (var vm in item.Value)
                {
                    vm.SetParameters(analyzerParameters);
                }
            }
        }

        /// <summary>
        /// Returns the first cell registered for the ID, or null if the ID is not in the layout.
        /// displayIdent itself is dereferenced, so it must not be null.
        /// </summary>
        public SpikeAnalyzerTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            if (idxChannelIdToDisplayVm.ContainsKey(displayIdent.HardwareID))
            {
                return idxChannelIdToDisplayVm[displayIdent.HardwareID].FirstOrDefault();
            }

            return null;
        }

        public SpikeAnalyzerTraceDisplayViewModel GetTraceViewModelForDisplay(int hardwareID)
        {
            if (idxChannelIdToDisplayVm.ContainsKey(hardwareID))
            {
                return idxChannelIdToDisplayVm[hardwareID].FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Searches only the given array. Empty cells have a null DisplayIdent, so the
        /// null-conditional comparisons fail and those cells are never returned. Returns null when
        /// no cell matches, and an array index out of range throws.
        /// </summary>
        public SpikeAnalyzerTraceDisplayViewModel GetTraceViewModelForDisplay(int selectedArrayIndex, int row, int col)
        {
            return ArrayViewModels[selectedArrayIndex].SpikeAnalyzerDisplayItems.FirstOrDefault(b =>
                b.DisplayIdent?.DisplayRow == row && b.DisplayIdent?.DisplayColumn == col);
        }

        /// <summary>
        /// Unlike the parameterless overload, this clears only the first cell for the ID and leaves
        /// its total-count visibility unchanged.
        /// </summary>
        public void ClearAllData(int hardwareID)
        {
            GetTraceViewModelForDisplay(hardwareID)?.ClearAllData();
        }

        public void SetTotalSpikeCounts(Dictionary<int, int> totalSpikeCounts)
        {
            foreach (var item in idxChannelIdToDisplayVm)
            {
                foreach (var vm in item.Value)
                {
                    // Cells whose ID has no entry in the dictionary keep their previous count and
                    // visibility.
                    if (totalSpikeCounts.ContainsKey(item.Key))
                    {
                        vm.TotalNumberOfSpikes = totalSpikeCounts[item.Key];
                        vm.IsTotalCountHidden = false;
                    }
                }
            }
        }

        public void ClearTotalSpikeCounts()
        {
            foreach (var item in idxChannelIdToDisplayVm)
            {
                foreach (var vm in item.Value)
                {
                    vm.TotalNumberOfSpikes = 0;
                    vm.IsTotalCountHidden = true;
                }
            }
        }

        /// <summary>
        /// Grid for one MEA array: its size, its cells in row-major order and whether it is shown.
        /// Rows and Columns start at 1 until SetLayout assigns the layout size.
        /// </summary>
        public class ArrayViewModel : ViewModelBase
        {
            private int columns;
            private int rows;
            /// <summary>
            /// Public field so SetLayout can fill it directly. The SpikeAnalyzerDisplayItems
            /// property exposes the same collection.
            /// </summary>
            public ObservableCollection<SpikeAnalyzerTraceDisplayViewModel> spikeAnalyzerDisplayItems;
            /// <summary>
            /// Starts as Visible, the enum's zero value, until SetLayout assigns it.
            /// </summary>
            private Visibility visibility;

            public ArrayViewModel()
            {
                rows = 1;
                columns = 1;
                spikeAnalyzerDisplayItems = new ObservableCollection<SpikeAnalyzerTraceDisplayViewModel>();
            }

            public int Rows
            {
                get => rows;
                set { rows = value; OnChanged(nameof(Rows)); }
            }

            public int Columns
            {
                get => columns;
                set { columns = value; OnChanged(nameof(Columns)); }
            }

            public ObservableCollection<SpikeAnalyzerTraceDisplayViewModel> SpikeAnalyzerDisplayItems
            {
                get => spikeAnalyzerDisplayItems;
                // Unlike Rows, Columns and Visibility, replacing the collection raises no change
                // notification.
                set { spikeAnalyzerDisplayItems = value; }
            }

            public Visibility Visibility
            {
                get => visibility;
                set { visibility = value; OnChanged(nameof(Visibility)); }
            }
        }
    }
}
