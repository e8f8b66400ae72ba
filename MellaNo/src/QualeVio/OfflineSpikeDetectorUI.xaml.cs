/*
 * Code-behind for the offline spike detector panel, holding only button click handlers. Each
 * handler checks that the DataContext is an OfflineSpikeDetectorViewModel and, if it is, calls one
 * of its methods and marks the routed event handled.
 */
using CommonInstruments.CommonSpikeDetector;
using System.Windows;
using System.Windows.Controls;

namespace MellaNo.QualeVio
{
    public partial class OfflineSpikeDetectorUI : System.Windows.Controls.UserControl
    {
        public OfflineSpikeDetectorUI()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Passes false, while the all-arrays handler below passes true; what the flag selects is
        /// decided inside RemeasureStatistics.
        /// </summary>
        private void RemeasureStatsButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is OfflineSpikeDetectorViewModel onlineSpikeDetectorViewModel)
            {
                onlineSpikeDetectorViewModel.RemeasureStatistics(false);
                // Handled is set only when the view model was found, so with any other DataContext
                // the click goes on bubbling to parent elements.
                e.Handled = true;
            }
        }
        private void RemeasureStatsButtonAllArrays_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is OfflineSpikeDetectorViewModel onlineSpikeDetectorViewModel)
            {
                onlineSpikeDetectorViewModel.RemeasureStatistics(true);
                e.Handled = true;
            }
        }
        private void ApplyToAllArraysButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is OfflineSpikeDetectorViewModel onlineSpikeDetectorViewModel)
            {
                onlineSpikeDetectorViewModel.ApplySpikeDetectorParametersToAllArrays();

                e.Handled = true;
            }
        }
        /// <summary>
        /// The view model applies the values currently shown for the focused channel, which are 0
        /// when no channel is focused.
        /// </summary>
        private void ApplyToAbsoluteThresholdButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is OfflineSpikeDetectorViewModel onlineSpikeDetectorViewModel)
            {
                onlineSpikeDetectorViewModel.ApplyAbsoluteThreshold();
                e.Handled = true;
            }
        }
    }
}
