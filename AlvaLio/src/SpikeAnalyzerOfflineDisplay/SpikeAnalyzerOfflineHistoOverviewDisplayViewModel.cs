/*
 * Builds and holds the histogram overview: one ArrayViewModel per electrode array, each a grid of
 * trace view models in row-major order, plus an index from hardware ID to that channel's trace
 * view models. SetLayout builds both from an MeaLayout and shows only the selected array.
 * PlotHistograms then reaches channels only through the index, turning per-channel bin counts into
 * series that share one voltage range. Clicks on a chart surface arrive through
 * OnEvtChannelDisplaySelected and are raised again as EvtChannelDisplaySelected for the enclosing
 * view model, whose selection handling uses the lookup methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WpfTools.MVVM;
using System.Runtime;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Branelor.MeaConfigurations;
using System.ComponentModel;
using System.Windows;
using SciChart.Data.Model;
using System.Collections.ObjectModel;
using WpfTools;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Model.ChartSeries;
using AlvaLio.Common;
using System.Windows.Input;
using SciChart.Charting.Model.DataSeries;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
    public class SpikeAnalyzerOfflineHistoOverviewDisplayViewModel : ViewModelBase
    {
        #region Private Members

        /// <summary>
        /// Maps a hardware ID to every trace view model created for it, across all arrays and in
        /// creation order; lookups use only the first entry. Placeholder positions without a
        /// hardware ID are not included.
        /// </summary>
        private readonly Dictionary<int, List<SpikeAnalyzerHistoTraceViewModel>> idxChannelIdToDisplayVM;


        #endregion Private Members

        #region Constructors

        public SpikeAnalyzerOfflineHistoOverviewDisplayViewModel()
        {
            this.ArrayViewModels = new ObservableCollection<ArrayViewModel>();
            this.idxChannelIdToDisplayVM = new Dictionary<int, List<SpikeAnalyzerHistoTraceViewModel>>();
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Getter-only, so the collection instance stays fixed and bindings see Clear and Add
        /// through its collection change notifications.
        /// </summary>
        public ObservableCollection<ArrayViewModel> ArrayViewModels { get; }

        /// <summary>
        /// One electrode array's grid. Rows and Columns give its shape, and once SetLayout has
        /// built it, the items collection holds Rows times Columns entries in row-major order.
        /// </summary>
        public class ArrayViewModel : ViewModelBase
        {
            #region Private Members

            private int columns;
            private int rows;
            public ObservableCollection<SpikeAnalyzerHistoTraceViewModel> spikeAnalyzerHistoDisplayItems;
            private Visibility visibility;

            #endregion Private Members

            #region Constructors
            public ArrayViewModel()
            {
                // These defaults describe a 1 by 1 grid until SetLayout assigns the layout's
                // dimensions.
                this.rows = 1;
                this.columns = 1;
                this.spikeAnalyzerHistoDisplayItems = new ObservableCollection<SpikeAnalyzerHistoTraceViewModel>();
            }
            #endregion Constructors

            #region Public Properties

            public int Rows
            {
                get { return this.rows; }
                set
                {
                    this.rows = value;
                    this.OnChanged("Rows");
                }
            }

            public int Columns
            {
                get { return this.columns; }
                set
                {
                    this.columns = value;
                    this.OnChanged("Columns");
                }
            }

            public ObservableCollection<SpikeAnalyzerHistoTraceViewModel> SpikeAnalyzerHistoDisplayItems
            {
                get { return this.spikeAnalyzerHistoDisplayItems; }
                // Unlike Rows, Columns and Visibility, this setter raises no change notification.
                set
                {
                    this.spikeAnalyzerHistoDisplayItems = value;
                }
            }

            public Visibility Visibility
            {
                get { return this.visibility; }
                set
                {
                    this.visibility = value;
                    this.OnChanged("Visibility");
                }
            }

            #endregion Public Properties
        }
        #endregion Public Properties

        #region Events

        public event Action<DisplayIdent> EvtChannelDisplaySelected;
        /// <summary>
        /// Called from the view's code-behind on a surface click; nothing is raised when no handler
        /// is subscribed.
        /// </summary>
        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            this.EvtChannelDisplaySelected?.Invoke(obj);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the Instance to the given Configuration
        /// </summary>
        /// <param name="meaLayout"></param>
        public void SetLayout(bool reinitialize, int selectedArrayIndex, MeaLayout meaLayout)
        {
            // Only reinitialize View Models if needed
            if (reinitialize)
            {
                // Initialize new Electrode Set
                this.idxChannelIdToDisplayVM.Clear();
                // The index is cleared together with the arrays, so it never refers to view models
                // from a previous layout.
                this.ArrayViewModels.Clear();

                // When reinitialize is false, the existing view models are kept and only the
                // visibilities below change. ArrayViewModels must then already hold an entry for
                // each array in meaLayout.
                for (int arrayIndex = 0; arrayIndex < meaLayout.GetNumberOfArrays(); arrayIndex++)
                {
                    ArrayViewModel arrayViewModel = new ArrayViewModel();

                    arrayViewModel.Rows = meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex).DisplayLayoutRows;
                    arrayViewModel.Columns = meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex).DisplayLayoutColumns;
                    DisplayElectrodeArrayLayout displayElectrodeArrayLayout = meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex);

                    Dictionary<int, string> dispNames = displayElectrodeArrayLayout.GetChannelDisplayNames(false);

                    // Create Views
                    for (int displayRow = 0; displayRow < displayElectrodeArrayLayout.DisplayLayoutRows; displayRow++)
                    {
                        for (int displayCol = 0; displayCol < displayElectrodeArrayLayout.DisplayLayoutColumns; displayCol++)
                        {
                            // A hardware ID of -1 marks a grid position without an electrode.
                            int hardwareId = displayElectrodeArrayLayout.GetHwIDFromRowColumn(displayRow, displayCol);

                            // A view model is added for every position, including empty ones, so
                            // the list stays in row-major order with one item per position.
                            // Example: in a 4 by 4 grid, row 2, column 1 is item 2 * 4 + 1 = 9.
                            SpikeAnalyzerHistoTraceViewModel spikeAnalyzerHistoTraceViewModel = new SpikeAnalyzerHistoTraceViewModel();
                            if (hardwareId != -1)
                            {
                                DisplayIdent displayIdent = new DisplayIdent(displayRow, displayCol, hardwareId);
                                spikeAnalyzerHistoTraceViewModel.DisplayIdent = displayIdent;

                                spikeAnalyzerHistoTraceViewModel.Visibility = hardwareId == -1 ?
                                    Visibility.Hidden : Visibility.Visible;
                                // A channel with no entry in the display names gets an empty name.
                                spikeAnalyzerHistoTraceViewModel.DisplayName = dispNames.ContainsKey(hardwareId) ? dispNames[hardwareId] : string.Empty;
                                arrayViewModel.SpikeAnalyzerHistoDisplayItems.Add(spikeAnalyzerHistoTraceViewModel);

                                // Create Reverse Index
                                if (this.idxChannelIdToDisplayVM.ContainsKey(hardwareId))
                                {
                                    this.idxChannelIdToDisplayVM[hardwareId].Add(spikeAnalyzerHistoTraceViewModel);
                                }
                                else
                                {
                                    this.idxChannelIdToDisplayVM[hardwareId] = new List<SpikeAnalyzerHistoTraceViewModel>()
                                {
                                    spikeAnalyzerHistoTraceViewModel,
                                };
                                }
                            }
                            else
                            {
                                // A placeholder gets a null DisplayIdent, which keeps it out of
                                // the index and out of position lookups. As a result it is never
                                // plotted, selected or cleared.
                                spikeAnalyzerHistoTraceViewModel.DisplayIdent = null;
                                arrayViewModel.SpikeAnalyzerHistoDisplayItems.Add(spikeAnalyzerHistoTraceViewModel);
                            }
                        }
                    }

                    this.ArrayViewModels.Add(arrayViewModel);

                }
            }

            // Update visibilities
            for (int arrayIndex = 0; arrayIndex < meaLayout.GetNumberOfArrays(); arrayIndex++)
            {
                // Only the selected array is visible and the others are collapsed, so they take no
                // layout space. If selectedArrayIndex is out of range, every array is collapsed.
                this.ArrayViewModels[arrayIndex].Visibility = arrayIndex == selectedArrayIndex ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Keys of histograms are timestamp IDs, translated to hardware IDs through
        /// timeStampIdToHwId, and each value holds one channel's bin counts. A histogram whose
        /// channel has no view model in the index is skipped.
        /// </summary>
        internal void PlotHistograms(Dictionary<int, long> timeStampIdToHwId, long histogramColumnWidthInMicroSecs, Dictionary<int, long[]> histograms)
        {
            // The first pass finds one Y range shared by all channels: the largest bin count over
            // all histograms, but at least 10. Example: counts [3, 7] and [2, 15] give 15; if no
            // count exceeds 10, the range stays 10.
            long voltageRange = 10;

            foreach (KeyValuePair<int, long[]> kvp in histograms)
            {
                if (voltageRange < kvp.Value.Max())
                {
                    voltageRange = kvp.Value.Max();
                }
            }

            foreach (KeyValuePair<int, long[]> kvp in histograms)
            {
                int tsId = kvp.Key;
                timeStampIdToHwId.TryGetValue(tsId, out long hwId);
                // Only the first view model registered for the hardware ID receives the series.
                SpikeAnalyzerHistoTraceViewModel traceViewModelForDisplay = this.GetTraceViewModelForDisplay((int)hwId);
                if (traceViewModelForDisplay != null)
                {
                    // Create xydata series and add values
                    XyDataSeries<double, double> histogram = new XyDataSeries<double, double>();
                    for (int i = 0; i < kvp.Value.Length; i++)
                    {
                        // To display bins correctly, the middle of the bin is shown
                        histogram.Append((i + 0.5) * histogramColumnWidthInMicroSecs / 1000.0, kvp.Value[i]); // Given in ms
                    }

                    // A new series replaces the old one rather than being edited in place, so the
                    // zoom display, which holds copied values, has to be refreshed by its owner
                    // afterwards.
                    traceViewModelForDisplay.Histogram = histogram;

                    traceViewModelForDisplay.VoltageRange = new DoubleRange(0, voltageRange);
                }
            }
        }

        /// <summary>
        /// Returns the display element for the given array index, row and column
        /// </summary>
        /// <param name="selectedArrayIndex"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        public SpikeAnalyzerHistoTraceViewModel GetTraceViewModelForDisplay(int selectedArrayIndex, int row, int col)
        {
            // Matches by row and column within one array, so selectedArrayIndex must be a valid
            // index into ArrayViewModels. Elements with a null DisplayIdent never match, and the
            // result is null when nothing matches.
            return this.ArrayViewModels[selectedArrayIndex].SpikeAnalyzerHistoDisplayItems.FirstOrDefault(b =>
                (b.DisplayIdent != null && b.DisplayIdent.DisplayRow == row
                 && b.DisplayIdent.DisplayColumn == col));
        }

        public SpikeAnalyzerHistoTraceViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            // Only HardwareID is used and row and column are ignored, so this returns the first
            // element registered for that channel in any array. displayIdent must not be null.
            if (this.idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
            {
                return this.idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get Trace ViewModel for Electrode Id
        /// </summary>
        /// <param name="hardwareID"></param>
        /// <returns></returns>
        public SpikeAnalyzerHistoTraceViewModel GetTraceViewModelForDisplay(int hardwareID)
        {
            if (this.idxChannelIdToDisplayVM.ContainsKey(hardwareID))
            {
                return this.idxChannelIdToDisplayVM[hardwareID].FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Clear plotted data for all channels
        /// </summary>
        public void ClearAllData()
        {
            // Walks the index rather than the grids; placeholders are not in it and never receive
            // data from PlotHistograms.
            foreach (var item in this.idxChannelIdToDisplayVM)
            {
                foreach (SpikeAnalyzerHistoTraceViewModel displayElement in item.Value)
                {
                    displayElement.ClearAllData();
                }
            }
        }

        #endregion
    }
}
