/*
 * Connects each chart surface in the overview grid to its trace view model and turns a left-button
 * release on a surface into a channel selection. The surface's Tag carries the DisplayIdent that
 * is passed to the overview view model. That view model's selection event then drives the zoom
 * chart.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlvaLio.Common;
using SciChart.Charting.Visuals;

namespace AlvaLio.BurstAnalyzerDisplay
{
    /// <summary>
    /// Interaction logic for BurstAnalyzerOverviewDisplay.xaml
    /// </summary>
    public partial class BurstAnalyzerOverviewDisplay : UserControl
    {
        #region Constructors

        /// <summary>
        /// Create the BurstAnalyzerOverviewDisplay view
        /// </summary>
        public BurstAnalyzerOverviewDisplay()
        {
            InitializeComponent();
        }
        #endregion
        #region Event Handlers

        private void BurstAnalyzerOverviewDisplay_OnInitialized(object sender, EventArgs e)
        {
            // Runs once per surface at initialization. A surface whose DataContext is a
            // BurstTraceDisplayViewModel is handed to that view model as its PlotSurface.
            var baseItemsControl = sender as SciChartSurface;
            if (baseItemsControl == null)
                return;
            var burstTraceDisplayViewModel = baseItemsControl.DataContext as BurstTraceDisplayViewModel;
            if (burstTraceDisplayViewModel != null) burstTraceDisplayViewModel.PlotSurface = baseItemsControl;
        }
        private void SciChartSurface_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var sciChartSurface = sender as SciChartSurface;
            // Surfaces without a Tag cannot be selected. Nothing happens either when this
            // control's DataContext is not the overview view model.
            if (sciChartSurface == null || sciChartSurface.Tag==null)
                return;
            var burstAnalyzerOverviewDisplayViewModel = DataContext as BurstAnalyzerOverviewDisplayViewModel;
            if (burstAnalyzerOverviewDisplayViewModel == null)
                return;
            burstAnalyzerOverviewDisplayViewModel.OnEvtChannelDisplaySelected((DisplayIdent) sciChartSurface.Tag);
        } 
        #endregion
    }
}
