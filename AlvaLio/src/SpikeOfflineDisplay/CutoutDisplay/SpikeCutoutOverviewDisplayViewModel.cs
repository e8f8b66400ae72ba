using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using SciChart.Data.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WpfTools.MVVM;

namespace AlvaLio.SpikeOfflineDisplay.CutoutDisplay
{
	/// <summary>
	/// MVVM viewmodel for SpikeCutoutOverviewDisplay ItemControl. See for more information WpfTools.MVVM.ViewModelBase.
	/// </summary>
	public class SpikeCutoutOverviewDisplayViewModel : ViewModelBase
	{
		/// <summary>
		/// Maps a hardware channel ID to every grid cell showing it; one ID may appear in several
		/// cells.
		/// </summary>
		private readonly Dictionary<int, List<SpikeCutoutTraceDisplayViewModel>> idxChannelIdToDisplayVM;
		/// <summary>
		/// ObservableCollection to bind created SpikeCutoutTraceDisplayViewModel.
		/// </summary>
		public ObservableCollection<SpikeCutoutTraceDisplayViewModel> SpikeCutoutDisplayItems { get; set; }
		/// <summary>
		/// Amount of rows of the matrix view.
		/// </summary>
		public int Rows
		{
			get { return rows; }
			set
			{
				rows = value;
				OnChanged(nameof(Rows));
			}
		}
		/// <summary>
		/// Amount of columns of the matrix view.
		/// </summary>
		public int Columns
		{
			get { return columns; }
			set
			{
				columns = value;
				OnChanged(nameof(Columns));
			}
		}

		/// <summary>
		/// Event will be raised if a channel element was selected. The content contains an DisplayIdent instance which identifies the selected element.
		/// </summary>
		public event Action<DisplayIdent> EvtChannelDisplaySelected;

		private int rows;
		private int columns;
		private DoubleRange lastVoltageRange;
		private int overlayNumber;
		/// <summary>
		/// Contains the overlay number value used for charting
		/// </summary>
		public int OverlayNumber 
		{
			get { return overlayNumber; }
			set
			{
				if (overlayNumber == value)
					return;

				overlayNumber = value;

				// The grid keeps no OverlayNumber change notification; the value is written
				// directly into each cell.
				foreach(var item in SpikeCutoutDisplayItems)
				{
					item.OverlayNumber = value;
				}
			}
		}
		/// <summary>
		/// Invoke this function to allow the matrix view raise the related event.
		/// </summary>
		/// <param name="obj">DisplayIdent which identifies the selected element.</param>
		public void OnEvtChannelDisplaySelected(DisplayIdent obj)
		{
			EvtChannelDisplaySelected?.Invoke(obj);
		}

		public SpikeCutoutOverviewDisplayViewModel()
		{
			SpikeCutoutDisplayItems = new ObservableCollection<SpikeCutoutTraceDisplayViewModel>();
			idxChannelIdToDisplayVM = new Dictionary<int, List<SpikeCutoutTraceDisplayViewModel>>();
			Rows = 1;
			Columns = 1;
			// This default range is shared by reference with every cell created in SetLayout until
			// it is replaced.
			lastVoltageRange = new DoubleRange(-100, 100);
		}

		/// <summary>
		/// Clears all ChartDataViewModel.
		/// </summary>
		public void ClearAllData()
		{
			foreach (var item in SpikeCutoutDisplayItems)
			{
				item.ClearAllData();
			}
		}

