using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using AlvaLio.Common;
using AlvaLio.WpfHelper;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace AlvaLio.SpikeOfflineDisplay
{
	/// <summary>
	/// View model for an offline spike chart holding two series: the raw channel trace and spike
	/// event markers, which share one time axis.
	/// </summary>
	public class SpikeTraceViewModel : TraceDisplayViewModelBase
	{
		/// <summary> The channel data series.</summary>
        private IDataSeries<double, double> chartData;

		/// <summary> The spike event data series.</summary>
        private IDataSeries<double, double> spikeEventData;

		/// <summary> Initializes a new instance of the <see cref="SpikeTraceViewModel"/> class.
        /// Constructs, and provides the default initial values of the spike view model.</summary>
		public SpikeTraceViewModel()
		{
			this.chartData = new XyDataSeries<double, double>();
			this.spikeEventData = new XyDataSeries<double, double>();
			this.xAxisRange = new DoubleRange(0,1000);
			this.voltageRange = new DoubleRange();
		}

		/// <summary> Gets or sets the channel data series.</summary>
		public IDataSeries<double, double> ChartData
		{
			get { return this.chartData; }
			set
			{
				this.chartData = value; 
				this.OnChanged();
			}
		}

		/// <summary> Gets or sets the spike event data series.</summary>
		public IDataSeries<double, double> SpikeEventData
		{
			get { return this.spikeEventData; }
			set 
			{
				this.spikeEventData = value;
				this.OnChanged();
			}
		}
		
        /// <summary> Gets the minimum x axis value of both series.</summary>
        /// <value> The minimum x axis value of both series. </value>
        public double XMin
        {
            // The spike event series is only read when it holds points; with channel data but no
            // spike events only the channel data bounds take part in the Min and Max.
            get { return this.spikeEventData.Count > 0 ? Math.Min((double)this.chartData.XMin, (double)this.spikeEventData.XMin) : (double)this.chartData.XMin; }
        }

		/// <summary> Gets the maximum x axis value of both series.</summary>
        /// <value> The maximum x axis value of both series.  </value>
        public double XMax
        {
            get { return this.spikeEventData.Count > 0 ? Math.Max((double)this.chartData.XMax, (double)this.spikeEventData.XMax) : (double)this.chartData.XMax; }
        }

        /// <summary> defines the x scale of the chart. The chart will auto scale the x axis to the data, 
        /// when the data count is greater than zero.</summary>
        /// <remarks> The x scale of the chart shows the displayed times in [s] and the y scale shows the
        /// displayed voltage in [µV].</remarks>
        public void XScaleToFit()
        {
            // Only the channel data count is checked, so the x range can be fitted while the spike
            // series is still empty.
            if (this.chartData.Count > 0)
            {
                this.SetXAxisRange(this.XMin, this.XMax);
            }
        }

        /// <summary> defines the x scale of the chart.</summary>
        /// <param name="from"> The smallest displayed unit of the x scale. </param>
        /// <param name="to">   The biggest displayed unit of the x scale.</param>
        /// <remarks> The x scale of the chart shows the displayed times in [s] and the y scale shows the
        /// displayed voltage in [µV].</remarks>        
		public void SetXAxisRange(double from, double to)
		{
			this.XAxisRange.SetMinMax(from, to);
		}

        /// <summary> defines the y scale of the chart.</summary>
        /// <param name="min"> The smallest displayed unit of the y scale.  </param>
        /// <param name="max"> The biggest displayed unit of the y scale.</param>
        /// <remarks> The x scale of the chart shows the displayed times in [s] and the y scale shows
        /// the displayed voltage in [µV]. </remarks>
        public virtual void SetVoltageRange(double min, double max)
		{
			// A new DoubleRange is assigned rather than mutating the current one, so the property
			// setter runs and the chart is notified; the x range instead is changed in place by
			// SetMinMax.
			this.VoltageRange = new DoubleRange { Min = min, Max = max };
		}

        ///<summary>
		/// Clears the spike event data of the chart.
		///</summary>
		public void ClearSpikeData()
		{
			if (this.plotSurface != null)
			{
				using (this.plotSurface.SuspendUpdates())
				{
					this.SpikeEventData.Clear();
				}
			}
			else
			{
				this.SpikeEventData.Clear();
			}
		}

        ///<summary>
		/// Clears all the data from the chart.
		///</summary>
		public void ClearAllData()
		{
			if (this.plotSurface != null)
			{
				// Both clears share one suspension so the chart never renders the channel cleared
				// but old spikes still shown.
				using (this.plotSurface.SuspendUpdates())
				{
					this.ChartData.Clear();
					this.SpikeEventData.Clear();
				}
			}
			else
			{
				this.ChartData.Clear();
				this.SpikeEventData.Clear();
			}
		}

        ///<summary>
		/// Appends channel data to the chart.
		///</summary>
		public void AddChannelData(IEnumerable<double> xValues, IEnumerable<double> yValues)
		{
			if (this.plotSurface != null)
			{
				using (this.plotSurface.SuspendUpdates())
				{
					// Empty input is skipped, so an empty x sequence leaves the series unchanged.
					// The y values are not checked, and x and y are expected to have the same
					// length.
					if (xValues.Any())
					{
						// Appends to the existing points, so x values are expected to continue
						// after the last appended time.
						this.ChartData.Append(xValues, new[] { yValues });
					}
				}
			}
			else
			{
				if (xValues.Any())
				{
					this.ChartData.Append(xValues, new[] { yValues });
				}
			}
		}

        /// <summary>
		/// Appends spike event data for the chart.
		///</summary>
		public void AddSpikeEventData(IEnumerable<double> xValuesSpikeEvents, IEnumerable<double> yValuesSpikeEvents)
		{
			if (this.plotSurface != null)
			{
				using (this.plotSurface.SuspendUpdates())
				{
					if (xValuesSpikeEvents.Any())
					{
						this.SpikeEventData.Append(xValuesSpikeEvents, new[] { yValuesSpikeEvents });
					}
				}
			}
			else
			{
				if (xValuesSpikeEvents.Any())
				{
					this.SpikeEventData.Append(xValuesSpikeEvents, new[] { yValuesSpikeEvents });
				}
			}
		}
	}
}
