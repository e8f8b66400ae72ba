/*
 * Coordinates the long-term display's two charts: an overview of all traces and a zoom chart for
 * the one selected trace. It takes the time and voltage resolutions from the settings and turns
 * spinner steps, commands and time choices into axis ranges. When an overview trace is clicked,
 * the zoom chart gets that trace's buffered data and calibration. Incoming packets are fed to both
 * charts. Initialize must create the overview view model before anything touches its voltage
 * range, and the zoom chart only follows the display stored in its DisplayIdent.
 */
using AlvaLio.Common;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.WpfHelper.ChartCustomization;
using GalteLio;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Framework;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WelraTra.Helper;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio.LongtermDisplayDisplay
{
    public class LongtermDisplayDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// The brush is white while the overview range is exactly ±overview resolution and yellow
        /// once it differs. For example, at 100 µV a range of -100..100 gives white, but applying a
        /// zoom range of -50..80 gives yellow. It is re-read whenever UpdateOverviewChartVoltage
        /// raises its change.
        /// </summary>
        public Brush SpinnerBackgroundBrush
        {
            get
            {
                if (LongtermDisplayOverviewDisplayViewModel.HasAnyValidViewModel())
                {
                    if (LongtermDisplayOverviewDisplayViewModel.GetVoltageRange().Min == -overviewVoltageResolution.ActualValueInMicroVolt &&
                        LongtermDisplayOverviewDisplayViewModel.GetVoltageRange().Max == overviewVoltageResolution.ActualValueInMicroVolt)
                    {
                        return new SolidColorBrush(Colors.White);
                    }
                    else
                    {
                        return new SolidColorBrush(Colors.Yellow);
                    }
                }
                else
                {
                    return new SolidColorBrush(Colors.White);
                }
            }
        }

        private LongtermDisplayDisplaySettings displaySettings;

        /// <summary>
        /// The zoom time resolution has no setting of its own: Initialize and SetDisplaySettings
        /// both take it from OverviewTimeResolution, and the time setter selects the same entry on
        /// both.
        /// </summary>
        private LongTermTimeResolutionInterval overviewTimeResolution;
        private VoltageResolutionInterval overviewVoltageResolution;

        private LongTermTimeResolutionInterval zoomTimeResolution;
        private VoltageResolutionInterval zoomVoltageResolution;

        private bool isDataAcquisitionRunning;
        
        public LongtermDisplayDisplayViewModel(LongtermDisplayDisplaySettings displaySettings)
        {
            this.displaySettings = displaySettings;
            Initialize();
        }

        public LongtermDisplayOverviewDisplayViewModel LongtermDisplayOverviewDisplayViewModel { get; set; }
        public LongtermDisplayZoomDisplayViewModel LongtermDisplayZoomViewModel { get; set; }

        /// <summary>
        /// Reads come from the zoom chart only. Writes go to both charts through
        /// UIAction.BeginInvoke rather than directly.
        /// </summary>
        public long MaxTimestamp
        {
            get { return LongtermDisplayZoomViewModel.MaxTimestamp; }
            set
            {
                UIAction.BeginInvoke(() =>
                {
                    LongtermDisplayOverviewDisplayViewModel.MaxTimestamp = value;
                    LongtermDisplayZoomViewModel.MaxTimestamp = value;
                });
            }
        }

        #region Overview

        //Time Resolution
        public List<string> OverviewTimeResolutionList
        {
            get { return overviewTimeResolution.GetAllDescriptions(); }
        }

        public string OverviewTimeResolution
        {
            get { return overviewTimeResolution.ActualDescription; }
            // A description that is not in the list is ignored, with no axis update and no
            // notification. A known one is applied to both the overview and zoom time resolutions
            // before both time axes are refreshed.
            set
            {
                if (overviewTimeResolution.ContainsDescription(value))
                {
                    overviewTimeResolution.SelectTimeRange(value);
                    zoomTimeResolution.SelectTimeRange(value);
                    UpdateOverviewChart();
                    UpdateZoomChartTimeRange();
                    OnChanged("OverviewTimeResolution");
                }
            }
        }

        /// <summary>
        /// The field is replaced before the overview time axis is recomputed, so the axis uses the
        /// new interval.
        /// </summary>
        private void SetOverviewTimeResolution(LongTermTimeResolutionInterval newOverviewTimeResolution)
        {
            overviewTimeResolution = newOverviewTimeResolution;
            UpdateOverviewChart();
        }

        //Voltage Resolution
        public string OverviewVoltageResolution
        {
            get { return overviewVoltageResolution.ActualDescription; }
        }

        #endregion

        #region Right Chart

        public string ZoomVoltageResolution
        {
            get { return zoomVoltageResolution.ActualDescription; }
        }
        #endregion

        public bool IsDataAcquisitionRunning
        {
            get { return isDataAcquisitionRunning; }
            set
            {
                isDataAcquisitionRunning = value;
                OnChanged("IsDataAcquisitionRunning");
            }
        }

        public ICommand CmdApplyToOverview { get; set; }
        public ICommand CmdResetOverview { get; set; }
        public ICommand CmdResetZoom { get; set; }

        /// <summary>
        /// At the last step nothing changes and no notification is raised. Otherwise the overview
        /// range is reset to ±the new resolution, which clears any range applied from the zoom
        /// chart.
        /// </summary>
        public void IncreaseOverviewVoltageResolution()
        {
            if (overviewVoltageResolution.HasSuccessor)
            {
                overviewVoltageResolution++;
                OnChanged("OverviewVoltageResolution");
                UpdateOverviewChartVoltage();
            }
        }

        public void DecreaseOverviewVoltageResolution()
        {
            if (overviewVoltageResolution.HasPredecessor)
            {
                overviewVoltageResolution--;
                OnChanged("OverviewVoltageResolution");
                UpdateOverviewChartVoltage();
            }
        }

        public void IncreaseZoomVoltageResolution()
        {
            if (zoomVoltageResolution.HasSuccessor)
            {
                zoomVoltageResolution++;
                OnChanged("ZoomVoltageResolution");
                UpdateZoomChart();
            }
        }

        /// <summary>
        /// At the first step this does nothing. Otherwise the zoom range and unit label follow the
        /// new resolution, but the label formatter is not replaced.
        /// </summary>
        public void DecreaseZoomVoltageResolution()
        {
            if (zoomVoltageResolution.HasPredecessor)
            {
                zoomVoltageResolution--;
                OnChanged("ZoomVoltageResolution");
                UpdateZoomChart();
            }
        }

        /// <summary>
        /// SetDefaultValuesIfNull runs first so the fields read below are non-null. The overview
        /// view model must exist before UpdateOverviewChartVoltage, because that method sets its
        /// voltage range. The zoom chart starts showing 0 to the time resolution in seconds on X
        /// and ±the zoom resolution in µV on Y.
        /// </summary>
        private void Initialize()
        {
            displaySettings.SetDefaultValuesIfNull();

            overviewTimeResolution = displaySettings.OverviewTimeResolution;
            overviewVoltageResolution = displaySettings.OverviewVoltageResolution;

            zoomTimeResolution = displaySettings.OverviewTimeResolution;
            zoomVoltageResolution = displaySettings.ZoomVoltageResolution;

            LongtermDisplayOverviewDisplayViewModel = new LongtermDisplayOverviewDisplayViewModel(overviewTimeResolution);
            LongtermDisplayOverviewDisplayViewModel.SetTimeAxisRange();

            UpdateOverviewChartVoltage();

            LongtermDisplayOverviewDisplayViewModel.EvtChannelDisplaySelected += LongtermDisplayOverviewDisplayViewModel_OnEvtChannelDisplaySelected;

            //Right Chart
            LongtermDisplayZoomViewModel = new LongtermDisplayZoomDisplayViewModel(zoomTimeResolution)
            {
                XAxisRange = new DoubleRange(0, zoomTimeResolution.ActualValueInSecondsD),
                VoltageRange = new DoubleRange(-zoomVoltageResolution.ActualValueInMicroVolt, zoomVoltageResolution.ActualValueInMicroVolt),
                VoltageAxisLabelFormatter = new VoltageAxisLabelFormatter(zoomVoltageResolution),
                VoltageAxisDescription = zoomVoltageResolution.ActualUnit,
                XTimeAxisLabelFormatter = new TimeAxisLabelFormatter()
            };

            //Commands
            CmdApplyToOverview = new ActionCommand(ExecuteApplyToOverview, CanApplyToOverview);
            CmdResetOverview = new ActionCommand(ExecuteResetOverview, CanResetOverview);
            CmdResetZoom = new ActionCommand(ExecuteResetZoom, CanResetZoom);
        }

        private bool CanApplyToOverview(object obj)
        {
            return true;
        }

        /// <summary>
        /// The zoom chart's current voltage range, which the user may have panned or zoomed, is
        /// copied onto the overview, so the spinner brush usually turns yellow.
        /// </summary>
        private void ExecuteApplyToOverview(object obj)
        {
            UpdateOverviewChartVoltage((double)LongtermDisplayZoomViewModel.VoltageRange.Min, (double)LongtermDisplayZoomViewModel.VoltageRange.Max);
        }
        
        /// <summary>
        /// Every change to the overview range goes through here, so the spinner brush is refreshed
        /// along with it.
        /// </summary>
        private void UpdateOverviewChartVoltage(double min, double max)
        {
            LongtermDisplayOverviewDisplayViewModel.SetVoltageRange(min, max);
            OnChanged("SpinnerBackgroundBrush");
        }

        private bool CanResetOverview(object obj)
        {
            return true;
        }

        private void ExecuteResetOverview(object obj)
        {
            UpdateOverviewChartVoltage(-overviewVoltageResolution.ActualValueInMicroVolt, overviewVoltageResolution.ActualValueInMicroVolt);
        }

        private bool CanResetZoom(object obj)
        {
            return true;
        }

        /// <summary>
        /// Only the zoom voltage range is reset to ±the zoom resolution; the axis unit and the
        /// formatter are kept.
        /// </summary>
        private void ExecuteResetZoom(object obj)
        {
            LongtermDisplayZoomViewModel.VoltageRange = new DoubleRange(-zoomVoltageResolution.ActualValueInMicroVolt, zoomVoltageResolution.ActualValueInMicroVolt);
        }

        /// <summary>
        /// The old trace is unmarked before the new one is selected, so at most one overview trace
        /// shows as Selected.
        /// </summary>
        private void LongtermDisplayOverviewDisplayViewModel_OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            ClearPrevSelectedDisplay();
            var newSelectedViewModel = LongtermDisplayOverviewDisplayViewModel.GetTraceViewModelForDisplay(obj);
            SelectDisplayForZoomView(newSelectedViewModel);
        }

        /// <summary>
        /// The zoom chart receives the trace's buffered samples, sample count and X/Y extents. It
        /// can then show history right away instead of waiting for the next packet.
        /// </summary>
        private void UpdateZoomChartForLongtermTraceDisplayViewModel(LongtermTraceDisplayViewModel longtermTraceDisplayViewModel)
        {
            LongtermDisplayZoomViewModel.SetChannelData(longtermTraceDisplayViewModel.ElectrodeRawData, longtermTraceDisplayViewModel.count,
                longtermTraceDisplayViewModel.xMinValue, longtermTraceDisplayViewModel.xMaxValue,
                longtermTraceDisplayViewModel.yMinValue, longtermTraceDisplayViewModel.yMaxValue);
        }

        /// <summary>
        /// The old selection is unmarked first. After the new layout is applied, the same row and
        /// column are looked up under arrayIndex. If a display is still found there, it is
        /// reselected. Otherwise DisplayIdent is cleared and the zoom chart is emptied and
        /// collapsed. For example, if row 2, column 3 was selected and the new layout has no
        /// display there, the zoom chart disappears.
        /// </summary>
        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            ClearPrevSelectedDisplay();
            LongtermDisplayOverviewDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);

            //If the select display is no better available the chart will clean
            if (LongtermDisplayZoomViewModel.DisplayIdent == null)
                LongtermDisplayZoomViewModel.DisplayIdent = null;
            else
            {
                var displayViewModel = LongtermDisplayOverviewDisplayViewModel.GetTraceViewModelForDisplay(arrayIndex, LongtermDisplayZoomViewModel.DisplayIdent.DisplayRow,
                    LongtermDisplayZoomViewModel.DisplayIdent.DisplayColumn);
                if (displayViewModel != null)
                {
                    SelectDisplayForZoomView(displayViewModel);
                    return;
                }

                LongtermDisplayZoomViewModel.DisplayIdent = null;
            }

            //No valid select display => cleaning zoom chart view
            LongtermDisplayZoomViewModel.DisplayName = string.Empty;
            LongtermDisplayZoomViewModel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Calibration is looked up by the display's HardwareID. The zoom chart gets the result of
        /// Copy() rather than the trace's own object. The data is loaded before DisplayIdent is
        /// set, and the zoom chart then takes the trace's name and visibility.
        /// </summary>
        private void SelectDisplayForZoomView(LongtermTraceDisplayViewModel selectedVM)
        {
            selectedVM.Selected = true;
            selectedVM.CalibrationData = LongtermDisplayOverviewDisplayViewModel.GainValues.CalibrationData[selectedVM.DisplayIdent.HardwareID];
            LongtermDisplayZoomViewModel.CalibrationData =
                selectedVM.CalibrationData
                          .Copy();

            UpdateZoomChartForLongtermTraceDisplayViewModel(selectedVM);
            LongtermDisplayZoomViewModel.DisplayIdent = selectedVM.DisplayIdent;
            LongtermDisplayZoomViewModel.DisplayName = selectedVM.DisplayName;
            LongtermDisplayZoomViewModel.Visibility = selectedVM.Visibility;
        }

        /// <summary>
        /// Only the trace matching the zoom chart's DisplayIdent is unmarked. If none is selected,
        /// or the display is not in the current layout, nothing happens.
        /// </summary>
        private void ClearPrevSelectedDisplay()
        {
            if (LongtermDisplayZoomViewModel.DisplayIdent != null)
            {
                var displayViewModel = LongtermDisplayOverviewDisplayViewModel.GetTraceViewModelForDisplay(LongtermDisplayZoomViewModel.DisplayIdent);

                if (displayViewModel != null)
                    displayViewModel.Selected = false;
            }
        }

        /// <summary>
        /// Every packet goes to the overview. The zoom chart gets data only while a display is
        /// selected and the packet holds that display's HardwareID. The channel's calibration and
        /// the offset correction go with that data.
        /// </summary>
        public void AppendData(RawDataPacket<int> dataPacket)
        {
            LongtermDisplayOverviewDisplayViewModel.AddData(dataPacket);
            if (LongtermDisplayZoomViewModel.DisplayIdent != null && dataPacket.Data.TryGetValue(LongtermDisplayZoomViewModel.DisplayIdent.HardwareID, out var data))
                LongtermDisplayZoomViewModel.AddChannelData(data, LongtermDisplayOverviewDisplayViewModel.GainValues.CalibrationData[LongtermDisplayZoomViewModel.DisplayIdent.HardwareID],
                    LongtermDisplayOverviewDisplayViewModel.GainValues.Ge2100OffsetCorrection);
        }

        private void UpdateOverviewChart()
        {
            LongtermDisplayOverviewDisplayViewModel.SetTimeAxisRange();
        }

        private void UpdateOverviewChartVoltage()
        {
            UpdateOverviewChartVoltage(-overviewVoltageResolution.ActualValueInMicroVolt, overviewVoltageResolution.ActualValueInMicroVolt);
        }

        private void UpdateZoomChartTimeRange()
        {
            LongtermDisplayZoomViewModel.SetTimeAxisRange();
        }

        /// <summary>
        /// The zoom range and unit label are set here. The label formatter is replaced only in
        /// Initialize and SetDisplaySettings.
        /// </summary>
        private void UpdateZoomChart()
        {
            var newVoltageRange = new DoubleRange(-zoomVoltageResolution.ActualValueInMicroVolt, zoomVoltageResolution.ActualValueInMicroVolt);
            LongtermDisplayZoomViewModel.VoltageRange = newVoltageRange;
            LongtermDisplayZoomViewModel.VoltageAxisDescription = zoomVoltageResolution.ActualUnit;
        }

        /// <summary>
        /// Unlike Initialize, this does not call SetDefaultValuesIfNull, so every resolution in the
        /// given settings must be non-null. The time resolution is applied before the voltage
        /// resolutions. The zoom chart gets a new formatter because its voltage interval was
        /// replaced.
        /// </summary>
        public void SetDisplaySettings(LongtermDisplayDisplaySettings longtermDisplayDisplaySettings)
        {
            displaySettings = longtermDisplayDisplaySettings;

            LongtermDisplayOverviewDisplayViewModel.TimeResolutionInterval = displaySettings.OverviewTimeResolution;
            SetOverviewTimeResolution(displaySettings.OverviewTimeResolution);            
            LongtermDisplayOverviewDisplayViewModel.TimeResolutionInterval = overviewTimeResolution;

            //Right Chart
            zoomTimeResolution = displaySettings.OverviewTimeResolution;
            LongtermDisplayZoomViewModel.TimeResolutionInterval = zoomTimeResolution;
            UpdateZoomChartTimeRange();

            overviewVoltageResolution = displaySettings.OverviewVoltageResolution;
            UpdateOverviewChartVoltage();
            
            zoomVoltageResolution = displaySettings.ZoomVoltageResolution;
            UpdateZoomChart();
            LongtermDisplayZoomViewModel.VoltageAxisLabelFormatter = new VoltageAxisLabelFormatter(zoomVoltageResolution);
        }

        public void ClearData()
        {
            LongtermDisplayOverviewDisplayViewModel.ClearData();
            LongtermDisplayZoomViewModel.ClearData();
        }
    }
}
