/*
 * View model for the data display: it passes its settings to the overview and zoom base class and
 * reads its channel plot from the attached view. Before the settings are handed on, defaults are
 * applied to them, with TestMode passed along.
 */
using Branelor.DataStream;
using SciChart.Data.Model;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.HistoryManagers;
using System.Windows;
using WpfTools.MVVM;
using AlvaLio.Common;
using WelraTra.Plots;

namespace AlvaLio
{
    public class DataDisplayViewModel : OverviewZoomDisplayViewModel
    {
        #region Attributes

        private DataDisplay dataDisplayView;

        #endregion

        #region Properties

        public DataDisplay DataDisplayView
        {
            get => dataDisplayView;
            set => dataDisplayView = value;
        }

        /// <summary>
        /// This reads through DataDisplayView, so the view must be assigned before anything uses
        /// ChannelPlot; while the view is null, reading this property throws a
        /// NullReferenceException.
        /// </summary>
        protected override ChannelPlot ChannelPlot => dataDisplayView.ChannelPlot;

        #endregion

        #region Constructors

        public DataDisplayViewModel(DataDisplaySettings dataDisplaySettings)
            : base(dataDisplaySettings, 60, false)
        {
        }

        #endregion

        #region Methods

        public void SetDataDisplaySettings(DataDisplaySettings dataDisplaySettings)
        {
            // Defaults go in first, so the base class receives the settings already filled in.
            dataDisplaySettings.SetDefaultValuesIfNull(TestMode);
            SetOverviewZoomDisplaySettings(dataDisplaySettings);
        }

        #endregion
    }
}
