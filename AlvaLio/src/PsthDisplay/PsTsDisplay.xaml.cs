/*
 * Code-behind for the PSTS chart control that, once its chart surface initializes, hands the
 * surface to the SpikeTsDisplayViewModel bound as its DataContext.
 */
using AlvaLio.SpikeExplorerDisplay.TimestampDisplay;
using SciChart.Charting.Visuals;
using System;
using System.Windows.Controls;

namespace AlvaLio.PsthDisplay
{
  /// <summary>
  /// Interaction logic for PsTsDisplay.xaml
  /// </summary>
  public partial class PsTsDisplay : UserControl
  {
    public PsTsDisplay()
    {
      InitializeComponent();
    }

    private void PlotPanel_Initialized(object sender, System.EventArgs e)
    {
      var surface = sender as SciChartSurface;

      #region create plot panel

      // With any other DataContext type, the surface is left unassigned.
      if (surface.DataContext is SpikeTsDisplayViewModel viewModel)
        viewModel.PlotSurface = surface;

      #endregion
    }
  }
}
