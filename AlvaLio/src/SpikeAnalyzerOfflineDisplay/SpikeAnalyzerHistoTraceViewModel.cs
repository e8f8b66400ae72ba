/*
 * Holds one channel's histogram as an XY data series of doubles, which another view model can fill
 * by value. The overview creates one of these per grid position and replaces its series whenever
 * new histograms are plotted. The zoom display keeps a single instance that is cleared and then
 * refilled by copying values from the selected overview element.
 */
using Branelor.MeaConfigurations;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System.Linq;
using System.Windows;
using static System.Windows.Media.Colors;
using AlvaLio.Common;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Runtime;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
    public class SpikeAnalyzerHistoTraceViewModel : TraceDisplayViewModelBase
    {
        #region Private Members

        private IDataSeries histogram;

        #endregion Private Members

        #region Constructors


        public SpikeAnalyzerHistoTraceViewModel()
        {
            this.histogram = new XyDataSeries<double, double>();
        }

        #endregion Constructors

        #region Public Properties

        public IDataSeries Histogram
        {
            get { return this.histogram; }
            set
            {
                // Raising the change notification lets a bound chart pick up a replaced series;
                // values added inside the current series do not pass through this setter.
                this.histogram = value;
                this.OnChanged("Histogram");
            }
        }

        #endregion Public Properties

        #region Public Methods


        /// <summary>
        /// Clears all plots
        /// </summary>
        public void ClearAllData()
        {
            this.Histogram.Clear();
        }

        /// <summary>
        /// Copies data from a given data series into the zoomed plot
        /// </summary>
        /// <param name="dataSeries"></param>
        public void CopyData(IDataSeries dataSeries)
        {
            // Appends all X values and then all Y values without clearing first, so callers clear
            // before copying. Each cast unboxes, so the source series must hold double values, as
            // the XyDataSeries<double, double> built by the overview does.
            foreach (var element in dataSeries.XValues)
            {
                Histogram.XValues.Add( (double)element );
            }

            foreach (var element in dataSeries.YValues)
            {
                Histogram.YValues.Add( (double)element );
            }
        }


        #endregion Public Methods
    }

}
