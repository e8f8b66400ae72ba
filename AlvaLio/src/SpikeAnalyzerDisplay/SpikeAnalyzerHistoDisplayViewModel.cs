/*
 * Coordinates an overview grid of per-channel histograms with one enlarged zoom view. When a
 * channel is clicked, the overview view model raises a selection event. The handler moves the
 * Selected flag from the previously zoomed trace to the new one and copies that trace's histogram,
 * name, visibility and range into the zoom trace. Layout changes and new histogram data go to the
 * overview first and then refresh the zoom view. The zoom trace's DisplayIdent is the shared state
 * that records which channel is zoomed, and null means nothing is zoomed.
 */
using System.Collections.Generic;
using System.Windows;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio.SpikeAnalyzerDisplay
{
    public class SpikeAnalyzerHistoDisplayViewModel
    {
        public SpikeAnalyzerHistoDisplayViewModel()
        {
            SpikeAnalyzerHistoOverviewDisplayViewModel = new SpikeAnalyzerHistoOverviewDisplayViewModel();
            SpikeAnalyzerHistoZoomDisplayViewModel = new SpikeAnalyzerHistoTraceViewModel();

            SpikeAnalyzerHistoOverviewDisplayViewModel.EvtChannelDisplaySelected += SpikeAnalyzerHistoDisplayViewModel_EvtChannelDisplaySelected;
        }

        public SpikeAnalyzerHistoOverviewDisplayViewModel SpikeAnalyzerHistoOverviewDisplayViewModel { get; set; }
        public SpikeAnalyzerHistoTraceViewModel SpikeAnalyzerHistoZoomDisplayViewModel { get; set; }

        /// <summary>
        /// Lays out the overview for the chosen array, then tries to keep the same row and column
        /// zoomed in that array; if nothing was zoomed, or that cell has no channel, the zoom view
        /// is cleared and collapsed.
        /// </summary>
        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            var zoomDisplayIdent = SpikeAnalyzerHistoZoomDisplayViewModel.DisplayIdent;

            // The old selection is unmarked before the overview is laid out again, because with
            // reinitialize the lookup is cleared and would no longer find the old trace.
            if (zoomDisplayIdent != null)
            {
                var zoomedTraceViewModel = SpikeAnalyzerHistoOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeAnalyzerHistoZoomDisplayViewModel.DisplayIdent);
                if (zoomedTraceViewModel != null)
                    zoomedTraceViewModel.Selected = false;
            }

            SpikeAnalyzerHistoOverviewDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);

            // check if need to update zoom display
            if (SpikeAnalyzerHistoZoomDisplayViewModel.DisplayIdent != null)
            {
                // Lookup is by grid position, not hardware ID, so switching arrays zooms whatever
                // channel sits at the same cell of the newly selected array.
                var selectedTraceHistoVM = SpikeAnalyzerHistoOverviewDisplayViewModel.GetTraceViewModelForDisplay(arrayIndex, SpikeAnalyzerHistoZoomDisplayViewModel.DisplayIdent.DisplayRow, SpikeAnalyzerHistoZoomDisplayViewModel.DisplayIdent.DisplayColumn);
                if (selectedTraceHistoVM != null)
                {
                    selectedTraceHistoVM.Selected = true;
                    UpdateDataInZoomDisplay(selectedTraceHistoVM);

                    // The ident is replaced because the channel at that cell may carry a different
                    // hardware ID than the one zoomed before.
                    SpikeAnalyzerHistoZoomDisplayViewModel.DisplayIdent = selectedTraceHistoVM.DisplayIdent;
                    SpikeAnalyzerHistoZoomDisplayViewModel.DisplayName = selectedTraceHistoVM.DisplayName;
                    SpikeAnalyzerHistoZoomDisplayViewModel.Visibility = selectedTraceHistoVM.Visibility;
                    return;
                }
            }

            SpikeAnalyzerHistoZoomDisplayViewModel.ClearAllData();
            SpikeAnalyzerHistoZoomDisplayViewModel.DisplayIdent = null;
            SpikeAnalyzerHistoZoomDisplayViewModel.DisplayName = string.Empty;
            SpikeAnalyzerHistoZoomDisplayViewModel.Visibility = Visibility.Collapsed;
        }

        private void UpdateDataInZoomDisplay(SpikeAnalyzerHistoTraceViewModel selectedTraceHistoVM)
        {
            SpikeAnalyzerHistoZoomDisplayViewModel.CopyData(selectedTraceHistoVM.Histogram);
        }

        /// <summary>
        /// Handles a click on an overview trace; obj identifies the clicked channel and is resolved
        /// by its hardware ID.
        /// </summary>
        private void SpikeAnalyzerHistoDisplayViewModel_EvtChannelDisplaySelected(DisplayIdent obj)
        {
            if (SpikeAnalyzerHistoZoomDisplayViewModel.DisplayIdent != null)
            {
                var zoomedTraceViewModel = SpikeAnalyzerHistoOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeAnalyzerHistoZoomDisplayViewModel.DisplayIdent);
                if (zoomedTraceViewModel != null)
                    zoomedTraceViewModel.Selected = false;
            }

            var traceDisplayVM = SpikeAnalyzerHistoOverviewDisplayViewModel.GetTraceViewModelForDisplay(obj);
            traceDisplayVM.Selected = true;

            UpdateDataInZoomDisplay(traceDisplayVM);
            SpikeAnalyzerHistoZoomDisplayViewModel.DisplayIdent = traceDisplayVM.DisplayIdent;
            SpikeAnalyzerHistoZoomDisplayViewModel.DisplayName = traceDisplayVM.DisplayName;
            SpikeAnalyzerHistoZoomDisplayViewModel.Visibility = traceDisplayVM.Visibility;
            SpikeAnalyzerHistoZoomDisplayViewModel.VoltageRange = traceDisplayVM.VoltageRange;
        }

        /// <summary>
        /// Histograms are keyed by time-stamp ID, which timeStampIdToHwId maps to hardware IDs;
        /// once the overview series are rebuilt, the zoom view takes a fresh copy of the zoomed
        /// channel's series and its y range.
        /// </summary>
        public void PlotHistograms(Dictionary<int, int> timeStampIdToHwId, long histogramColumnWidthInMicroSecs, Dictionary<int, long[]> histograms)
        {
            SpikeAnalyzerHistoOverviewDisplayViewModel.Plot(timeStampIdToHwId, histogramColumnWidthInMicroSecs, histograms);

            if (SpikeAnalyzerHistoZoomDisplayViewModel.DisplayIdent != null)
            {
                var zoomedTraceViewModel = SpikeAnalyzerHistoOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeAnalyzerHistoZoomDisplayViewModel.DisplayIdent);
                UpdateDataInZoomDisplay(zoomedTraceViewModel);
                SpikeAnalyzerHistoZoomDisplayViewModel.VoltageRange = zoomedTraceViewModel.VoltageRange;
            }
        }

        public void ClearAllData()
        {
            SpikeAnalyzerHistoOverviewDisplayViewModel.ClearAllData();
            SpikeAnalyzerHistoZoomDisplayViewModel.ClearAllData();
        }
    }
}
