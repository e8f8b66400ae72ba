using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlvaLio.Common;
using SciChart.Charting.Visuals;

namespace AlvaLio.ExplorerDisplay
{
    /// <summary>
    /// The overview grid of the raw data explorer (DataContext: ExplorerOverviewDisplayViewModel).
    /// </summary>
    public partial class ExplorerOverviewDisplay : UserControl
    {
        public ExplorerOverviewDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A click on a cell with a channel selects that channel for the zoom display.
        /// </summary>
        private void SciChartSurface_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is SciChartSurface surface && surface.Tag is DisplayIdent displayIdent
                && DataContext is ExplorerOverviewDisplayViewModel viewModel)
            {
                viewModel.OnEvtExplorerOverviewDisplayChannelSelected(displayIdent);
            }
        }

        /// <summary>
        /// Each cell hands its surface to its trace view model.
        /// </summary>
        private void SciChartSurface_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is SciChartSurface surface && surface.DataContext is ExplorerTraceDisplayViewModel viewModel)
                viewModel.PlotSurface = surface;
        }
    }
}