		/// <summary>
		/// Add many segments to the displayed ChartDataViewModels. 
		/// </summary>
		/// <param name="channelSegments"></param>
		/// <param name="electrodeSampleRate"></param>
		/// <param name="electrodeAdcStepFactor"></param>
		/// <param name="gainValues"></param>
		public void AddSegmentsPerChannel(Dictionary<int, List<DataSegment<int>>> channelSegments, double electrodeSampleRate, double electrodeAdcStepFactor, GalteLio.ElectrodeGains gainValues)
		{
			foreach(var ch in channelSegments)
			{
				// Channels without cutouts and channels absent from the current layout are
				// skipped.
				if (ch.Value.Count == 0)
					continue;

				if (!idxChannelIdToDisplayVM.ContainsKey(ch.Key))
					continue;

				// All traces of a channel are assumed to have the length of the first segment; a
				// shorter segment would throw on indexing.
				var firstSegment = ch.Value.First().Segments.First();
				var overlayLength = firstSegment.Value.Length;

				var sample_domain = new List<double>(overlayLength);
				var voltages = new List<List<double>>(ch.Value.Count);
				for (int i = 0; i < overlayLength; i++)
					sample_domain.Add(i*1.0 / electrodeSampleRate);
				foreach (var line in ch.Value)
				{
					var voltageLine = new List<double>(overlayLength);
					for (int i = 0; i < overlayLength; i++)
						voltageLine.Add((line.Segments.First().Value[i] - gainValues.CalibrationData[ch.Key].Offset)* gainValues.CalibrationData[ch.Key].ConversionFactor);

					voltages.Add(voltageLine);
				}

				// The same lists are handed to every cell of this channel.
				foreach (var item in idxChannelIdToDisplayVM[ch.Key])
				{
					item.AddSegments(sample_domain, voltages);
				}
			}
		}
		/// <summary>
		/// Return x and y data of a SpikeCutoutTraceDisplayViewModel
		/// </summary>
		/// <param name="displayIdent">Identifies why the searched SpikeCutoutTraceDisplayViewModel.</param>
		/// <returns></returns>
		public Tuple<List<double>, List<List<double>>> GetTracesOfDisplay(DisplayIdent displayIdent)
		{
			if (idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
			{
				// Only the first cell of a channel is asked, since all cells of one channel
				// receive the same data.
				return idxChannelIdToDisplayVM[displayIdent.HardwareID].First().GetAllTraces(); 
			}
			return null;
		}

		/// <summary>
		/// Set y axis range of all chart data view models.
		/// </summary>
		/// <param name="min">New Y axis min value.</param>
		/// <param name="max">New y axis max value.</param>
		public void SetVoltageRange(double min, double max)
		{
			// The range is stored so cells created by a later SetLayout start with it.
			lastVoltageRange.SetMinMax(min, max);
			foreach (var item in SpikeCutoutDisplayItems)
			{
				// The range objects are changed in place; cells sharing lastVoltageRange all
				// follow this change.
				item.VoltageRange.SetMinMax(min, max);
			}
		}
		/// <summary>
		/// Set X axis range of all chart data view models.
		/// </summary>
		/// <param name="from">Start point of the visible x axis.</param>
		/// <param name="to">End point of the visible x axis.</param>
		public void SetXAxisRange(double @from, double to)
		{
			foreach(var item in SpikeCutoutDisplayItems)
			{
				IRange<double> DataRange = new DoubleRange(@from, to);
				item.XAxisRange = DataRange;
			}
		}
		/// <summary>
		/// Return the SpikeCutoutTraceDisplayViewModel by arrayIndex and current channel.
		/// </summary>
		/// <param name="displayIdent"></param>
		/// <returns></returns>
		public SpikeCutoutTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
		{
			if (idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
			{
				return idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault();
			}
			return null;
		}
		/// <summary>
		/// Clear and create new SpikeCutoutTraceDisplayViewModel according user configured layout.
		/// </summary>
		/// <param name="displayLayout"></param>
		/// <param name="arrayIndex"></param>
		/// <param name="timeIntervalInMilliSec"></param>
		public void SetLayout(DisplayElectrodeArrayLayout displayLayout, int arrayIndex, int timeIntervalInMilliSec)
		{
			Rows = displayLayout.DisplayLayoutRows;
			Columns = displayLayout.DisplayLayoutColumns;
			SpikeCutoutDisplayItems.Clear();
			idxChannelIdToDisplayVM.Clear();

			// Channel names are looked up per hardware ID; a missing name yields an empty string.
			var channelDisplayNames = displayLayout.GetChannelDisplayNames(false);
			// Create display entries and display names dictionary are necessary because the electrode array can be incomplete (sparse).
			for (int r = 0; r < displayLayout.DisplayLayoutRows; ++r)
			{
				for (int c = 0; c < displayLayout.DisplayLayoutColumns; ++c)
				{
					var displayId = displayLayout.GetHwIDFromRowColumn(r, c);
					var traceDisplayViewModel = new SpikeCutoutTraceDisplayViewModel();

					// An ID of -1 marks an empty position; it still gets an unbound cell so the
					// UniformGrid keeps its row and column positions.
					if (displayId != -1)
					{
						traceDisplayViewModel.OverlayNumber = OverlayNumber;
						traceDisplayViewModel.DisplayIdent = new DisplayIdent(r, c, displayId);
						traceDisplayViewModel.Visibility = displayId == -1 ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
						traceDisplayViewModel.VoltageRange = lastVoltageRange;
						traceDisplayViewModel.XAxisRange = new DoubleRange(0, timeIntervalInMilliSec / 1000.0);
						traceDisplayViewModel.DisplayName = channelDisplayNames.ContainsKey(displayId) ? channelDisplayNames[displayId] : string.Empty;
						SpikeCutoutDisplayItems.Add(traceDisplayViewModel);
						if (idxChannelIdToDisplayVM.ContainsKey(displayId))
							idxChannelIdToDisplayVM[displayId].Add(traceDisplayViewModel);
						else
							idxChannelIdToDisplayVM[displayId] = new List<SpikeCutoutTraceDisplayViewModel> { traceDisplayViewModel };
					}
					else
					{
						traceDisplayViewModel.DisplayIdent = null;
						SpikeCutoutDisplayItems.Add(traceDisplayViewModel);
					}
				}
			}
		}
		/// <summary>
		/// Returns actual voltageRange of all currently displayed data view models.
		/// </summary>
		/// <returns>IRange of the voltageRange.</returns>
		public IRange<double> GetVoltageRange()
		{
			// Throws when no valid cell exists; callers check HasAnyValidViewModel first.
			return (IRange<double>)GetValidDisplayViewModels().First().VoltageRange;
		}

		private List<SpikeCutoutTraceDisplayViewModel> GetValidDisplayViewModels()
		{
			var validModels = new List<SpikeCutoutTraceDisplayViewModel>();
			foreach (var hwId in idxChannelIdToDisplayVM)
			{
				validModels.AddRange(hwId.Value.Where(traceViewModel => traceViewModel.DisplayIdent != null && traceViewModel.DisplayIdent.HardwareID >= 0));
			}
			return validModels;
		}
		/// <summary>
		/// Check whether valid view models are displayed.
		/// </summary>
		/// <returns>True: One or more view models are valid. False: No view model is valid.</returns>
		public bool HasAnyValidViewModel()
		{
			return GetValidDisplayViewModels().Any();
		}
	}
}
