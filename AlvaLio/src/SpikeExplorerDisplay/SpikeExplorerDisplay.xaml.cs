/*
 * Routes spinner steps, clicks and menu selections on the spike explorer view to the
 * SpikeExplorerDisplayViewModel in the DataContext, and skips the call when the context is of
 * another type. Colour map choices look up a LinearGradientBrush resource by key and pass it to
 * the SpikeRangeDisplayViewModel. The heat map's bottom axis area is collapsed after navigating
 * backward, and through a command set on the range view model once the green map is selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using ScBase = SciChart.Charting.Visuals;
using WpfTools.MVVM;

namespace AlvaLio.SpikeExplorerDisplay
{
    /// <summary>
    /// Interaction logic for SpikeExplorerDisplay.xaml
    /// </summary>
    public partial class SpikeExplorerDisplay : UserControl
    {
        public SpikeExplorerDisplay()
        {
            InitializeComponent();
        }

        private void VoltageSpinner_ValueChanged(object sender, SpinEventArgs e)
        {
            var vm = this.DataContext as SpikeExplorerDisplayViewModel;
            // Any spin that is not an increase lowers the voltage resolution.
            if (e.Direction == SpinDirection.Increase)
                vm?.IncreaseVoltageResolution();
            else vm?.DecreaseVoltageResolution();
        }

        private void NavigateForward_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SpikeExplorerDisplayViewModel)?.NavigateForward();
        }

        /// <summary>
        /// The control's template must be applied so that FindName can return the named part to
        /// collapse.
        /// </summary>
        private void HideHeatMapBottomAxisArea()
        {
            ((FrameworkElement)this.HeatMapValueFrequency.Template.FindName("PART_BottomAxisArea", this.HeatMapValueFrequency)).Visibility = Visibility.Collapsed;
        }

        private void ReduceTimeRange_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SpikeExplorerDisplayViewModel)?.NavigateBackward();
            // Runs even without a bound view model, because the null-conditional operator guards
            // only the navigation call.
            this.HideHeatMapBottomAxisArea();
        }

        private void MouseRightButtonUp_TimeRange_Click(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as SpikeExplorerDisplayViewModel)?.SetXRange();
        }

        private void ResetContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SpikeExplorerDisplayViewModel)?.Reset();
        }

        private void CloseMenu_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void RainbowColorMap_Click(object sender, RoutedEventArgs e)
        {
            this.SetColorMapFor_SpikeRangeViewModel("RainbowMapBrush");
        }
        
        private void GreenColorMap_Click(object sender, RoutedEventArgs e)
        {
            this.SetColorMapFor_SpikeRangeViewModel("GreenMapBrush");
        }
        
        private void BrewerYlOrRdColorMap_Click(object sender, RoutedEventArgs e)
        {
            this.SetColorMapFor_SpikeRangeViewModel("BrewerYlOrRdMapBrush");
        }
        
        private void SetColorMapFor_SpikeRangeViewModel(string key)
        {
            // An unknown key or a resource that is not a LinearGradientBrush returns early, and
            // the current colour map stays in place.
            if (!(this.TryFindResource(key) is LinearGradientBrush mapBrush))
                return;
            
            if (!(this.DataContext is SpikeExplorerDisplayViewModel vm))
                return;
            
            vm.SpikeRangeDisplayViewModel.SetLinearGradientBrush(mapBrush);
        }

        private void GreenHmColorMap_Selected(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as SpikeExplorerDisplayViewModel;
            
            // The command is set before the brush is passed on, and its predicate always allows
            // execution.
            if (vm?.SpikeRangeDisplayViewModel != null)
                vm.SpikeRangeDisplayViewModel.PostDataPushedCommand = new ActionCommand(postUpdateRoutine, b => true);
            
            this.SetColorMapFor_SpikeRangeViewModel("GreenMapBrush");
        }

        /// <summary>
        /// Ignores the command parameter and only collapses the heat map's bottom axis area.
        /// </summary>
        private void postUpdateRoutine(object b)
        {
            this.HideHeatMapBottomAxisArea();
        }
    }
}
