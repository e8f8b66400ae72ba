/*
 * Backs a WPF overview grid of per-channel spike-analyzer charts, one grid per electrode array.
 * The user control stretches every list item to the control's size minus padding, hands each
 * initialized SciChartSurface to its view model, and turns a left-click on a tagged surface into a
 * selection event. The view model builds the grids from an MeaLayout. Each grid cell gets a trace
 * view model, and cells with a hardware ID are also indexed by that ID. Data, ranges, parameters
 * and spike counts are then fanned out through that index, so SetLayout with reinitialize set must
 * run before they reach any channel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.Annotations;
using AlvaLio.Common;
using GalteLio.Parameter;
using WpfTools.MVVM;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals;
using System.Linq;
using SciChart.Data.Model;
using SciChart.Charting.Model.DataSeries;
using Branelor.MeaConfigurations;


namespace AlvaLio.SpikeAnalyzerDisplay
{
    /// <summary>
    /// Interaction logic for SpikeAnalyzerOverviewDisplay.xaml
    /// </summary>
    public partial class SpikeAnalyzerOverviewDisplay : UserControl
    {
        #region Ctor
        /// <summary>
        /// default ctor
        /// </summary>
        public SpikeAnalyzerOverviewDisplay()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Connects the chart surface to its view model as soon as the surface is initialized. If
        /// the sender is not a SciChartSurface, or its DataContext is not a
        /// TraceDisplayViewModelBase, nothing is attached.
        /// </summary>
        private void SciChartSurface_OnInitialized(object sender, EventArgs e)
        {
            var sciChartSurface = sender as SciChartSurface;
            if (sciChartSurface != null)
            {
                var viewModel = sciChartSurface.DataContext as TraceDisplayViewModelBase;
                if (viewModel != null)
                {
                    viewModel.PlotSurface = sciChartSurface;
                }
            }
        }
        #endregion


        #region Event handler
        /// <summary>
        /// Handle size changed events
        /// Resize every grid item size
        /// </summary>
        private void SpikeAnalyzerOverviewDisplay_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The list fills the control minus its padding; for example a 600-high control with 10
            // top and 10 bottom padding gives a 580-high list.
            ListView.Height = e.NewSize.Height - Padding.Top - Padding.Bottom; 
            ListView.Width = e.NewSize.Width - Padding.Left - Padding.Right;

            foreach (var wrapPanelContent in ListView.Items)
            {
                // Items whose container has not been generated yet return null and are skipped.
                // They keep their previous size until the next size change.
                var myContent = ListView.ItemContainerGenerator.ContainerFromItem(wrapPanelContent) as ListViewItem;
                if (myContent == null)
                {
                    continue;
                }

                myContent.Height = ListView.Height;
                myContent.Width = ListView.Width;
            }
        }

        private void SciChartSurface_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var display = sender as SciChartSurface;
            // Only surfaces with a Tag raise a selection. For the casts to succeed, that Tag must
            // be a DisplayIdent and the control's DataContext must be a
            // SpikeAnalyzerOverviewDisplayViewModel.
            if (display?.Tag != null)
            {
                ((SpikeAnalyzerOverviewDisplayViewModel)DataContext).OnEvtChannelDisplaySelected((DisplayIdent)display.Tag);
            }
        }

        #endregion

    }


    /// <summary>
    /// SpikeAnalyzerOverviewDisplayViewModel
    /// </summary>
    public class SpikeAnalyzerOverviewDisplayViewModel : ViewModelBase
    {
        #region Member

        private bool overviewOffline;
        /// <summary>
        /// Maps a hardware ID to every trace view model showing that channel. It holds a list
        /// because the same ID can appear in more than one cell or array. Empty cells (ID -1) are
        /// never entered here.
        /// </summary>
        private readonly Dictionary<int, List<SpikeAnalyzerTraceDisplayViewModel>> idxChannelIdToDisplayVm;
        private LongTimeResolutionInterval timeResolutionInterval;
        /// <summary>
        /// Latest timestamp in millionths of a second; SetupTimerange divides it by 1,000,000 to
        /// get seconds.
        /// </summary>
        private long maxTimestamp;
        /// <summary>
        /// Passed on to every SpikeAnalyzerTraceDisplayViewModel that SetLayout creates.
        /// </summary>
        private readonly bool isTraceDisplay;
        #endregion

        #region properties

        /// <summary>
        /// Write-only; a new interval takes effect only when MaxTimestamp next triggers
        /// SetupTimerange.
        /// </summary>
        public LongTimeResolutionInterval TimeResolutionInterval { set => timeResolutionInterval = value; }
        public bool OverviewOffline { get => overviewOffline;
            set { overviewOffline = value; OnChanged(); } }

        #endregion

        #region Constructor

        /// <summary>
        /// The index and the array list start empty and stay empty until SetLayout is called with
        /// reinitialize set to true.
        /// </summary>
        public SpikeAnalyzerOverviewDisplayViewModel(LongTimeResolutionInterval overviewDisplayTimeResolutionInterval, bool isTraceDisplay)
        {
            ArrayViewModels = new ObservableCollection<ArrayViewModel>();
            idxChannelIdToDisplayVm = new Dictionary<int, List<SpikeAnalyzerTraceDisplayViewModel>>();
            this.timeResolutionInterval = overviewDisplayTimeResolutionInterval;
            this.isTraceDisplay = isTraceDisplay;
        }


        public ObservableCollection<ArrayViewModel> ArrayViewModels { get; }
        #endregion


        #region Events
        /// <summary>
        /// Raised through OnEvtChannelDisplaySelected with the ident of the clicked cell.
        /// </summary>
        public event Action<DisplayIdent> EvtChannelDisplaySelected;

        #endregion

        #region Internal Helper

        public long MaxTimestamp
        {
            get => maxTimestamp;
            set
            {
                // The timestamp only moves forward, while zero resets it; an equal or smaller
                // non-zero value is ignored. For example, with 5,000,000 stored, 3,000,000 is
                // dropped but 0 is taken and the range recomputed.
                if (maxTimestamp < value || value == 0)
                {
                    maxTimestamp = value;
                    SetupTimerange();
                }
            }
        }

        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            EvtChannelDisplaySelected?.Invoke(obj);
        }

        private void SetupTimerange()
        {
            // The window is always one interval wide and ends at the later of now or one interval.
            // With a 10 s interval and MaxTimestamp 25,000,000 it is 15 to 25 s. With MaxTimestamp
            // 4,000,000 the end is max(4, 10) = 10; since 10 is not greater than 10, the start is
            // 0.
            double calcMaxTimestamp = Math.Max(MaxTimestamp / 1000000.0, timeResolutionInterval.ActualValueInSecondsD);
            double calcMinTimestamp = calcMaxTimestamp > timeResolutionInterval.ActualValueInSecondsD ? calcMaxTimestamp - timeResolutionInterval.ActualValueInSecondsD : 0;

            foreach (var channelIdToDisplayVm in idxChannelIdToDisplayVm)
            {
                foreach (var spikeAnalyzerTraceDisplayViewModel in channelIdToDisplayVm.Value)
                {
                    spikeAnalyzerTraceDisplayViewModel.SetTimeAxisRange(calcMinTimestamp, calcMaxTimestamp, MaxTimestamp);
                }
            }
        }
        #endregion

        #region logic

        /// <summary>
        /// Besides clearing the data, this also hides the total spike count on every indexed
        /// channel; placeholder cells are not touched.
        /// </summary>
        public void ClearAllData()
        {
            foreach (var channelIdToDisplayVm in idxChannelIdToDisplayVm)
            {
                foreach (var spikeAnalyzerTraceDisplayViewModel in channelIdToDisplayVm.Value)
                {
                    spikeAnalyzerTraceDisplayViewModel.ClearAllData();
                    spikeAnalyzerTraceDisplayViewModel.IsTotalCountHidden = true;
                }
            }
        }


        /// <summary>
        /// Data for a hardware ID not in the current layout is silently dropped. Otherwise each
        /// cell showing that channel receives the same list.
        /// </summary>
        public void AddParameterData(int hwid, List<SpikeAnalyzerData> analyzerData)
        {
            if (idxChannelIdToDisplayVm.ContainsKey(hwid))
            {
                foreach (var spikeAnalyzerTraceDisplayViewModel in idxChannelIdToDisplayVm[hwid])
                {
                    spikeAnalyzerTraceDisplayViewModel.AddParameterData(analyzerData);
                }
            }
        }

        public void SetTimeRange(double min, double max)
        {
            foreach (var item in idxChannelIdToDisplayVm)
            {
                foreach (var viewModel in item.Value)
                {
                    // A new DoubleRange is created per view model, so the channels never share one
                    // range instance.
                    IRange range = new DoubleRange(min, max);
                    viewModel.TimeRange = range;

                }
            }
        }

        public void SetFrequencyRange(double min, double max)
        {
            foreach (var item in idxChannelIdToDisplayVm)
            {
                foreach (var viewModel in item.Value)
                {
                    IRange range = new DoubleRange(min, max);
                    viewModel.FrequencyRange = range;

                }
            }
        }

        public void SetNumberRange(double min, double max)
        {
            foreach (var item in idxChannelIdToDisplayVm)
            {
                foreach (var viewModel in item.Value)
                {
                    IRange range = new DoubleRange(min, max);
                    viewModel.NumberRange = range;

                }
            }
        }

        public void SetXAxisRange(double from, double to)
        {
            foreach (var item in idxChannelIdToDisplayVm)
            {
                foreach (var viewModel in item.Value)
                {
                    IRange range = new DoubleRange(from, to);
                    // The cast holds because DoubleRange implements IRange<double>.
                    viewModel.XAxisRange = (IRange<double>)range;

                }
            }
        }

        /// <summary>
        /// With reinitialize set, both grids and the index are rebuilt from the layout; without it,
        /// only the selected array's visibility changes. The visibility loop indexes
        /// ArrayViewModels by the layout's array count, so the layout must have as many arrays as
        /// when the grids were last built.
        /// </summary>
        public void SetLayout(bool reinitialize, int selectedArrayIndex, MeaLayout meaLayout)
        {
            #region collect

            if (reinitialize)
            {
                idxChannelIdToDisplayVm.Clear();
                ArrayViewModels.Clear();

                for (int arrayIdx = 0; arrayIdx < meaLayout.GetNumberOfArrays(); arrayIdx++)
                {
                    // The grid dimensions come from the array's display layout, not from the
                    // number of channels in it.
                    var arrayViewModel = new ArrayViewModel
                    {
                        Rows = meaLayout.GetDisplayElectrodeArrayLayout(arrayIdx).DisplayLayoutRows,
                        Columns = meaLayout.GetDisplayElectrodeArrayLayout(arrayIdx).DisplayLayoutColumns
                    };

                    var array = meaLayout.GetDisplayElectrodeArrayLayout(arrayIdx);
                    var channelDisplayNames = array.GetChannelDisplayNames();

                    for (int row = 0; row < array.DisplayLayoutRows; row++)
                    {
                        for (int col = 0; col < array.DisplayLayoutColumns; col++)
                        {
                            // -1 marks a grid position without a channel. Such a position still
                            // gets a view model, so the grid keeps its shape.
                            int hardwaredId = array.GetHwIDFromRowColumn(row, col);
                            var viewModel = new SpikeAnalyzerTraceDisplayViewModel(isTraceDisplay);
                            if (hardwaredId != -1)
                            {
                                var ident = new DisplayIdent(row, col, hardwaredId);
                                viewModel.DisplayIdent = ident;
                                // Inside this branch the ID is never -1, so the cell is always set
                                // Visible.
                                viewModel.Visibility = (hardwaredId == -1) ? Visibility.Hidden : Visibility.Visible;
                                // A channel without an entry in the name table is shown with an
                                // empty name.
                                viewModel.DisplayName = channelDisplayNames.ContainsKey(hardwaredId) ? channelDisplayNames[hardwaredId] : string.Empty;

                                arrayViewModel.spikeAnalyzerDisplayItems.Add(viewModel);

                                // When a hardware ID repeats across cells or arrays, the new view
                                // model is appended to that ID's existing list.
                                if (idxChannelIdToDisplayVm.ContainsKey(hardwaredId))
                                {

                                    idxChannelIdToDisplayVm[hardwaredId].Add(viewModel);
                                }
                                else
                                {
                                    idxChannelIdToDisplayVm[hardwaredId] = new List<SpikeAnalyzerTraceDisplayViewModel>() { viewModel };
                                }

                            }
                            else
                            {
                                // A placeholder has no ident and is not indexed, so none of the
                                // fan-out methods reach it.
                                viewModel.DisplayIdent = null;
                                arrayViewModel.spikeAnalyzerDisplayItems.Add(viewModel);
                            }
                        }
                    }

                    ArrayViewModels.Add(arrayViewModel);


                }
            }
            #endregion

            for (int i = 0; i < meaLayout.GetNumberOfArrays(); i++)
            {
                // Exactly one array is shown; an index outside 0..count-1 collapses all of them.
                ArrayViewModels[i].Visibility = i == selectedArrayIndex ? Visibility.Visible : Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Adds the parameter values as configured to the trace/x and y value collections
        /// </summary>
        /// <param name="analyzerParameters"></param>
        public void SetParameters(List<EnAllSpikeAnalyzerParameter> analyzerParameters)
        {
            foreach (var channelIdToDisplayVm in idxChannelIdToDisplayVm)
            {
                foreach (var spikeAnalyzerTraceDisplayViewModel in channelIdToDisplayVm.Value)
                {
                    spikeAnalyzerTraceDisplayViewModel.SetParameters(analyzerParameters);
                }
            }
        }

        public SpikeAnalyzerTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            // Returns only the first view model registered for the channel, or null if the ID is
            // not in the layout.
            return idxChannelIdToDisplayVm.ContainsKey(displayIdent.HardwareID) ? idxChannelIdToDisplayVm[displayIdent.HardwareID].FirstOrDefault() : null;
        }

        public SpikeAnalyzerTraceDisplayViewModel GetTraceViewModelForDisplay(int hardwareID)
        {
            return idxChannelIdToDisplayVm.ContainsKey(hardwareID) ? idxChannelIdToDisplayVm[hardwareID].FirstOrDefault() : null;
        }

        public SpikeAnalyzerTraceDisplayViewModel GetTraceViewModelForDisplay(int selectedArrayIndex, int row, int col)
        {
            // Placeholders have a null ident, so the null-conditional comparisons are false and
            // they never match. An invalid selectedArrayIndex throws instead of returning null.
            return ArrayViewModels[selectedArrayIndex].SpikeAnalyzerDisplayItems.FirstOrDefault(a => a.DisplayIdent?.DisplayRow == row && a.DisplayIdent?.DisplayColumn == col);
        }

        public void SetTotalSpikeCounts(Dictionary<int, int> totalSpikeCounts)
        {
            foreach (var channelIdToDisplayVm in idxChannelIdToDisplayVm)
            {
                foreach (var spikeAnalyzerTraceDisplayViewModel in channelIdToDisplayVm.Value)
                {
                    // Channels missing from the dictionary keep their previous count and hidden
                    // state.
                    if (totalSpikeCounts.ContainsKey(channelIdToDisplayVm.Key))
                    {
                        spikeAnalyzerTraceDisplayViewModel.TotalNumberOfSpikes = totalSpikeCounts[channelIdToDisplayVm.Key];
                        spikeAnalyzerTraceDisplayViewModel.IsTotalCountHidden = false;
                    }
                }
            }
        }

        public void ClearTotalSpikeCounts()
        {
            foreach (var channelIdToDisplayVm in idxChannelIdToDisplayVm)
            {
                foreach (var spikeAnalyzerTraceDisplayViewModel in channelIdToDisplayVm.Value)
                {
                    spikeAnalyzerTraceDisplayViewModel.TotalNumberOfSpikes = 0;
                    spikeAnalyzerTraceDisplayViewModel.IsTotalCountHidden = true;
                }
            }
        }

        public IRange<double> GetTimeRange()
        {
            // Reads the range from the first channel cell across all arrays, in array order; this
            // is representative only while SetTimeRange keeps every channel equal. First throws
            // when no channel cell exists, which HasAnyValidViewModel can check beforehand.
            return (IRange<double>)GetTraceViewModelsWithValidDisplayIdent().First().TimeRange;
        }

        public IRange<double> GetFrequencyRange()
        {
            return (IRange<double>)GetTraceViewModelsWithValidDisplayIdent().First().FrequencyRange;
        }

        public IRange<double> GetNumberRange()
        {
            return (IRange<double>)GetTraceViewModelsWithValidDisplayIdent().First().NumberRange;
        }

        private List<SpikeAnalyzerTraceDisplayViewModel> GetTraceViewModelsWithValidDisplayIdent()
        {
            var traceVms = new List<SpikeAnalyzerTraceDisplayViewModel>();
            foreach (var arrayViewModel in ArrayViewModels)
            {
                // Excludes placeholders (null ident) and any negative hardware ID.
                traceVms.AddRange(arrayViewModel.SpikeAnalyzerDisplayItems.Where(b => b.DisplayIdent != null && b.DisplayIdent.HardwareID >= 0));
            }

            return traceVms;
        }

        public bool HasAnyValidViewModel()
        {
            return GetTraceViewModelsWithValidDisplayIdent().Any();
        }
        #endregion

        #region Nested Types
        /// <summary>
        /// One grid per electrode array. It defaults to 1×1 with no items until SetLayout fills it.
        /// </summary>
        public class ArrayViewModel : ViewModelBase
        {

            #region Member

            private int columns;
            private int rows;
            /// <summary>
            /// SetLayout adds cells to this field directly; the SpikeAnalyzerDisplayItems property
            /// exposes the same collection.
            /// </summary>
            public ObservableCollection<SpikeAnalyzerTraceDisplayViewModel> spikeAnalyzerDisplayItems;
            private Visibility visibility;
            #endregion

            #region Properties
            public int Rows
            {
                get => rows;
                set { rows = value; OnChanged(); }
            }

            public int Columns
            {
                get => columns;
                set { columns = value; OnChanged(); }
            }
            public ObservableCollection<SpikeAnalyzerTraceDisplayViewModel> SpikeAnalyzerDisplayItems
            {
                get => spikeAnalyzerDisplayItems;
                set => spikeAnalyzerDisplayItems = value;
            }

            public Visibility Visibility
            {
                get => visibility;
                set { visibility = value; OnChanged(); }
            }
            #endregion

            #region Ctor

            /// <inheritdoc />
            public ArrayViewModel()
            {
                rows = 1;
                columns = 1;
                spikeAnalyzerDisplayItems = new ObservableCollection<SpikeAnalyzerTraceDisplayViewModel>();
            }

            #endregion
        }
        #endregion

    }
}
