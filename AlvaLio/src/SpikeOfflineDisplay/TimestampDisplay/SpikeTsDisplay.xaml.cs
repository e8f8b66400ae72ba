/*
 * Code-behind that passes the voltage spinner and time-range reset button events to the
 * SpikeTsDisplayViewModel in DataContext; when DataContext is null or another type, the events do
 * nothing.
 */
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace AlvaLio.SpikeOfflineDisplay.TimestampDisplay
{
    /// <summary>
    /// Interaction logic for SpikeTsDisplay.xaml
    /// </summary>
    public partial class SpikeTsDisplay : UserControl
    {
        public SpikeTsDisplay()
        {
            InitializeComponent();
        }

        private void VoltageNbrSpinner_ValueChanged(object sender, SpinEventArgs e)
        {
            // Only Increase raises the resolution; every other spin direction lowers it.
            switch (e.Direction)
            {
                case SpinDirection.Increase:
                    (DataContext as SpikeTsDisplayViewModel)?.IncreaseVoltageResolution();
                    break;
                default:
                    (DataContext as SpikeTsDisplayViewModel)?.DecreaseVoltageResolution();
                    break;
            }
        }

        private void ResetTimeRangeButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            (DataContext as SpikeTsDisplayViewModel)?.ResetZoomRange();
        }
    }
}
