/*
 * Code-behind that hands the chart surface created by the XAML to a view model, so the view model
 * can draw on it directly. On initialization the surface's own data context is the trace view
 * model. When the data context changes to the explorer view model, its zoom display receives the
 * surface instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AlvaLio.SweepExplorerDisplay.SweepRawDisplay
{
    /// <summary>
    /// Interaction logic for SweepDisplay.xaml
    /// </summary>
    public partial class SweepDisplay : UserControl
    {
        public SweepDisplay()
        {
            InitializeComponent();
        }

        private void SweepDisplay_Initialized(object sender, EventArgs e)
        {
            if (sender is SciChart.Charting.Visuals.SciChartSurface item)
            {
                if (item.DataContext is SweepTraceDisplayViewModel context)
                {
                    context.PlotSurface = item;
                }
            }
        }

        /// <summary>
        /// Runs whenever the surface's data context is replaced, so a newly assigned explorer view
        /// model's zoom display is bound to the same surface.
        /// </summary>
        private void SweepPlotSurface_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is SciChart.Charting.Visuals.SciChartSurface item)
            {
                if (item.DataContext is SweepExplorerDisplayViewModel context)
                {
                    context.SweepZoomDisplayViewModel.PlotSurface = item;
                }
            }
        }
    }
}
