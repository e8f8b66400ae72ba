/*
 * Code-behind for the overview display. It hands each chart surface to the trace view model bound
 * to it and keeps the list view and its item containers sized to the control minus its padding. A
 * click on a tagged surface is forwarded to the overview view model as a channel display
 * selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SciChart.Charting.Visuals;

using AlvaLio.Common;

namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    /// <summary>
    /// Interaction logic for BurstAnalyzerParameterOverviewDisplay.xaml
    /// </summary>
    public partial class BurstAnalyzerParameterOverviewDisplay : UserControl
    {
        public BurstAnalyzerParameterOverviewDisplay()
        {
            InitializeComponent();
        }

        private void PlotSurfaceOnInitialized(object sender, System.EventArgs e)
        {
            if (sender is SciChartSurface surface
                &&
                surface.DataContext is BurstAnalyzerParameterTraceDisplayViewModel viewModel)
            {
                viewModel.PlotSurface = surface;
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // For example, a new height of 400 with top and bottom padding of 10 gives a list
            // height of 380.
            ListView.Height = e.NewSize.Height - Padding.Top - Padding.Bottom;
            ListView.Width = e.NewSize.Width - Padding.Left - Padding.Right;

            foreach (var item in ListView.Items)
            {
                // Items whose containers have not been generated return null here and are skipped.
                if (!(ListView.ItemContainerGenerator.ContainerFromItem(item) is ListViewItem listViewItem))
                {
                    continue;
                }

                listViewItem.Height = ListView.Height;
                listViewItem.Width = ListView.Width;
            }
        }

        private void PlotSurfaceOnClick(object sender, MouseButtonEventArgs e)
        {
            // Both the Tag and the DataContext are cast directly, so the Tag must hold a
            // DisplayIdent and the DataContext must be a
            // BurstAnalyzerParameterOverviewDisplayViewModel; a surface with no Tag is ignored.
            if (sender is SciChartSurface surface
                &&
                surface.Tag != null)
            {
                ((BurstAnalyzerParameterOverviewDisplayViewModel) DataContext).OnEvtChannelDisplaySelected((DisplayIdent) surface.Tag);
            }
        }
    }
}
