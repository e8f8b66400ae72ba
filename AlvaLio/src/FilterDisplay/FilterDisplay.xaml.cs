/*
 * Code-behind for the filter display. It forwards spinner clicks to the view model's voltage and
 * zoom-voltage resolution steps and sets up the renderer of each chart surface as it is
 * initialized. A left-button release on a chart makes that chart's channel the focused one.
 * View-model actions only run when DataContext is a FilterDisplayViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlvaLio.Common;
using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals;
using SciChart.Drawing.HighQualityRasterizer;
using SciChart.Drawing.HighSpeedRasterizer;
using Xceed.Wpf.Toolkit;

namespace AlvaLio.FilterDisplay
{
    /// <summary>
    /// Interaction logic for FilterDisplay.xaml
    /// </summary>
    public partial class FilterDisplay : UserControl
    {
        #region Constructors
        public FilterDisplay()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Methods
        public void CompleteRedraw()
        {
            // Invalidates the chart surface so it is re-rendered in full.
            SciChartSurface.InvalidateElement();
        }

        /// <summary>
        /// Increase steps the resolution up; any other spin direction steps it down.
        /// </summary>
        private void CheckBoxVoltageResolution_OnSpin(object sender, SpinEventArgs spinEventArgs)
        {
            if (this.DataContext is FilterDisplayViewModel viewModel)
            {
                if (spinEventArgs.Direction == SpinDirection.Increase)
                {
                    viewModel.IncreaseVoltageResolution();
                }
                else
                {
                    viewModel.DecreaseVoltageResolution();
                }
            }
        }

        private void CheckBoxZoomVoltageResolution_OnSpin(object sender, SpinEventArgs spinEventArgs)
        {
            if (this.DataContext is FilterDisplayViewModel viewModel)
            {
                if (spinEventArgs.Direction == SpinDirection.Increase)
                {
                    viewModel.IncreaseZoomVoltageResolution();
                }
                else
                {
                    viewModel.DecreaseZoomVoltageResolution();
                }
            }
        }

        /// <summary>
        /// Runs for each chart surface and reads its settings from that surface's own trace view
        /// model, which also receives the surface in PlotSurface.
        /// </summary>
        private void SurfaceInitialized(object sender, System.EventArgs e)
        {
            if (sender is SciChartSurface surface)
            {
                if (surface.DataContext is DaqTraceDisplayViewModel daqTraceDisplayViewModel)
                {
                    daqTraceDisplayViewModel.PlotSurface = surface;

                    if (daqTraceDisplayViewModel.IsAcceleratorEnabled == true)
                    {
                        VisualXcceleratorEngine.SetIsEnabled(surface, true);
                        // With downgrading without exception turned off, a failure of the
                        // accelerated engine is not silently hidden; the view model also supplies
                        // the fallback type.
                        VisualXcceleratorEngine.SetDowngradeWithoutException(surface, false);
                        VisualXcceleratorEngine.SetFallbackType(surface, daqTraceDisplayViewModel.FallbackType);
                    }
                    else
                    {
                        VisualXcceleratorEngine.SetIsEnabled(surface, false);

                        // Without acceleration, IsHighQuality picks the high-quality rasterizer
                        // and any other value picks the high-speed one.
                        if (daqTraceDisplayViewModel.IsHighQuality == true)
                            surface.RenderSurface = new HighQualityRenderSurface();
                        else
                            surface.RenderSurface = new HighSpeedRenderSurface();
                    }
                }
            }
        }

        private void SciChartSurface_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is SciChartSurface surface)
            {
                // Tag must hold a DisplayIdent, because the cast throws for any other type; a null
                // Tag leaves the focus unchanged.
                if (surface.Tag != null && DataContext is FilterDisplayViewModel viewModel)
                    viewModel.FocusedChannel = ((DisplayIdent)surface.Tag).HardwareID;
            }
        }
        #endregion
    }
}
