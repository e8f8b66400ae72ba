/*
 * Connects the spike analyzer view's controls to its view models. When the control loads, it gives
 * the zoom chart surface to the trace view model bound to that surface, so the model can work with
 * the plot directly. Six spinner handlers turn a spin on an overview or zoom spinner into one step
 * up or down of time, frequency or count resolution on the control's own view model. Only the spin
 * direction is read, never the spinner's value.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using AlvaLio.Common;
using Xceed.Wpf.Toolkit;

#pragma warning disable CS1591

namespace AlvaLio.SpikeAnalyzerDisplay
{
    public partial class SpikeAnalyzerDisplay : UserControl
    {
        public SpikeAnalyzerDisplay()
        {
            // InitializeComponent builds the XAML tree, which creates the named chart surface that
            // OnLoaded later reads.
            InitializeComponent();
        }


        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Checks the chart surface's own DataContext, which can differ from this control's. If
            // it is not a TraceDisplayViewModelBase, no surface is assigned.
            if (SpikeAnalyzerZoomChartSurface.DataContext is TraceDisplayViewModelBase model)
            {
                model.PlotSurface = SpikeAnalyzerZoomChartSurface;
            }
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void OverviewBinSizeSpinnerSpinned(object s, SpinEventArgs e)
        {
            var model = DataContext as SpikeAnalyzerDisplayViewModel;
            // Any direction other than Increase counts as a decrease.
            if (e.Direction == SpinDirection.Increase)
                model.IncreaseOverviewTimeResolution();
            else
                model.DecreaseOverviewTimeResolution();
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void ZoomBinSizeSpinnerSpinned(object s, SpinEventArgs e)
        {
            // Follows the overview pattern, but steps the zoom time resolution.
            var model = DataContext as SpikeAnalyzerDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
                model.IncreaseZoomTimeResolution();
            else
                model.DecreaseZoomTimeResolution();
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void OverviewFreqBinSizeSpinnerSpinned(object s, SpinEventArgs e)
        {
            // The model is looked up on every spin, so a DataContext replaced at runtime is picked
            // up.
            var model = DataContext as SpikeAnalyzerDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
                model.IncreaseOverviewFrequencyResolution();
            else
                model.DecreaseOverviewFrequencyResolution();
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void ZoomFreqBinSizeSpinnerSpinned(object s, SpinEventArgs e)
        {
            var model = DataContext as SpikeAnalyzerDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
                model.IncreaseZoomFrequencyResolution();
            else
                model.DecreaseZoomFrequencyResolution();
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void OverviewNumBinSizeSpinnerSpinned(object s, SpinEventArgs e)
        {
            var model = DataContext as SpikeAnalyzerDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
                model.IncreaseOverviewNumberResolution();
            else
                model.DecreaseOverviewNumberResolution();
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void ZoomNumBinSizeSpinnerSpinned(object s, SpinEventArgs e)
        {
            var model = DataContext as SpikeAnalyzerDisplayViewModel;
            if (e.Direction == SpinDirection.Increase)
                model.IncreaseZoomNumberResolution();
            else
                model.DecreaseZoomNumberResolution();
        }
    }
}
