/*
 * Code-behind for the histogram overview grid. Once each chart surface is initialized, it is
 * attached to its trace view model. A left mouse button release on a surface becomes a channel
 * selection: the surface's Tag goes to the overview view model, which raises the selection event
 * handled by the enclosing display view model.
 */
using System.Windows.Controls;
using SciChart.Charting.Visuals;
using System.Windows;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using System.Windows.Input;
using Microsoft.Win32;
using SciChart.Data.Model;
using SciChart.Charting.Model.DataSeries;
using System;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
    /// <summary>
    /// Interaction logic for SpikeAnalyzerOfflineHistoOverviewDisplay.xaml
    /// </summary>
    public partial class SpikeAnalyzerOfflineHistoOverviewDisplay : UserControl
    {
        #region Constructors

        public SpikeAnalyzerOfflineHistoOverviewDisplay()
        {
            InitializeComponent();
        }

        #endregion

        #region General Event Handling

        private void surface_Initialized(object sender, System.EventArgs e)
        {
            SciChartSurface surface = sender as SciChartSurface;
            if (surface != null)
            {
                // Only surfaces whose DataContext derives from TraceDisplayViewModelBase are
                // attached; any other surface is left alone.
                TraceDisplayViewModelBase specificTraceViewModel = surface.DataContext as TraceDisplayViewModelBase;
                if (specificTraceViewModel != null)
                {
                    specificTraceViewModel.PlotSurface = surface;
                }
            }
        }

        #endregion

        #region User Event Handling

        private void plotSurface_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SciChartSurface chartSurface = sender as SciChartSurface;
            if (chartSurface != null && chartSurface.Tag != null)
            {
                // The Tag must hold a DisplayIdent and the control's DataContext must be the
                // overview view model, since both are cast directly. A surface with a null Tag
                // produces no selection.
                DisplayIdent displayIdentForSurface = (DisplayIdent)chartSurface.Tag;
                ((SpikeAnalyzerOfflineHistoOverviewDisplayViewModel)(this.DataContext)).OnEvtChannelDisplaySelected(displayIdentForSurface);
            }
        }

        #endregion

    }
}
