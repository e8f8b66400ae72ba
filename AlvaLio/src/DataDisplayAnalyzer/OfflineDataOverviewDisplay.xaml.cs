namespace AlvaLio.DataDisplayAnalyzer
{
    using System;
    using System.Windows.Input;

    using AlvaLio.Common;

    using SciChart.Charting.Visuals;

    using WpfTools.MVVM;

    /// <summary>
    ///     The "code-behind" for <see cref="OfflineDataOverviewDisplay"/> returned by the <see cref="ViewProvider"/>.
    ///     This is the View-Part of this MVVM implementation.
    /// </summary>
    public partial class OfflineDataOverviewDisplay
    {
        /// <summary>
        ///     The constructor executing the designer generated code.
        /// </summary>
        public OfflineDataOverviewDisplay()
        {
            InitializeComponent();
        }

        #region EventHandler - XAML

        /// <summary>
        /// Hands each chart surface to the trace view model it is bound to, so that view model can
        /// reach the surface it is drawn on; surfaces bound to anything else are left alone.
        /// </summary>
        private void OnSciChartSurface_OnInitialized(object sender, EventArgs e)
        {
            if (sender is SciChartSurface sciChartSurface && sciChartSurface.DataContext is DataTraceDisplayViewModel dataTraceDisplayViewModel)
            {
                dataTraceDisplayViewModel.PlotSurface = sciChartSurface;
            }
        }

        private void OnSciChartSurface_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only surfaces tagged with a DisplayIdent report a selection; an untagged surface
            // (such as an empty layout slot) is ignored.
            if (sender is SciChartSurface sciChartSurface && sciChartSurface.Tag != null)
            {
                ((OfflineDataOverviewDisplayViewModel)this.DataContext).OnEvtChannelDisplaySelected((DisplayIdent)sciChartSurface.Tag);
            }
        }
        #endregion
    }
}
