/*
 * Coordinates the histogram overview grid with a single zoom display that mirrors one selected
 * channel. A selection made in the overview arrives through the overview's
 * EvtChannelDisplaySelected event. The handler moves the selected flag and copies that element's
 * histogram values into the zoom view model, along with its identity, name, visibility and voltage
 * range. Layout changes and new histogram data go through the overview first; the zoom display is
 * then refreshed from the overview element that matches its stored DisplayIdent. That DisplayIdent
 * is the shared state, and null means nothing is zoomed.
 */
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using Branelor.MeaConfigurations;
using System.ComponentModel;
using System.Windows;
using SciChart.Data.Model;
using WpfTools;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Model.ChartSeries;
using AlvaLio.Common;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
    public class SpikeAnalyzerOfflineHistoDisplayViewModel
    {
        #region Constructors

        public SpikeAnalyzerOfflineHistoDisplayViewModel()
        {
            this.SpikeAnalyzerOfflineHistoOverviewDisplayViewModel = new SpikeAnalyzerOfflineHistoOverviewDisplayViewModel();
            this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel =
                                        new SpikeAnalyzerHistoTraceViewModel();

            // Subscription events which satisfy requests in the child views

            // Channel Display Selection -> Select the channel
            this.SpikeAnalyzerOfflineHistoOverviewDisplayViewModel.EvtChannelDisplaySelected += this.OnEvtChannelDisplaySelected;
        }
        #endregion

        #region Public Properties

        public SpikeAnalyzerOfflineHistoOverviewDisplayViewModel SpikeAnalyzerOfflineHistoOverviewDisplayViewModel
        {
            get; set;
        }

        public SpikeAnalyzerHistoTraceViewModel SpikeAnalyzerOfflineHistoZoomDisplayViewModel
        {
            get; set;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Keeps the zoom display on the same row and column across a layout or array change. It
        /// unselects the previous overview element, applies the overview layout, then selects the
        /// element at the zoom display's row and column in the array at arrayIndex and copies it
        /// in. If that position has no element, the zoom display is emptied, given a null identity
        /// and an empty name, and collapsed.
        /// </summary>
        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            // Remember the last selected display and reset it 
            if (this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayIdent != null)
            {
                // This lookup must run before the overview's SetLayout, because reinitializing
                // clears the hardware ID index and the old element could no longer be found. It
                // goes by hardware ID and returns the first element registered for that ID.
                SpikeAnalyzerHistoTraceViewModel lastSelectedDisplayElement = this.SpikeAnalyzerOfflineHistoOverviewDisplayViewModel.GetTraceViewModelForDisplay(
                    this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayIdent);

                if (lastSelectedDisplayElement != null)
                {
                    lastSelectedDisplayElement.Selected = false;
                }
            }

            this.SpikeAnalyzerOfflineHistoOverviewDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);

            // Reselect the display element if it is possible
            if (this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayIdent != null)
            {
                // Looked up by position rather than by hardware ID, so a different electrode at
                // the same row and column in another array is picked up. Placeholder positions
                // with a null DisplayIdent never match.
                SpikeAnalyzerHistoTraceViewModel newTraceViewModelForDisplay = this.SpikeAnalyzerOfflineHistoOverviewDisplayViewModel.GetTraceViewModelForDisplay(
                    arrayIndex,
                    this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayIdent.DisplayRow,
                    this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayIdent.DisplayColumn);
                if (newTraceViewModelForDisplay != null)
                {
                    newTraceViewModelForDisplay.Selected = true;
                    CopyDataToZoomDisplay(newTraceViewModelForDisplay);

                    this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayIdent = newTraceViewModelForDisplay.DisplayIdent;
                    this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayName = newTraceViewModelForDisplay.DisplayName;
                    this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.Visibility = newTraceViewModelForDisplay.Visibility;
                    // Returning here skips the reset below, which applies only when no element was
                    // found at the position.
                    return;
                }
            }

            // Display element doesn't exist in the current array index - reset
            this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.ClearAllData();
            this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayIdent = null;
            this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayName = string.Empty;
            this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region User Interaction Event Response Methods

        /// <summary>
        /// Synchronizes the Selection of the Zoom-Display and Overview
        /// Selecting a one -> deselect the other and vice versa
        /// </summary>
        /// <param name="displayIdent"></param>
        private void OnEvtChannelDisplaySelected(DisplayIdent displayIdent)
        {
            // Deselect all other child element
            if (this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayIdent != null)
            {
                // The zoom display's DisplayIdent identifies the element selected before, so only
                // that one needs unselecting rather than every element.
                SpikeAnalyzerHistoTraceViewModel lastSelectedDisplayElement = this.SpikeAnalyzerOfflineHistoOverviewDisplayViewModel.GetTraceViewModelForDisplay(
                    this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayIdent);

                if (lastSelectedDisplayElement != null)
                {
                    lastSelectedDisplayElement.Selected = false;
                }
            }

            // Set New Selected Element
            SpikeAnalyzerHistoTraceViewModel displayElement = this.SpikeAnalyzerOfflineHistoOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
            // The element comes from the hardware ID index, so when one hardware ID appears in
            // several arrays, the first registered element is the one selected.
            displayElement.Selected = true;
            CopyDataToZoomDisplay(displayElement);

            this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayIdent = displayElement.DisplayIdent;
            this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayName = displayElement.DisplayName;
            this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.Visibility = displayElement.Visibility;

            // Copying the voltage range gives the zoom chart the same Y range as the overview,
            // where PlotHistograms sets one range shared by all channels.
            this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.VoltageRange = displayElement.VoltageRange;
        }

        /// <summary>
        /// Clearing first matters because CopyData only appends. The zoom display keeps its own
        /// series and receives values, not the overview's series object.
        /// </summary>
        private void CopyDataToZoomDisplay(SpikeAnalyzerHistoTraceViewModel selectedDisplay)
        {
            this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.ClearAllData();
            this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.CopyData(selectedDisplay.Histogram);
        }
        #endregion

        #region Public API

        /// <summary>
        /// Plots Histograms
        /// </summary>
        /// <param name="histograms"></param>
        public void PlotHistograms(Dictionary<int, long> timeStampIdToHwId, long histogramColumnWidthInMicroSecs, Dictionary<int, long[]> histograms)
        {
            // The overview replaces each channel's series with a new object, so the zoom display's
            // copied values and range stay stale until they are refreshed below.
            this.SpikeAnalyzerOfflineHistoOverviewDisplayViewModel.PlotHistograms(timeStampIdToHwId, histogramColumnWidthInMicroSecs, histograms);
            if (this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayIdent != null)
            {
                SpikeAnalyzerHistoTraceViewModel zoomedDisplayViewModel = this.SpikeAnalyzerOfflineHistoOverviewDisplayViewModel.GetTraceViewModelForDisplay(
                    this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.DisplayIdent);

                CopyDataToZoomDisplay(zoomedDisplayViewModel);
                this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.VoltageRange = zoomedDisplayViewModel.VoltageRange;
            }
        }

        /// <summary>
        /// Clear plotted data for all channels
        /// </summary>
        public void ClearAllData()
        {
            // Both are cleared because the zoom display holds its own copy of the values.
            this.SpikeAnalyzerOfflineHistoOverviewDisplayViewModel.ClearAllData();
            this.SpikeAnalyzerOfflineHistoZoomDisplayViewModel.ClearAllData();
        }

        #endregion
    }
}
