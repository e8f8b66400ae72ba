/*
 * Code-behind for the offline spike-sorter control that forwards spin, click and reset events to
 * SpikeSorterOfflineDisplayViewModel. It also gives SciChartSurface instances to view models, so
 * that they can work with the surfaces directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;
using Xceed.Wpf.Toolkit;

namespace AlvaLio.SpikeSorterOfflineDisplay
{
    /// <summary>
    /// Interaction logic for SpikeSorterOfflineDisplay.xaml
    /// </summary>
    public partial class SpikeSorterOfflineDisplay : UserControl
    {
        public SpikeSorterOfflineDisplay()
        {
            InitializeComponent();
        }

        private void AmplitudeScaleDownByTwo_Spin(object sender, SpinEventArgs e)
        {
            if(this.DataContext is SpikeSorterOfflineDisplayViewModel viewModel)
            {
                // Increase raises the amplitude resolution and Decrease lowers it; no repaint is
                // requested here.
                if (e.Direction == SpinDirection.Increase)
                    viewModel.IncreaseVoltageResolution();
                else
                    viewModel.DecreaseVoltageResolution();
            }
        }

        private void SpikeSorterOfflineZoomChartSurface_Initialized(object sender, EventArgs e)
        {
            // On Initialized the surface is given to a SpikeSorterTraceDisplayViewModel, which is
            // a different type from the one the DataContextChanged handler expects.
            if(sender is SciChartSurface surface && surface.DataContext is SpikeSorterTraceDisplayViewModel viewModel)
                viewModel.PlotSurface = surface;
        }

        /// <summary>
        /// A click on a channel of the overview shows that channel in the zoom display.
        /// </summary>
        private void OverviewSurface_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Tag must carry a DisplayIdent that identifies the clicked channel, so a click on a
            // surface without one is ignored.
            if (sender is SciChartSurface surface && surface.Tag is AlvaLio.Common.DisplayIdent displayIdent && DataContext is SpikeSorterOfflineDisplayViewModel viewModel)
                viewModel.SpikeSorterOfflineOverviewDisplayViewModel.OnEvtChannelDisplaySelected(displayIdent);
        }

        private void SpikeSorterOfflineZoomChartSurface_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every DataContext change, so the zoom view model receives the surface again
            // after each rebinding.
            if (sender is SciChartSurface surface && surface.DataContext is SpikeSorterOfflineDisplayViewModel viewModel)
                viewModel.SpikeSorterOfflineZoomDisplayViewModel.PlotSurface = surface;
        }

        private void ResetZoom_Click(object sender, RoutedEventArgs e)
        {
            // Only the view model's zoom range is reset; nothing happens if DataContext is of
            // another type.
            if (this.DataContext is SpikeSorterOfflineDisplayViewModel viewModel)
                viewModel?.ResetZoomRange();
        }
    }
}
