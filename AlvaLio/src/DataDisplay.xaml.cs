/*
 * Shows a channel plot whose series set is passed straight through to the ChannelPlot element, and
 * turns spinner clicks into voltage resolution changes on a DataDisplayViewModel taken from the
 * DataContext. CompleteRedraw rebuilds the plot and then invalidates the chart surface so both
 * repaint. Spin events do nothing unless the DataContext is a DataDisplayViewModel.
 */
namespace AlvaLio
{
    using System.Windows.Controls;

    using WelraTra.Plots;
    using WelraTra.Plots.Series;

    using Xceed.Wpf.Toolkit;

    /// <summary>
    /// Interaction logic for DataDisplay.xaml
    /// </summary>
    public partial class DataDisplay : UserControl
    {
        /// <summary>
        /// Gets or sets chartseriesset.
        /// </summary>
        public IChannelSeriesSet ChannelSeriesSet
        {
            // The control keeps no copy of the set; the plot element holds it.
            get => this.ChannelPlot.ChannelSeriesSet;
            set => this.ChannelPlot.ChannelSeriesSet = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataDisplay"/> class. 
        /// </summary>
        public DataDisplay()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Complete redrawing of control
        /// </summary>
        public void CompleteRedraw()
        {
            // The plot is rebuilt first, so the invalidated surface repaints the new content.
            this.ChannelPlot.CompleteRedraw();
            this.sciChartSurface.InvalidateElement();
        }

        private void Spinner_Spin(object sender, SpinEventArgs e)
        {
            var dataDisplay = this.DataContext as DataDisplayViewModel;

            // The body runs at most once because dataDisplay is set to null at its end, so a
            // missing view model skips it entirely.
            while (dataDisplay != null)
            {
                if (e.Direction == SpinDirection.Increase)
                {
                    dataDisplay.IncreaseVoltageResolution();
                }
                else
                {
                    dataDisplay.DecreaseVoltageResolution();
                }

                // After a voltage resolution change the plot is invalidated here; the zoom spinner
                // below does not do this.
                this.ChannelPlot.InvalidateElement();

                dataDisplay = null;
            }
        }

        private void Spinner2_Spin(object sender, SpinEventArgs e)
        {
            var dataDisplay = this.DataContext as DataDisplayViewModel;

            if (dataDisplay != null)
            {
                if (e.Direction == SpinDirection.Increase)
                {
                    dataDisplay.IncreaseZoomVoltageResolution();
                }
                else
                {
                    dataDisplay.DecreaseZoomVoltageResolution();
                }
            }
        }
    }
}
