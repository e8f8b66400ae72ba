/*
 * Code-behind that hands chart surfaces and user actions to view models. The two surface handlers
 * read the DataContext of the SciChartSurface that raised the event and assign that surface to the
 * trace view model, or to the zoom view model held by the display view model. The spinner and
 * button handlers take the display view model from this control's DataContext and call its
 * resolution, zoom-reset or clear methods.
 */
using CaldaNor;
using BranelorSDK.Utilities;
using SciChart.Charting.Visuals;
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace AlvaLio.SpikeDetectorOnlineDisplay.CutoutDisplay
{
    /// <summary>
    /// Interaction logic for SpikeCutoutDisplay.xaml
    /// </summary>
    public partial class SpikeCutoutDisplay
    {
        #region Constructors

        /// <summary>
        /// constructor
        /// </summary>
        public SpikeCutoutDisplay()
        {
            this.InitializeComponent();
        }

        #endregion

        #region event handling

        private void SpikeCutoutTraceDisplayViewModel_OnPlotSurfaceChanged(object sender, EventArgs eventArgs)
        {
            var surface = sender as SciChartSurface;
            // The surface is assigned only when its DataContext is a trace view model; any other
            // DataContext leaves it unassigned.
            if (surface.DataContext is SpikeCutoutTraceDisplayViewModel viewModel)
            {
                viewModel.PlotSurface = surface;
            }
        }

        private void SpikeCutoutDisplayView_OnPlotSurfaceChanged(object sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            var surface = sender as SciChartSurface;
            if (surface.DataContext is SpikeCutoutDisplayViewModel viewModel)
            {
                // The surface goes to the nested zoom view model, not to the display view model
                // itself.
                viewModel.SpikeCutoutZoomDisplayViewModel.PlotSurface = surface;
            }
        }

        private void VoltageResolution_OnSpinned(object sender, SpinEventArgs e)
        {
            var viewModel = DataContext as SpikeCutoutDisplayViewModel;
            // An Increase spin raises the voltage resolution, and every other direction lowers it.
            if (e.Direction == SpinDirection.Increase)
                viewModel.IncreaseVoltageResolution();
            else
                viewModel.DecreaseVoltageResolution();
        }

        private void SpikeCutout_ResetZoom_OnClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SpikeCutoutDisplayViewModel).ResetZoomRange();
        }

        private void SpikeCutout_ClearData_OnClick(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is SpikeCutoutDisplayViewModel viewModel)
            {
                viewModel?.ClearAllData();
            }
        }
        #endregion
    }
}
