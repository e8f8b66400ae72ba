/*
 * Code-behind for the offline overview display. Each chart surface is attached to its trace view
 * model once initialized. The list and its realized items are kept sized to the control's area
 * inside its padding. A left mouse button release on a tagged surface is forwarded to the data
 * context's OnEvtChannelDisplaySelected.
 */
using System.Windows.Controls;
using SciChart.Charting.Visuals;
using System.Windows;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using System.Windows.Input;
using SciChart.Data.Model;
using SciChart.Charting.Model.DataSeries;
using System;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
    /// <summary>
    /// Interaction logic for SpikeAnalyzerOfflineOverviewDisplay.xaml
    /// </summary>
    public partial class SpikeAnalyzerOfflineOverviewDisplay : UserControl
    {
        #region Constructors

        public SpikeAnalyzerOfflineOverviewDisplay()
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

        private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: an 800 by 600 control with a padding of 10 on every side gives a 780 by 580
            // list.
            ListView.Height = e.NewSize.Height - this.Padding.Top - this.Padding.Bottom;
            ListView.Width = e.NewSize.Width - this.Padding.Left - this.Padding.Right;

            // resize items
            foreach (var item in ListView.Items)
            {
                // ContainerFromItem returns null for items that have no generated container, and
                // the pattern match skips those. Each realized item is sized to the whole list, so
                // one item fills the visible area.
                if (ListView.ItemContainerGenerator.ContainerFromItem(item) is ListViewItem listViewItem)
                {
                    listViewItem.Height = ListView.Height;
                    listViewItem.Width = ListView.Width;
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
                // The Tag must hold a DisplayIdent because it is cast directly, and a surface with
                // a null Tag produces no selection.
                DisplayIdent displayIdentForSurface = (DisplayIdent)chartSurface.Tag;
                ((SpikeAnalyzerOfflineOverviewDisplayViewModel)(this.DataContext)).OnEvtChannelDisplaySelected(displayIdentForSurface);
            }
        }

        #endregion

    }
}
