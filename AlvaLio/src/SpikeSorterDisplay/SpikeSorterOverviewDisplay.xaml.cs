/*
 * Code-behind that links chart surface events to view models. When a surface initializes, it hands
 * the surface to a trace view model found in the surface's DataContext. A left mouse-up on a
 * surface whose Tag is set reports that Tag as the selected channel to the control's overview view
 * model. SpikeSorterDisplayViewModel subscribes to that selection to refresh its zoom views. Each
 * while loop runs at most once and serves as an if that can break early.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using SciChart.Charting.Visuals;
using AlvaLio.Common;

namespace AlvaLio.SpikeSorterDisplay
{
    public partial class SpikeSorterOverviewDisplay : UserControl
    {
        public SpikeSorterOverviewDisplay()
        {
            InitializeComponent();
        }

        private void OnSurfaceInitialized(object sender, EventArgs e)
        {
            var sciChartSurface = sender as SciChartSurface;
            while (sciChartSurface != null)
            {
                var viewModel = sciChartSurface.DataContext as SpikeSorterTraceDisplayViewModel;
                if (viewModel != null)
                {
                    viewModel.PlotSurface = sciChartSurface;
                }
                break;
            }
        }

        private void OnSurfaceMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is SciChartSurface sciChartSurface)
            {
                while (sciChartSurface != null)
                {
                    // Surfaces without a Tag are ignored. A Tag of any type other than
                    // DisplayIdent makes the cast throw.
                    if(sciChartSurface.Tag == null)
                    {
                        break;
                    }

                    // Reads the control's own DataContext, not the surface's, because the
                    // surface's DataContext is a per-channel trace model.
                    var viewModel = this.DataContext as SpikeSorterOverviewDisplayViewModelBase;
                    while (viewModel != null)
                    {
                        viewModel.OnEvtChannelDisplaySelected((DisplayIdent) sciChartSurface.Tag);
                        break;
                    }
                    break;
                }
            }
        }
    }
}
