/*
 * Code-behind for the range overview grid. Releasing the left button on a chart surface whose Tag
 * holds a DisplayIdent reports that channel through the overview view model. Each surface is
 * handed, on load, to the trace view model bound to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SciChart.Charting.Visuals;

namespace AlvaLio.ExplorerDisplay
{
    /// <summary>
    ///     Interaktionslogik für ExplorerRangeOverviewDisplay.xaml
    /// </summary>
    public partial class ExplorerRangeOverviewDisplay : UserControl
    {
        #region Constructor

        public ExplorerRangeOverviewDisplay() => InitializeComponent();

        #endregion

        #region EventHandlers

        private void SciChartSurface_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var surface = sender as SciChartSurface;

            // Surfaces with no Tag raise no selection; a non-null Tag is cast to DisplayIdent.
            if (surface?.Tag != null)
                ((ExplorerRangeOverviewDisplayViewModel) DataContext).OnEvtExplorerOverviewDisplayChannelSelected(
                    (Common.DisplayIdent)surface.Tag);
        }

        private void SciChartSurface_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is SciChartSurface surface)) return;
            // Surfaces bound to anything other than a trace view model are left alone.
            if (!(surface.DataContext is ExplorerRangeTraceDisplayViewModel viewModel)) return;

            viewModel.PlotSurface = surface;
        }

        #endregion
    }
}
