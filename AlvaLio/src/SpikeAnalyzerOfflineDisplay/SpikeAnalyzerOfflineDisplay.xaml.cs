/*
 * Code-behind for the spike-analyzer offline display control. On load, it hands the zoom chart
 * surface to that surface's trace view model. Six spinner handlers, three each for overview and
 * zoom covering time, high threshold and number of spikes, forward the spin direction to the
 * matching increase or decrease method. The spinner handlers depend on the control's DataContext
 * being a SpikeAnalyzerOfflineDisplayViewModel.
 */
using System.Windows;
using System.Windows.Controls;

using AlvaLio.Common;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
    public partial class SpikeAnalyzerOfflineDisplay : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML and creates the named chart surface and spinners that
        /// the handlers below refer to.
        /// </summary>
        public SpikeAnalyzerOfflineDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model receives the surface only when the zoom surface's DataContext is a
        /// TraceDisplayViewModelBase. For any other DataContext, the handler does nothing.
        /// </summary>
        void SpikeAnalyzerOfflineDisplay_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (SpikeAnalyzerOfflineZoomChartSurface.DataContext is TraceDisplayViewModelBase traceDisplayViewModel)
            {
                traceDisplayViewModel.PlotSurface = SpikeAnalyzerOfflineZoomChartSurface;
            }
        }

        private void OverviewTimeResolutionSpinner_OnSpin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var spikeAnalyzerOverviewTraceDisplayViewModel = DataContext as SpikeAnalyzerOfflineDisplayViewModel;
            // Increase calls the increase method; any other direction, in practice Decrease, calls
            // the decrease method.
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                spikeAnalyzerOverviewTraceDisplayViewModel.IncreaseOverviewTimeResolution();
            else
                spikeAnalyzerOverviewTraceDisplayViewModel.DecreaseOverviewTimeResolution();
        }

        /// <summary>
        /// Zoom counterpart of the overview time handler; it changes only the zoom time resolution.
        /// </summary>
        private void ZoomTimeResolutionSpinner_OnSpin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var spikeAnalyzerOverviewTraceDisplayViewModel = DataContext as SpikeAnalyzerOfflineDisplayViewModel;
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                spikeAnalyzerOverviewTraceDisplayViewModel.IncreaseZoomTimeResolution();
            else
                spikeAnalyzerOverviewTraceDisplayViewModel.DecreaseZoomTimeResolution();
        }

        /// <summary>
        /// The high-threshold spinner adjusts the frequency resolution, matching the
        /// HighThreshold-to-Frequency entry in DisplayGroupHelper.
        /// </summary>
        private void OverviewHighThresholdSpinner_OnSpin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var spikeAnalyzerOverviewTraceDisplayViewModel = DataContext as SpikeAnalyzerOfflineDisplayViewModel;
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                spikeAnalyzerOverviewTraceDisplayViewModel.IncreaseOverviewFrequencyResolution();
            else
                spikeAnalyzerOverviewTraceDisplayViewModel.DecreaseOverviewFrequencyResolution();
        }

        /// <summary>
        /// Zoom counterpart of the overview high-threshold handler.
        /// </summary>
        private void ZoomHighThresholdSpinner_OnSpin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var spikeAnalyzerOverviewTraceDisplayViewModel = DataContext as SpikeAnalyzerOfflineDisplayViewModel;
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                spikeAnalyzerOverviewTraceDisplayViewModel.IncreaseZoomFrequencyResolution();
            else
                spikeAnalyzerOverviewTraceDisplayViewModel.DecreaseZoomFrequencyResolution();
        }

        /// <summary>
        /// The number-of-spikes spinners adjust the number resolution, matching the
        /// NumberOfSpikes-to-Number group mapping.
        /// </summary>
        private void OverviewNumberOfSpikesSpinner_OnSpin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var spikeAnalyzerOverviewTraceDisplayViewModel = DataContext as SpikeAnalyzerOfflineDisplayViewModel;
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                spikeAnalyzerOverviewTraceDisplayViewModel.IncreaseOverviewNumberResolution();
            else
                spikeAnalyzerOverviewTraceDisplayViewModel.DecreaseOverviewNumberResolution();
        }

        /// <summary>
        /// Zoom counterpart of the overview number-of-spikes handler.
        /// </summary>
        private void ZoomNumberOfSpikesSpinner_OnSpin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var spikeAnalyzerOverviewTraceDisplayViewModel = DataContext as SpikeAnalyzerOfflineDisplayViewModel;
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                spikeAnalyzerOverviewTraceDisplayViewModel.IncreaseZoomNumberResolution();
            else
                spikeAnalyzerOverviewTraceDisplayViewModel.DecreaseZoomNumberResolution();
        }
    }
}
