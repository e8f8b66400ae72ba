/*
 * Shows swept recordings in linked overview, zoom and range charts, and keeps an overlay count in
 * persisted settings. The settings class stores the count on top of the base overview/zoom
 * settings and converts to and from XML. The view model builds the three child view models.
 * Picking a channel in the overview copies that channel's traces into the zoom chart. New sweep or
 * average data goes to the overview first, and then the zoomed channel is refilled from it.
 * SetLayout sets the pre/post intervals that axis resets use. Navigation and overlay changes are
 * raised as events for a listener to act on.
 */
namespace AlvaLio.SweepExplorerDisplay
{
    using CaldaNor;
    using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;

	using Microsoft.Win32;
	using Common.Export;
	using WpfHelper.ChartCustomization;
	using SciChart.Charting.Visuals.Axes.LabelProviders;
	using WpfTools.MVVM;
	using SweepRawDisplay;
	using AlvaLio;
	using AlvaLio.SweepExplorerDisplay;
	using GalteLio;
	using BranelorSDK.Utilities;
	using YAXLib;
	using System.Linq;
	using AlvaLio.Common;
	using Branelor.MeaConfigurations;
	using Branelor.DataStream;
	/// <summary>
	/// Settings kept for this display. The constructor stamps Version 1, and YaxSerialization turns
	/// an instance into XML and back.
	/// </summary>
	public class SweepExplorerDisplaySettings : AnalyzerOverviewZoomDisplaySettings
    {
	    public int OverlayNumber { get; set; }
	    
	    public SweepExplorerDisplaySettings()
	    {
		    Version = 1;
	    }

		/// <summary>
		/// A zero overlay count counts as unset and becomes 1, so an instance that never had a
		/// count still shows at least one sweep.
		/// </summary>
		public override void SetDefaultValuesIfNull()
		{
			base.SetDefaultValuesIfNull();
			if (OverlayNumber == 0)
				OverlayNumber = 1;
		}
		
		/// <summary>
		/// The overlay count is copied only when the source is also a SweepExplorerDisplaySettings.
		/// Any other settings type leaves the current count as it is.
		/// </summary>
		public override void SetSettingsFromGivenSettings(AnalyzerOverviewZoomDisplaySettings analyzerOverviewZoomDisplaySettings)
		{
			base.SetSettingsFromGivenSettings(analyzerOverviewZoomDisplaySettings);
			if (analyzerOverviewZoomDisplaySettings is SweepExplorerDisplaySettings other)
			{
				OverlayNumber = other.OverlayNumber;
			}
		}

		/// <summary>
		/// Returns the status of the YAX helper; the parsed instance comes back through the out
		/// parameter.
		/// </summary>
		public static ResultTuple FromXmlString(
			string xmlString,
			out SweepExplorerDisplaySettings settings)
		{
			return YaxSerialization.FromXmlString(xmlString, out settings);
		}

