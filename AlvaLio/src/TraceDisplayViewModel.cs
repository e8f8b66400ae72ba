/*
 * Holds one channel's plot state: an x/y double series for raw samples, x and y axis ranges, and
 * an optional plot surface. It starts with an empty series, x 0..1000 and y -100..100; the
 * overview model replaces these values when it builds a layout.
 */
using AlvaLio.Common;
using SciChart.Data.Model;

namespace AlvaLio
{
    /// <summary>
    /// Holds data for a view model of Displaying Raw data in a Trace plot in DaqOverviewDisplayView
    /// </summary>
	public class TraceDisplayViewModel : TraceDisplayViewModelBase
	{
        public TraceDisplayViewModel() : base()
        {
            this.electrodeRawData = new SciChart.Charting.Model.DataSeries.XyDataSeries<double, double>();
            this.xAxisRange = new DoubleRange(0, 1000);
            this.voltageRange = new DoubleRange(-100, 100);
            this.plotSurface = null;
        }

        public void ClearData()
        {
            // When a surface is attached, its updates are suspended while the series is cleared,
            // so it redraws once the using block ends.
            if( this.plotSurface != null)
            {
                using (this.plotSurface.SuspendUpdates())
				{
					this.ElectrodeRawData.Clear();
				}
			}
			else
			{
				this.ElectrodeRawData.Clear();
			}
        }
        private SciChart.Charting.Model.DataSeries.XyDataSeries<double, double> electrodeRawData;
		public SciChart.Charting.Model.DataSeries.XyDataSeries<double, double> ElectrodeRawData
		{
			get { return this.electrodeRawData; }
			set
			{
				this.electrodeRawData = value;
				this.OnChanged("ElectrodeRawData");
			}
		}
	}
}
