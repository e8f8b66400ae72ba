/*
 * Code-behind for the raw data spike display. It sets up each chart surface's renderer as the
 * surface initializes and turns a click on a surface into the view model's focused channel. It
 * also forwards spinner clicks to the view model's voltage resolution methods.
 */
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using SciChart.Charting.Visuals;
using SciChart.Drawing.HighQualityRasterizer;
using SciChart.Drawing.HighSpeedRasterizer;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlvaLio.SpikeDetectorOnlineDisplay.SpikeTsDisplay
{
    public partial class RawDataSpikeTsDisplay : UserControl
    {
        public RawDataSpikeTsDisplay()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// InvalidateElement forces the named chart surface to redraw completely.
        /// </summary>
        public void CompleteRedraw()
        {
            this.SciChartSurface.InvalidateElement();
        }

        /// <summary>
        /// The settings come from the surface's own DataContext, a per-trace view model, not from
        /// the control's DataContext. The surface is also stored back on that view model. With the
        /// accelerator on, downgrading without an exception is switched off, and the fallback type
        /// and impossible mode are taken from the view model. With it off, a high-quality or
        /// high-speed software render surface is chosen instead.
        /// </summary>
        private void DisplayGenerator_OnInitialized(object sender, EventArgs e)
        {
            SciChartSurface surface = sender as SciChartSurface;
            if (surface != null)
            {
                DaqTraceDisplayViewModel displayViewModel =
                    (surface).DataContext as DaqTraceDisplayViewModel;
                if (displayViewModel != null)
                {
                    displayViewModel.PlotSurface = surface;
                    if (displayViewModel.IsAcceleratorEnabled == true)
                    {
                        VisualXcceleratorEngine.SetIsEnabled(surface, true);
                        VisualXcceleratorEngine.SetDowngradeWithoutException(surface, false);
                        VisualXcceleratorEngine.SetFallbackType(surface, displayViewModel.FallbackType);

                        VisualXcceleratorEngine.SetEnableImpossibleMode(surface,
                            displayViewModel.IsImpossibleModeEnabled);
                    }
                    else
                    {
                        VisualXcceleratorEngine.SetIsEnabled(surface, false);

                        if (displayViewModel.IsHighQuality == true)
                        {
                            surface.RenderSurface = new HighQualityRenderSurface();
                        }
                        else
                        {
                            surface.RenderSurface = new HighSpeedRenderSurface();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Surfaces without a Tag are ignored. A set Tag is cast to DisplayIdent, so any other type
        /// there throws.
        /// </summary>
        private void RasterizedSurface_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var surface = sender as SciChartSurface;
            if (surface != null)
            {
                if (surface.Tag != null)
                {
                    var rawViewModel = this.DataContext as RawDataSpikeTsDisplayViewModel;
                    if (rawViewModel != null)
                    {
                        rawViewModel.FocusedChannel = ((DisplayIdent)surface.Tag).HardwareID;
                    }
                }
            }
        }

        /// <summary>
        /// An Increase spin raises the resolution, and every other direction lowers it.
        /// </summary>
        private void SpinnerVoltageResolution_OnSpin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var viewModel = this.DataContext as RawDataSpikeTsDisplayViewModel;
            if (viewModel != null)
            {
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    viewModel.IncreaseVoltageResolution();
                }
                else
                {
                    viewModel.DecreaseVoltageResolution();
                }
            }
        }

        /// <summary>
        /// This is the same mapping as the main spinner, applied to the zoom view's resolution.
        /// </summary>
        private void SpinnerVoltageResolutionZoom_OnSpin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var viewModel = this.DataContext as RawDataSpikeTsDisplayViewModel;
            if (viewModel != null)
            {
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    viewModel.IncreaseZoomVoltageResolution();
                }
                else
                {
                    viewModel.DecreaseZoomVoltageResolution();
                }
            }
        }
    }
}
