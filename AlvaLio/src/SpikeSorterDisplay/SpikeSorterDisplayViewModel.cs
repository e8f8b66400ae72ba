/*
 * Coordinates five child view models: a trace overview, a zoomed trace of one selected channel,
 * per-unit trace displays, a cluster overview and a zoomed cluster scatter. Incoming segment and
 * cluster data always reach the overviews. They also reach the zoom, unit and scatter views when
 * their hardware ID matches the channel currently zoomed. Selecting a channel in either overview
 * copies that channel's series into the zoom, scatter and unit views. Voltage-range and
 * overlay-duration changes are pushed out to the children, so the children must exist, which Init
 * ensures, before those setters run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Branelor.DataStream;
using WpfTools.MVVM;
using AlvaLio.WpfHelper.ChartCustomization;
using SciChart.Charting.Model.DataSeries;
using AlvaLio.Common;
using GalteLio;
using SciChart.Charting.Model.ChartSeries;

namespace AlvaLio.SpikeSorterDisplay
{
    public class SpikeSorterDisplayViewModel : AnalyzerOverviewZoomDisplayViewModel
    {
        /// <summary>
        /// Raised by SetParameterPointSelection with a unit number and the selected cluster points.
        /// When it is null, the call does nothing.
        /// </summary>
        public Action<int, List<ClusterData>> eventParameterPointSelection;

        SpikeSorterDisplaySettings spikeSorterDisplaySettings;
        bool inkCanvasIsEnabled;

        public Brush SpinnerBackgroundBrush
        {
            get
            {
                // The loop runs at most once and acts as an if with an early break. The brush is
                // yellow when a valid overview exists and its range is not exactly ±resolution,
                // and white otherwise. For example, with a resolution of 500, an overview range of
                // -200..500 gives yellow and -500..500 gives white. Each read creates a new brush.
                while (SpikeSorterOverviewDisplayViewModel.HasAnyValidViewModel())
                {
                    if ((SpikeSorterOverviewDisplayViewModel.GetVoltageRange().Min == -voltageResolution.ActualValueInMicroVolt) &&
                        (SpikeSorterOverviewDisplayViewModel.GetVoltageRange().Max == voltageResolution.ActualValueInMicroVolt))
                    {
                        break;
                    }
                    return new SolidColorBrush(Colors.Yellow);
                }
                return new SolidColorBrush(Colors.White);
            }
        }

        public SpikeSorterOverviewDisplayViewModelBase SpikeSorterOverviewDisplayViewModel { get; set; }
        public SpikeSorterTraceDisplayViewModel SpikeSorterZoomDisplayViewModel { get; set; }
        public SpikeSorterUnitsDisplayViewModel SpikeSorterUnitsDisplayViewModel { get; set; }
        public SpikeSorterClusterOverviewDisplayViewModel SpikeSorterClusterOverviewDisplayViewModel { get; set; }
        public SpikeSorterScatterDisplayViewModel SpikeSorterClusterZoomDisplayViewModel { get; set; }


        /// <summary>
        /// Write-only from outside. AddSegmentData passes this sample rate on to the overview, zoom
        /// and unit displays.
        /// </summary>
        public decimal ElectrodeSampleRate { private get; set; }
        public decimal ElectrodeAdcStepFactor { private get; set; }
        public ElectrodeGains GainValues { get; set; }

        /// <summary>
        /// Reads through the settings, so it only works once Init has assigned them.
        /// </summary>
        public List<string> OverlayDurations { get { return SpikeSorterDisplaySettings.TimeRangeInterval.GetAllDescriptions(); } }

        public string SelectedOverlayDuration
        {
            get { return SpikeSorterDisplaySettings.TimeRangeInterval.ActualDescription; }
            // Stores the chosen description in the settings interval, then reads back that
            // interval's microsecond value and pushes it to every child display through
            // OverlayDuration.
            set
            {
                SpikeSorterDisplaySettings.TimeRangeInterval.ActualDescription = value;
                OverlayDuration = SpikeSorterDisplaySettings.TimeRangeInterval.ActualValueInMicroSeconds;
            }
        }

        SpikeSorterDisplaySettings SpikeSorterDisplaySettings
        {
            get => spikeSorterDisplaySettings;

            // Must run before the children are built, because Init reads voltageResolution right
            // afterwards to set the zoom constraints. The notifications make bindings re-read the
            // duration list, the selected duration and the voltage resolution.
            set
            {
                spikeSorterDisplaySettings = value;
                voltageResolution = spikeSorterDisplaySettings.VoltageResolutionInterval;
                OnChanged(nameof(OverlayDurations));
                OnChanged(nameof(SelectedOverlayDuration));
                OnChanged(nameof(VoltageResolution));
            }
        }

        /// <summary>
        /// Write-only. It forwards the value to all five child view models, so it throws if set
        /// before Init has created them.
        /// </summary>
        public int OverlayDuration
        {
            set
            {
                SpikeSorterOverviewDisplayViewModel.OverlayDuration = value;
                SpikeSorterZoomDisplayViewModel.OverlayDuration = value;
                SpikeSorterClusterOverviewDisplayViewModel.OverlayDuration = value;
                SpikeSorterClusterZoomDisplayViewModel.OverlayDuration = value;
                SpikeSorterUnitsDisplayViewModel.OverlayDuration = value;
            }
        }

        public bool InkCanvasIsEnabled
        {
            get
            {
                return inkCanvasIsEnabled;
            }
            set
            {
                inkCanvasIsEnabled = value;
                // Set after each channel selection from the result of the scatter display's unit
                // query.
                OnChanged(nameof(InkCanvasIsEnabled));
            }
        }

        public ICommand CmdApplyToOverview { get; set; }

        /// <summary>
        /// Creates fresh default settings for Init. The base constructor is called without
        /// settings.
        /// </summary>
        public SpikeSorterDisplayViewModel() : base()
        {
            SpikeSorterDisplaySettings spikeSorterDisplaySettings = new SpikeSorterDisplaySettings();

            Init(spikeSorterDisplaySettings);
        }

        public SpikeSorterDisplayViewModel(SpikeSorterDisplaySettings displaySettings) : base(displaySettings)
        {
            Init(displaySettings);
        }

        /// <summary>
        /// The order matters: settings first (this also sets voltageResolution), then the
        /// formatter, then the children, the event wiring and the zoom constraints.
        /// </summary>
        private void Init(SpikeSorterDisplaySettings spikeSorterDisplaySettings)
        {
            SpikeSorterDisplaySettings = spikeSorterDisplaySettings;

            // A direct cast, which throws InvalidCastException if the base formatter is of another
            // type.
            var zoomTimeAxisLabelFormatter = (TimeAxisLabelFormatter)ZoomTimeAxisLabelFormatter;
            zoomTimeAxisLabelFormatter.TimeFormat =  TimeAxisLabelFormatter.TimeFormatType.TimeIntervalRounded;

            SpikeSorterOverviewDisplayViewModel = new SpikeSorterOverviewDisplayViewModelBase();
            SpikeSorterZoomDisplayViewModel = new SpikeSorterTraceDisplayViewModel();
            SpikeSorterUnitsDisplayViewModel = new SpikeSorterUnitsDisplayViewModel();
            SpikeSorterClusterOverviewDisplayViewModel = new SpikeSorterClusterOverviewDisplayViewModel();
            SpikeSorterClusterZoomDisplayViewModel = new SpikeSorterScatterDisplayViewModel(true);
            // Both overviews send channel selection to the same handler, so clicking either one
            // refreshes the zoom, scatter and unit views together.
            SpikeSorterOverviewDisplayViewModel.EvtChannelDisplaySelected += OnChannelDisplaySelected;
            SpikeSorterClusterOverviewDisplayViewModel.EvtChannelDisplaySelected += OnChannelDisplaySelected;
            // The zoom starts limited to a symmetric range, for example -500..500 for a resolution
            // of 500.
            SpikeSorterZoomDisplayViewModel.SetConstraints(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);

            SpikeSorterZoomDisplayViewModel.SetPreAndPostInterval(-0.001, 0.002);

            // The can-execute delegate always returns true, so the command is never disabled.
            CmdApplyToOverview = new ActionCommand(OnApplyToOverviewExecuted, OnApplyToOverviewCanExecute);
        }

        private bool OnApplyToOverviewCanExecute(object o)
        {
            return true;
        }

        private void OnApplyToOverviewExecuted(object o)
        {

            // Copies the zoom's current voltage range onto the overview and unit displays. The
            // brush is then refreshed because the overview range may no longer be ±resolution.
            SpikeSorterOverviewDisplayViewModel.SetVoltageRange(SpikeSorterZoomDisplayViewModel.VoltageRange.Min, SpikeSorterZoomDisplayViewModel.VoltageRange.Max);
            SpikeSorterUnitsDisplayViewModel.SetVoltageRange(SpikeSorterZoomDisplayViewModel.VoltageRange.Min, SpikeSorterZoomDisplayViewModel.VoltageRange.Max);
            OnChanged(nameof(SpinnerBackgroundBrush));
        }

        private void OnChannelDisplaySelected(DisplayIdent displayIdent)
        {
            // Deselects the previously zoomed channel in both overviews. The lookups are
            // null-checked because that channel may not be present.
            if (SpikeSorterZoomDisplayViewModel.DisplayIdent != null)
            {
                var oldSelectedTraceViewModel = SpikeSorterOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeSorterZoomDisplayViewModel.DisplayIdent);
                if (oldSelectedTraceViewModel != null)
                {
                    oldSelectedTraceViewModel.Selected = false;
                }

                var oldClusterSelectedTraceViewModel = SpikeSorterClusterOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeSorterZoomDisplayViewModel.DisplayIdent);
                if (oldClusterSelectedTraceViewModel != null)
                {
                    oldClusterSelectedTraceViewModel.Selected = false;
                }
            }

            var selectedTraceViewModel = SpikeSorterOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
            selectedTraceViewModel.Selected = true;
            var selectedClusterTraceViewModel = SpikeSorterClusterOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
            selectedClusterTraceViewModel.Selected = true;

            // Rebuilds the zoom: it clears the data, copies the time axis, re-adds each spike
            // trace with its timestamp and unit, and auto-ranges only once all traces are in.
            SpikeSorterZoomDisplayViewModel.ClearData();
            SpikeSorterZoomDisplayViewModel.TimeValues.CopyDataFrom(selectedTraceViewModel.TimeValues);
            foreach (var selectedRenderableSeriesViewModel in selectedTraceViewModel.RenderableSeriesViewModels)
            {
                SpikeSorterZoomDisplayViewModel.AddTraceFromCurrentSegment(selectedRenderableSeriesViewModel.Timestamp, selectedRenderableSeriesViewModel.Unit, selectedRenderableSeriesViewModel.DataSeries.XValues.Cast<double>().ToList(), selectedRenderableSeriesViewModel.DataSeries.YValues.Cast<double>().ToList());
            }
            SpikeSorterZoomDisplayViewModel.AutoRange();
            SpikeSorterZoomDisplayViewModel.DisplayIdent = selectedTraceViewModel.DisplayIdent;
            SpikeSorterZoomDisplayViewModel.DisplayName = selectedTraceViewModel.DisplayName;

            // The size passed is half the cluster series count minus one, but never below zero.
            // For example, 6 series give 2, 5 give 1, and 1 gives max(0, -1) = 0.
            SpikeSorterClusterZoomDisplayViewModel.ClearAndInitialize(Math.Max(0, (selectedClusterTraceViewModel.RenderableSeriesViewModels.Count / 2) - 1));
            
            // The ink canvas is enabled only when the scatter reports an unselected unit index.
            InkCanvasIsEnabled = SpikeSorterClusterZoomDisplayViewModel.GetFirstUnselectedUnitIndex(out int unit);
            
            // Cluster series i of the overview goes to scatter slot i, together with its X, Y and
            // metadata values.
            for (int i = 0; i < selectedClusterTraceViewModel.RenderableSeriesViewModels.Count; i++)
            {
                var selectedRenderableSeriesViewModel = selectedClusterTraceViewModel.RenderableSeriesViewModels[i];
                // Cluster
                SpikeSorterClusterZoomDisplayViewModel.SetData(i, selectedRenderableSeriesViewModel.DataSeries.XValues.Cast<double>().ToList(), selectedRenderableSeriesViewModel.DataSeries.YValues.Cast<double>().ToList(), selectedRenderableSeriesViewModel.DataSeries.Metadata.ToList());
            }
            SpikeSorterClusterZoomDisplayViewModel.DisplayIdent = selectedClusterTraceViewModel.DisplayIdent;
            SpikeSorterClusterZoomDisplayViewModel.DisplayName = selectedClusterTraceViewModel.DisplayName;
            // The scatter uses the overview's axis ranges instead of auto-ranging.
            SpikeSorterClusterZoomDisplayViewModel.XAxisRange = selectedClusterTraceViewModel.XAxisRange;
            SpikeSorterClusterZoomDisplayViewModel.YAxisRange = selectedClusterTraceViewModel.YAxisRange;

            // Every unit display item is cleared and given the selected channel's time values
            // before any series is added.
            foreach (var spikeSorterTraceDisplayViewModel in SpikeSorterUnitsDisplayViewModel.SpikeSorterDisplayItems)
            {
                spikeSorterTraceDisplayViewModel.ClearData();
                spikeSorterTraceDisplayViewModel.TimeValues.CopyDataFrom(selectedTraceViewModel.TimeValues);
            }

            // Max throws on an empty sequence, so the unit displays are resized only when spikes
            // exist. For example, units 0, 2 and 1 give highestUnit 2.
            if (selectedTraceViewModel.RenderableSeriesViewModels.Any())
            {
                int highestUnit = selectedTraceViewModel.RenderableSeriesViewModels.Max((rvm) => rvm.Unit);

                SpikeSorterUnitsDisplayViewModel.AdaptDisplayItemsToUnit(highestUnit);
            }

            // Each spike series is passed to the units display, which places it by its unit
            // number.
            foreach (var rvm in selectedTraceViewModel.RenderableSeriesViewModels)
            {
                SpikeSorterUnitsDisplayViewModel.AddSeries(rvm.Timestamp, rvm.Unit, rvm.DataSeries.XValues.Cast<double>().ToList(), rvm.DataSeries.YValues.Cast<double>().ToList());
            }
        }

        /// <summary>
        /// The overview and unit displays take the range as their voltage range, while the zoom
        /// takes it as its constraints.
        /// </summary>
        protected override void SetVoltageRange(int min, int max)
        {
            SpikeSorterOverviewDisplayViewModel.SetVoltageRange(min, max);
            SpikeSorterZoomDisplayViewModel.SetConstraints(min, max);
            SpikeSorterUnitsDisplayViewModel.SetVoltageRange(min, max);
            OnChanged(nameof(SpinnerBackgroundBrush));
        }

        /// <summary>
        /// Clears only the zoom and scatter views and leaves the overviews untouched. With
        /// DisplayIdent set to null, the hardware-ID checks in AddSegmentData and AddClusterData
        /// stop matching until another channel is selected.
        /// </summary>
        public void ResetFocusedChannel()
        {
            SpikeSorterZoomDisplayViewModel.ClearData();
            SpikeSorterZoomDisplayViewModel.DisplayIdent = null;
            SpikeSorterZoomDisplayViewModel.DisplayName = string.Empty;

            // cluster scatter
            SpikeSorterClusterZoomDisplayViewModel.ClearData();
            SpikeSorterClusterZoomDisplayViewModel.DisplayIdent = null;
            SpikeSorterClusterZoomDisplayViewModel.DisplayName = string.Empty;
        }

        /// <summary>
        /// Clears all five child views. Each view's DisplayIdent is kept.
        /// </summary>
        public void ClearData()
        {
            SpikeSorterOverviewDisplayViewModel.ClearData();
            SpikeSorterZoomDisplayViewModel.ClearData();
            SpikeSorterUnitsDisplayViewModel.ClearData();

            SpikeSorterClusterOverviewDisplayViewModel.ClearData();
            SpikeSorterClusterZoomDisplayViewModel.ClearData();
        }

        /// <summary>
        /// Affects only the zoom, first auto-ranging it and then limiting it again to ±resolution.
        /// Overview and units keep their ranges.
        /// </summary>
        public void ResetZoomRange()
        {
            SpikeSorterZoomDisplayViewModel.AutoRange();
            SpikeSorterZoomDisplayViewModel.SetConstraints(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
            ZoomVoltageChanged();
        }

        /// <summary>
        /// The overview is always updated. The zoom and units are updated only for the zoomed
        /// hardware ID, and the null-conditional makes a null DisplayIdent count as no match.
        /// CalibrationData must hold an entry for hwid.
        /// </summary>
        public void AddSegmentData(int hwid, List<DataSegment<int>> segmentList, long to)
        {
            SpikeSorterOverviewDisplayViewModel.UpdateData(hwid, segmentList, ElectrodeSampleRate, GainValues.CalibrationData[hwid], GainValues.Ge2100OffsetCorrection, to);
            if (SpikeSorterZoomDisplayViewModel.DisplayIdent?.HardwareID == hwid)
            {
                SpikeSorterZoomDisplayViewModel.AddTracesFromCurrentSegment(segmentList, ElectrodeSampleRate, GainValues.CalibrationData[hwid], GainValues.Ge2100OffsetCorrection, to);
                SpikeSorterUnitsDisplayViewModel.AddTracesOfSegment(segmentList, ElectrodeSampleRate, GainValues.CalibrationData[hwid], GainValues.Ge2100OffsetCorrection, to);
            }
        }

        /// <summary>
        /// The cluster overview always receives the data. The scatter gets the timestamp update
        /// only when it shows this hardware ID.
        /// </summary>
        public void AddClusterData(int hwid, List<ClusterData> clusterData, long to)
        {
            SpikeSorterClusterOverviewDisplayViewModel.AddClusterData(hwid, clusterData, to);
            if (SpikeSorterClusterZoomDisplayViewModel.DisplayIdent?.HardwareID == hwid)
            {
                SpikeSorterClusterZoomDisplayViewModel.SetTimestamp(clusterData, to);
            }
        }

        public void SetParameterPointSelection(int unit, List<ClusterData> parameterPointSelection)
        {
            eventParameterPointSelection?.Invoke(unit, parameterPointSelection);
        }

        /// <summary>
        /// Unlike ResetZoomRange, this also resets the overview and unit displays to ±resolution
        /// through SetVoltageRange, which turns the spinner brush back to white.
        /// </summary>
        public void ResetRange()
        {
            SpikeSorterZoomDisplayViewModel.AutoRange();
            SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
            ZoomVoltageChanged();
        }
    }
}
