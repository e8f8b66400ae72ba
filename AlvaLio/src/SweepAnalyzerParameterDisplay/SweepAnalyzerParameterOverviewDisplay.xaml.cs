/*
 * Code-behind for the overview control. Each plot surface, once initialized, is handed to its
 * trace view model, and a mouse press on a tagged surface is reported to the overview view model.
 * Resizing stretches the list and every generated item to the control's size minus its padding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
  using SciChart.Charting.Visuals;

  public partial class SweepAnalyzerParameterOverviewDisplay
  {
    public SweepAnalyzerParameterOverviewDisplay()
    {
      this.InitializeComponent();
    }

    private void PlotSurface_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
      var scs = sender as SciChartSurface;

      // Surfaces without a Tag are ignored. The tag is cast to a DisplayIdent, so a tag of any
      // other type throws.
      if (scs?.Tag != null)
      {
        var viewModel = (SweepAnalyzerParameterOverviewDisplayViewModel)this.DataContext;
        viewModel.OnEvtChannelDisplaySelected((Common.DisplayIdent)scs.Tag);
      }
    }

    private void PlotSurface_OnInitialized(object sender, System.EventArgs e)
    {
      var scs = sender as SciChartSurface;
      var vm = scs?.DataContext as Common.TraceDisplayViewModelBase;

      if (vm != null)
      {
        vm.PlotSurface = scs;
      }
    }

    private void SweepAnalyzerParameterOverviewDisplay_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      this.ListView.Height = e.NewSize.Height - this.Padding.Top - this.Padding.Bottom;
      this.ListView.Width = e.NewSize.Width - this.Padding.Left - this.Padding.Right;
      foreach (var item in ListView.Items)
      {
        var listViewItem = ListView.ItemContainerGenerator.ContainerFromItem(item) as System.Windows.Controls.ListViewItem;

        // Items whose container has not been generated yet give null here and keep their old size.
        if (listViewItem != null)
        {
          listViewItem.Height = ListView.Height;
          listViewItem.Width = ListView.Width;
        }
      }
    }
  }
}
