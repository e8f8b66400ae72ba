/*
 * Code-behind that turns the six spinner events into increase or decrease calls on the view model,
 * and hands the zoom chart surface to its own view model. Each spin handler reads DataContext with
 * an `as` cast and calls it directly. The handlers therefore rely on the control's DataContext
 * being a PsthAnalyzerDisplayViewModel. Only the SpinDirection decides which call is made.
 */
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals;
using Xceed.Wpf.Toolkit;

namespace AlvaLio.PsthDisplay
{
    /// <summary>
    ///     Interaction logic for PsthAnalyzerDisplay.xaml
    /// </summary>
    public partial class PsthAnalyzerDisplay : UserControl
    {
        #region Constructor

        public PsthAnalyzerDisplay()
        {
            InitializeComponent();
        }

        #endregion

        #region Events

        /// <summary>
        /// Increase calls the matching increase method and any other direction calls the decrease
        /// method. The five handlers below follow the same pattern for their own setting.
        /// </summary>
        private void OnOverviewTimeResolutionSpinChanged(object sender, SpinEventArgs e)
        {
            var vm = DataContext as PsthAnalyzerDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                vm.IncreaseOverviewTimeResolution();
            }
            else
            {
                vm.DecreaseOverviewTimeResolution();
            }
        }

        private void OnOverviewFrequencyResolutionSpinChanged(object sender, SpinEventArgs e)
        {
            var vm = DataContext as PsthAnalyzerDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                vm.IncreaseOverviewFrequencyResolution();
            }
            else
            {
                vm.DecreaseOverviewFrequencyResolution();
            }
        }

        private void OnOverviewNumberResolutionSpinChanged(object sender, SpinEventArgs e)
        {
            var vm = DataContext as PsthAnalyzerDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                vm.IncreaseOverviewNumberResolution();
            }
            else
            {
                vm.DecreaseOverviewNumberResolution();
            }
        }

        private void OnZoomTimeResolutionSpinChanged(object sender, SpinEventArgs e)
        {
            var vm = DataContext as PsthAnalyzerDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                vm.IncreaseZoomTimeResolution();
            }
            else
            {
                vm.DecreaseZoomTimeResolution();
            }
        }

        private void OnZoomFrequencyResolutionSpinChanged(object sender, SpinEventArgs e)
        {
            var vm = DataContext as PsthAnalyzerDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                vm.IncreaseZoomFrequencyResolution();
            }
            else
            {
                vm.DecreaseZoomFrequencyResolution();
            }
        }

        private void OnZoomNumberResolutionSpinChanged(object sender, SpinEventArgs e)
        {
            var vm = DataContext as PsthAnalyzerDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                vm.IncreaseZoomNumberResolution();
            }
            else
            {
                vm.DecreaseZoomNumberResolution();
            }
        }

        private void OnZoomDisplayChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the sender is a SciChartSurface whose DataContext is a zoom view
            // model. Any other sender or context returns without change.
            var sciChartSurface = sender as SciChartSurface;

            if (!(sciChartSurface is SciChartSurface zoomSurface) || !(sciChartSurface.DataContext is PsthAnalyzerZoomDisplayViewModel zoomVm))
            {
                return;
            }

            // Gives the zoom view model direct access to the chart surface that raised the change.
            zoomVm.PlotSurface = zoomSurface;
        }

        #endregion
    }
}
