/*
 * Code-behind that passes button, spinner and mouse events of the sweep explorer control to the
 * SweepExplorerDisplayViewModel in its DataContext.
 */
namespace AlvaLio.SweepExplorerDisplay
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using Xceed.Wpf.Toolkit;

	using WpfHelper;
	using WpfHelper.ChartCustomization;
	using SciChart.Charting.Visuals.RenderableSeries;
	using Branelor.DataStream;
	/// <summary>
	/// Interaction logic for SweepExplorerDisplay.xaml
	/// </summary>
	public partial class SweepExplorerDisplay : UserControl
    {
		public SweepExplorerDisplay()
          {
               InitializeComponent();		  
          }
        
		private void nudVoltageResolution_ValueChanged(object sender, SpinEventArgs e)
        {
	        var viewModel = DataContext as SweepExplorerDisplayViewModel;
            // An up spin raises the voltage resolution, and any other direction lowers it.
            if (e.Direction == SpinDirection.Increase)
	              viewModel.IncreaseVoltageResolution();
	        else
	              viewModel.DecreaseVoltageResolution();
        }

        private void btnNavigateForward_Click(object sender, RoutedEventArgs e)
        {
	        var viewModel = DataContext as SweepExplorerDisplayViewModel;
	        // The handlers do nothing when the DataContext is not this view model.
	        if (viewModel != null)
	           viewModel.NavigateForward();
        }

        private void btnNavigateBackward_Click(object sender, RoutedEventArgs e)
        {
	        var viewModel = DataContext as SweepExplorerDisplayViewModel;
	        if (viewModel != null)
	           viewModel.NavigateBackward();
        }

        private void btnZoomToOverview_Click(object sender, MouseButtonEventArgs e)
        {
	        var viewModel = DataContext as SweepExplorerDisplayViewModel;
	        if (viewModel != null)
	           viewModel.SetXRangeToExplorer();
        }

        private void btnResetRanges_Click(object sender, RoutedEventArgs e)
        {
	        var viewModel = DataContext as SweepExplorerDisplayViewModel;
	        if (viewModel != null)
	           viewModel.ResetRanges();
        }

        private void SweepRangeChartSurface_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var pos = e.GetPosition(SweepRangeChartSurface.GridLinesPanel as UIElement);
        }

        private void Axis_MouseDown(object sender, MouseButtonEventArgs e)
		{
               // Marks the mouse-down as handled so it does not bubble up to parent elements.
               e.Handled = true;
		}

    }
}
