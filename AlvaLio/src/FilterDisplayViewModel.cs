/*
 * Feeds a live electrode display that shows one channel's raw signal next to its filtered version,
 * both in the full plot and in a zoom plot of the focused channel. AddElectrodeData is the entry
 * point: under SyncRootZoom it appends the raw packet through the base class and the filtered
 * packet through AddFilteredChannelDataToZoomView, then pushes both packets into channel series 0
 * (source) and 1 (filtered) with plot updates suspended. The filtered zoom trace is a FIFO whose
 * capacity, FilteredZoomTimeSamplePoints, is recomputed whenever the filtered sample rate, the
 * settings or the base zoom capacity change. Two scratch arrays are reused across packets and
 * reallocated only when the packet length changes.
 */
using System;
using System.Linq;

using Branelor.DataStream;
using WelraTra.Plots.Series;
using WelraTra.Plots.Series.Model;
using WelraTra.Plots.Utilities;

using SciChart.Charting.Model.DataSeries;

namespace AlvaLio
{
	public class FilterDisplayViewModel : OverviewZoomDisplayViewModel
	{
		#region Private Fields

		private FilterDisplay filterDisplayView = null;

		private bool showSourceSignal;

		private bool showFilteredSignal;

		/// <summary>
		/// Filtered data may run at a different rate than the raw data; this rate sets both the
		/// time spacing of filtered zoom points and the filtered FIFO size.
		/// </summary>
		private decimal filteredElectrodeSampleRate;

		/// <summary>
		/// Scratch buffers shared by every call of AddFilteredChannelDataToZoomView, always equal
		/// in length to the last packet's channel data.
		/// </summary>
		private double[] filteredTime;

		private double[] filteredValue;

		private IDataSeries<double, double> zoomFilteredData;

		/// <summary>
		/// Handed to the base constructor as its maximum-seconds limit.
		/// </summary>
		private static int defaultMaxSecondsLimit = 60;

		#endregion Private Fields

		#region Public Constructors

		public FilterDisplayViewModel(FilterDisplaySettings filterDisplaySettings)
			: base(filterDisplaySettings, defaultMaxSecondsLimit, isOfflineAnalysis: false)
		{
			// The rate is still 0 here, so FilteredZoomTimeSamplePoints yields its minimum of 1
			// until FilteredElectrodeSampleRate is set and resizes the FIFO.
			ZoomFilteredData = new XyDataSeries<double, double>();
			ZoomFilteredData.FifoCapacity = FilteredZoomTimeSamplePoints;

			ShowSourceSignal = true;
			ShowFilteredSignal = true;
		}

		#endregion Public Constructors

		#region Protected Methods

		/// <summary>
		/// Keeps the filtered FIFO sized to the same zoom interval as the raw zoom FIFO the base
		/// class sizes.
		/// </summary>
		protected override void SetZoomFifoCapacity()
		{
			base.SetZoomFifoCapacity();
			ZoomFilteredData.FifoCapacity = FilteredZoomTimeSamplePoints;
		}

		protected override void ResetZoomedView()
		{
			base.ResetZoomedView();
			ZoomFilteredData.Clear();
		}

		/// <summary>
		/// After the base class refills the raw zoom trace, rebuilds the filtered zoom trace from
		/// every packet still buffered in the filtered series at index 1.
		/// </summary>
		protected override void CopyChannelBufferToZoomView()
		{
			base.CopyChannelBufferToZoomView();

			var rawDataPackages = ((IBufferedDataPackageSeries<int>)ChannelSeriesSet.Get(1)).GetAllBufferedDataPackages();

			// Nothing buffered: the filtered zoom trace is left untouched.
			if (rawDataPackages.Count == 0)
				return;

			lock (SyncRootZoom)
			{
				var channelNumber = FocusedChannel.Value;
				rawDataPackages.ForEach(p => AddFilteredChannelDataToZoomView(channelNumber, p));
			}
		}

		private void InitFilteredTimeValues(int length)
		{
			filteredTime = new double[length];
			filteredValue = new double[length];
		}

		/// <summary>
		/// Null packets and packets without the channel are ignored. Sample i gets time (From + i *
		/// timeQuantum) / timeBase; for example From = 1000 and timeQuantum = 50 place sample 3 at
		/// 1150 / timeBase. Values are scaled by the ADC step factor.
		/// </summary>
		private void AddFilteredChannelDataToZoomView(int channelNumber, RawDataPacket<int> rawDataPacket)
		{
			if (rawDataPacket != null && rawDataPacket.Data.ContainsKey(channelNumber))
			{
				if (filteredTime == null)
				{
					InitFilteredTimeValues(rawDataPacket.Data[channelNumber].Data.Length);
				}
				else
				{
					if (rawDataPacket.Data[channelNumber].Data.Length != filteredTime.Length)
					{
						InitFilteredTimeValues(rawDataPacket.Data[channelNumber].Data.Length);
					}
				}
				var timeQuantum = CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(FilteredElectrodeSampleRate);
				for (int i = 0; i < rawDataPacket.Data[channelNumber].Data.Length; i++)
				{
					filteredTime[i] = (rawDataPacket.From + i * timeQuantum) / timeBase;
					filteredValue[i] = rawDataPacket.Data[channelNumber].Data[i] * electrodeAdcStepFactorDbl;
				}
				ZoomFilteredData.Append(filteredTime, new double[][] { filteredValue });
			}
		}

		#endregion Protected Methods

		#region Public Properties

