/*
 * Hands SciChart plot surfaces to view models once the surfaces load, and forwards the spinner,
 * reset-zoom and clear button events to the SpikeCutoutDisplayViewModel found in the control's
 * DataContext. A settings class extends the shared overview/zoom display settings with an overlay
 * number, which is checked against the view model's allowed list and read from or written to XML
 * through YAX serialization.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlvaLio.Common;
using SciChart.Charting.Visuals;

namespace AlvaLio.SpikeOfflineDisplay.CutoutDisplay
{
    /// <summary>
    /// Interaction logic for SpikeCutoutDisplay.xaml
    /// </summary>
    public partial class SpikeCutoutDisplay : UserControl
    {
        public SpikeCutoutDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The trace surface's own DataContext is a per-trace SpikeCutoutTraceDisplayViewModel, and
        /// the surface is stored there; any other sender or DataContext is ignored.
        /// </summary>
        private void renderableSeriesHost_PlotSurfaceLoaded(object sender, EventArgs e)
        {
            SciChartSurface sciChartSurface = sender as SciChartSurface;
            if (sciChartSurface != null)
            {
                if (sciChartSurface.DataContext is SpikeCutoutTraceDisplayViewModel viewModel)
                {
                    viewModel.PlotSurface = sciChartSurface;
                }
            }
        }

        /// <summary>
        /// Here the surface's DataContext is the whole display view model, so the surface goes to
        /// its zoom sub-view model instead.
        /// </summary>
        private void SciChartZoomOverview_PlotSurfaceLoaded(object sender, DependencyPropertyChangedEventArgs e)
        {
            SciChartSurface sciChartSurface = sender as SciChartSurface;
            if (sciChartSurface != null)
            {
                if (sciChartSurface.DataContext is SpikeCutoutDisplayViewModel viewModel)
                {
                    viewModel.SpikeCutoutZoomDisplayViewModel.PlotSurface = sciChartSurface;
                }
            }
        }
        
        private void ucSpinnerAmplitudeResolution_IncrementSpinned(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            if (this.DataContext is SpikeCutoutDisplayViewModel viewModel)
            {
                if (viewModel != null)
                {
                    // Only Increase raises the voltage resolution; any other spin direction lowers
                    // it.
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
        }

        private void ResetZoomButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is SpikeCutoutDisplayViewModel viewModel)
            {
                if (viewModel != null)
                {
                    viewModel.ResetZoomRange();
                }
            }
        }

        private void addRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is SpikeCutoutDisplayViewModel viewModel)
            {
                if (viewModel != null)
                {
                    // The button only triggers ClearAllData on the view model, with no further
                    // handling here.
                    viewModel.ClearAllData();
                }
            }
        }
    }

    public class SpikeCutoutDisplaySettings : AnalyzerOverviewZoomDisplaySettings
    {
        public SpikeCutoutDisplaySettings()
        {
            Version = 1;
        }

        public int OverlayNumber { get; set; }

        public override void SetDefaultValuesIfNull()
        {
            base.SetDefaultValuesIfNull();

            // An OverlayNumber outside the allowed list, such as the int default 0 when 0 is not
            // listed, is replaced by the list's first entry, so the list must not be empty.
            if (!SpikeCutoutDisplayViewModel.AllowedOverlayNumberList.Exists(b => b == OverlayNumber))
            {
                OverlayNumber = SpikeCutoutDisplayViewModel.AllowedOverlayNumberList[0];
            }
        }

        public override void SetSettingsFromGivenSettings(AnalyzerOverviewZoomDisplaySettings analyzerOverviewZoomDisplaySettings)
        {
            base.SetSettingsFromGivenSettings(analyzerOverviewZoomDisplaySettings);
            // The overlay number is copied only when the given settings are of this derived type;
            // base-typed settings leave the current value unchanged.
            var spikeCutoutDisplaySettings = analyzerOverviewZoomDisplaySettings as SpikeCutoutDisplaySettings;
            if (spikeCutoutDisplaySettings != null)
            {
                OverlayNumber = spikeCutoutDisplaySettings.OverlayNumber;
            }
        }

        /// <summary>
        /// Hides the base static method so that the result is typed as this class; the policy makes
        /// YAX report warnings as well as errors.
        /// </summary>
        public static new CaldaNor.ResultTuple FromXmlString(string xmlString, out SpikeCutoutDisplaySettings settings)
        {
            return BranelorSDK.Utilities.YaxSerialization.FromXmlString(xmlString, out settings, YAXLib.YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        public override string GetXmlString()
        {
            return BranelorSDK.Utilities.YaxSerialization.ToXmlString(this);
        }
    }
}
