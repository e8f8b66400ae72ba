/*
 * Code-behind for the explorer data display. Spinner events become resolution increase or decrease
 * calls on the view model bound as DataContext. A left click on the zoom chart is hit-tested
 * against the zoom event series. Expand and collapse show or hide the dock panel, and each range
 * zoom child hands its chart surface to its own view model once it has loaded.
 * AxisPositionEventArgs carries a left and right position pair as longs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using Xceed.Wpf.Toolkit;

namespace AlvaLio.ExplorerDisplay
{
    /// <summary>
    /// Immutable carrier for two positions set once through the constructor: LeftPos takes the
    /// first argument and RightPos the second.
    /// </summary>
    public class AxisPositionEventArgs : EventArgs
    {
        public long LeftPos { get; }
        public long RightPos { get; }

        public AxisPositionEventArgs(long l, long r)
        {
            LeftPos = l;
            RightPos = r;
        }
    }

    /// <summary>
    ///     Interaktionslogik für ExplorerDataDisplay.xaml
    /// </summary>
    public partial class ExplorerDataDisplay : UserControl
    {
        #region Constructor

        public ExplorerDataDisplay() => InitializeComponent();

        #endregion

        #region EventHandlers

        /// <summary>
        /// Maps the spinner direction onto the view model: Increase calls
        /// IncreaseVoltageResolution, and any other direction calls the decrease method. The
        /// DataContext is taken here as an ExplorerDataDisplayViewModel.
        /// </summary>
        private void VoltageSpinner_OnSpin(object sender, SpinEventArgs e)
        {
            var dataDisplayViewModel = DataContext as ExplorerDataDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
                dataDisplayViewModel.IncreaseVoltageResolution();
            else
                dataDisplayViewModel.DecreaseVoltageResolution();
        }

        private void AuxVoltageSpinner_OnSpin(object sender, SpinEventArgs e)
        {
            // Returns without doing anything when the DataContext is not the expected view model,
            // for example before binding has set it.
            if (!(DataContext is ExplorerDataDisplayViewModel dataDisplayViewModel)) return;
            if (e.Direction == SpinDirection.Increase)
                dataDisplayViewModel.IncreaseAuxVoltageResolution();
            else
                dataDisplayViewModel.DecreaseAuxVoltageResolution();
        }

        private void RangeVoltageSpinner_OnSpin(object sender, SpinEventArgs e)
        {
            if (!(DataContext is ExplorerDataDisplayViewModel dataDisplayViewModel)) return;
            if (e.Direction == SpinDirection.Increase)
                dataDisplayViewModel.IncreaseRangeVoltageResolution();
            else
                dataDisplayViewModel.DecreaseRangeVoltageResolution();
        }

        private void ExplorerChartSurface_OnPreviewMouseLeftButtonDown(object sender,
            MouseButtonEventArgs e)
        {
            // The click point is measured from the grid lines panel, so it is relative to the
            // plotting area rather than to the whole control.
            var pos = e.GetPosition(ExplorerZoomChartSurface.GridLinesPanel as UIElement);
            var hti = ZoomEventsSeries.HitTestProvider.HitTest(pos);

            // Clicks that miss the zoom event series end here; series info is only requested for a
            // hit.
            if (!hti.IsHit) return;
            ZoomEventsSeries.GetSeriesInfo(hti);
        }

        #endregion

        #region Methods

        private void Explorer_DisplayExpanded(object sender, RoutedEventArgs e)
        {
            DockPanel.Visibility = Visibility.Visible;
            // Row height is Auto after both expand and collapse, so the row follows the dock
            // panel: it takes the panel's height when visible and shrinks to nothing when
            // collapsed.
            RowDefinition.Height = new GridLength(1, GridUnitType.Auto);
        }

        private void Explorer_DisplayCollapsed(object sender, RoutedEventArgs e)
        {
            DockPanel.Visibility = Visibility.Collapsed;
            RowDefinition.Height = new GridLength(1, GridUnitType.Auto);
        }

        private void RangeZoomDisplay_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The chart surface inside the child control exists once that control has loaded, so
            // its view model is given the surface here.
            var viewModel = RangeZoomDisplay.DataContext as ExplorerRangeZoomDisplayViewModel;

            viewModel.PlotSurface = RangeZoomDisplay.ExplorerRangeChartSurface;
        }

        private void SecondRangeZoomDisplay_OnLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = SecondRangeZoomDisplay.DataContext as ExplorerRangeZoomDisplayViewModel;

            viewModel.PlotSurface = SecondRangeZoomDisplay.ExplorerRangeChartSurface;
        }

        #endregion
    }
}