		public FilterDisplay FilterDisplayView
		{
			get { return filterDisplayView; }
			set { filterDisplayView = value; }
		}

		/// <summary>
		/// Reads from FilterDisplayView, so that view must be assigned before anything asks for the
		/// plot.
		/// </summary>
		protected override WelraTra.Plots.ChannelPlot ChannelPlot
		{
			get { return filterDisplayView.ChannelPlot; }
		}

		/// <summary>
		/// Defines the visibility of the source signal
		/// </summary>
		public bool ShowSourceSignal
		{
			get { return showSourceSignal; }
			set
			{
				if (showSourceSignal != value)
				{
					showSourceSignal = value;
					OnChanged("ShowSourceSignal");
				}
			}
		}

		/// <summary>
		/// Defines the visibility of the filtered signal
		/// </summary>
		public bool ShowFilteredSignal
		{
			get { return showFilteredSignal; }
			set
			{
				if (showFilteredSignal != value)
				{
					showFilteredSignal = value;
					OnChanged("ShowFilteredSignal");
				}
			}
		}

		public decimal FilteredElectrodeSampleRate
		{
			get { return filteredElectrodeSampleRate; }
			set
			{
				if (filteredElectrodeSampleRate != value)
				{
					filteredElectrodeSampleRate = value;
					OnChanged("FilteredElectrodeSampleRate");
					// The sample count for the zoom interval depends on this rate, so the FIFO is
					// resized on every change.
					ZoomFilteredData.FifoCapacity = FilteredZoomTimeSamplePoints;

					// Update filtered sample rate of series as well
					var series = ChannelSeriesSet?.InnerSeries[1] as ISampledDataChannelSeries<long, int, int>;
					if (series != null && series.SampleRate != filteredElectrodeSampleRate)
					{
						series.SampleRate = filteredElectrodeSampleRate;
					}
				}
			}
		}

		/// <summary>
		/// Stores the factor, caches it as a double for the per-sample scaling in the zoom view,
		/// and pushes it to both the source and the filtered series; ChannelSeriesSet must be
		/// non-null when the value changes.
		/// </summary>
		public override decimal ElectrodeAdcStepFactor
		{
			get 
			{ 
				return electrodeAdcStepFactor; 
			}
			set
			{
				if (electrodeAdcStepFactor != value)
				{
					electrodeAdcStepFactor = value;
					OnChanged("ElectrodeAdcStepFactor");

					electrodeAdcStepFactorDbl = (double)electrodeAdcStepFactor;

					var source = ChannelSeriesSet.InnerSeries[0] as ISampledDataChannelSeries<long, int, int>;
					if (source != null && source.ADCStepFactor != electrodeAdcStepFactor)
					{
						source.ADCStepFactor = electrodeAdcStepFactor;
					}

					var filtered = ChannelSeriesSet.InnerSeries[1] as ISampledDataChannelSeries<long, int, int>;
					if (filtered != null && filtered.ADCStepFactor != electrodeAdcStepFactor)
					{
						filtered.ADCStepFactor = electrodeAdcStepFactor;
					}
				}
			}
		}

		public IDataSeries<double, double> ZoomFilteredData
		{
			get { return zoomFilteredData; }
			set
			{
				zoomFilteredData = value;
				OnChanged("ZoomFilteredData");
			}
		}

		/// <summary>
		/// Zoom interval times filtered rate, rounded up, never below 1: interval 0.0015 at rate
		/// 1000 gives 1.5, so 2 points; 0.0004 at 1000 gives 0.4, so 1.
		/// </summary>
		public int FilteredZoomTimeSamplePoints
		{
			get
			{
				var tmpSamplePoints = ZoomTimeInterval * (double)filteredElectrodeSampleRate;

				if (tmpSamplePoints >= 1)
				{
					return (int)Math.Ceiling(tmpSamplePoints);
				}
				else
				{
					return 1;
				}
			}
		}

		#endregion Public Properties

		#region Public Methods

		public void SetFilterDisplaySettings(FilterDisplaySettings filterDisplaySettings)
		{
			// Defaults are filled in before the base class reads the settings; the filtered FIFO
			// is then resized to the resulting zoom interval.
			filterDisplaySettings.SetDefaultValuesIfNull(TestMode);
			base.SetOverviewZoomDisplaySettings(filterDisplaySettings);
			ZoomFilteredData.FifoCapacity = FilteredZoomTimeSamplePoints;
		}

		public void AddElectrodeData(RawDataPacket<int> rawDataPacket, RawDataPacket<int> filteredDataPacket)
		{
			// Zoom data is added only for a focused channel while the zoom is not offline; the
			// overview plots below are fed either way.
			if (FocusedChannel != null && !ZoomOffline)
			{
				lock (SyncRootZoom)
				{
					var channelNumber = FocusedChannel.Value;

					AddChannelDataToZoomView(channelNumber, rawDataPacket);

					AddFilteredChannelDataToZoomView(channelNumber, filteredDataPacket);
				}
			}

			// Add data to original view
			using (var suspender = filterDisplayView.ChannelPlot.SuspendUpdates())
			{
				(ChannelSeriesSet.Get(0) as ISampledDataChannelSeries<long, int, int>).AddData(rawDataPacket);
				// A missing filtered packet still lets the raw packet reach the source series.
				if (filteredDataPacket != null)
				{
					(ChannelSeriesSet.Get(1) as ISampledDataChannelSeries<long, int, int>).AddData(filteredDataPacket);
				}
			}
		}

		#endregion Public Methods
	}
}
