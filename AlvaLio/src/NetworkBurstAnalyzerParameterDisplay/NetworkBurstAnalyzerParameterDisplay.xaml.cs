/*
 * Code-behind that connects this WPF control to its view models. When a chart surface initializes,
 * the surface is handed to the trace view model found in the surface's own DataContext, which then
 * drives that plot. The three spinner handlers instead read the control's DataContext as the
 * network view model and turn each spin into an increase or decrease call on the matching
 * resolution (time, frequency, number).
 */
using AlvaLio.BurstAnalyzerParameterDisplay;
using AlvaLio.Common;
using SciChart.Charting.Visuals;
using System;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace AlvaLio.NetworkBurstAnalyzerParameterDisplay
{
  /// <summary>
  /// Interaction logic for NetworkBurstAnalyzerParameterDisplay.xaml
  /// </summary>
  public partial class NetworkBurstAnalyzerParameterDisplay : UserControl
  {
    public NetworkBurstAnalyzerParameterDisplay()
    {
      InitializeComponent();
    }

    private void PlotPanel_Initialized(object sender, System.EventArgs e)
    {
      // Both are type checks, so a sender that is not a chart surface, or a surface bound to
      // another view model type, is skipped silently.
      if (sender is SciChartSurface surface)
        if (surface.DataContext is BurstAnalyzerParameterTraceDisplayViewModel viewModel)
          viewModel.PlotSurface = surface;

    }


    /// <summary>
    /// Spins the time resolution.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">E.</param>
    private void SpinnerTimeResolution_Spin(object sender, SpinEventArgs e)
    {
      var networkDisplayVm = this.DataContext as NetworkBurstAnalyzerParameterDisplayViewModel;
      // Only SpinDirection.Increase raises the time resolution; any other direction takes the
      // decrease branch.
      if (e.Direction == SpinDirection.Increase)
        networkDisplayVm.IncreaseTimeResolution();
      else
        networkDisplayVm.DecreaseTimeResolution();
    }

    /// <summary>
    /// Spins the frequency resolution.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">E.</param>
    private void SpinnerFrequencyResolution_Spin(object sender, SpinEventArgs e)
    {
      var networkDisplayVm = this.DataContext as NetworkBurstAnalyzerParameterDisplayViewModel;
      // The frequency spinner maps direction to frequency resolution the same way.
      if (e.Direction == SpinDirection.Increase)
        networkDisplayVm.IncreaseFrequencyResolution();
      else
        networkDisplayVm.DecreaseFrequencyResolution();
    }

    /// <summary>
    /// Spins the number resolution.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">E.</param>
    private void SpinnerNumberResolution_Spin(object sender, SpinEventArgs e)
    {
      var networkDisplayVm = this.DataContext as NetworkBurstAnalyzerParameterDisplayViewModel;
      // The number spinner maps direction to number resolution the same way.
      if (e.Direction == SpinDirection.Increase)
        networkDisplayVm.IncreaseNumberResolution();
      else
        networkDisplayVm.DecreaseNumberResolution();
    }
  }
}
