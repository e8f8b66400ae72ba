using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using AlvaLio.Common;
using AlvaLio.WpfHelper;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace AlvaLio.SpikeDisplay.TimestampDisplay
{
	/// <summary>
	/// View model for a chart that draws each spike timestamp as a vertical line from 0 to 1 on its
	/// own series, with settable time and voltage ranges.
	/// </summary>
	public class SpikeTsDisplayViewModel : TraceDisplayViewModelBase
	{
		///<summary>
        /// The fast time stamp data data series
        ///</summary>
        private IDataSeries<double, double> fastTimestampSeries;
		public IDataSeries<double, double> FastTimestampSeries
		{
			get { return this.fastTimestampSeries; }
			set
			{
				this.fastTimestampSeries = value;
				this.OnChanged();
			}
		}
		///<summary>
        /// Constructs, and provides the default initial values of the time stamp view model.
        ///</summary>
		public SpikeTsDisplayViewModel()
		{
			this.fastTimestampSeries = new XyDataSeries<double, double>();
			// Default time axis spans 0 to 1000 until data or a caller sets it.
			this.xAxisRange = new DoubleRange(0, 1000);
			this.voltageRange = new DoubleRange();
		}
		///<summary>
		/// Defines the x scale of the chart. The chart will auto scale the x axis to the data.
		///</summary>
        ///<remarks>
        /// The x scale of the chart shows the displayed times in [s].
        ///</remarks>
		public void XScaleToFit()
		{
			// The casts assume the series holds data; on an empty series XMin and XMax come back
			// from SciChart without a defined range, so call this only after timestamps were
			// added.
			this.SetXAxisRange((double)this.fastTimestampSeries.XMin, (double)this.fastTimestampSeries.XMax);
		}
        ///<summary>
        /// Defines the x scale of the chart.
        ///</summary>
        ///<param name="from">The smallest displayed unit of the x scale.</param>
        ///<param name="to">The biggest displayed unit of the x scale.</param>
        ///<remarks>
        /// The x scale of the chart shows the displayed times in [s].
        ///</remarks>
		public void SetXAxisRange(double from, double to)
		{
			this.XAxisRange.SetMinMax(from, to);
		}
		///<summary>
        /// Defines the voltage scale of the chart.
        ///</summary>
        ///<param name="min">The smallest displayed unit of the voltage scale.</param>
        ///<param name="max">The biggest displayed unit of the voltage scale.</param>
        ///<remarks>
        /// The voltage scale of the chart shows the displayed voltage in [µV].
        ///</remarks>
		public virtual void SetVoltageRange(double min, double max)
		{
			this.VoltageRange = new DoubleRange
			{
				Min = min,
				Max = max
			};
		}
        ///<summary>
        /// Clears the series data of the chart.
        /// </summary>
		public void ClearTimestampData()
		{
			if (this.plotSurface != null)
			{
				// Suspending updates lets the surface redraw once after the change rather than on
				// each modification; with no surface attached yet, the series is changed directly.
				using (this.plotSurface.SuspendUpdates())
				{
					this.fastTimestampSeries.Clear();
				}
			}
			else
			{
				this.fastTimestampSeries.Clear();
			}
		}
        ///<summary>
        /// Append timestamps to the series of the chart.
        ///</summary>
        ///<param name="timeStamps">The list of timestamps</param>
		public void AddTimestamps(IEnumerable<double> timeStamps)
		{
			if (this.plotSurface != null)
			{
				using (this.plotSurface.SuspendUpdates())
				{
					this.AddFastSpikeTimestamps(timeStamps);
				}
			}
			else
			{
				this.AddFastSpikeTimestamps(timeStamps);
			}
		}
		///<summary>
        /// Replaces the series of the chart with the given timestamps.
        ///</summary>
        ///<param name="timeStamps">The list of timestamps</param>
		private void AddFastSpikeTimestamps(IEnumerable<double> timeStamps)
		{
			// Despite the public name AddTimestamps, earlier points are always dropped, so each
			// call replaces the whole set rather than appending.
			this.FastTimestampSeries.Clear();
			// Materialises the sequence once so Any and the loop below do not enumerate a lazy
			// source twice.
			IEnumerable<double> spikeTimestamps = timeStamps as double[] ?? timeStamps.ToArray();
			if (spikeTimestamps.Any())
			{
				foreach (double timestamp in spikeTimestamps)
				{
					// Each timestamp becomes three points at the same x: y 0, y 1, then NaN. The
					// NaN breaks the line, so consecutive timestamps are not joined and each shows
					// as a separate vertical stroke.
					this.FastTimestampSeries.Append(timestamp, new double[] { 0 });
					this.FastTimestampSeries.Append(timestamp, new double[] { 1 });
					this.FastTimestampSeries.Append(timestamp, new double[] { double.NaN });
				}
			}
		}
	}
}
