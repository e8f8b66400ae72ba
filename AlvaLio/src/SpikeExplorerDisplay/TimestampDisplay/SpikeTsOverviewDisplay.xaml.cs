/*
 * Code-behind for a control that hosts chart surfaces: a mouse-up on a chart with a Tag forwards
 * that chart's display identifier to the overview view model, and each chart, once initialized, is
 * handed to its per-channel view model.
 */
namespace AlvaLio.SpikeExplorerDisplay.TimestampDisplay
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using SciChart.Charting.Visuals;
    using SciChart.Charting.Visuals.Axes;
    using SciChart.Data.Model;

    /// <summary>
    /// Interaction logic for SpikeTsOverviewDisplay.xaml.
    /// </summary>
    public partial class SpikeTsOverviewDisplay : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpikeTsOverviewDisplay"/> class.
        /// </summary>
        public SpikeTsOverviewDisplay()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Only charts with a non-null Tag report a selection; the Tag is cast to a display
        /// identifier, which the overview view model passes on through its channel-selected event.
        /// </summary>
        private void OnSciChartDBMouseUp(object sender, MouseButtonEventArgs e)
        {
            var chart = sender as SciChartSurface;
            if (chart.Tag != null)
            {
                var vm = this.DataContext as SpikeTsOverviewDisplayViewModel;
                vm.OnEvtChannelDisplaySelected((Common.DisplayIdent)chart.Tag);
            }
        }

        /// <summary>
        /// The chart is stored as PlotSurface on its own per-channel view model; charts whose data
        /// context is of any other type are skipped.
        /// </summary>
        private void OnSciChartInitialized(object sender, System.EventArgs e)
        {
            var chart = sender as SciChartSurface;
            if (chart.DataContext is SpikeTsDisplayViewModel vm)
            {
                vm.PlotSurface = chart;
            }
        }
    }
}
