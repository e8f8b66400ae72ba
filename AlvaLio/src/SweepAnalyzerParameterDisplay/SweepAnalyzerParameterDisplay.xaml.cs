/*
 * Code-behind for a WPF user control that shows sweep-analyzer parameter charts. Each spinner
 * handler reads the control's DataContext as the display view model. It then calls that model's
 * Increase or Decrease method for the overview or zoom scale of one quantity: voltage, time,
 * voltage per time, voltage multiple time or dimensionless. On initialization the zoom chart
 * surface is handed to its own view model. A left click on that surface hit-tests each series and
 * reports the clicked X value to that view model.
 */
using AlvaLio.Common;
using SciChart.Charting.Visuals;
using System.Windows.Input;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
  /// <summary>
  /// Interaction logic for SweepAnalyzerParameterDisplay.xaml
  /// </summary>
  public partial class SweepAnalyzerParameterDisplay : UserControl
  {

    /// <summary>
    /// InitializeComponent builds the XAML tree, which connects the named event handlers below to
    /// their controls.
    /// </summary>
    public SweepAnalyzerParameterDisplay()
    {
      InitializeComponent();
    }


    /// <summary>
    /// The zoom chart surface has its own DataContext, separate from the control's. The surface is
    /// assigned only when that DataContext is a TraceDisplayViewModelBase.
    /// </summary>
    private void Initialized(object sender, RoutedEventArgs e)
    {
      TraceDisplayViewModelBase des = SweepAnalyzerParameterZoomChartSurface.DataContext as TraceDisplayViewModelBase;
      if (des != null)
        des.PlotSurface = SweepAnalyzerParameterZoomChartSurface;
    }

    private void DimensionlessPerTimeOverviewSpinnerOnSpin(object sender, SpinEventArgs e)
    {
      // The handlers rely on the control's DataContext being a
      // SweepAnalyzerParameterDisplayViewModel; with any other type the cast gives null.
      SweepAnalyzerParameterDisplayViewModel des = this.DataContext as SweepAnalyzerParameterDisplayViewModel;
      // Any direction other than Increase is treated as a decrease.
      if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
        des.IncreaseOverviewDimensionlessResolution();
      else
        des.DecreaseOverviewDimensionlessResolution();  
    }

    /// <summary>
    /// Zoom counterpart of the dimensionless overview handler; the same pattern repeats for each
    /// quantity below.
    /// </summary>
    private void DimensionlessPerTimeZoomSpinnerOnSpin(object sender, SpinEventArgs e)
    {
      SweepAnalyzerParameterDisplayViewModel des = this.DataContext as SweepAnalyzerParameterDisplayViewModel;
      if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
        des.IncreaseZoomDimensionlessResolution();
      else
        des.DecreaseZoomDimensionlessResolution();
    }

    private void VoltageOverviewSpinnerOnSpin(object sender, SpinEventArgs e)
    {
      SweepAnalyzerParameterDisplayViewModel des = this.DataContext as SweepAnalyzerParameterDisplayViewModel;
      if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
        des.IncreaseOverviewVoltageResolution();
      else
        des.DecreaseOverviewVoltageResolution();
    }

    private void VoltageZoomSpinnerOnSpin(object sender, SpinEventArgs e)
    {
      SweepAnalyzerParameterDisplayViewModel des = this.DataContext as SweepAnalyzerParameterDisplayViewModel;
      if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
        des.IncreaseZoomVoltageResolution();
      else
        des.DecreaseZoomVoltageResolution();
    }

    private void TimeOverviewSpinnerOnSpin(object sender, SpinEventArgs e)
    {
      SweepAnalyzerParameterDisplayViewModel des = this.DataContext as SweepAnalyzerParameterDisplayViewModel;
      if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
        des.IncreaseOverviewTimeResolution();
      else
        des.DecreaseOverviewTimeResolution();
    }

    private void TimeZoomSpinnerOnSpin(object sender, SpinEventArgs e)
    {
      SweepAnalyzerParameterDisplayViewModel des = this.DataContext as SweepAnalyzerParameterDisplayViewModel;
      if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
        des.IncreaseZoomTimeResolution();
      else
        des.DecreaseZoomTimeResolution();
    }

    private void VoltagePerTimeOverviewSpinnerOnSpin(object sender, SpinEventArgs e)
    {
      SweepAnalyzerParameterDisplayViewModel des = this.DataContext as SweepAnalyzerParameterDisplayViewModel;
      if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
        des.IncreaseOverviewVoltagePerTimeResolution();
      else
        des.DecreaseOverviewVoltagePerTimeResolution();
    }

    private void VoltagePerTimeZoomSpinnerOnSpin(object sender, SpinEventArgs e)
    {
      SweepAnalyzerParameterDisplayViewModel des = this.DataContext as SweepAnalyzerParameterDisplayViewModel;
      if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
        des.IncreaseZoomVoltagePerTimeResolution();
      else
        des.DecreaseZoomVoltagePerTimeResolution();
    }

    private void Rds_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      foreach (var rds in SweepAnalyzerParameterZoomChartSurface.RenderableSeries)
      {
        // The click position is measured relative to the surface's grid-lines panel rather than to
        // this control.
        Point point = e.GetPosition(SweepAnalyzerParameterZoomChartSurface.GridLinesPanel as UIElement);
        // A series counts as hit when it lies within a radius of 8 around the click position.
        double hitTestRadius = 8;
        var hitTestInfo = rds.HitTestProvider.HitTest(point, hitTestRadius, false);
        // Series that miss are skipped. If several series are hit, the view model is notified once
        // for each hit series.
        if(!hitTestInfo.IsHit) continue;
        SweepAnalyzerParameterZoomDisplayViewModel des = SweepAnalyzerParameterZoomChartSurface.DataContext as SweepAnalyzerParameterZoomDisplayViewModel;
        // The hit X value is read as a double, scaled by 1,000,000 and truncated to long; for
        // example, 0.0025 becomes 2500. The null-conditional call skips the notification when the
        // zoom chart's DataContext is another type.
        des?.OnEvtParameterDisplayPointClicked((long)((double)hitTestInfo.XValue * 1000000));
      }
    }

    private void VoltageMultipleTimeOverviewSpinnerOnSpin(object sender, SpinEventArgs e)
    {
      SweepAnalyzerParameterDisplayViewModel des = this.DataContext as SweepAnalyzerParameterDisplayViewModel;
      if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
        des.IncreaseOverviewVoltageMultipleTimeResolution();
      else
        des.DecreaseOverviewVoltageMultipleTimeResolution();
    }

    private void VoltageMultipleTimeZoomSpinnerOnSpin(object sender, SpinEventArgs e)
    {
      SweepAnalyzerParameterDisplayViewModel des = this.DataContext as SweepAnalyzerParameterDisplayViewModel;
      if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
        des.IncreaseZoomVoltageMultipleTimeResolution();
      else
        des.DecreaseZoomVoltageMultipleTimeResolution();
    }
  }
}