		public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString<SweepExplorerDisplaySettings>(this);
        }
    }
	public class SweepExplorerDisplayViewModel : AnalyzerOverviewZoomDisplayViewModel
	{

	    public SweepExplorerDisplayViewModel()
	    {
			displaySettings = new SweepExplorerDisplaySettings();
		    displaySettings.SetDefaultValuesIfNull();
		    ApplyDisplaySettings(displaySettings);
		}

		public SweepExplorerDisplayViewModel(SweepNavigateEventArgs.EnDisplay display, SweepExplorerDisplaySettings displaySettings)
			: base(displaySettings)
	    {
		    this.display = display;    
		    ApplyDisplaySettings(displaySettings);
		}

		private AlvaLio.WpfHelper.ChartCustomization.TimeAxisLabelFormatter cutoutZoomTimeAxisLabelFormatter;
		private SweepExplorerDisplaySettings displaySettings;
		private decimal electrodeSampleRate;
		/// <summary>
		/// The pre- and post-intervals in milliseconds that SetLayout stores; axis resets and
		/// AddAverageData read them.
		/// </summary>
		private long preIntervalInMilliSec;
		private long postIntervalInMilliSec;

		/// <summary>
		/// Marks which display kind this instance serves, and is put into every navigate event it
		/// raises.
		/// </summary>
		private readonly SweepNavigateEventArgs.EnDisplay display;

        public Brush SpinnerBackgroundBrush
        {
	        get
	        {
		        // White means the overview voltage range still matches the spinner's symmetric
		        // resolution, and yellow means it differs. With a resolution of 100 µV, an
		        // overview range of -100..100 gives white, while -50..80 copied from the zoom
		        // gives yellow. White is also used when the overview has no valid view model.
		        if (!SweepOverviewDisplayViewModel.HasAnyValidViewModel() ||
					(SweepOverviewDisplayViewModel.GetVoltageRange().Max == voltageResolution.ActualValueInMicroVolt &&
					SweepOverviewDisplayViewModel.GetVoltageRange().Min == -voltageResolution.ActualValueInMicroVolt))
			        return new SolidColorBrush(Colors.White);

		        return new SolidColorBrush(Colors.Yellow);
	        }
        }

		public SweepOverviewDisplayViewModel SweepOverviewDisplayViewModel { get; set; }
		public SweepZoomDisplayViewModel SweepZoomDisplayViewModel { get; set; }
		public SweepRangeDisplayViewModel SweepRangeDisplayViewModel { get; set; }
		public ElectrodeGains GainValues { get; set; }

		public decimal ElectrodeSampleRate
		{
			get { return electrodeSampleRate; }
			set
			{
				if (electrodeSampleRate != value)
				{
					electrodeSampleRate = value;
					OnChanged(nameof(ElectrodeSampleRate));
				}
			}
		}

		/// <summary>
		/// Values offered for the overlay count: 1 through 10.
		/// </summary>
		public IEnumerable<int> OverlayNumberList => Enumerable.Range(1, 10);
		
		public int OverlayNumber
		{
			get => displaySettings.OverlayNumber;
			set
			{
				if (displaySettings.OverlayNumber != value)
				{
					displaySettings.OverlayNumber = value;
					// DoNotMove keeps the current position and only passes the new overlay count
					// on, so a listener can reload with that count.
					var eventArgs = new SweepNavigateEventArgs(display, SweepNavigateEventArgs.EnDirection.DoNotMove, displaySettings.OverlayNumber);
					OnEvtSweepNavigate(eventArgs);
				}
			}
		}
		
		public ILabelProvider CutoutTimeAxisLabelFormatter
		{
			get { return cutoutZoomTimeAxisLabelFormatter; }
		}

		public bool CanNavigateForward
		{
			get { return true; }
		}

		public bool CanNavigateBackward
		{
			get { return true; }
		}

		public ICommand CmdExportZoomSweepOverlay { get; set; }
		public ICommand CmdApplyToOverview { get; set; }

		public bool ShowCrossHair
		{
			get { return SweepZoomDisplayViewModel.ShowCrossHair; }
			set { SweepZoomDisplayViewModel.ShowCrossHair = value; }
		}

		public event Action<ExtendedAxisPositionEventArgs> EvtNewXAxisPosition;

		private void OnNewXAxisPosition(ExtendedAxisPositionEventArgs eventArgs)
		{
			EvtNewXAxisPosition?.Invoke(eventArgs);
		}
		
		public event Action<SweepNavigateEventArgs> EvtSweepNavigate;

		private void OnEvtSweepNavigate(SweepNavigateEventArgs eventArgs)
		{
			EvtSweepNavigate?.Invoke(eventArgs);
		}

		/// <summary>
		/// Each call builds new child view models and a new label formatter, so data and
		/// subscriptions on the earlier children are not carried over.
		/// </summary>
		private void ApplyDisplaySettings(SweepExplorerDisplaySettings newSettings)
		{
			displaySettings = newSettings;

			var previousOverlayNumner = displaySettings.OverlayNumber;
			OverlayNumber = previousOverlayNumner;
			
			// compose all models
			SweepOverviewDisplayViewModel = new SweepRawDisplay.SweepOverviewDisplayViewModel();
			SweepZoomDisplayViewModel = new SweepRawDisplay.SweepZoomDisplayViewModel();
			SweepRangeDisplayViewModel = new SweepRangeDisplayViewModel();

			// register for events
			SweepOverviewDisplayViewModel.EvtChannelDisplaySelected += SweepOverviewDisplayViewModelOnEvtChannelDisplaySelected;

			cutoutZoomTimeAxisLabelFormatter = new TimeAxisLabelFormatter { TimeFormat = TimeAxisLabelFormatter.TimeFormatType.MilliSeconds };

			// Starting X range in seconds; SetLayout later replaces it with the pre/post interval
			// range.
			SweepZoomDisplayViewModel.SetXAxisRange(0, 0.1);
			
			SweepZoomDisplayViewModel.SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);

			CmdExportZoomSweepOverlay = new ActionCommand(OnPreviewExportZoomSweepOverlay, CanExecuteExportZoomSweepOverlay);
			CmdApplyToOverview = new ActionCommand(OnApplyToOverview, CanExecuteApplyToOverview);
		}
		
		private bool CanExecuteExportZoomSweepOverlay(object obj)
		{
			// Export is off while an analysis runs or when the zoom chart has nothing to write.
			return !IsAnalysisRunning && !SweepZoomDisplayViewModel.Empty;
		}

		private void OnPreviewExportZoomSweepOverlay(object obj)
		{
			try
			{
				DisplayDataExport();
			}
			catch (Exception e)
			{
				// An export error is shown to the user instead of being passed to the command
				// caller.
				MessageBox.Show("Data Export failed: " + e.Message);
			}
		}

		private bool CanExecuteApplyToOverview(object obj)
		{
			return true;
		}

		private void OnApplyToOverview(object obj)
		{
			SweepOverviewDisplayViewModel.SetXAxisRange(SweepZoomDisplayViewModel.XAxisRange.Min, SweepZoomDisplayViewModel.XAxisRange.Max);
			SweepOverviewDisplayViewModel.SetVoltageRange(SweepZoomDisplayViewModel.VoltageRange.Min, SweepZoomDisplayViewModel.VoltageRange.Max);
			// The overview voltage range may no longer match the resolution, so the brush is
			// re-evaluated.
			OnChanged("SpinnerBackgroundBrush");
		}

		private void DisplayDataExport()
		{
			// Falls back to the default directory the first time, then reuses the folder last
			// picked in the dialog.
			if (string.IsNullOrEmpty(exportDataDirectory))
				exportDataDirectory = DefaultExportDataDirectory;

			var saveFileDialog = new SaveFileDialog();
			saveFileDialog.DefaultExt = ".txt";
			saveFileDialog.Filter = "Spike Explorer ASCII Export (*.txt)|*.txt|All files (*.*)|*.*";
			saveFileDialog.InitialDirectory = exportDataDirectory;
			saveFileDialog.OverwritePrompt = true;

			if (saveFileDialog.ShowDialog() != true)
				return;

			exportDataDirectory = Path.GetDirectoryName(saveFileDialog.FileName);

			// Writes the data that the zoom chart currently holds, not the overview.
			DisplayDataAsciiExport.WriteSweepOrCutoutOrAverageDataToAscii(saveFileDialog.FileName, SweepZoomDisplayViewModel);
		}

		private void SweepOverviewDisplayViewModelOnEvtChannelDisplaySelected(DisplayIdent displayIdent)
		{
			ChangeSelectedChannel(displayIdent);
		}

		/// <summary>
		/// Clears the selection on the channel the zoom showed before, selects the new trace, and
		/// replaces the zoom's data, X range, identity and name with the new trace's.
		/// </summary>
		private void ChangeSelectedChannel(DisplayIdent displayIdent)
		{
			if (SweepZoomDisplayViewModel.DisplayIdent != null)
			{
				var tmp = SweepOverviewDisplayViewModel.GetTraceViewModelForDisplay(SweepZoomDisplayViewModel.DisplayIdent);
				if (tmp != null)
					tmp.Selected = false;
			}

			var traceViewModel = SweepOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
			traceViewModel.Selected = true;

			SweepZoomDisplayViewModel.ClearAllData();
			var temp = traceViewModel.GetAllTraces();
			// The zoom is left empty when the trace returns null or no entries in its first list.
			if (temp != null && temp.Item1.Count > 0)
			{
				SweepZoomDisplayViewModel.AddSegments(temp.Item1, temp.Item2);
			}
			SweepZoomDisplayViewModel.XAxisRange = traceViewModel.XAxisRange;
			SweepZoomDisplayViewModel.DisplayIdent = traceViewModel.DisplayIdent;
			SweepZoomDisplayViewModel.DisplayName = traceViewModel.DisplayName;
		}

		public void SetLayout(
            MeaLayout meaLayout,
            int arrayIndex,
            long preIntervalInMilliSec,
            long postIntervalInMilliSec)
        {
            SweepOverviewDisplayViewModel.SetLayout(meaLayout, arrayIndex);

            this.preIntervalInMilliSec  = preIntervalInMilliSec;
            this.postIntervalInMilliSec = postIntervalInMilliSec;

            SetAxisDisplayRangesToPreferredValues();
        }

		private void SetAxisDisplayRangesToPreferredValues()
		{
			// Converts milliseconds to seconds with a negative pre side; pre 50 and post 200 give
			// -0.05..0.2.
			SweepOverviewDisplayViewModel.SetXAxisRange(-preIntervalInMilliSec / 1000.0, postIntervalInMilliSec / 1000.0);

			SweepZoomDisplayViewModel.SetXAxisRange(-preIntervalInMilliSec / 1000.0, postIntervalInMilliSec / 1000.0);

			SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
		}

		/// <summary>
		/// Applies one voltage range to both charts so they stay aligned, then updates the spinner
		/// brush.
		/// </summary>
		protected override void SetVoltageRange(int min, int max)
		{
				SweepOverviewDisplayViewModel.SetVoltageRange(min, max);
				SweepZoomDisplayViewModel.SetVoltageRange(min, max);

				OnChanged("SpinnerBackgroundBrush");
		}

		public void AddSweepData(
            Dictionary<int, List<DataSegment<int>>> sweepData,
            long preIntervalInMilliSec,
            long postIntervalInMilliSec)
        {
            // The overview is filled first, because the zoom below copies its traces for the
            // channel it is showing.
            SweepOverviewDisplayViewModel.AddSegmentsPerChannel(
                sweepData,
                preIntervalInMilliSec,
                (double)ElectrodeSampleRate,
                GainValues);
            // Refreshes the zoom only when a channel is selected; if none is, only the overview
            // changes.
            if (SweepZoomDisplayViewModel.DisplayIdent != null)
            {
                SweepZoomDisplayViewModel.ClearAllData();
                Tuple<List<double>, List<List<double>>> tmp = SweepOverviewDisplayViewModel.GetTracesOfDisplay(SweepZoomDisplayViewModel.DisplayIdent);
                if (tmp != null)
                {
                    SweepZoomDisplayViewModel.AddSegments(tmp.Item1, tmp.Item2);
                }
            }
        }

		public void AddAverageData(
            Dictionary<int, List<DataAverage<int>>> averageData,
            long l,
            long postIntervalInMilliSec1)
        {
            // The pre-interval passed here is the one SetLayout stored.
            SweepOverviewDisplayViewModel.AddAveragesPerChannel(
                averageData,
                preIntervalInMilliSec,
                (double)ElectrodeSampleRate,
                GainValues);
            if (SweepZoomDisplayViewModel.DisplayIdent != null)
            {
                SweepZoomDisplayViewModel.ClearAllData();
                Tuple<List<double>, List<List<double>>> tmp = SweepOverviewDisplayViewModel.GetTracesOfDisplay(SweepZoomDisplayViewModel.DisplayIdent);
                if (tmp != null)
                {
                    SweepZoomDisplayViewModel.AddSegments(tmp.Item1, tmp.Item2);
                }
            }
        }

		public void NavigateForward()
        {
            // Navigation events carry the current overlay count so the listener knows how many
            // sweeps to step over.
            var eventArgs = new SweepNavigateEventArgs(display, SweepNavigateEventArgs.EnDirection.Forward, displaySettings.OverlayNumber);
            OnEvtSweepNavigate(eventArgs);
        }

		public void NavigateBackward()
		{
			var eventArgs = new SweepNavigateEventArgs(display, SweepNavigateEventArgs.EnDirection.Backward, displaySettings.OverlayNumber);
			OnEvtSweepNavigate(eventArgs);
		}

        /// <summary>
        /// Removing the identity means later data arrivals no longer refill the zoom.
        /// </summary>
        public void ResetFocusedChannel()
        {
            SweepZoomDisplayViewModel.ClearAllData();
            SweepZoomDisplayViewModel.DisplayIdent = null;
            SweepZoomDisplayViewModel.DisplayName = string.Empty;
        }

	    public void ClearAllData()
	    {
		    SweepZoomDisplayViewModel.ClearAllData();
		    SweepOverviewDisplayViewModel.ClearAllData();
	    }

        public void ClearData(int hwid)
	    {
		    SweepOverviewDisplayViewModel.ClearData(hwid);

		    if (SweepZoomDisplayViewModel.DisplayIdent != null)
		    {
			    // The zoom is cleared only when its channel is on the hardware ID being cleared.
			    if (SweepZoomDisplayViewModel.DisplayIdent.HardwareID == hwid)
			    {
					SweepZoomDisplayViewModel.ClearAllData();
			    }
		    }
		    
		    OnChanged(nameof(CanNavigateBackward));
		    OnChanged(nameof(CanNavigateForward));
	    }

	    public void SetXRangeToExplorer()
	    {
		    double leftPosition = SweepRangeDisplayViewModel.LeftAnnotationPos;
			// Converts the range chart's left position to an integer by a factor of one million;
			// 3.0 becomes 3,000,000. The second value is passed as long.MinValue.
			var args = new ExtendedAxisPositionEventArgs(display, (long)(leftPosition * 1e6), long.MinValue);
		    OnNewXAxisPosition(args);
		}

	    public void ResetRanges()
	    {
		    SetAxisDisplayRangesToPreferredValues();
			OnChanged("SpinnerBackgroundBrush");
		}
	}
}
