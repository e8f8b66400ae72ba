/*
 * Code-behind for the electrode data display. Spinner clicks on the voltage and zoom voltage
 * resolution are passed to the DataDisplayViewModel set as DataContext. When a trace chart
 * initializes, it is wired to its own per-trace view model, and that model's flags choose the
 * rendering path. A mouse press on a chart records that chart's hardware channel as the focused
 * channel. Each handler does nothing when the view model it expects is absent.
 */
using System;
using AlvaLio.Common;
using SciChart.Charting;
using SciChart.Charting.Visuals;
using SciChart.Drawing.HighQualityRasterizer;
using SciChart.Drawing.HighSpeedRasterizer;
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Primitives;

namespace AlvaLio.DataDisplay
{
    public partial class DataDisplay : UserControl
    {

        public DataDisplay()
        {
            InitializeComponent();
        }

        public void CompleteRedraw()
        {
            // Marks the chart surface named in the XAML for a redraw, so it repaints even when no
            // bound data changed.
            SciChartSurface.InvalidateElement();
        }

        /// <param name="e">The raised event</param>
        private void ComboBoxVoltageResolution_OnValueChanged(object sender, SpinEventArgs e)
        {
            var viewModel = DataContext as DataDisplayViewModel;
            if (viewModel != null)
            {
                // Only the spin direction is used and the spinner's own value is ignored, so the
                // view model decides the resolution steps.
                if (e.Direction == SpinDirection.Increase)
                {
                    viewModel.IncreaseVoltageResolution();
                }
                else
                {
                    viewModel.DecreaseVoltageResolution();
                }
            }
        }

        /// <param name="e">The raised event</param>
        private void ComboBoxZoomVoltageResolution_OnValueChanged(object sender, SpinEventArgs e)
        {
            if (DataContext is DataDisplayViewModel viewModel)
            {
                if (e.Direction == SpinDirection.Increase)
                {
                    viewModel.IncreaseZoomVoltageResolution();
                }
                else
                {
                    viewModel.DecreaseZoomVoltageResolution();
                }
            }
        }


        /// <param name="sender">the event sender</param>
        /// <param name="e">The raised event</param>
        private void HandlePlotSurfaceInit(object sender, EventArgs e)
        {
            var plotSurface = sender as SciChartSurface;
            // The trace view model comes from the chart's own DataContext, a per-trace
            // DaqTraceDisplayViewModel, not from this control's DataContext.
            var viewModel = (plotSurface as FrameworkElement)?.DataContext as DaqTraceDisplayViewModel;
            if (viewModel != null)
            {
                // Gives the trace view model a reference to its chart surface before the renderer
                // is chosen.
                viewModel.PlotSurface = plotSurface;
                if (viewModel.IsAcceleratorEnabled)
                {
                    VisualXcceleratorEngine.SetIsEnabled(plotSurface, true);
                    VisualXcceleratorEngine.SetDowngradeWithoutException(plotSurface, false);
                    VisualXcceleratorEngine.SetFallbackType(plotSurface, viewModel.FallbackType);
                    VisualXcceleratorEngine.SetEnableImpossibleMode(plotSurface, viewModel.IsImpossibleModeEnabled);
                }
                else
                {
                    // Without the accelerator, the quality flag picks the software renderer:
                    // HighQualityRenderSurface when set, otherwise HighSpeedRenderSurface.
                    VisualXcceleratorEngine.SetIsEnabled(plotSurface, false);
                    if (viewModel.IsHighQuality)
                    {
                        plotSurface.RenderSurface = new HighQualityRenderSurface();
                    }
                    else
                    {
                        plotSurface.RenderSurface = new HighSpeedRenderSurface();
                    }
                }
            }
        }

        /// <param name="sender">the event sender</param>
        /// <param name="e">The raised event</param>
        private void HandleMouseChart_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var plotSurface = sender as SciChartSurface;
            var dataContext = DataContext as DataDisplayViewModel;

            // The Tag must carry a DisplayIdent; a chart without a Tag leaves the focused channel
            // unchanged. As a preview handler, this runs before the chart handles the press
            // itself.
            if (plotSurface?.Tag != null && dataContext != null)
            {
                // Register the wanted display.
                dataContext.FocusedChannel = ((DisplayIdent)plotSurface.Tag).HardwareID;
            }
        }
    }
}
