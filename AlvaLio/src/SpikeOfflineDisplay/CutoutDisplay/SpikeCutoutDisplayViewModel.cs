using Branelor.MeaConfigurations;
using Branelor.DataStream;
using AlvaLio.Common;
using AlvaLio.WpfHelper.ChartCustomization;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace AlvaLio.SpikeOfflineDisplay.CutoutDisplay
{
	/// <summary>
	/// MVVM viewmodel for SpikeCutoutDisplay. See for more information WpfTools.MVVM.ViewModelBase.
	/// </summary>
	public class SpikeCutoutDisplayViewModel : AnalyzerOverviewZoomDisplayViewModel
	{
		/// <summary>
		/// Different overlay number which will be displayed in the matrix.
		/// </summary>
		public static readonly List<int> AllowedOverlayNumberList = new List<int> { 10, 25, 50, 75, 100 };

		private SpikeCutoutDisplaySettings displaySettings;
		private decimal electrodeAdcStepFactor;
		private decimal electrodeSampleRate;
		private TimeAxisLabelFormatter cutoutZoomTimeAxisLabelFormatter;

		/// <summary>
		/// ViewModel for matrix display of all waveforms.
		/// </summary>
		public SpikeCutoutOverviewDisplayViewModel SpikeCutoutOverviewDisplayViewModel { get; set; }
		/// <summary>
		/// ViewModel for a single detailed wafeform.
		/// </summary>
		public SpikeCutoutTraceDisplayViewModel SpikeCutoutZoomDisplayViewModel { get; set; }
		/// <summary>
		/// ADC to Real- Value (e.g. microvolt) factor
		/// </summary>
		public decimal ElectrodeAdcStepFactor 
		{
			get { return electrodeAdcStepFactor; }
			set
			{
				if (electrodeAdcStepFactor == value)
					return;

				electrodeAdcStepFactor = value;
				OnChanged(nameof(ElectrodeAdcStepFactor));
			}
		}
		/// <summary>
		/// Contains the gain information which is needed to show correct unit.
		/// </summary>
		public GalteLio.ElectrodeGains GainValues { get; set; }
		/// <summary>
		/// Contains the ElectrodeStream Sample rate
		/// </summary>
		public decimal ElectrodeSampleRate
		{
			get { return electrodeSampleRate; }
			set
			{
				if (electrodeSampleRate == value)
					return;

				electrodeSampleRate = value;
				OnChanged(nameof(ElectrodeSampleRate));
			}
		}

		/// <summary>
		/// Contains all allowed overlay numbers e.g. {10, 25, 50, 75, 100}.
		/// </summary>
		public List<int> OverlayNumberList 
		{
			get { return AllowedOverlayNumberList; }
		}

		/// <summary>
		/// Contains the overlay number of the ViewModels.
		/// </summary>
		public int OverlayNumber 
		{
			get { return displaySettings.OverlayNumber; }
			set
			{
				if (displaySettings.OverlayNumber == value)
					return;

				displaySettings.OverlayNumber = value;
				// The value is pushed down to both child viewmodels so the grid and the zoom view
				// always overlay the same number of traces.
				SpikeCutoutOverviewDisplayViewModel.OverlayNumber = value;
				SpikeCutoutZoomDisplayViewModel.OverlayNumber = value;

				OnChanged(nameof(OverlayNumber));
			}
		}
		public ILabelProvider CutoutTimeAxisLabelFormatter
		{
			get { return cutoutZoomTimeAxisLabelFormatter; }
		}
		/// <summary>
		/// Contains the color of the setting value spinner control. Change it to indicate that the voltage resolution which will be applied. Commit the change use ApplyResolution command.
		/// </summary>
		public Brush SpinnerBackgroundBrush
		{
			get
			{
				// White means the grid already shows the symmetric range of the spinner value;
				// yellow marks a pending value. With no valid channel the grid is not queried,
				// because GetVoltageRange would fail on an empty list.
				if(!SpikeCutoutOverviewDisplayViewModel.HasAnyValidViewModel() || ((SpikeCutoutOverviewDisplayViewModel.GetVoltageRange().Max == voltageResolution.ActualValueInMicroVolt) &&
				(SpikeCutoutOverviewDisplayViewModel.GetVoltageRange().Min == -voltageResolution.ActualValueInMicroVolt)))
					return new SolidColorBrush(System.Windows.Media.Colors.White);
				else
					return new SolidColorBrush(System.Windows.Media.Colors.Yellow);
				
			}
		}

		/// <summary>
		/// Command to apply the voltageResolution setting to the focus display.
		/// </summary>
		public ICommand CmdApplyToOverview { get; set; }

		public SpikeCutoutDisplayViewModel()
		{
			// This local shadows the field; the field is assigned only inside Initialize.
			var displaySettings = new SpikeCutoutDisplaySettings();
			displaySettings.SetDefaultValuesIfNull();
			Initialize(displaySettings);
		}

		public SpikeCutoutDisplayViewModel(SpikeCutoutDisplaySettings displaySettings) : base(displaySettings)
		{
			Initialize(displaySettings);
		}

		private void Initialize(SpikeCutoutDisplaySettings displaySettings)
		{
			// Both child viewmodels must exist before SetDisplaySettings runs, because the
			// OverlayNumber setter writes to them.
			SpikeCutoutOverviewDisplayViewModel = new SpikeCutoutOverviewDisplayViewModel();
			// The zoom range is symmetric around zero, e.g. a resolution of 100 µV gives -100 to
			// 100.
			SpikeCutoutZoomDisplayViewModel = new SpikeCutoutTraceDisplayViewModel
			{
				VoltageRange = new SciChart.Data.Model.DoubleRange(-displaySettings.VoltageResolutionInterval.ActualValueInMicroVolt, displaySettings.VoltageResolutionInterval.ActualValueInMicroVolt),
			};
			
			// The field is created before SetDisplaySettings because the OverlayNumber setter
			// reads and writes displaySettings.
			this.displaySettings = new SpikeCutoutDisplaySettings { VoltageResolutionInterval = voltageResolution};
			
			// Clicking a channel in the grid replaces the content of the zoom view.
			SpikeCutoutOverviewDisplayViewModel.EvtChannelDisplaySelected += OnChannelDisplaySelected;
			SetDisplaySettings(displaySettings);
			
			cutoutZoomTimeAxisLabelFormatter = new TimeAxisLabelFormatter { TimeFormat = TimeAxisLabelFormatter.TimeFormatType.MilliSeconds };
			CmdApplyToOverview = new WpfTools.MVVM.ActionCommand(OnApplyResolutionToOverview, CanApplyResolutionToOverview);
        }

		private void SetDisplaySettings(SpikeCutoutDisplaySettings displaySettings)
		{
			displaySettings.SetDefaultValuesIfNull();
			OverlayNumber = displaySettings.OverlayNumber;
			SetVoltageResolutionTo(displaySettings.VoltageResolutionInterval);
		}

		/// <summary>
		/// Call this function if a matrix channel display was selected.
		/// </summary>
		/// <param name="displayIdent"></param>
		private void OnChannelDisplaySelected(DisplayIdent displayIdent)
		{
			ChangeZoomDisplay(displayIdent);
		}

		/// <summary>
		/// Changes SpikeCutoutZoomDisplayViewModel according the the selected element of matrix overview.
		/// </summary>
		/// <param name="displayIdent">Display identifier</param>
		private void ChangeZoomDisplay(DisplayIdent displayIdent)
		{
			// The previously zoomed channel is unmarked first so that only one grid cell stays
			// selected.
			if (SpikeCutoutZoomDisplayViewModel.DisplayIdent != null)
			{
				var lastSelectedItem = this.SpikeCutoutOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeCutoutZoomDisplayViewModel.DisplayIdent);
				if (lastSelectedItem != null)
					lastSelectedItem.Selected = false;
			}

			var actualSelectedModel = this.SpikeCutoutOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
			// This throws if the ident's hardware ID has no grid entry; callers pass idents taken
			// from the current layout.
			actualSelectedModel.Selected = true;
			// The zoom view is cleared before copying, so traces of the previous channel never mix
			// in.
			SpikeCutoutZoomDisplayViewModel.ClearAllData();
			var traceData = actualSelectedModel.GetAllTraces();
			// Segments are added only when at least one trace exists; an empty channel leaves the
			// zoom view blank.
			if (traceData != null && traceData.Item1.Count > 0)
				SpikeCutoutZoomDisplayViewModel.AddSegments(traceData.Item1, traceData.Item2);
			
			SpikeCutoutZoomDisplayViewModel.XScaleToFit();

			// The ident is set last, after the data is loaded, so AddCutoutData only forwards data
			// to a fully prepared zoom view.
			SpikeCutoutZoomDisplayViewModel.DisplayIdent = actualSelectedModel.DisplayIdent;
			SpikeCutoutZoomDisplayViewModel.DisplayName = actualSelectedModel.DisplayName;
		}
		/// <summary>
		/// Apply user configured layout to SpikeCutoutOverviewDisplayViewModel
		/// </summary>
		/// <param name="meaLayout"></param>
		/// <param name="arrayIndex"></param>
		/// <param name="timeIntervalInMilliSec"></param>
		public void SetLayout(DisplayElectrodeArrayLayout meaLayout, int arrayIndex, int timeIntervalInMilliSec)
		{
			this.SpikeCutoutOverviewDisplayViewModel.SetLayout(meaLayout, arrayIndex, timeIntervalInMilliSec);
			// After a layout change the zoomed channel may no longer exist, so the zoom view is
			// reset and detached.
			SpikeCutoutZoomDisplayViewModel.ClearAllData();
			SpikeCutoutZoomDisplayViewModel.DisplayIdent = null;
			SpikeCutoutZoomDisplayViewModel.DisplayName = string.Empty;
		}

		protected override void SetVoltageRange(int min, int max)
		{
			this.SpikeCutoutOverviewDisplayViewModel.SetVoltageRange(min, max);
			SpikeCutoutZoomDisplayViewModel.SetVoltageRange(min, max);
			// A changed range can change whether the spinner value matches the grid, so the brush
			// is re-evaluated.
			OnChanged(nameof(SpinnerBackgroundBrush));
		}
		/// <summary>
		/// Add cutout derived from arrayIndex where trigger event was detected
		/// </summary>
		/// <param name="spikeCutoutData">Contains a dictionary of every hw in trigger group sorted by channel hw id</param>
		public void AddCutoutData(Dictionary<int, List<DataSegment<int>>> spikeCutoutData)
		{
			// New cutouts go to the grid first; the zoomed channel then receives the same
			// converted traces from its grid cell.
			this.SpikeCutoutOverviewDisplayViewModel.AddSegmentsPerChannel(spikeCutoutData, (double)ElectrodeSampleRate, (double)ElectrodeAdcStepFactor, GainValues);
			if (SpikeCutoutZoomDisplayViewModel.DisplayIdent != null)
			{
				var tuple = this.SpikeCutoutOverviewDisplayViewModel.GetTracesOfDisplay(SpikeCutoutZoomDisplayViewModel.DisplayIdent);
				if(tuple != null)
					SpikeCutoutZoomDisplayViewModel.AddSegments(tuple.Item1, tuple.Item2);
			}
		}
		/// <summary>
		/// Clears shown waveform data. Visible axis scales are not changed.
		/// </summary>
		public void ClearAllData()
		{
			SpikeCutoutZoomDisplayViewModel.ClearAllData();
			this.SpikeCutoutOverviewDisplayViewModel.ClearAllData();
		}

		/// <summary>
		/// Change visible x axis range of every dislayed waveform.
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		public void SetXAxisRange(double from, double to)
		{
			this.SpikeCutoutOverviewDisplayViewModel.SetXAxisRange(from, to);
			SpikeCutoutZoomDisplayViewModel.SetXAxisRange(from, to);
		}
		/// <summary>
		/// Reset zoomed ranges of all charts regarding the voltageRange.
		/// </summary>
		public void ResetZoomRange()
		{
			SpikeCutoutZoomDisplayViewModel.XScaleToFit();
			// The voltage range is reset to the symmetric spinner value, so any manual Y zoom is
			// discarded.
			SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
			ZoomVoltageChanged();

		}
		private bool CanApplyResolutionToOverview(object parameter)
		{
			return true;
		}
		/// <summary>
		/// Command event to apply selected resolution to overview.
		/// </summary>
		/// <param name="parameter"></param>
		private void OnApplyResolutionToOverview(object parameter)
		{
			if (SpikeCutoutZoomDisplayViewModel.DisplayIdent != null)
			{
				// The zoom view's current range is copied to the grid, including any manual zoom;
				// nothing happens while no channel is zoomed.
				this.SpikeCutoutOverviewDisplayViewModel.SetVoltageRange((double)SpikeCutoutZoomDisplayViewModel.VoltageRange.Min, (double)SpikeCutoutZoomDisplayViewModel.VoltageRange.Max);
				OnChanged(nameof(SpinnerBackgroundBrush));
			}
		}
	}
}
