/*
 * Code-behind for a WPF user control that turns spinner clicks into calls on its view model and
 * gives the zoom chart surface to the chart's view model. Each spin handler reads the control's
 * DataContext as a BurstAnalyzerParameterDisplayViewModel. It then calls the Increase or Decrease
 * method for one resolution setting: time, number, frequency or IBI time, in either the overview
 * or the zoom pane. The view model keeps the values, and the view holds no state of its own. The
 * chart handler runs when the chart's data context changes, so a newly assigned view model gets
 * the surface it draws on.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    /// <summary>
    /// Interaction logic for BurstAnalyzerParameterDisplay.xaml
    /// </summary>
    public partial class BurstAnalyzerParameterDisplay : System.Windows.Controls.UserControl
    {
        public BurstAnalyzerParameterDisplay()
        {
            // Builds the elements declared in the XAML; the named controls used below, such as the
            // zoom chart surface, exist only after this call.
            InitializeComponent();                      
        }

        private void ChartSurface_DataContextChanged(object sender, RoutedEventArgs e)
        {
            // Reads the chart's own DataContext rather than the sender's. A context that is null
            // or not a TraceDisplayViewModelBase is skipped, so no PlotSurface is assigned for it.
            if (BurstAnalyzerParameterZoomChartSurface.DataContext is Common.TraceDisplayViewModelBase viewModel)
            {
                viewModel.PlotSurface = BurstAnalyzerParameterZoomChartSurface;
            }
        }

        private void OverviewTimeResolutionSpinner_Spin(object sender, SpinEventArgs e)
        {
            // Relies on the control's DataContext being a BurstAnalyzerParameterDisplayViewModel;
            // every spin handler repeats this lookup, so each click uses the current context.
            var parameterViewModel = DataContext as BurstAnalyzerParameterDisplayViewModel;
            // Any direction other than Increase, that is Decrease, lowers the setting; the view
            // does no range checking and leaves limits to the view model.
            if (e.Direction == SpinDirection.Increase)
            {
                parameterViewModel.IncreaseOverviewTimeResolution();
            }
            else
            {
                parameterViewModel.DecreaseOverviewTimeResolution();
            }
        }

        private void ZoomTimeResolutionSpinner_Spin(object sender, SpinEventArgs e)
        {
            var parameterViewModel = DataContext as BurstAnalyzerParameterDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                parameterViewModel.IncreaseZoomTimeResolution();
            }
            else
            {
                parameterViewModel.DecreaseZoomTimeResolution();
            }
        }

        private void OverviewNumberResolutionSpinner_Spin(object sender, SpinEventArgs e)
        {
            var parameterViewModel = DataContext as BurstAnalyzerParameterDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                parameterViewModel.IncreaseOverviewNumberResolution();
            }
            else
            {
                parameterViewModel.DecreaseOverviewNumberResolution();
            }
        }

        private void ZoomNumberResolutionSpinner_Spin(object sender, SpinEventArgs e)
        {
            var parameterViewModel = DataContext as BurstAnalyzerParameterDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                parameterViewModel.IncreaseZoomNumberResolution();
            }
            else
            {
                parameterViewModel.DecreaseZoomNumberResolution();
            }
        }

        private void OverviewFrequencyResolutionSpinner_Spin(object sender, SpinEventArgs e)
        {
            var parameterViewModel = DataContext as BurstAnalyzerParameterDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                parameterViewModel.IncreaseOverviewFrequencyResolution();
            }
            else
            {
                parameterViewModel.DecreaseOverviewFrequencyResolution();
            }
        }

        private void ZoomFrequencyResolutionSpinner_Spin(object sender, SpinEventArgs e)
        {  
            var parameterViewModel = DataContext as BurstAnalyzerParameterDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                parameterViewModel.IncreaseZoomFrequencyResolution();
            }
            else
            {
                parameterViewModel.DecreaseZoomFrequencyResolution();
            }
        }

        private void OverviewIbiTimeResolutionSpinner_Spin(object sender, SpinEventArgs e)
        {
            var parameterViewModel = DataContext as BurstAnalyzerParameterDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                parameterViewModel.IncreaseOverviewIbiTimeResolution();
            }
            else
            {
                parameterViewModel.DecreaseOverviewIbiTimeResolution();
            }
        }

        private void ZoomIbiTimeResolutionSpinner_Spin(object sender, SpinEventArgs e)
        {
            // Same pattern as the handlers above, here for the zoom IBI time setting; the eight
            // handlers cover both panes for each of the four settings.
            var parameterViewModel = DataContext as BurstAnalyzerParameterDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
            {
                parameterViewModel.IncreaseZoomIbiTimeResolution();
            }
            else
            {
                parameterViewModel.DecreaseZoomIbiTimeResolution();
            }
        }
    }

}
