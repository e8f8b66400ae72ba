/*
 * Builds a grid of trace display view models from an electrode layout and routes settings and
 * incoming data to them. SetLayout clears and rebuilds two views of the same objects: the flat
 * SpikeSorterDisplayItems collection, with one entry per grid cell, and the
 * idxChannelIdToDisplayVm dictionary keyed by hardware ID. AddSpikeSorterTraceDisplayViewModel
 * fills both, so they stay in step. Methods that iterate the flat collection also reach the hidden
 * placeholder cells, while UpdateData, AddSeries and SetPreAndPostInterval go through the
 * dictionary and skip them. SpikeMetadata attaches a Spike and a selection flag to a chart point.
 */
using Branelor.DataStream;
using AlvaLio.Common;
using GalteLio;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio.SpikeSorterDisplay
{
	public class SpikeSorterOverviewDisplayViewModelBase : ViewModelBase
	{
		#region Private Fields

		/// <summary>
		/// Holds a list per key because the same hardware ID can occupy several cells of a layout;
		/// placeholder cells never enter this map.
		/// </summary>
		protected readonly Dictionary<int, List<SpikeSorterTraceDisplayViewModel>> idxChannelIdToDisplayVm;

		#endregion Private Fields

		#region Constructor

		public SpikeSorterOverviewDisplayViewModelBase()
		{
			SpikeSorterDisplayItems = new ObservableCollection<SpikeSorterTraceDisplayViewModel>();
			idxChannelIdToDisplayVm = new Dictionary<int, List<SpikeSorterTraceDisplayViewModel>>();

			// Stays a 1x1 grid with no items until SetLayout supplies the real dimensions and
			// cells.
			Rows = 1;
			Columns = 1;
		}

		#endregion Constructor

		#region Public methods

		public void ClearData()
		{
			foreach (SpikeSorterTraceDisplayViewModel traceViewModel in SpikeSorterDisplayItems)
			{
				traceViewModel.ClearData();
			}
		}

		public void SetVoltageRange(double min, double max)
		{
			foreach (SpikeSorterTraceDisplayViewModel traceViewModel in SpikeSorterDisplayItems)
			{
				traceViewModel.VoltageRange.SetMinMax(min, max);
			}
		}

		public void SetXAxisRange(double from, double to)
		{
			foreach (SpikeSorterTraceDisplayViewModel traceViewModel in SpikeSorterDisplayItems)
			{
				// A new DoubleRange is created for each view model, so no two traces share one
				// range object.
				IRange<double> newRange =  new DoubleRange(from, to);
				traceViewModel.XAxisRange = newRange;
			}
		}

		/// <summary>
		/// Only HardwareID is used for the lookup, and row and column are ignored; when the ID
		/// fills several cells, the first one added wins, and an unknown ID gives null.
		/// </summary>
		public SpikeSorterTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
		{
			if (idxChannelIdToDisplayVm.ContainsKey(displayIdent.HardwareID))
			{
				return idxChannelIdToDisplayVm[displayIdent.HardwareID].FirstOrDefault();
			}
			return null;
		}

		public IRange<double> GetVoltageRange()
		{
			// First() throws InvalidOperationException when no valid view model exists;
			// HasAnyValidViewModel tells whether that case applies.
			return (IRange<double>)GetValidTracesViewModels().First().VoltageRange;
		}

		public bool HasAnyValidViewModel()
		{
			return GetValidTracesViewModels().Any();
		}

		private List<SpikeSorterTraceDisplayViewModel> GetValidTracesViewModels()
		{
			List<SpikeSorterTraceDisplayViewModel> valid = new List<SpikeSorterTraceDisplayViewModel>();
			foreach (var kvp in idxChannelIdToDisplayVm)
			{
				// The filter admits only a non-null DisplayIdent with a non-negative ID, so a
				// negative ID other than -1, which the add method does register, is left out here.
				valid.AddRange(kvp.Value.Where(item => item.DisplayIdent != null && item.DisplayIdent.HardwareID >= 0));
			}
			return valid;
		}


		public void SetLayout(Branelor.MeaConfigurations.DisplayElectrodeArrayLayout displayLayout)
		{
			Rows = displayLayout.DisplayLayoutRows;
			Columns = displayLayout.DisplayLayoutColumns;

			// Both are cleared before the rebuild so that view models from the old layout stop
			// receiving data and settings.
			SpikeSorterDisplayItems.Clear();
			idxChannelIdToDisplayVm.Clear();
			var displayNames = displayLayout.GetChannelDisplayNames(false);

			// Cells are added row by row, so in a 2x3 layout cell (1,2) lands at index 1*3+2 = 5
			// of SpikeSorterDisplayItems.
			for (int row = 0; row < displayLayout.DisplayLayoutRows; ++row)
			{
				for (int col = 0; col < displayLayout.DisplayLayoutColumns; ++col)
				{
					int hardwareId = displayLayout.GetHwIDFromRowColumn(row, col);
					// A channel with no entry in the name map gets an empty display name.
					var displayName = displayNames.ContainsKey(hardwareId) ? displayNames[hardwareId] : String.Empty;

					AddSpikeSorterTraceDisplayViewModel(row, col, hardwareId, displayName);
				}
			}
		}

		public void SetPreAndPostInterval(double preInterval, double postInterval)
		{
			foreach (List<SpikeSorterTraceDisplayViewModel> traceList in idxChannelIdToDisplayVm.Values)
			{
				foreach (var viewModel in traceList)
				{
					viewModel.SetPreAndPostInterval(preInterval, postInterval);
				}
			}
		}

		#endregion Public methods

		#region Protected methods

		protected void AddSpikeSorterTraceDisplayViewModel(int row, int col, int hardwareID, string displayName)
		{
			// -1 marks a cell with no channel; it still gets a hidden placeholder, so the
			// positions of the other cells are unchanged.
			if (hardwareID != -1)
			{
				// Every new trace starts with a voltage range of -100 to 100 and an x-axis range
				// of -0.001 to 0.002.
				var result = new SpikeSorterTraceDisplayViewModel
				{
					DisplayIdent = new DisplayIdent(row, col, hardwareID),
					Visibility = Visibility.Visible,
					VoltageRange = new DoubleRange(-100, 100),
					XAxisRange = new DoubleRange(-0.001, +0.002),
					DisplayName = displayName
				};

				SpikeSorterDisplayItems.Add(result);

				// The ID already occurs in an earlier cell, so this view model is appended to that
				// ID's list.
				if (idxChannelIdToDisplayVm.ContainsKey(hardwareID))
				{
					idxChannelIdToDisplayVm[hardwareID].Add(result);
				}
				else
				{
					idxChannelIdToDisplayVm[hardwareID] = new List<SpikeSorterTraceDisplayViewModel>{result};
				}
			}
			else
			{
				SpikeSorterDisplayItems.Add(new SpikeSorterTraceDisplayViewModel
				{
					DisplayIdent = null,
					Visibility = Visibility.Hidden
				});
			}
		}

		#endregion Protected methods

		#region Public Properties

		public ObservableCollection<SpikeSorterTraceDisplayViewModel> SpikeSorterDisplayItems { get; set; }

		private int rows;
		public int Rows
		{
			get { return rows; }
			set { rows = value; OnChanged("Rows"); }
		}

		private int columns;

		public int Columns
		{
			get { return columns; }
			set { columns = value; OnChanged("Columns"); }
		}

		/// <summary>
		/// Write-only, and the value is not stored: it reaches only the items that exist at the
		/// time of the call, placeholders included, and not items created by a later SetLayout.
		/// </summary>
		public long OverlayDuration
		{
			set
			{
				foreach (SpikeSorterTraceDisplayViewModel traceDisplayViewModel in SpikeSorterDisplayItems)
				{
					traceDisplayViewModel.OverlayDuration = value;
				}
			}
		}

		#endregion Public Properties

		#region Events

		public event Action<DisplayIdent> EvtChannelDisplaySelected;

		public void OnEvtChannelDisplaySelected(DisplayIdent obj)
		{
			EvtChannelDisplaySelected?.Invoke(obj);
		}

		#endregion Events

		/// <summary>
		/// Data for a hardware ID with no registered view model is dropped without error.
		/// </summary>
		internal void UpdateData(int idxChannelHwId, List<DataSegment<int>> dataSegments, decimal samplingInterval, ChannelCalibrationData calibrationData, bool isHighPassEnabled, long timestamp)
		{
			if (idxChannelIdToDisplayVm.ContainsKey(idxChannelHwId))
			{
				foreach (var traceViewModel in idxChannelIdToDisplayVm[idxChannelHwId])
				{
					traceViewModel.AddTracesFromCurrentSegment(dataSegments, samplingInterval, calibrationData, isHighPassEnabled, timestamp);
				}
			}
		}


		public virtual void AddSeries(long timestamp, int unit, List<double> xValues, List<double> yValues)
		{
			// unit is looked up as a hardware ID key in the same map that UpdateData uses.
			if (idxChannelIdToDisplayVm.ContainsKey(unit))
			{
				foreach (var traceViewModel in idxChannelIdToDisplayVm[unit])
				{
					traceViewModel.AddTraceFromCurrentSegment(timestamp, unit, xValues, yValues);
				}
			}
		}
	}

	/// <summary>
	/// Implements the SciChart IPointMetadata interface so that a chart point can carry the Spike
	/// it shows.
	/// </summary>
	public class SpikeMetadata : IPointMetadata, System.ComponentModel.INotifyPropertyChanged
	{
		public SpikeMetadata(Branelor.NeuroTools.Spike spike)
		{
			Spike = spike;
		}

		public Branelor.NeuroTools.Spike Spike { get; }

		#region Implementation of IPointMetadata

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public bool IsSelected { get; set; }
		#endregion
	}
}
