/*
 * Code-behind that gives each SciChart surface to its view model whenever the surface's
 * DataContext changes, and limits typing in a text box to positive whole numbers.
 */
using System.Windows;
using System.Windows.Input;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Text.RegularExpressions;

namespace AlvaLio.PsthDisplay
{
    public partial class PsthDisplay
    {
        public PsthDisplay()
        {
            InitializeComponent();
        }

        private void PsthZoomDisplay_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var plotSurface = sender as SciChartSurface;

            // A DataContext of any other type, or null, is ignored and no surface is assigned.
            var viewModel = (plotSurface as FrameworkElement)?.DataContext as PsthZoomDisplayViewModel;
            if (viewModel != null)
            {
                viewModel.PlotSurface = plotSurface;
            }
        }

        private void PsthHistogramDisplay_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var plotSurface = sender as SciChartSurface;

            var viewModel = (plotSurface as FrameworkElement)?.DataContext as PsthHistogramZoomDisplayViewModel;
            if (viewModel != null)
            {
                viewModel.PlotSurface = plotSurface;
            }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Enter is let through unchecked; any other input is tested on the text it would give
            // when added to the end of the current text.
            if (e.Text != "\r")
            {
                // Requires a first digit from 1 to 9, so typing "0" into an empty box is refused,
                // while "1" followed by "0" gives "10" and is accepted.
                Regex regex = new Regex("^[1-9]\\d*$");
                string textBoxValue = ((System.Windows.Controls.TextBox)sender).Text + e.Text;
                e.Handled = !regex.IsMatch(textBoxValue);
            }
        }
    }
}
