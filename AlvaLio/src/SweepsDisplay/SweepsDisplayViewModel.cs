/*
 * Coordinates two chart view models for sweep data: an overview that holds many traces and a zoom
 * display that mirrors one selected overview trace. Incoming segments and averages go to the
 * overview unless it is marked offline, and to the zoom only when their hardware ID matches the
 * selected display and the zoom is not offline. Stepping through voltage resolutions sets
 * symmetric ranges of ±ActualValueInMicroVolt, and the trigger setters store x-axis limits that
 * the reset commands reuse later. Other commands copy the zoom ranges to the overview, export zoom
 * data to a text file, and load or clear an image on the overview.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AlvaLio.Common;
using AlvaLio.Common.Export;
using AlvaLio.WpfHelper.ChartCustomization;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using Microsoft.Win32;
using WpfTools.MVVM;
using GalteLio;
using BranelorSDK.Core.Instruments.Accessories.VisualAppearance;
using Drawing = System.Drawing;

namespace AlvaLio.SweepsDisplay
{
    public class SweepsDisplayViewModel : ViewModelBase
    {
        #region Attributes

        /// <summary>
        /// Label provider built from the zoom resolution. SetDisplaySettings creates a new one when
        /// the zoom resolution is replaced, then raises change notification so bindings pick it up.
        /// </summary>
        private VoltageAxisLabelFormatter voltageAxisLabelFormatter;
        /// <summary>
        /// Current step of the zoom voltage scale. The ++ and -- operators move it, guarded by
        /// HasSuccessor and HasPredecessor.
        /// </summary>
        private VoltageResolutionInterval zoomVoltageResolution;
        private VoltageResolutionInterval overviewVoltageResolution;

        /// <summary>
        /// Source of both resolution intervals and the stored OverlayNumber. SetDisplaySettings can
        /// swap it for another instance.
        /// </summary>
        private SweepsDisplaySettings displaySettings;
        /// <summary>
        /// Kept as a negative sample offset, because SetPreTrigger negates its argument. It is the
        /// left x-axis bound used by both reset commands and the offset passed with zoom averages.
        /// </summary>
        private long preTrigger;
        private long postTrigger;
        private decimal electrodeAdcStepFactor;
        private decimal electrodeSampleRate;

        /// <summary>
        /// While true, AddSegmentData and AddAverageData skip this display, so the chart keeps the
        /// data it already has.
        /// </summary>
        private bool overviewOffline;
        private bool zoomOffline;

        private Theme _currentTheme;

        private bool isLoadUnloadImageEnabled;

        public Brush SpinnerBackgroundBrush
        {
            get
            {
                // White means the overview shows its default symmetric range, or has no items at
                // all. Yellow means the range was changed, for example by applying the zoom
                // ranges. Example: resolution 100 µV with range -100..100 gives white, while
                // -50..80 gives yellow. SetOverviewVoltageRange raises the change for this
                // property.
                if (!SweepsOverviewDisplayViewModel.SweepsDisplayItems.Any() || ((SweepsOverviewDisplayViewModel.GetVoltageRange().Min == -overviewVoltageResolution.ActualValueInMicroVolt) &&
                    (SweepsOverviewDisplayViewModel.GetVoltageRange().Max == overviewVoltageResolution.ActualValueInMicroVolt)))
                {
                    return new SolidColorBrush(Colors.White);
                }

                return new SolidColorBrush(Colors.Yellow);
            }
        }

        public string ExportDataDirectory { get; set; }

        #endregion

        #region Public properties

        public ILabelProvider VoltageAxisLabelFormatter
        {
            get { return voltageAxisLabelFormatter; }
        }

        public string ZoomVoltageAxisDescription
        {
            get { return "Voltage (" + zoomVoltageResolution.ActualUnit + ")"; }
        }

        public string ZoomVoltageResolution
        {
            get { return zoomVoltageResolution.ActualDescription; }
        }

        /// <summary>
        /// Moves one step up the resolution list, if a next step exists. It refreshes the bound
        /// description and axis title, then sets the zoom range to ±the new value in µV. At the
        /// last step nothing happens.
        /// </summary>
        public void IncreaseZoomVoltageResolution()
        {
            if (zoomVoltageResolution.HasSuccessor)
            {
                zoomVoltageResolution++;

                OnChanged("ZoomVoltageResolution");
                OnChanged("ZoomVoltageAxisDescription");

                SetZoomVoltageRange(-zoomVoltageResolution.ActualValueInMicroVolt, zoomVoltageResolution.ActualValueInMicroVolt);
            }
        }

        /// <summary>
        /// Same as the increase method but one step down. At the first step it is a no-op.
        /// </summary>
        public void DecreaseZoomVoltageResolution()
        {
            if (zoomVoltageResolution.HasPredecessor)
            {
                zoomVoltageResolution--;

                OnChanged("ZoomVoltageResolution");
                OnChanged("ZoomVoltageAxisDescription");

                SetZoomVoltageRange(-zoomVoltageResolution.ActualValueInMicroVolt, zoomVoltageResolution.ActualValueInMicroVolt);
            }
        }

        public string OverviewVoltageResolution
        {
            get { return overviewVoltageResolution.ActualDescription; }
        }

        /// <summary>
        /// Steps the overview resolution up and resets the range through SetOverviewVoltageRange,
        /// so SpinnerBackgroundBrush is re-evaluated as well.
        /// </summary>
        public void IncreaseOverviewVoltageResolution()
        {
            if (overviewVoltageResolution.HasSuccessor)
            {
                overviewVoltageResolution++;

                OnChanged("OverviewVoltageResolution");

                SetOverviewVoltageRange(-overviewVoltageResolution.ActualValueInMicroVolt, overviewVoltageResolution.ActualValueInMicroVolt);
            }
        }

        public void DecreaseOverviewVoltageResolution()
        {
            if (overviewVoltageResolution.HasPredecessor)
            {
                overviewVoltageResolution--;

                OnChanged("OverviewVoltageResolution");

                SetOverviewVoltageRange(-overviewVoltageResolution.ActualValueInMicroVolt, overviewVoltageResolution.ActualValueInMicroVolt);
            }
        }

        public SweepsOverviewDisplayViewModel SweepsOverviewDisplayViewModel { get; set; }

        public SweepsZoomDisplayViewModel SweepsZoomDisplayViewModel { get; set; }

        public decimal ElectrodeAdcStepFactor
        {
            get { return electrodeAdcStepFactor; }
            set
            {
                // Notifies only on a real change, so setting the same value raises no
                // PropertyChanged.
                if (electrodeAdcStepFactor != value)
                {
                    electrodeAdcStepFactor = value;
                    OnChanged("ElectrodeAdcStepFactor");
                }
            }
        }

        public ElectrodeGains GainValues { get; set; }

        public decimal ElectrodeSampleRate
        {
            get { return electrodeSampleRate; }
            set
            {
                if (electrodeSampleRate != value)
                {
                    electrodeSampleRate = value;
                    OnChanged("ElectrodeSampleRate");
                }
            }
        }

        public ICommand CmdResetOverview { get; set; }

        public ICommand CmdResetZoom { get; set; }

        public ICommand CmdApplyToOverview { get; set; }

        public bool OverviewOffline
        {
            get { return overviewOffline; }
            set
            {
                // Notifies on every set, even when the value is unchanged.
                overviewOffline = value;
                OnChanged("OverviewOffline");
            }
        }

        public bool ZoomOffline
        {
            get { return zoomOffline; }
            set
            {
                zoomOffline = value;
                OnChanged("ZoomOffline");
            }
        }

        public IEnumerable<int> OverlayNumberList
        {
            get { return Enumerable.Range(1, 10); }
        }

        /// <summary>
        /// The value is stored in displaySettings and pushed to both child displays, but only when
        /// it differs. No change notification is raised here.
        /// </summary>
        public int OverlayNumber
        {
            get { return displaySettings.OverlayNumber; }
            set
            {
                if (displaySettings.OverlayNumber != value)
                {
                    displaySettings.OverlayNumber = value;

                    SweepsOverviewDisplayViewModel.OverlayNumber = value;
                    SweepsZoomDisplayViewModel.OverlayNumber = value;
                }
            }
        }

        /// <summary>
        /// The getter reads only the zoom display, while the setter writes both displays.
        /// </summary>
        public bool ShowMean
        {
            get { return SweepsZoomDisplayViewModel.ShowMean; }
            set
            {
                SweepsOverviewDisplayViewModel.ShowMean = value;
                SweepsZoomDisplayViewModel.ShowMean = value;
            }
        }

        public bool OverviewShowMeanPlusMinusStdDev
        {
            get { return SweepsOverviewDisplayViewModel.ShowMeanPlusMinusStdDev; }

            set { SweepsOverviewDisplayViewModel.ShowMeanPlusMinusStdDev = value; }
        }

        public bool ZoomShowMeanPlusMinusStdDev
        {
            get { return SweepsZoomDisplayViewModel.ShowMeanPlusMinusStdDev; }
            set { SweepsZoomDisplayViewModel.ShowMeanPlusMinusStdDev = value; }
        }

        public ICommand CmdExportZoomAverage { get; set; }

        public bool IsZoomExportEnabled { get; set; }

        public Theme CurrentTheme
        {
            get { return _currentTheme; }
            // Forwards the theme to both child displays, so they always follow this view model's
            // theme.
            set
            {
                _currentTheme = value;
                SweepsOverviewDisplayViewModel.CurrentGuiTheme = value;
                SweepsZoomDisplayViewModel.CurrentGuiTheme = value;
            }
        }

        public ICommand CmdLoadImage { get; set; }

        public ICommand CmdUnloadImage { get; set; }

        public bool IsLoadUnloadImageEnabled
        {
            get { return isLoadUnloadImageEnabled; }
            set
            {
                isLoadUnloadImageEnabled = value;
                OnChanged(nameof(IsLoadUnloadImageEnabled));
            }
        }

        #endregion

        /// <summary>
        /// Sets up the same resolutions and child displays as the settings constructor, starting
        /// from fresh default settings.
        /// </summary>
        public SweepsDisplayViewModel()
        {
            displaySettings = new SweepsDisplaySettings();
            displaySettings.SetDefaultValuesIfNull();
            zoomVoltageResolution = displaySettings.ZoomVoltageResolutionInterval;

            voltageAxisLabelFormatter = new VoltageAxisLabelFormatter(zoomVoltageResolution);
            overviewVoltageResolution = displaySettings.OverviewVoltageResolutionInterval;

            CreateAllDisplays();

            // Starting x-axis bounds, which SetPreTrigger and SetPostTrigger overwrite.
            preTrigger = -123;
            postTrigger = 123;
        }

        /// <summary>
        /// Uses the given settings and fills any missing values first. The label formatter must be
        /// built after zoomVoltageResolution is read, because it takes that interval.
        /// </summary>
        public SweepsDisplayViewModel(SweepsDisplaySettings displaySettings)
        {
            this.displaySettings = displaySettings;
            this.displaySettings.SetDefaultValuesIfNull();
            zoomVoltageResolution = displaySettings.ZoomVoltageResolutionInterval;

            voltageAxisLabelFormatter = new VoltageAxisLabelFormatter(zoomVoltageResolution);
            overviewVoltageResolution = displaySettings.OverviewVoltageResolutionInterval;

            CreateAllDisplays();

            preTrigger = -123;
            postTrigger = 123;

            CmdResetOverview = new ActionCommand(CmdResetOverview_Execute, CmdResetOverview_CanExecute);
            CmdResetZoom = new ActionCommand(CmdResetZoom_Execute, CmdResetZoom_CanExecute);
            CmdApplyToOverview = new ActionCommand(CmdApplyToOverview_Execute, CmdApplyToOverview_CanExecute);
            CmdExportZoomAverage = new ActionCommand(CmdExportZoomAverage__Execute, CmdExportZoomAverage__CanExecute);
            CmdLoadImage = new ActionCommand(CmdLoadSpinnerImage_Execute, CmdLoadSpinnerImage_CanExecute);
            CmdUnloadImage = new ActionCommand(CmdUnloadSpinnerImage_Execute, CmdUnloadSpinnerImage_CanExecute);
        }

        private bool CmdUnloadSpinnerImage_CanExecute(object obj)
        {
            return IsLoadUnloadImageEnabled;
        }

        /// <summary>
        /// Clears the overview image by passing an empty path, and makes the trace items visible
        /// again.
        /// </summary>
        private void CmdUnloadSpinnerImage_Execute(object obj)
        {
            SweepsOverviewDisplayViewModel.SetNewImage(string.Empty);
            SweepsOverviewDisplayViewModel.SetDisplayItemsVisibility(Visibility.Visible);
        }

        private bool CmdLoadSpinnerImage_CanExecute(object obj)
        {
            return IsLoadUnloadImageEnabled;
        }

        /// <summary>
        /// Builds an open-file filter with one entry per installed image encoder, followed by "All
        /// Files".
        /// </summary>
        private void CmdLoadSpinnerImage_Execute(object obj)
        {
            var filter = string.Empty;

            var encoders = Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            int? pngIndex = null;
            Drawing.Imaging.ImageCodecInfo info;
            string separator = string.Empty;

            for (var i = 0; i < encoders.Length; i++)
            {
                info = encoders[i];
                // Drops the first eight characters of the codec name and turns "Codec" into
                // "Files" to form the display label.
                var codecName = info.CodecName.Substring(8).Replace("Codec", "Files").Trim();
                // Each entry adds a "label (ext)|ext" pair. The separator is empty only before the
                // first pair, so the filter string never starts with "|".
                filter = filter + separator + codecName + " (" + info.FilenameExtension + ")|" + info.FilenameExtension;
                separator = "|";
                if (info.FilenameExtension == "*.PNG")
                {
                    pngIndex = i;
                }
            }
            filter = filter + separator + "All Files (*.*)|*.*";

            var f = new OpenFileDialog { Filter = filter };
            if (pngIndex != null)
            {
                // FilterIndex counts from 1, so the zero-based encoder index is shifted by one.
                // Example: PNG at encoder index 4 selects filter 5. The match needs
                // FilenameExtension to be exactly "*.PNG".
                f.FilterIndex = pngIndex.Value + 1;
                f.DefaultExt = "PNG";
            }
            var result = f.ShowDialog();

            // ShowDialog returns a nullable bool, so cancelling (false) and closing (null) both
            // skip loading.
            if (result == true)
            {
                SweepsOverviewDisplayViewModel.SetNewImage(f.FileName);
            }
        }

        /// <summary>
        /// Export is possible when the zoom is offline or export is enabled, and the zoom display
        /// has data. Otherwise the command is disabled.
        /// </summary>
        private bool CmdExportZoomAverage__CanExecute(object b)
        {
            if (ZoomOffline || IsZoomExportEnabled)
            {
                return !SweepsZoomDisplayViewModel.Empty;
            }

            return false;
        }

        /// <summary>
        /// Any exception from the dialog or the file write is shown in a message box instead of
        /// being passed on.
        /// </summary>
        private void CmdExportZoomAverage__Execute(object b)
        {
            try
            {
                WriteSweepOrCutoutOrAverageDataToAscii();
            }
            catch (Exception e)
            {
                MessageBox.Show("Data Export failed: " + e.Message);
            }
        }

        private void WriteSweepOrCutoutOrAverageDataToAscii()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".txt";
            saveFileDialog.Filter = "Averager ASCII Export (*.txt)|*.txt|All files (*.*)|*.*";
            saveFileDialog.InitialDirectory = ExportDataDirectory;
            saveFileDialog.OverwritePrompt = true;
            var result = saveFileDialog.ShowDialog();

            if (result == true)
            {
                // Remembers the chosen folder, so the next export dialog opens there.
                ExportDataDirectory = Path.GetDirectoryName(saveFileDialog.FileName);
                DisplayDataAsciiExport.WriteSweepOrCutoutOrAverageDataToAscii(saveFileDialog.FileName, SweepsZoomDisplayViewModel);
            }
        }

        private bool CmdResetOverview_CanExecute(object b)
        {
            return true;
        }

        /// <summary>
        /// Restores the overview to the stored trigger bounds and to the symmetric range of its
        /// current resolution.
        /// </summary>
        private void CmdResetOverview_Execute(object b)
        {
            SweepsOverviewDisplayViewModel.SetXAxisMin(preTrigger);
            SweepsOverviewDisplayViewModel.SetXAxisMax(postTrigger);

            SetOverviewVoltageRange(-overviewVoltageResolution.ActualValueInMicroVolt, overviewVoltageResolution.ActualValueInMicroVolt);
        }

        private bool CmdResetZoom_CanExecute(object b)
        {
            return true;
        }

        /// <summary>
        /// Sets the zoom ranges directly on its range objects, using the stored trigger bounds and
        /// the zoom resolution.
        /// </summary>
        private void CmdResetZoom_Execute(object b)
        {
            SweepsZoomDisplayViewModel.XAxisRange.Min = preTrigger;
            SweepsZoomDisplayViewModel.XAxisRange.Max = postTrigger;

            SweepsZoomDisplayViewModel.VoltageRange.SetMinMax(-zoomVoltageResolution.ActualValueInMicroVolt, zoomVoltageResolution.ActualValueInMicroVolt);
        }

        private bool CmdApplyToOverview_CanExecute(object b)
        {
            return true;
        }

        /// <summary>
        /// Copies the zoom's current x and voltage ranges onto the overview. A non-symmetric range
        /// turns SpinnerBackgroundBrush yellow.
        /// </summary>
        private void CmdApplyToOverview_Execute(object b)
        {
            SweepsOverviewDisplayViewModel.SetXAxisMin(SweepsZoomDisplayViewModel.XAxisRange.Min);
            SweepsOverviewDisplayViewModel.SetXAxisMax(SweepsZoomDisplayViewModel.XAxisRange.Max);

            SetOverviewVoltageRange(SweepsZoomDisplayViewModel.VoltageRange.Min, SweepsZoomDisplayViewModel.VoltageRange.Max);
        }

        /// <summary>
        /// Both child displays are recreated, and the selection event is wired so that clicking an
        /// overview trace drives the zoom.
        /// </summary>
        private void CreateAllDisplays()
        {
            SweepsOverviewDisplayViewModel = new SweepsOverviewDisplayViewModel();
            SweepsZoomDisplayViewModel = new SweepsZoomDisplayViewModel();
            SweepsOverviewDisplayViewModel.EvtChannelDisplaySelected += ChannelDisplaySelected;
        }

        /// <summary>
        /// Moves the selection: it clears Selected on the trace the zoom showed before, marks the
        /// new trace, and copies that trace into the zoom display.
        /// </summary>
        private void ChannelDisplaySelected(DisplayIdent displayIndex)
        {
            if (SweepsZoomDisplayViewModel.DisplayIdent != null)
            {
                SweepsTraceDisplayViewModel m1 = SweepsOverviewDisplayViewModel.GetTraceViewModelForDisplay(SweepsZoomDisplayViewModel.DisplayIdent);
                if (m1 != null)
                {
                    m1.Selected = false;
                }
            }

            var m2 = SweepsOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIndex);
            m2.Selected = true;

            // Copy runs before DisplayIdent is set, so the zoom takes the trace's content first
            // and then its identity, name and visibility.
            SweepsZoomDisplayViewModel.Copy(m2);
            SweepsZoomDisplayViewModel.ShowMeanPlusMinusStdDev = ZoomShowMeanPlusMinusStdDev;

            SweepsZoomDisplayViewModel.DisplayIdent = m2.DisplayIdent;
            SweepsZoomDisplayViewModel.DisplayName = m2.DisplayName;
            SweepsZoomDisplayViewModel.Visibility = m2.Visibility;

            // Selecting a trace makes the zoom take live data again.
            ZoomOffline = false;
        }

        /// <summary>
        /// Every overview range change goes through here so the brush binding is refreshed with it.
        /// </summary>
        private void SetOverviewVoltageRange(double min, double max)
        {
            SweepsOverviewDisplayViewModel.SetVoltageRange(min, max);
            OnChanged(nameof(SpinnerBackgroundBrush));
        }

        private void SetZoomVoltageRange(int min, int max)
        {
            SweepsZoomDisplayViewModel.SetVoltageRange(min, max);
        }

        /// <summary>
        /// The overview receives every segment. The zoom receives it only if its selected display
        /// has the same hardware ID. Example: zoom on hwid 7, segment for hwid 3 updates only the
        /// overview. The zoom gets that hardware's own calibration entry instead of the whole gains
        /// object.
        /// </summary>
        public void AddSegmentData(int hwid, DataSegment<int> dataSegment)
        {
            if (!OverviewOffline)
            {
                SweepsOverviewDisplayViewModel.AddSegmentData(dataSegment, (double) ElectrodeSampleRate, GainValues);
            }

            if ((SweepsZoomDisplayViewModel.DisplayIdent != null) && (SweepsZoomDisplayViewModel.DisplayIdent.HardwareID == hwid) && !ZoomOffline)
            {
                SweepsZoomDisplayViewModel.AddSegmentData(dataSegment, (double) ElectrodeSampleRate, GainValues.CalibrationData[hwid],
                    GainValues.Ge2100OffsetCorrection);
            }
        }

        /// <summary>
        /// Routed like AddSegmentData. The overview gets the hardware ID, while the zoom gets the
        /// negative preTrigger as its offset.
        /// </summary>
        public void AddAverageData(int hwid, DataAverage<int> average)
        {
            if (!OverviewOffline)
            {
                SweepsOverviewDisplayViewModel.AddAverageData(hwid, average, (double) ElectrodeSampleRate, GainValues);
            }

            if ((SweepsZoomDisplayViewModel.DisplayIdent != null) && (SweepsZoomDisplayViewModel.DisplayIdent.HardwareID == hwid) && !ZoomOffline)
            {
                SweepsZoomDisplayViewModel.AddAverageData(preTrigger, average, GainValues.CalibrationData[hwid], GainValues.Ge2100OffsetCorrection,
                    (double) electrodeSampleRate);
            }
        }

        /// <summary>
        /// Replaces the settings and reloads both resolution intervals. The overview range is reset
        /// through SetOverviewVoltageRange so the brush updates. The zoom label formatter is
        /// rebuilt because it depends on the zoom interval, and notifications are raised before the
        /// zoom range is applied.
        /// </summary>
        public void SetDisplaySettings(SweepsDisplaySettings sweepsDisplaySettings)
        {
            displaySettings = sweepsDisplaySettings;
            overviewVoltageResolution = displaySettings.OverviewVoltageResolutionInterval;
            SetOverviewVoltageRange(-overviewVoltageResolution.ActualValueInMicroVolt, overviewVoltageResolution.ActualValueInMicroVolt);
            zoomVoltageResolution = displaySettings.ZoomVoltageResolutionInterval;
            voltageAxisLabelFormatter = new VoltageAxisLabelFormatter(zoomVoltageResolution);
            OnChanged("OverviewVoltageResolution");
            OnChanged("ZoomVoltageResolution");
            OnChanged("ZoomVoltageAxisDescription");
            OnChanged("VoltageAxisLabelFormatter");
            SetZoomVoltageRange(-zoomVoltageResolution.ActualValueInMicroVolt, zoomVoltageResolution.ActualValueInMicroVolt);
        }

        public void SetPreTrigger(long pre)
        {
            // Stored negated. Example: pre = 500 gives an x minimum of -500 on both displays.
            preTrigger = -pre;
            SweepsOverviewDisplayViewModel.SetPreTrigger(preTrigger);
            SweepsOverviewDisplayViewModel.SetXAxisMin(preTrigger);
            SweepsZoomDisplayViewModel.SetPreTrigger(preTrigger);
            SweepsZoomDisplayViewModel.XAxisRange.Min = preTrigger;
        }

        public void SetPostTrigger(long post)
        {
            // Stored as given, unlike the pre-trigger value, and set as the right x bound on both
            // displays.
            postTrigger = post;
            SweepsOverviewDisplayViewModel.SetXAxisMax(postTrigger);
            SweepsZoomDisplayViewModel.XAxisRange.Max = postTrigger;
        }

        /// <summary>
        /// After the overview layout changes, the trace at the old zoom display's row and column is
        /// searched for in the new layout.
        /// </summary>
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            SweepsOverviewDisplayViewModel.SetLayout(displayLayout);

            if (SweepsZoomDisplayViewModel.DisplayIdent != null)
            {
                SweepsTraceDisplayViewModel m1 =
                    SweepsOverviewDisplayViewModel.GetTraceViewModelForDisplay(SweepsZoomDisplayViewModel.DisplayIdent.DisplayRow,
                        SweepsZoomDisplayViewModel.DisplayIdent.DisplayColumn);
                if (m1 != null)
                {
                    // A trace was found at the same position: it is reselected and mirrored into
                    // the zoom, and the method returns before the zoom is cleared.
                    m1.Selected = true;
                    SweepsZoomDisplayViewModel.Copy(m1);
                    SweepsZoomDisplayViewModel.DisplayIdent = m1.DisplayIdent;
                    SweepsZoomDisplayViewModel.DisplayName = m1.DisplayName;
                    SweepsZoomDisplayViewModel.Visibility = m1.Visibility;
                    return;
                }
            }

            // No trace is at that position, or none was selected. The zoom's series and identity
            // are cleared, and the zoom is hidden until another trace is selected.
            SweepsZoomDisplayViewModel.RenderableSeriesViewModels.Clear();
            SweepsZoomDisplayViewModel.DisplayIdent = null;
            SweepsZoomDisplayViewModel.DisplayName = string.Empty;
            SweepsZoomDisplayViewModel.Visibility = Visibility.Collapsed;
        }
    }
}
