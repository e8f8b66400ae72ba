/*
 * Forwards the view's spinner and reset button events to the FilterOfflineDisplayViewModel held in
 * DataContext. Only the spin direction is read; the spinner's new value is not used.
 */
using System.Windows;
using System.Windows.Controls;
using AlvaLio.Common;
using Xceed.Wpf.Toolkit;

namespace AlvaLio.FilterAnalyzerDisplay
{
    /// <summary>
    /// Interaction logic for FilterOfflineDisplay.xaml
    /// </summary>
    public partial class FilterOfflineDisplay : UserControl
    {
        public FilterOfflineDisplay()
        {
            this.InitializeComponent();
        }

        private void AdcStepNumericUpDown_ValueChanged(object sender, SpinEventArgs e)
        {
            var viewModel = DataContext as FilterOfflineDisplayViewModel;

            // Each spin changes the voltage resolution by one step up or down, and the view model
            // applies the new range to its plots.
            if (e.Direction == SpinDirection.Increase)
                viewModel.IncreaseVoltageResolution();
            else
                viewModel.DecreaseVoltageResolution();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as FilterOfflineDisplayViewModel)?.ResetRange();
        }
    }
}
