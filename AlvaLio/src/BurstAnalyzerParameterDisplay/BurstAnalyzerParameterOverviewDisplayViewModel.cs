/*
 * Holds the view models for a grid overview of burst analyzer traces, with one trace view model
 * per electrode cell of each array in an MEA layout. SetLayout builds the ArrayViewModels grids
 * and an index from hardware ID to the trace view models showing that channel. Incoming
 * BurstAnalyzerData, clears, parameter lists and axis ranges are all routed through that index to
 * every matching trace. SetLayout with reinitialize set must run first: until then the index is
 * empty, so the routing calls do nothing and the range getters throw. Raising MaxTimestamp slides
 * the shared time window so that it ends at the newest timestamp.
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

namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    public class BurstAnalyzerParameterOverviewDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Width of the sliding time window. UpdateTimeRange reads its ActualValueInSecondsD on
        /// each call, so a replacement takes effect at the next accepted MaxTimestamp.
        /// </summary>
        public LongTimeResolutionInterval TimeResolutionInterval { get; set; }

        /// <summary>
        /// One grid per electrode array of the layout, in array index order. SetLayout shows only
        /// the selected grid.
        /// </summary>
        public ObservableCollection<ArrayViewModel> ArrayViewModels { get; }

        /// <summary>
        /// Maps a hardware ID to every trace view model displaying that channel; the lists let one
        /// hardware ID occupy more than one cell. Placeholder cells are never added, so all the
        /// bulk setters below skip them.
        /// </summary>
        private readonly Dictionary<int, List<BurstAnalyzerParameterTraceDisplayViewModel>> idxChannelIdToDisplayVM;

        private long maxTimestamp;
        public long MaxTimestamp
        {
            get => maxTimestamp;
            set
            {
                // Only zero, acting as a reset, or a larger value is accepted, so the window never
                // moves backwards. Equal or smaller values are ignored and trigger no update.
                if (value == 0 || maxTimestamp < value)
                {
                    maxTimestamp = value;
                    UpdateTimeRange();
                }
            }
        }

        private bool overviewOffline;
        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        public bool OverviewOffline
        {
            get => overviewOffline;
            set
            {
                overviewOffline = value;
                OnChanged(nameof(OverviewOffline));
            }
        }

        public event Action<DisplayIdent> EvtChannelDisplaySelected;

        /// <summary>
        /// Nothing happens when no handler is attached.
        /// </summary>
        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            EvtChannelDisplaySelected?.Invoke(obj);
        }

        /// <summary>
        /// One electrode array's grid of Rows by Columns cells. Their trace view models are stored
        /// row by row in BurstAnalyzerParameterDisplayItems, including placeholder items for cells
        /// without a channel.
        /// </summary>
        public class ArrayViewModel : ViewModelBase
        {
            private int columns;
            private int rows;
            /// <summary>
            /// Public field written directly by SetLayout; the BurstAnalyzerParameterDisplayItems
            /// property exposes the same collection.
            /// </summary>
            public ObservableCollection<BurstAnalyzerParameterTraceDisplayViewModel> burstAnalyzerParameterDisplayItems;
            private Visibility visibility;

            /// <summary>
            /// Starts as an empty one by one grid until SetLayout assigns the layout's size.
            /// </summary>
            public ArrayViewModel()
            {
                rows = 1;
                columns = 1;
                burstAnalyzerParameterDisplayItems = new ObservableCollection<BurstAnalyzerParameterTraceDisplayViewModel>();
            }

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

            public ObservableCollection<BurstAnalyzerParameterTraceDisplayViewModel> BurstAnalyzerParameterDisplayItems
            {
                get => burstAnalyzerParameterDisplayItems;
                // Replacing the collection raises no change notification.
                set => burstAnalyzerParameterDisplayItems = value;
            }

            public Visibility Visibility
            {
                get { return visibility; }
                set
                {
                    visibility = value;
                    OnChanged(nameof(Visibility));
                }
            }
        }

        /// <summary>
        /// Only stores the window interval. The grids and the index stay empty until SetLayout is
        /// called with reinitialize set.
        /// </summary>
        public BurstAnalyzerParameterOverviewDisplayViewModel(LongTimeResolutionInterval overviewDisplayTimeResolutionInterval)
        {
            ArrayViewModels = new ObservableCollection<ArrayViewModel>();
            idxChannelIdToDisplayVM = new Dictionary<int, List<BurstAnalyzerParameterTraceDisplayViewModel>>();

            TimeResolutionInterval = overviewDisplayTimeResolutionInterval;
        }

        public void ClearAllData()
        {
            // Only traces registered in the index are cleared; placeholder cells are never
            // reached.
            foreach (var trace in idxChannelIdToDisplayVM)
            foreach (var traceDisplayViewModel in trace.Value)
                traceDisplayViewModel.ClearAllData();
        }

        public void AddParameterData(BurstAnalyzerData analyzerData)
        {
            // Data for a hardware ID that is not in the current layout is dropped without notice.
            // Otherwise every cell showing that channel receives the same BurstAnalyzerData.
            if (idxChannelIdToDisplayVM.ContainsKey(analyzerData.Hwid))
                foreach (var traceDisplayViewModel in idxChannelIdToDisplayVM[analyzerData.Hwid])
                    traceDisplayViewModel.AddData(analyzerData);
        }

        public void SetTimeRange(double min, double max)
        {
            foreach (var pair in idxChannelIdToDisplayVM)
                foreach (var traceDisplayViewModel in pair.Value)
                {
                    // A new DoubleRange is built for each trace, so no two traces share a range
                    // object.
                    var timeRange = new DoubleRange(min, max);
                    traceDisplayViewModel.TimeRange = timeRange;
                }
        }

        /// <summary>
        /// Same pattern as SetTimeRange, applied to the Count display group's range.
        /// </summary>
        public void SetCountRange(double min, double max)
        {
            foreach (var pair in idxChannelIdToDisplayVM)
                foreach (var traceDisplayViewModel in pair.Value)
                {
                    var timeRange = new DoubleRange(min, max);
                    traceDisplayViewModel.CountRange = timeRange;
                }
        }

        /// <summary>
        /// Same pattern, applied to the Frequency display group's range.
        /// </summary>
        public void SetFrequencyRange(double min, double max)
        {
            foreach (var pair in idxChannelIdToDisplayVM)
                foreach (var traceDisplayViewModel in pair.Value)
                {
                    var timeRange = new DoubleRange(min, max);
                    traceDisplayViewModel.FrequencyRange = timeRange;
                }
        }

        /// <summary>
        /// Same pattern, applied to the Time2 display group's range.
        /// </summary>
        public void SetTime2Range(double min, double max)
        {
            foreach (var pair in idxChannelIdToDisplayVM)
                foreach (var traceDisplayViewModel in pair.Value)
                {
                    var timeRange = new DoubleRange(min, max);
                    traceDisplayViewModel.Time2Range = timeRange;
                }
        }


        private void UpdateTimeRange()
        {
            // Divides MaxTimestamp by 1e6 to get seconds and ends the window there, but never
            // below the window width, so early on the window starts at 0 and keeps its full width.
            // With a 10 s window, MaxTimestamp 3,000,000 gives max 10 and min 0, because 10 is not
            // greater than 10. MaxTimestamp 25,000,000 gives max 25 and min 15.
            var maxTime2Display = Math.Max(MaxTimestamp / 1e6,
                TimeResolutionInterval.ActualValueInSecondsD);

            var minTime2Display = maxTime2Display > TimeResolutionInterval.ActualValueInSecondsD ? maxTime2Display - TimeResolutionInterval.ActualValueInSecondsD : 0;
            // The bounds are passed in seconds, and the raw MaxTimestamp is passed alongside them.
            foreach (var trace in idxChannelIdToDisplayVM) foreach (var traceDisplayViewModel in trace.Value) traceDisplayViewModel.SetChartDisplayRange(minTime2Display, maxTime2Display, MaxTimestamp);
        }

        public void SetXAxisRange(double from, double to)
        {
            foreach (var pair in idxChannelIdToDisplayVM)
                foreach (var traceDisplayViewModel in pair.Value)
                {
                    IRange<double> range = new DoubleRange(from, to);
                    traceDisplayViewModel.XAxisRange = range;
                }
        }

        /// <summary>
        /// With reinitialize false, only the visible array changes. With it true, the grids and the
        /// hardware ID index are rebuilt from the layout. Either way ArrayViewModels must already
        /// hold an entry for each array of meaLayout, so a layout with a different array count
        /// needs reinitialize set.
        /// </summary>
        public void SetLayout(bool reinitialize, int selectedArrayIndex, MeaLayout meaLayout)
        {
            if (reinitialize)
            {
                // Both structures are cleared together, so the index never refers to trace view
                // models that are no longer in any grid.
                idxChannelIdToDisplayVM.Clear();
                ArrayViewModels.Clear();

                for (var itElArr = 0; itElArr < meaLayout.GetNumberOfArrays(); itElArr++)
                {
                    var arrayViewModel = new ArrayViewModel
                    {
                        Rows = meaLayout.GetDisplayElectrodeArrayLayout(itElArr).DisplayLayoutRows,
                        Columns = meaLayout.GetDisplayElectrodeArrayLayout(itElArr).DisplayLayoutColumns
                    };
                    var displayElectrodeArrayLayout = meaLayout.GetDisplayElectrodeArrayLayout(itElArr);
                    var dispNameDic = displayElectrodeArrayLayout.GetChannelDisplayNames(false);

                    // Cells are visited row by row, so item k of the flat collection sits at row k
                    // / Columns, column k % Columns. For example, in an 8 by 8 grid item 19 is at
                    // row 2, column 3.
                    for (var row = 0; row < displayElectrodeArrayLayout.DisplayLayoutRows; row++)
                        for (var col = 0; col < displayElectrodeArrayLayout.DisplayLayoutColumns; col++)
                        {
                            var hardwareId = displayElectrodeArrayLayout.GetHwIDFromRowColumn(row, col);
                            var burstAnalyzerParameterTraceDisplayViewModel =
                                new BurstAnalyzerParameterTraceDisplayViewModel();
                            // A hardware ID of -1 marks a cell with no channel.
                            if (hardwareId != -1)
                            {
                                var displayIdent = new DisplayIdent(row, col, hardwareId);
                                burstAnalyzerParameterTraceDisplayViewModel.DisplayIdent = displayIdent;
                                burstAnalyzerParameterTraceDisplayViewModel.Visibility = Visibility.Visible;
                                // A channel missing from the name dictionary gets an empty name
                                // instead of throwing.
                                burstAnalyzerParameterTraceDisplayViewModel.DisplayName = dispNameDic.ContainsKey(hardwareId) ? dispNameDic[hardwareId] : string.Empty;

                                arrayViewModel.burstAnalyzerParameterDisplayItems.Add(burstAnalyzerParameterTraceDisplayViewModel);

                                // When the hardware ID already has a cell, the new one is
                                // appended, so later cells for the same channel follow the first
                                // in the list.
                                if (idxChannelIdToDisplayVM.ContainsKey(hardwareId))
                                    idxChannelIdToDisplayVM[hardwareId].Add(burstAnalyzerParameterTraceDisplayViewModel);
                                else
                                    idxChannelIdToDisplayVM[hardwareId] =
                                        new List<BurstAnalyzerParameterTraceDisplayViewModel> {burstAnalyzerParameterTraceDisplayViewModel};
                            }
                            else
                            {
                                //For dummy channel.
                                burstAnalyzerParameterTraceDisplayViewModel.DisplayIdent = null;
                                // The placeholder still takes its grid position so the row-by-row
                                // order stays aligned, but it is never added to the index.
                                arrayViewModel.burstAnalyzerParameterDisplayItems.Add(
                                    burstAnalyzerParameterTraceDisplayViewModel);
                            }
                        }

                    ArrayViewModels.Add(arrayViewModel);
                }
            }

            // Exactly the selected array is shown; an index outside the array range collapses
            // every array.
            for (var i = 0; i < meaLayout.GetNumberOfArrays(); i++)
                ArrayViewModels[i].Visibility =
                    i == selectedArrayIndex ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetParameters(List<EnBurstAnalyzerParameter> analyzerParameters)
        {
            foreach (var trace in idxChannelIdToDisplayVM)
            foreach (var traceDisplayViewModel in trace.Value)
                traceDisplayViewModel.SetParameters(analyzerParameters);
        }


        /// <summary>
        /// Looks up by HardwareID alone, ignoring the row and column in displayIdent. It returns
        /// the first cell registered for that channel, or null if the channel is not in the layout.
        /// </summary>
        public BurstAnalyzerParameterTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            return idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID)
                ? idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault()
                : null;
        }

        public BurstAnalyzerParameterTraceDisplayViewModel GetTraceViewModelForDisplay(int hardwareID)
        {
            return idxChannelIdToDisplayVM.ContainsKey(hardwareID)
                ? idxChannelIdToDisplayVM[hardwareID].FirstOrDefault()
                : null;
        }

        /// <summary>
        /// Searches only the given array's grid by position. The null-conditional rejects
        /// placeholder cells, and &amp;&amp; stops before the second DisplayIdent access for them.
        /// An out-of-range array index throws from the collection indexer.
        /// </summary>
        public BurstAnalyzerParameterTraceDisplayViewModel GetTraceViewModelForDisplay(int selectedArrayIndex, int row, int col)
        {
            return ArrayViewModels[selectedArrayIndex].BurstAnalyzerParameterDisplayItems
                .FirstOrDefault(b => b.DisplayIdent?.DisplayRow == row && b.DisplayIdent.DisplayColumn == col);
        }

        /// <summary>
        /// Returns the first valid trace's range, relying on the setters having given every trace
        /// the same values. First throws InvalidOperationException when no valid trace exists, so
        /// call HasAnyValidViewModel beforehand.
        /// </summary>
        public IRange<double> GetTimeRange()
        {
            var ls = GetAnalyzerViewModelsWithValidHWID();
            var firstViewModel = ls.First();

            return (IRange<double>)firstViewModel.TimeRange;
        }

        /// <summary>
        /// Same first-trace lookup as GetTimeRange, for the Count group's range.
        /// </summary>
        public IRange<double> GetNumberRange()
        {
            var ls = GetAnalyzerViewModelsWithValidHWID();
            var firstViewModel = ls.First();

            return (IRange<double>)firstViewModel.CountRange;
        }

        /// <summary>
        /// Same first-trace lookup, for the Frequency group's range.
        /// </summary>
        public IRange<double> GetFrequencyRange()
        {
            var ls = GetAnalyzerViewModelsWithValidHWID();
            var firstViewModel = ls.First();

            return (IRange<double>)firstViewModel.FrequencyRange;
        }

        /// <summary>
        /// Same first-trace lookup, for the Time2 group's range.
        /// </summary>
        public IRange<double> GetTime2Range()
        {
            var ls = GetAnalyzerViewModelsWithValidHWID();
            var firstViewModel = ls.First();

            return (IRange<double>)firstViewModel.Time2Range;
        }

        /// <summary>
        /// Rebuilt on every call. It collects traces from all arrays in array order and then grid
        /// order, keeping only those with a DisplayIdent and a non-negative hardware ID.
        /// </summary>
        private List<BurstAnalyzerParameterTraceDisplayViewModel> GetAnalyzerViewModelsWithValidHWID()
        {
            var ls = new List<BurstAnalyzerParameterTraceDisplayViewModel>();
            foreach (var arrayViewModel in ArrayViewModels)
                ls.AddRange(from b in arrayViewModel.BurstAnalyzerParameterDisplayItems where b.DisplayIdent != null && b.DisplayIdent.HardwareID >= 0 select b);

            return ls;
        }

        /// <summary>
        /// Guard for the range getters above.
        /// </summary>
        public bool HasAnyValidViewModel()
        {
            return GetAnalyzerViewModelsWithValidHWID().Any();
        }
    }
}
