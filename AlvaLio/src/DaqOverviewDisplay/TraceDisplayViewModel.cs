/*
 * Per-electrode trace view model holding the SciChart XY series that the overview appends
 * calibrated samples to. Axis ranges, the plot surface and the display fields used here come from
 * the base class.
 */
using AlvaLio.Common;
using SciChart.Charting.Model.DataSeries;

namespace AlvaLio.DaqOverviewDisplay
{
    public class TraceDisplayViewModel : TraceDisplayViewModelBase
    {
        private XyDataSeries<double, double> electrodeRawData;
        public XyDataSeries<double, double> ElectrodeRawData
        {
            get { return electrodeRawData; }
            set
            {
                electrodeRawData = value;
                OnChanged("ElectrodeRawData");
            }
        }

        /// <summary>
        /// Constructor with defaults.
        /// </summary>
        public TraceDisplayViewModel()
        {
            // Defaults are an X range of 0 to 1000, a Y range of -100 to 100, and no attached plot
            // surface.
            electrodeRawData = new XyDataSeries<double, double>();
            xAxisRange = new SciChart.Data.Model.DoubleRange(0, 1000);
            voltageRange = new SciChart.Data.Model.DoubleRange(-100, 100);
            plotSurface = null;
        }

        /// <summary>
        /// Clears ElectRawdata
        /// </summary>
        public void ClearData()
        {
            // With a surface attached, the clear runs inside SuspendUpdates, so the chart redraws
            // once when the suspender is disposed. Without a surface, the series is cleared
            // directly.
            if(plotSurface!=null){
                using(var suspender=plotSurface.SuspendUpdates()){
                    ElectrodeRawData.Clear();
                }
            }else{
                ElectrodeRawData.Clear();
            }
        }
    }
}
