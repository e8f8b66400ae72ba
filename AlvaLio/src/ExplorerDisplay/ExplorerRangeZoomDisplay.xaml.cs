/*
 * Code-behind for a WPF chart control: double-clicking the chart refits its Y range to the data,
 * and releasing a dragged vertical line hands its position to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;



namespace AlvaLio.ExplorerDisplay
{
    public partial class ExplorerRangeZoomDisplay : UserControl
    {
        public ExplorerRangeZoomDisplay()
        {
            InitializeComponent();
         
        }

        /// <summary>
        /// Only the Y axis is refitted; the X range stays as the user set it.
        /// </summary>
        private void OnExplorerRangeChartSurface_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ExplorerRangeChartSurface.ZoomExtentsY();
        }

        /// <summary>
        /// DataContext must be an ExplorerRangeZoomDisplayViewModel here.
        /// </summary>
        private void OnVerticalLineAnnotation_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            (DataContext as ExplorerRangeZoomDisplayViewModel).SetRangeXPositionToExplorerDataDisplay();
        }
    }
}
