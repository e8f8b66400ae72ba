/*
 * Shows a channel plot for filter data, forwarding its series set to the ChannelPlot element and
 * mapping spinner clicks to voltage and zoom resolution steps on a FilterDisplayViewModel read
 * from the DataContext. CompleteRedraw rebuilds the plot and then invalidates the chart surface.
 * Spins are ignored when the DataContext is not a FilterDisplayViewModel.
 */
namespace AlvaLio
{
    using System.Windows.Controls;

    using WelraTra.Plots;
    using WelraTra.Plots.Series;

    using Xceed.Wpf.Toolkit;

    /// <summary>
    /// Interaction logic for FilterDisplay.xaml
    /// </summary>
    public partial class FilterDisplay : UserControl
    {
        /// <summary>
        /// Gets or sets chartseriesset.
        /// </summary>
        public IChannelSeriesSet ChannelSeriesSet
        {
            // Reads and writes go directly to the plot element, with no field in this control.
            get => this.ChannelPlot.ChannelSeriesSet;
            set => this.ChannelPlot.ChannelSeriesSet = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterDisplay"/> class.
        /// </summary>
        public FilterDisplay()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Complete redrawing of control
        /// </summary>
        public void CompleteRedraw()
        {
            // The plot is rebuilt before the surface is invalidated.
            this.ChannelPlot.CompleteRedraw();
            this.sciChartSurface.InvalidateElement();
        }

        private void Spinner_Spin(object sender, SpinEventArgs e)
        {
            var filterDisplay = this.DataContext as FilterDisplayViewModel;

            // Acts like an if: filterDisplay becomes null after one pass, so the loop never
            // repeats.
            while (filterDisplay != null)
            {
                if (e.Direction == SpinDirection.Increase)
                {
                    filterDisplay.IncreaseVoltageResolution();
                }
                else
                {
                    filterDisplay.DecreaseVoltageResolution();
                }

                this.ChannelPlot.InvalidateElement();

                filterDisplay = null;
            }
        }

        /// <summary>
        /// Changes only the zoom resolution and leaves invalidation to the view model or plot.
        /// </summary>
        private void Spinner2_Spin(object sender, SpinEventArgs e)
        {
            var filterDisplay = this.DataContext as FilterDisplayViewModel;

            if (filterDisplay != null)
            {
                if (e.Direction == SpinDirection.Increase)
                {
                    filterDisplay.IncreaseZoomVoltageResolution();
                }
                else
                {
                    filterDisplay.DecreaseZoomVoltageResolution();
                }
            }
        }
    }
}
