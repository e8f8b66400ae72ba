/*
 * Code-behind for a WPF control that routes spin-button, menu and annotation mouse events to the
 * DaqDisplayViewModel in its DataContext, then asks the affected plot to repaint. Every handler
 * first checks that DataContext is a DaqDisplayViewModel and does nothing otherwise.
 * ChannelSeriesSet and CompleteRedraw pass straight through to the named plot elements in the
 * XAML.
 */
using SciChart.Charting.Visuals;
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace AlvaLio
{
    /// <summary>
    /// Interaction logic for DaqDisplay.xaml
    /// </summary>
    public partial class DaqDisplay : UserControl
    {
        /// <summary>
        /// Holds no state of its own: reads and writes go directly to ChannelPlot, so it works only
        /// after InitializeComponent has created that element.
        /// </summary>
        public WelraTra.Plots.Series.IChannelSeriesSet ChannelSeriesSet
        {
            get
            {
                return this.ChannelPlot.ChannelSeriesSet;
            }
            set
            {
                this.ChannelPlot.ChannelSeriesSet = value;
            }
        }

        public DaqDisplay()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Fully redraws both channel plots, but only invalidates the zoom surface so that it
        /// repaints on the next render pass.
        /// </summary>
        public void CompleteRedraw()
        {
            this.AuxChannelPlot.CompleteRedraw();
            this.ChannelPlot.CompleteRedraw();
            this.ZoomChartSurface.InvalidateElement();
        }

        private void AnalogVoltageScaleDownByTwo_Spin(object sender, SpinEventArgs e)
        {
            if (this.DataContext is DaqDisplayViewModel viewModel)
            {
                // An Increase spin raises the resolution; every other direction, meaning Decrease,
                // lowers it.
                if (e.Direction == SpinDirection.Increase)
                    viewModel.IncreaseVoltageResolution();
                else
                    viewModel.DecreaseVoltageResolution();

                // The view model change alone does not repaint the channel plot, so it is
                // invalidated here.
                this.ChannelPlot.InvalidateElement();
            }
        }

        private void ZoomVoltageScaleDownByTwo_Spin(object sender, SpinEventArgs e)
        {
            if (this.DataContext is DaqDisplayViewModel viewModel)
            {
                // No invalidation follows here; the view model call is the handler's only effect.
                if (e.Direction == SpinDirection.Increase)
                    viewModel.IncreaseZoomVoltageResolution();
                else
                    viewModel.DecreaseZoomVoltageResolution();
            }
        }

        private void AuxVoltageScaleDownByTwo_Spin(object sender, SpinEventArgs e)
        {
            if (this.DataContext is DaqDisplayViewModel viewModel)
            {
                if (e.Direction == SpinDirection.Increase)
                    viewModel.IncreaseAuxVoltageResolution();
                else
                    viewModel.DecreaseAuxVoltageResolution();

                // The auxiliary scale change also invalidates ChannelPlot, the same as the analog
                // handler does.
                this.ChannelPlot.InvalidateElement();
            }
        }

        private void ResetAuxChannelView_Triggered(object sender, RoutedEventArgs e)
        {
            // Only the view model is reset; no plot is invalidated from here.
            if (this.DataContext is DaqDisplayViewModel viewModel)
                viewModel.ResetAuxiliaryChannelView();
        }

        private void AccelerometerVoltageScaleDownByTwo_Spin(object sender, SpinEventArgs e)
        {
            if (this.DataContext is DaqDisplayViewModel viewModel)
            {
                // Accelerometer and gyroscope scales live on their own sub-view-models, each with
                // its own resolution methods.
                if (e.Direction == SpinDirection.Increase)
                    viewModel.AccelerometerViewModel.IncreaseInertialValueResolution();
                else
                    viewModel.AccelerometerViewModel.DecreaseInertialValueResolution();
            }
        }

        private void GyroscopeVoltageScaleDownByTwo_Spin(object sender, SpinEventArgs e)
        {
            if (this.DataContext is DaqDisplayViewModel viewModel)
            {
                if (e.Direction == SpinDirection.Increase)
                    viewModel.GyroscopeViewModel.IncreaseInertialValueResolution();
                else
                    viewModel.GyroscopeViewModel.DecreaseInertialValueResolution();
            }
        }

        private void OptoStimVoltageScaleDownByTwo_Spin(object sender, SpinEventArgs e)
        {
            if (this.DataContext is DaqDisplayViewModel viewModel)
            {
                if (e.Direction == SpinDirection.Increase)
                    viewModel.OptoStimCurrentChannelViewModel.IncreaseInertialValueResolution();
                else
                    viewModel.OptoStimCurrentChannelViewModel.DecreaseInertialValueResolution();

                // The opto-stim scale change repaints ZoomChartSurface rather than the channel
                // plot.
                this.ZoomChartSurface.InvalidateElement();
            }
        }

        private void RisingSpikeThresholdAnnotation_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Runs when the dragged annotation is released, and its Y1 value becomes the
            // threshold. Y1 is unboxed with a cast to double, so a value that is not a boxed
            // double throws InvalidCastException.
            if (this.DataContext is DaqDisplayViewModel viewModel)
                viewModel.SetRisingSpikeThreshold((double)this.RisingSpikeThreshold.Y1);
        }

        private void FallingSpikeThresholdAnnotation_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Mirrors the rising handler, taking the falling threshold from the
            // FallingSpikeThreshold annotation's Y1.
            if (this.DataContext is DaqDisplayViewModel viewModel)
                viewModel.SetFallingSpikeThreshold((double)this.FallingSpikeThreshold.Y1);
        }
    }
}
