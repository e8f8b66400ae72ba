/*
 * Coordinates two chart view models for sweep analyzer parameters: an overview grid of per-display
 * traces and a zoom chart that mirrors one selected trace. Incoming event data and the newest
 * timestamp enter through AddParameterData and are passed to both children, while a display click
 * in the overview copies that trace's series into the zoom chart and raises
 * EvtChannelSelectedForExport. The chosen parameter list decides which value groups are active;
 * the group decides which range spinner the view shows and which range the reset and apply
 * commands change. Resolution interval fields, loaded from the display settings, define each
 * axis's default range, and an overview spinner turns yellow once its range leaves that default.
 * One lock object serializes data, layout, selection and timestamp changes across both children.
 */
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using AlvaLio.SweepAnalyzerParameterDisplay;
using AlvaLio.WpfHelper.ChartCustomization;
using GalteLio.Parameter;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WpfTools.MVVM;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
    /// <summary>
    /// Basic viewmodel class for parameter time analysis display module
    /// </summary>
    public class SweepAnalyzerParameterDisplayViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Guards maxTimestamp and serializes data, layout, selection and offline changes on both
        /// child view models. Several locked paths call members that lock again (AddParameterData
        /// sets MaxTimestamp, the selection handler sets ZoomOffline), which works because a .NET
        /// monitor lock can be re-entered by the thread that already holds it.
        /// </summary>
        private readonly object testLock = new object();
        /// <summary>
        /// Only stored and announced through EnableTracking; nothing else in this class reads it.
        /// </summary>
        private bool enableTracking;
        /// <summary>
        /// Current parameter selection. Every group flag (IsVoltageGroup and the others) is
        /// recomputed from this list on each read, and both children receive it for series
        /// visibility.
        /// </summary>
        private List<EnSweepAnalyzerParameter> analyzerParameters;
        /// <summary>
        /// Source of every resolution interval below; reloaded by SetDisplaySettings.
        /// </summary>
        private SweepAnalyzerParameterDisplaySettings displaySettings;
        /// <summary>
        /// Newest event timestamp, kept even while a child display is offline so it can be handed
        /// to that child when it comes back online.
        /// </summary>
        private long maxTimestamp;
        /// <summary>
        /// Selectable parameter combinations shown in the combo box; built once per construction
        /// and never replaced except through the ParametersList setter.
        /// </summary>
        private List<ParameterInfo> parametersList;


        /// <summary>
        /// Width of the horizontal time window for the overview and zoom charts; the reset helpers
        /// use ActualValueInSecondsD to place the window so it ends at the newest timestamp.
        /// </summary>
        private LongTimeResolutionInterval overviewXTimeResolution;
        private LongTimeResolutionInterval zoomXTimeResolution;
        /// <summary>
        /// The remaining pairs hold the vertical scale of each value group for zoom and overview.
        /// Overview intervals give the default range that the spinner brushes compare against; zoom
        /// intervals also feed the axis label formatters and the axis descriptions.
        /// </summary>
        private DimensionlessResolutionInterval zoomDimensionlessResolution;
        private DimensionlessResolutionInterval overviewDimensionlessResolution;
        private VoltageResolutionInterval zoomVoltageResolution;
        private VoltageResolutionInterval overviewVoltageResolution;
        private TimeResolutionInterval zoomTimeResolution;
        private TimeResolutionInterval overviewTimeResolution;
        private VoltagePerTimeResolutionInterval zoomVoltagePerTimeResolution;
        private VoltagePerTimeResolutionInterval overviewVoltagePerTimeResolution;
        private VoltageMultipleTimeResolutionInterval zoomVoltageMultipleTimeResolution;
        private VoltageMultipleTimeResolutionInterval overviewVoltageMultipleTimeResolution;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the flag for enabling or disabling tracking mode.
        /// </summary>
        public bool EnableTracking
        {
            get => enableTracking;

            set
            {
                enableTracking = value;
                // Raises the change notification even when the value is unchanged.
                OnChanged(nameof(EnableTracking));
            }
        }

        /// <summary>
        /// Gets or sets the view model for the overview part of the parameter analysis display.
        /// </summary>
        public SweepAnalyzerParameterOverviewDisplayViewModel SweepAnalyzerParameterOverviewDisplayViewModel { get; set; }

        /// <summary>
        /// Gets or sets the view model for the zoom part  of the parameter analysis display.
        /// </summary>
        public SweepAnalyzerParameterZoomDisplayViewModel SweepAnalyzerParameterZoomDisplayViewModel { get; set; }

        /// <summary>
        /// Gets the background brush for the dimensionless range spinner
        /// </summary>
        public Brush DimensionlessSpinnerBackgroundBrush
        {
            get
            {
                // Without any valid trace view model there is no meaningful range to compare, so
                // the brush stays white.
                var displayViewModelIsNotNull = SweepAnalyzerParameterOverviewDisplayViewModel.HasAnyValidViewModel();

                // Yellow marks an overview range that differs from the symmetric default. Example:
                // with a resolution value of 5 the default is -5..5; after applying a zoom range
                // of -2..3 from the zoom chart the check fails on both ends and the brush becomes
                // yellow, and a reset back to -5..5 makes it white again.
                if (displayViewModelIsNotNull &&
                    (SweepAnalyzerParameterOverviewDisplayViewModel.GetDimensionlessRange().Min != -overviewDimensionlessResolution.ActualValue ||
                    SweepAnalyzerParameterOverviewDisplayViewModel.GetDimensionlessRange().Max != overviewDimensionlessResolution.ActualValue))
                {
                    // A new brush is created on every read; the view only re-reads after OnChanged
                    // for this property, which the reset and apply paths raise.
                    return new SolidColorBrush(Colors.Yellow);
                }

                return new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Gets the background brush for the voltage range spinner
        /// </summary>
        public Brush VoltageSpinnerBackgroundBrush
        {
            get
            {
                var displayViewModelIsNotNull = SweepAnalyzerParameterOverviewDisplayViewModel.HasAnyValidViewModel();

                // Same check as the dimensionless brush, using the voltage resolution in
                // microvolts as the symmetric bound.
                if (displayViewModelIsNotNull &&
                    (SweepAnalyzerParameterOverviewDisplayViewModel.GetVoltageRange().Min != -overviewVoltageResolution.ActualValueInMicroVolt ||
                    SweepAnalyzerParameterOverviewDisplayViewModel.GetVoltageRange().Max != overviewVoltageResolution.ActualValueInMicroVolt))
                {
                    return new SolidColorBrush(Colors.Yellow);
                }

                return new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Gets the background brush for the time range spinner
        /// </summary>
        public Brush TimeSpinnerBackgroundBrush
        {
            get
            {
                var displayViewModelIsNotNull = SweepAnalyzerParameterOverviewDisplayViewModel.HasAnyValidViewModel();

                // Same check, with the time resolution in microseconds as the symmetric bound.
                if (displayViewModelIsNotNull &&
                    (SweepAnalyzerParameterOverviewDisplayViewModel.GetTimeRange().Min != -overviewTimeResolution.ActualValueInMicroSeconds ||
                    SweepAnalyzerParameterOverviewDisplayViewModel.GetTimeRange().Max != overviewTimeResolution.ActualValueInMicroSeconds))
                {
                    return new SolidColorBrush(Colors.Yellow);
                }

                return new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Gets the background brush for the voltage per time range spinner
        /// </summary>
        public Brush VoltagePerTimeSpinnerBackgroundBrush
        {
            get
            {
                var displayViewModelIsNotNull = SweepAnalyzerParameterOverviewDisplayViewModel.HasAnyValidViewModel();

                // Same check, with the voltage-per-time resolution in microvolts per second as the
                // symmetric bound.
                if (displayViewModelIsNotNull &&
                    (SweepAnalyzerParameterOverviewDisplayViewModel.GetVoltagePerTimeRange().Min != -overviewVoltagePerTimeResolution.ActualValueInMicroVoltPerSecond ||
                    SweepAnalyzerParameterOverviewDisplayViewModel.GetVoltagePerTimeRange().Max != overviewVoltagePerTimeResolution.ActualValueInMicroVoltPerSecond))
                {
                    return new SolidColorBrush(Colors.Yellow);
                }

                return new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Gets the background brush for the voltage multiple time range spinner
        /// </summary>
        public Brush VoltageMultipleTimeSpinnerBackgroundBrush
        {
            get
            {
                var displayViewModelIsNotNull = SweepAnalyzerParameterOverviewDisplayViewModel.HasAnyValidViewModel();

                // Unlike the other groups, this default range starts at 0 rather than at the
                // negated resolution, matching ResetOverviewToDisplayedVoltageMultipleTime; a
                // minimum of anything but 0 turns the brush yellow.
                if (displayViewModelIsNotNull &&
                    (SweepAnalyzerParameterOverviewDisplayViewModel.GetVoltageMultipleTimeRange().Min != 0 ||
                    SweepAnalyzerParameterOverviewDisplayViewModel.GetVoltageMultipleTimeRange().Max != overviewVoltageMultipleTimeResolution.ActualValueInMicroVoltMultipleSecond))
                {
                    return new SolidColorBrush(Colors.Yellow);
                }

                return new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// The highest timestamp of all events/rois currently displayed
        /// </summary>
        public long MaxTimestamp
        {
            get
            {
                // The lock makes the long read consistent with writers on other threads, such as
                // AddParameterData.
                lock (testLock)
                {
                    return maxTimestamp;
                }
            }

            set
            {
                lock (testLock)
                {
                    // The stored value is updated before forwarding, so a child that is offline
                    // now can still pick it up later from its offline setter.
                    maxTimestamp = value;
                }

                // Offline children are skipped; they receive the stored value when OverviewOffline
                // or ZoomOffline is set back to false.
                if (!OverviewOffline)
                {
                    SweepAnalyzerParameterOverviewDisplayViewModel.MaxTimestamp = value;
                }

                if (!ZoomOffline)
                {
                    SweepAnalyzerParameterZoomDisplayViewModel.MaxTimestamp = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the overview display is turned off
        /// </summary>
        public bool OverviewOffline
        {
            // The flag lives in the child view model; this property only wraps it and adds the
            // timestamp hand-over.
            get => SweepAnalyzerParameterOverviewDisplayViewModel.OverviewOffline;

            set
            {
                lock (testLock)
                {
                    SweepAnalyzerParameterOverviewDisplayViewModel.OverviewOffline = value;

                    // Coming back online, the overview catches up with the newest timestamp it
                    // missed while offline. Doing this under the lock keeps it from interleaving
                    // with a concurrent MaxTimestamp write.
                    if (!value)
                    {
                        SweepAnalyzerParameterOverviewDisplayViewModel.MaxTimestamp = maxTimestamp;
                    }
                }

                // Notification is raised after leaving the lock so bound handlers do not run while
                // it is held.
                OnChanged(nameof(OverviewOffline));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the zoom display is turned off
        /// </summary>
        public bool ZoomOffline
        {
            get => SweepAnalyzerParameterZoomDisplayViewModel.ZoomOffline;

            set
            {
                lock (testLock)
                {
                    // Same hand-over as OverviewOffline, for the zoom chart.
                    SweepAnalyzerParameterZoomDisplayViewModel.ZoomOffline = value;

                    if (!value)
                    {
                        SweepAnalyzerParameterZoomDisplayViewModel.MaxTimestamp = maxTimestamp;
                    }
                }

                OnChanged(nameof(ZoomOffline));
            }
        }

        /// <summary>
        /// Gets or sets the list of available parameters to analyze.
        /// </summary>
        public List<ParameterInfo> ParametersList
        {
            get => parametersList;

            set
            {
                parametersList = value;
                OnChanged(nameof(ParametersList));
            }
        }

        /// <summary>
        /// Sets the analyzedParameters
        /// </summary>
        public List<EnSweepAnalyzerParameter> AnalyzerParameters
        {
            set
            {
                // The caller's list object itself is stored, not a copy, so later in-place edits
                // through AnalyzerParametersForComboBox also change that caller's list.
                analyzerParameters = value;

                SweepAnalyzerParameterOverviewDisplayViewModel.SetSeriesVisibility(analyzerParameters);
                SweepAnalyzerParameterZoomDisplayViewModel.SetSeriesVisibility(analyzerParameters);

                // This property has no getter, so the combo-box-facing property is notified
                // instead to refresh the selection shown.
                OnChanged(nameof(AnalyzerParametersForComboBox));
                ResolveDisplayedConfigSpinner();
            }
        }

        /// <summary>
        /// Gets or sets the currently selected parameters
        /// </summary>
        public List<EnSweepAnalyzerParameter> AnalyzerParametersForComboBox
        {
            get
            {
                // Returns the matching list instance from parametersList so the combo box can
                // recognise its own item. SequenceEqual is order-sensitive: a selection of
                // VoltageMax then VoltageMin does not match the "Min, Max" entry, and the getter
                // then returns null.
                foreach (var parameterInfo in parametersList)
                {
                    if (parameterInfo.Parameters.SequenceEqual(analyzerParameters))
                    {
                        return parameterInfo.Parameters;
                    }
                }

                return null;
            }

            set
            {
                // The selection list is edited in place rather than replaced; because
                // analyzerParameters is a copy when built at construction, clearing it never
                // empties a ParameterInfo entry's own list.
                analyzerParameters.Clear();

                foreach (var parameter in value)
                {
                    analyzerParameters.Add(parameter);
                }

                SweepAnalyzerParameterOverviewDisplayViewModel.SetSeriesVisibility(analyzerParameters);
                SweepAnalyzerParameterZoomDisplayViewModel.SetSeriesVisibility(analyzerParameters);

                // No OnChanged is raised for AnalyzerParametersForComboBox itself; only the group
                // flags are refreshed.
                ResolveDisplayedConfigSpinner();
            }
        }

        /// <summary>
        /// Raises change notifications for all five group flags so the view shows the range spinner
        /// matching the current selection. The flags are computed on each read, so no state needs
        /// updating here.
        /// </summary>
        private void ResolveDisplayedConfigSpinner()
        {
            OnChanged(nameof(IsVoltageGroup));
            OnChanged(nameof(IsTimeGroup));
            OnChanged(nameof(IsVoltagePerTimeGroup));
            OnChanged(nameof(IsDimensionlessGroup));
            OnChanged(nameof(IsVoltageMultipleTimeGroup));
        }
        #endregion

        #region ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="SweepAnalyzerParameterDisplayViewModel" /> class.
        /// </summary>
        public SweepAnalyzerParameterDisplayViewModel()
        {
            // Falls back to fresh settings, whose missing values are filled in later by
            // SetDefaultValuesIfNull, and one ROI, so only entries passing the single-ROI test in
            // SetNumberOfRois are available.
            displaySettings = new SweepAnalyzerParameterDisplaySettings();
            SetSweepAnalyzerParameterDisplayViewModel(1);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SweepAnalyzerParameterDisplayViewModel" /> class.
        /// </summary>
        /// <param name="numberOfRois">Number of ROIs the overview display should contain</param>
        /// <param name="displaySettings">Custom Settings</param>
        public SweepAnalyzerParameterDisplayViewModel(int numberOfRois, SweepAnalyzerParameterDisplaySettings displaySettings)
        {
            // The given settings object is kept by reference; SetDefaultValuesIfNull in the shared
            // setup modifies this same object.
            this.displaySettings = displaySettings;

            SetSweepAnalyzerParameterDisplayViewModel(numberOfRois);

            // Each command handler branches on the current group flags at the moment it runs.
            CmdResetOverview = new ActionCommand(OnResetOverview, CanResetOverview);
            CmdResetZoom = new ActionCommand(OnResetZoom, CanResetZoom);
            CmdApplyToOverview = new ActionCommand(OnApplyToOverview, CanApplyToOverview);
        }

        #endregion

        #region CmdResetOverview

        /// <summary>
        /// Always enabled; the parameter is required by the ActionCommand signature.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter", Justification = "Reviewed. Compatibility is suppressed.")]
        private bool CanResetOverview(object parameter) => true;

        [SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter", Justification = "Reviewed. Compatibility is suppressed.")]
        private void OnResetOverview(object parameter)
        {
            // Only the first matching group in the order dimensionless, voltage, time, voltage per
            // time, voltage multiple time is reset, even if the selection spans several groups.
            if (IsDimensionlessGroup)
            {
                ResetOverviewToDisplayedDimensionless();
            }
            else if (IsVoltageGroup)
            {
                ResetOverviewToDisplayedVoltage();
            }
            else if (IsTimeGroup)
            {
                ResetOverviewToDisplayedTime();
            }
            else if (IsVoltagePerTimeGroup)
            {
                ResetOverviewToDisplayedVoltagePerTime();
            }
            else if (IsVoltageMultipleTimeGroup)
            {
                ResetOverviewToDisplayedVoltageMultipleTime();
            }
        }
        #endregion

        #region CmdResetZoom

        [SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter", Justification = "Reviewed. Compatibility is suppressed.")]
        private bool CanResetZoom(object parameter) => true;

        [SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter", Justification = "Reviewed. Compatibility is suppressed.")]
        private void OnResetZoom(object parameter)
        {
            // Same group order as OnResetOverview, acting on the zoom chart's ranges instead.
            if (IsDimensionlessGroup)
            {
                ResetZoomToDisplayedDimensionless();
            }
            else if (IsVoltageGroup)
            {
                ResetZoomToDisplayedVoltage();
            }
            else if (IsTimeGroup)
            {
                ResetZoomToDisplayedTime();
            }
            else if (IsVoltagePerTimeGroup)
            {
                ResetZoomToDisplayedVoltagePerTime();
            }
            else if (IsVoltageMultipleTimeGroup)
            {
                ResetZoomToDisplayedVoltageMultipleTime();
            }
        }
        #endregion

        #region CmdApplyToOverview

        /// <summary>
        /// Always enabled; the parameter is required by the ActionCommand signature.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter", Justification = "Reviewed. Compatibility is suppressed.")]
        private bool CanApplyToOverview(object parameter)
        {
            return true;
        }

        [SuppressMessage("CodeQuality", "IDE0060:Remove unused parameter", Justification = "Reviewed. Compatibility is suppressed.")]
        private void OnApplyToOverview(object parameter)
        {
            // Copies the zoom chart's current range of the active group into the overview, using
            // the same group order as the reset handlers. The overview range then usually differs
            // from its default, so the matching spinner brush is re-announced and may turn yellow.
            if (IsDimensionlessGroup)
            {
                SweepAnalyzerParameterOverviewDisplayViewModel.SetDimensionlessRange(
                    (double)SweepAnalyzerParameterZoomDisplayViewModel.DimensionlessRange.Min,
                    (double)SweepAnalyzerParameterZoomDisplayViewModel.DimensionlessRange.Max);

                OnChanged(nameof(DimensionlessSpinnerBackgroundBrush));
            }
            else if (IsVoltageGroup)
            {
                SweepAnalyzerParameterOverviewDisplayViewModel.SetVoltageRange(
                    (double)SweepAnalyzerParameterZoomDisplayViewModel.VoltageRange.Min,
                    (double)SweepAnalyzerParameterZoomDisplayViewModel.VoltageRange.Max);

                OnChanged(nameof(VoltageSpinnerBackgroundBrush));
            }
            else if (IsTimeGroup)
            {
                SweepAnalyzerParameterOverviewDisplayViewModel.SetTimeRange(
                    (double)SweepAnalyzerParameterZoomDisplayViewModel.TimeRange.Min,
                    (double)SweepAnalyzerParameterZoomDisplayViewModel.TimeRange.Max);

                OnChanged(nameof(TimeSpinnerBackgroundBrush));
            }
            else if (IsVoltagePerTimeGroup)
            {
                SweepAnalyzerParameterOverviewDisplayViewModel.SetVoltagePerTimeRange(
                    (double)SweepAnalyzerParameterZoomDisplayViewModel.VoltagePerTimeRange.Min,
                    (double)SweepAnalyzerParameterZoomDisplayViewModel.VoltagePerTimeRange.Max);

                OnChanged(nameof(VoltagePerTimeSpinnerBackgroundBrush));
            }
            else if (IsVoltageMultipleTimeGroup)
            {
                // The zoom minimum is passed through as-is, so a nonzero minimum here turns the
                // voltage multiple time brush yellow.
                SweepAnalyzerParameterOverviewDisplayViewModel.SetVoltageMultipleTimeRange(
                   (double)(SweepAnalyzerParameterZoomDisplayViewModel.VoltageMultipleTimeRange.Min),
                   (double)SweepAnalyzerParameterZoomDisplayViewModel.VoltageMultipleTimeRange.Max);

                OnChanged(nameof(VoltageMultipleTimeSpinnerBackgroundBrush));
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Event that fires if a parameter displayed in the overview should be loaded into the zoom part.
        /// </summary>
        public event Action<Tuple<bool, DisplayIdent, string>> EvtChannelSelectedForExport;
        #endregion

        #region Methods

        private void SetSweepAnalyzerParameterDisplayViewModel(int numberOfRois)
        {
            // Must run before any resolution is read, because the fields below are copied straight
            // from the settings properties.
            displaySettings.SetDefaultValuesIfNull();

            SweepAnalyzerParameterOverviewDisplayViewModel = new SweepAnalyzerParameterOverviewDisplayViewModel();
            // Overview clicks drive the zoom selection; this subscription is made once per
            // instance.
            SweepAnalyzerParameterOverviewDisplayViewModel.EvtChannelDisplaySelected += OnEvtChannelDisplayDisplaySelected;

            overviewXTimeResolution = displaySettings.OverviewXTimeResolution;
            // Only the overview x interval is handed to the child here; its vertical ranges are
            // set later by the reset helpers.
            SweepAnalyzerParameterOverviewDisplayViewModel.TimeResolutionInterval = overviewXTimeResolution;
            overviewVoltageResolution = displaySettings.OverviewVoltageResolution;
            overviewTimeResolution = displaySettings.OverviewTimeResolution;
            overviewVoltagePerTimeResolution = displaySettings.OverviewVoltagePerTimeResolution;
            overviewDimensionlessResolution = displaySettings.OverviewDimensionlessResolution;
            overviewVoltageMultipleTimeResolution = displaySettings.OverviewVoltageMultipleTimeResolution;

            zoomXTimeResolution = displaySettings.ZoomXTimeResolution;
            zoomVoltageResolution = displaySettings.ZoomVoltageResolution;
            zoomTimeResolution = displaySettings.ZoomTimeResolution;
            zoomVoltagePerTimeResolution = displaySettings.ZoomVoltagePerTimeResolution;
            zoomDimensionlessResolution = displaySettings.ZoomDimensionlessResolution;
            zoomVoltageMultipleTimeResolution = displaySettings.ZoomVoltageMultipleTimeResolution;

            // The zoom chart receives its x interval through its constructor and one label
            // formatter per value group built from the zoom resolutions; SetDisplaySettings
            // rebuilds these formatters when settings change.
            SweepAnalyzerParameterZoomDisplayViewModel = new SweepAnalyzerParameterZoomDisplayViewModel(zoomXTimeResolution)
            {
                VoltageAxisLabelFormatter = new VoltageAxisLabelFormatter(zoomVoltageResolution),
                TimeAxisLabelFormatter = new TimeAxisLabelFormatter(zoomTimeResolution),
                VoltagePerTimeAxisLabelFormatter = new VoltagePerTimeAxisLabelFormatter(zoomVoltagePerTimeResolution),
                VoltageMultipleTimeAxisLabelFormatter = new VoltageMultipleTimeAxisLabelFormatter(zoomVoltageMultipleTimeResolution),
                DimensionlessAxisLabelFormatter = new DimensionlessAxisLabelFormatter(zoomDimensionlessResolution)
            };

            // Entry order matters: the constructor selects index 2, and the combo box lists
            // entries in this order. Entries with two parameters must keep that order for the
            // combo box getter to find them.
            parametersList = new List<ParameterInfo>
            {
                new ParameterInfo ("Min", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.VoltageMin }),
                new ParameterInfo ("Max", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.VoltageMax }),
                new ParameterInfo ("Min, Max", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.VoltageMin, EnSweepAnalyzerParameter.VoltageMax }),
                new ParameterInfo ("Peak-Peak Amplitude", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.PeakAmplitude }),
                new ParameterInfo ("T min", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.TimeToVoltageMin }),
                new ParameterInfo ("T max", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.TimeToVoltageMax }),
                new ParameterInfo ("T min, T max", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.TimeToVoltageMin, EnSweepAnalyzerParameter.TimeToVoltageMax }),
                new ParameterInfo ("Slope", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.Slope }),
                new ParameterInfo ("Slope 10%-90%", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.Slope1090 }),
                new ParameterInfo ("Slope 20%-80%", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.Slope2080 }),
                new ParameterInfo ("Slope 30%-70%", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.Slope3070 }),
                new ParameterInfo ("Area", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.Area }),
                new ParameterInfo ("Ratio Min", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.VoltageMinInRelationToRaster }),
                new ParameterInfo ("Ratio Max", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.VoltageMaxInRelationToRaster }),
                new ParameterInfo ("Ratio Min, Max", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.VoltageMinInRelationToRaster, EnSweepAnalyzerParameter.VoltageMaxInRelationToRaster }),
                new ParameterInfo ("Ratio Peak-Peak Amplitude", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.PeakAmplitudeInRelationToRaster }),
                new ParameterInfo ("Ratio T min", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.TimeToVoltageMinInRelationToRaster }),
                new ParameterInfo ("Ratio T max", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.TimeToVoltageMaxInRelationToRaster }),
                new ParameterInfo ("Ratio T min, T max", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.TimeToVoltageMinInRelationToRaster, EnSweepAnalyzerParameter.TimeToVoltageMaxInRelationToRaster }),
                new ParameterInfo ("Ratio Slope", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.SlopeInRelationToRaster }),
                new ParameterInfo ("Ratio Slope 10%-90%", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.Slope1090InRelationToRaster }),
                new ParameterInfo ("Ratio Slope 20%-80%", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.Slope2080InRelationToRaster }),
                new ParameterInfo ("Ratio Slope 30%-70%", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.Slope3070InRelationToRaster }),
                new ParameterInfo ("Ratio Area", new List<EnSweepAnalyzerParameter> { EnSweepAnalyzerParameter.AreaInRelationToRaster })
            };

            // Starts with the third entry (VoltageMin and VoltageMax) as a new list, so the
            // selection can be edited without touching parametersList.
            analyzerParameters = new List<EnSweepAnalyzerParameter>(parametersList[2].Parameters);

            // Runs last because it walks parametersList, which must exist first.
            SetNumberOfRois(numberOfRois);
        }

        /// <summary>
        /// Handles a display click in the overview: the previously zoomed trace is deselected, the
        /// clicked one is selected, its series are copied into the zoom chart, and the zoom chart
        /// takes over its identity, name and visibility. The whole switch runs under the lock so
        /// incoming data cannot land on a half-switched zoom chart.
        /// </summary>
        private void OnEvtChannelDisplayDisplaySelected(DisplayIdent displayIdent)
        {
            lock (testLock)
            {
                // With no previous selection there is nothing to deselect; a previous display that
                // no longer exists in the overview is skipped the same way.
                if (SweepAnalyzerParameterZoomDisplayViewModel.DisplayIdent != null)
                {
                    var oldViewModelInOverview = SweepAnalyzerParameterOverviewDisplayViewModel.GetTraceViewModelForDisplay(SweepAnalyzerParameterZoomDisplayViewModel.DisplayIdent);
                    if (oldViewModelInOverview != null)
                    {
                        oldViewModelInOverview.Selected = false;
                    }
                }

                var newViewModelInOverview = SweepAnalyzerParameterOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
                newViewModelInOverview.Selected = true;
                // Data is copied before the zoom identity is changed, so AddParameterData, which
                // routes by DisplayIdent, appends to data that already belongs to the new display.
                CopyTraceData(newViewModelInOverview);
                SweepAnalyzerParameterZoomDisplayViewModel.DisplayIdent = newViewModelInOverview.DisplayIdent;
                SweepAnalyzerParameterZoomDisplayViewModel.DisplayName = newViewModelInOverview.DisplayName;
                SweepAnalyzerParameterZoomDisplayViewModel.Visibility = newViewModelInOverview.Visibility;

                // Forces the zoom chart online; its setter re-enters the lock and pushes the
                // stored maxTimestamp.
                ZoomOffline = false;
                // The flag in the tuple is always true from this path.
                OnEvtChannelSelected(new Tuple<bool, DisplayIdent, string>(true, displayIdent, newViewModelInOverview.DisplayName));
            }
        }

        /// <summary>
        /// Hands the trace's renderable series to the zoom chart, which performs the actual copy.
        /// </summary>
        private void CopyTraceData(SweepAnalyzerParameterTraceDisplayViewModel traceViewModel)
        {
            SweepAnalyzerParameterZoomDisplayViewModel.CopyData(traceViewModel.RenderableSeriesViewModels);
        }

        /// <summary>
        /// Sets the overview range to minus and plus the resolution value, the same range the
        /// dimensionless brush treats as default, so the brush turns white again.
        /// </summary>
        private void ResetOverviewToDisplayedDimensionless()
        {
            SweepAnalyzerParameterOverviewDisplayViewModel.SetDimensionlessRange(
                -overviewDimensionlessResolution.ActualValue,
                overviewDimensionlessResolution.ActualValue);

            OnChanged(nameof(DimensionlessSpinnerBackgroundBrush));
        }

        /// <summary>
        /// Zoom resets raise no brush notification, because the spinner brushes compare only
        /// overview ranges.
        /// </summary>
        private void ResetZoomToDisplayedDimensionless()
        {
            SweepAnalyzerParameterZoomDisplayViewModel.SetDimensionlessRange(
                -zoomDimensionlessResolution.ActualValue,
                zoomDimensionlessResolution.ActualValue);
        }

        private void ResetOverviewToDisplayedVoltage()
        {
            SweepAnalyzerParameterOverviewDisplayViewModel.SetVoltageRange(
                -overviewVoltageResolution.ActualValueInMicroVolt,
                overviewVoltageResolution.ActualValueInMicroVolt);

            OnChanged(nameof(VoltageSpinnerBackgroundBrush));
        }

        private void ResetZoomToDisplayedVoltage()
        {
            SweepAnalyzerParameterZoomDisplayViewModel.SetVoltageRange(
                -zoomVoltageResolution.ActualValueInMicroVolt,
                zoomVoltageResolution.ActualValueInMicroVolt);

            // The zoom axis description follows the unit of the selected resolution step.
            SweepAnalyzerParameterZoomDisplayViewModel.VoltageAxisDescription = zoomVoltageResolution.ActualUnit;
        }

        private void ResetOverviewToDisplayedTime()
        {
            SweepAnalyzerParameterOverviewDisplayViewModel.SetTimeRange(
                -overviewTimeResolution.ActualValueInMicroSeconds,
                overviewTimeResolution.ActualValueInMicroSeconds);

            OnChanged(nameof(TimeSpinnerBackgroundBrush));
        }

        private void ResetZoomToDisplayedTime()
        {
            SweepAnalyzerParameterZoomDisplayViewModel.SetTimeRange(
                -zoomTimeResolution.ActualValueInMicroSeconds,
                zoomTimeResolution.ActualValueInMicroSeconds);

            // Keeps the time axis label unit in step with the zoom time resolution.
            SweepAnalyzerParameterZoomDisplayViewModel.TimeAxisDescription = zoomTimeResolution.ActualUnit;
        }

        private void ResetOverviewToDisplayedVoltagePerTime()
        {
            SweepAnalyzerParameterOverviewDisplayViewModel.SetVoltagePerTimeRange(
                -overviewVoltagePerTimeResolution.ActualValueInMicroVoltPerSecond,
                overviewVoltagePerTimeResolution.ActualValueInMicroVoltPerSecond);

            OnChanged(nameof(VoltagePerTimeSpinnerBackgroundBrush));
        }

        private void ResetZoomToDisplayedVoltagePerTime()
        {
            SweepAnalyzerParameterZoomDisplayViewModel.SetVoltagePerTimeRange(
                -zoomVoltagePerTimeResolution.ActualValueInMicroVoltPerSecond,
                zoomVoltagePerTimeResolution.ActualValueInMicroVoltPerSecond);

            // Keeps the voltage per time axis label unit in step with the zoom resolution.
            SweepAnalyzerParameterZoomDisplayViewModel.VoltagePerTimeAxisDescription = zoomVoltagePerTimeResolution.ActualUnit;
        }

        private void ResetOverviewToDisplayedVoltageMultipleTime()
        {
            // This group's default range runs from 0 up to the resolution, not symmetric around 0.
            SweepAnalyzerParameterOverviewDisplayViewModel.SetVoltageMultipleTimeRange(
                0,
                overviewVoltageMultipleTimeResolution.ActualValueInMicroVoltMultipleSecond);

            OnChanged(nameof(VoltageMultipleTimeSpinnerBackgroundBrush));
        }

        private void ResetZoomToDisplayedVoltageMultipleTime()
        {
            SweepAnalyzerParameterZoomDisplayViewModel.SetVoltageMultipleTimeRange(
                0,
                zoomVoltageMultipleTimeResolution.ActualValueInMicroVoltMultipleSecond);

            // Keeps the voltage multiple time axis label unit in step with the zoom resolution.
            SweepAnalyzerParameterZoomDisplayViewModel.VoltageMultipleTimeAxisDescription = zoomVoltageMultipleTimeResolution.ActualUnit;
        }

        /// <summary>
        /// Adds sweep analyzer parameter to corresponding viewmodels for overview and zoom display
        /// </summary>
        /// <param name="sweepEvents">Analyzed sweep events</param>
        /// <param name="lastEventTimestamp">Last event timestamp</param>
        public void AddParameterData(Dictionary<int, List<List<SweepAnalyzerEvent>>> sweepEvents, long lastEventTimestamp)
        {
            // The dictionary is keyed by an int, and each value holds lists of events per ROI. The
            // overview receives everything; the zoom chart receives only the value whose hardware
            // ID matches its selected display, and nothing when no display is selected.
            lock (testLock)
            {
                SweepAnalyzerParameterOverviewDisplayViewModel.AddParameterData(sweepEvents);
                if (SweepAnalyzerParameterZoomDisplayViewModel.DisplayIdent is not null)
                {
                    foreach (var hwidRoisKeyValue in sweepEvents)
                    {
                        // The hardware ID is read from the first event of the first list, so every
                        // dictionary value is expected to hold at least one list with at least one
                        // event.
                        if (SweepAnalyzerParameterZoomDisplayViewModel.DisplayIdent.HardwareID == hwidRoisKeyValue.Value.First().First().Hwid)
                        {
                            SweepAnalyzerParameterZoomDisplayViewModel.AddParameterData(hwidRoisKeyValue.Value);
                        }
                    }
                }

                // The stored timestamp only moves forward. Example: with MaxTimestamp at 5,000,000
                // a batch ending at 3,000,000 changes nothing, while one ending at 6,000,000
                // raises it and forwards it to online children.
                if (MaxTimestamp < lastEventTimestamp)
                {
                    MaxTimestamp = lastEventTimestamp;
                }
            }
        }

        /// <summary>
        /// Sets the display settings
        /// </summary>
        /// <param name="sweepAnalyzerParameterDisplaySettings">Display setting</param>
        public void SetDisplaySettings(SweepAnalyzerParameterDisplaySettings sweepAnalyzerParameterDisplaySettings)
        {
            // Applies new settings fully: each resolution is reloaded and its range reset at once,
            // so any manual range or applied zoom range is discarded and every overview brush
            // returns to white.
            displaySettings = sweepAnalyzerParameterDisplaySettings;

            overviewXTimeResolution = displaySettings.OverviewXTimeResolution;
            // The x interval goes to the child before the reset so the window is computed with the
            // new width.
            SweepAnalyzerParameterOverviewDisplayViewModel.TimeResolutionInterval = overviewXTimeResolution;
            ResetOverviewXTimeResolution();

            zoomXTimeResolution = displaySettings.ZoomXTimeResolution;
            SweepAnalyzerParameterZoomDisplayViewModel.TimeResolutionInterval = zoomXTimeResolution;
            ResetZoomXTimeResolution();

            overviewVoltageResolution = displaySettings.OverviewVoltageResolution;
            ResetOverviewToDisplayedVoltage();

            overviewTimeResolution = displaySettings.OverviewTimeResolution;
            ResetOverviewToDisplayedTime();

            overviewVoltagePerTimeResolution = displaySettings.OverviewVoltagePerTimeResolution;
            ResetOverviewToDisplayedVoltagePerTime();

            overviewDimensionlessResolution = displaySettings.OverviewDimensionlessResolution;
            ResetOverviewToDisplayedDimensionless();

            overviewVoltageMultipleTimeResolution = displaySettings.OverviewVoltageMultipleTimeResolution;
            ResetOverviewToDisplayedVoltageMultipleTime();

            zoomVoltageResolution = displaySettings.ZoomVoltageResolution;
            ResetZoomToDisplayedVoltage();
            zoomTimeResolution = displaySettings.ZoomTimeResolution;
            ResetZoomToDisplayedTime();
            zoomVoltagePerTimeResolution = displaySettings.ZoomVoltagePerTimeResolution;
            ResetZoomToDisplayedVoltagePerTime();
            zoomDimensionlessResolution = displaySettings.ZoomDimensionlessResolution;
            ResetZoomToDisplayedDimensionless();
            zoomVoltageMultipleTimeResolution = displaySettings.ZoomVoltageMultipleTimeResolution;
            ResetZoomToDisplayedVoltageMultipleTime();

            // Formatters are rebuilt last, after all zoom resolutions have been replaced, so they
            // use the new intervals.
            SweepAnalyzerParameterZoomDisplayViewModel.VoltageAxisLabelFormatter = new VoltageAxisLabelFormatter(zoomVoltageResolution);
            SweepAnalyzerParameterZoomDisplayViewModel.TimeAxisLabelFormatter = new TimeAxisLabelFormatter(zoomTimeResolution);
            SweepAnalyzerParameterZoomDisplayViewModel.VoltagePerTimeAxisLabelFormatter = new VoltagePerTimeAxisLabelFormatter(zoomVoltagePerTimeResolution);
            SweepAnalyzerParameterZoomDisplayViewModel.VoltageMultipleTimeAxisLabelFormatter = new VoltageMultipleTimeAxisLabelFormatter(zoomVoltageMultipleTimeResolution);
            SweepAnalyzerParameterZoomDisplayViewModel.DimensionlessAxisLabelFormatter = new DimensionlessAxisLabelFormatter(zoomDimensionlessResolution);
        }

        /// <summary>
        /// Resizes the grid depending on the chip layout
        /// </summary>
        /// <param name="reinitialize">If the layout is changed the graph have to reset its content</param>
        /// <param name="arrayIndex">index of the recorded array</param>
        /// <param name="meaLayout">Mea layout</param>
        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            // Deselection uses the old layout because afterwards the overview may no longer
            // contain the previously zoomed trace.
            lock (testLock)
            {
                if (SweepAnalyzerParameterZoomDisplayViewModel.DisplayIdent is not null)
                {
                    var currentViewModel = SweepAnalyzerParameterOverviewDisplayViewModel.GetTraceViewModelForDisplay(SweepAnalyzerParameterZoomDisplayViewModel.DisplayIdent);
                    if (currentViewModel != null)
                    {
                        currentViewModel.Selected = false;
                    }
                }

                SweepAnalyzerParameterOverviewDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);

                // After a reinitialize, the overview series are rebuilt and must get the current
                // parameter visibility again; without the second call all series would keep their
                // default visibility.
                if (reinitialize)
                {
                    SweepAnalyzerParameterOverviewDisplayViewModel.SetSeries();
                    SweepAnalyzerParameterOverviewDisplayViewModel.SetSeriesVisibility(analyzerParameters);
                }

                // Puts the overview time window back at the newest timestamp for the new layout.
                ResetOverviewXTimeResolution();
                SweepAnalyzerParameterZoomDisplayViewModel.SetSeries();

                // Tries to keep the zoom selection by looking up the same row and column in the
                // new array, since the old DisplayIdent may belong to a previous layout.
                if (SweepAnalyzerParameterZoomDisplayViewModel.DisplayIdent != null)
                {
                    var newCurrentViewModel = SweepAnalyzerParameterOverviewDisplayViewModel.GetTraceViewModelForDisplay(
                        arrayIndex,
                        SweepAnalyzerParameterZoomDisplayViewModel.DisplayIdent.DisplayRow,
                        SweepAnalyzerParameterZoomDisplayViewModel.DisplayIdent.DisplayColumn);

                    if (newCurrentViewModel != null)
                    {
                        newCurrentViewModel.Selected = true;
                        CopyTraceData(newCurrentViewModel);
                        SweepAnalyzerParameterZoomDisplayViewModel.DisplayIdent = newCurrentViewModel.DisplayIdent;
                        SweepAnalyzerParameterZoomDisplayViewModel.DisplayName = newCurrentViewModel.DisplayName;
                        SweepAnalyzerParameterZoomDisplayViewModel.Visibility = newCurrentViewModel.Visibility;
                        ResetZoomXTimeResolution();
                        // A found trace ends the method here, so the clearing code below only runs
                        // when no display is selected or the position no longer exists.
                        return;
                    }
                }

                // The zoom chart is emptied and hidden, and its identity cleared, so
                // AddParameterData stops routing data to it.
                SweepAnalyzerParameterZoomDisplayViewModel.ClearAllData();
                SweepAnalyzerParameterZoomDisplayViewModel.DisplayIdent = null;
                SweepAnalyzerParameterZoomDisplayViewModel.DisplayName = string.Empty;
                SweepAnalyzerParameterZoomDisplayViewModel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clears all data
        /// </summary>
        public void ClearAllData()
        {
            // Clears both charts under one lock so no data batch can arrive between the two calls;
            // selection, layout and timestamps are left unchanged.
            lock (testLock)
            {
                SweepAnalyzerParameterOverviewDisplayViewModel.ClearAllData();
                SweepAnalyzerParameterZoomDisplayViewModel.ClearAllData();
            }
        }

        /// <summary>
        /// Sets XAxis to this range.<para/>This method is only working if auto scrolling is deactivated.
        /// </summary>
        /// <param name="from">Start time in seconds</param>
        /// <param name="to">End time in seconds</param>
        public void SetXAxisRange(double from, double to)
        {
            // Both charts get the same window, in seconds; no lock is taken here.
            SweepAnalyzerParameterOverviewDisplayViewModel.SetXAxisRange(from, to);
            SweepAnalyzerParameterZoomDisplayViewModel.SetXAxisRange(from, to);
        }

        private void OnEvtChannelSelected(Tuple<bool, DisplayIdent, string> displayIdentInformation)
        {
            // Raised only when a subscriber exists.
            EvtChannelSelectedForExport?.Invoke(displayIdentInformation);
        }

        /// <summary>
        /// Gets or sets the overview time display resolution (signal representation)
        /// </summary>
        public string OverviewXTimeResolution
        {
            get => overviewXTimeResolution.ActualDescription;

            set
            {
                // Descriptions not offered by the interval are ignored silently, leaving selection
                // and window unchanged and raising no notification.
                if (overviewXTimeResolution.ContainsDescription(value))
                {
                    overviewXTimeResolution.SelectTimeRange(value);
                    ResetOverviewXTimeResolution();

                    OnChanged(nameof(OverviewXTimeResolution));
                }
            }
        }

        private void ResetOverviewXTimeResolution()
        {
            lock (testLock)
            {
                // The child timestamp is divided by 1e6 to compare it with the window width in
                // seconds. Example: 12,500,000 becomes 12.5 and a 5 s window gives 7.5..12.5;
                // 2,000,000 becomes 2, the Max yields 5, and the window is 0..5, so it never
                // starts below zero.
                var currentMaxTimestamp = SweepAnalyzerParameterOverviewDisplayViewModel.MaxTimestamp / 1e6;
                SweepAnalyzerParameterOverviewDisplayViewModel.SetXAxisRange(
                    Math.Max(currentMaxTimestamp, overviewXTimeResolution.ActualValueInSecondsD) - overviewXTimeResolution.ActualValueInSecondsD,
                    Math.Max(currentMaxTimestamp, overviewXTimeResolution.ActualValueInSecondsD));
            }
        }

        private void ResetZoomXTimeResolution()
        {
            lock (testLock)
            {
                // Same calculation as the overview, using the zoom chart's timestamp and the zoom
                // window width.
                var currentMaxTimestamp = SweepAnalyzerParameterZoomDisplayViewModel.MaxTimestamp / 1e6;
                SweepAnalyzerParameterZoomDisplayViewModel.SetXAxisRange(
                    Math.Max(currentMaxTimestamp, zoomXTimeResolution.ActualValueInSecondsD) - zoomXTimeResolution.ActualValueInSecondsD,
                    Math.Max(currentMaxTimestamp, zoomXTimeResolution.ActualValueInSecondsD));
            }
        }

        /// <summary>
        /// Gets the overview x time resolution list
        /// </summary>
        public List<string> OverviewXTimeResolutionList => overviewXTimeResolution.GetAllDescriptions();

        /// <summary>
        /// Gets or sets the zoom time resolution
        /// </summary>
        public string ZoomXTimeResolution
        {
            get => zoomXTimeResolution.ActualDescription;

            set
            {
                // Same guard as the overview setter: unknown descriptions change nothing.
                if (zoomXTimeResolution.ContainsDescription(value))
                {
                    zoomXTimeResolution.SelectTimeRange(value);
                    ResetZoomXTimeResolution();

                    OnChanged(nameof(ZoomXTimeResolution));
                }
            }
        }

        /// <summary>
        /// Gets the zoom x time resolution list
        /// </summary>
        public List<string> ZoomXTimeResolutionList => zoomXTimeResolution.GetAllDescriptions();

        /// <summary>
        /// Gets the zoom dimensionless resolution
        /// </summary>
        public string ZoomDimensionlessResolution => zoomDimensionlessResolution.ActualDescription;

        /// <summary>
        /// Increase the Zoom vertical resolution
        /// </summary>
        public void IncreaseZoomDimensionlessResolution()
        {
            // At the last step nothing happens; otherwise the operator result replaces the field,
            // the description is re-announced and the zoom range resets to the new symmetric
            // bound.
            if (zoomDimensionlessResolution.HasSuccessor)
            {
                zoomDimensionlessResolution++;
                OnChanged(nameof(ZoomDimensionlessResolution));
                ResetZoomToDisplayedDimensionless();
            }
        }

        /// <summary>
        /// Decrease the Zoom vertical resolution
        /// </summary>
        public void DecreaseZoomDimensionlessResolution()
        {
            // At the first step nothing happens; otherwise the field steps back and the zoom range
            // resets.
            if (zoomDimensionlessResolution.HasPredecessor)
            {
                zoomDimensionlessResolution--;
                OnChanged(nameof(ZoomDimensionlessResolution));
                ResetZoomToDisplayedDimensionless();
            }
        }

        /// <summary>
        /// Gets the overview dimensionless display resolution
        /// </summary>
        public string OverviewDimensionlessResolution => overviewDimensionlessResolution.ActualDescription;

        /// <summary>
        /// Increase the Overview vertical resolution
        /// </summary>
        public void IncreaseOverviewDimensionlessResolution()
        {
            // Stepping the overview resolution also resets the overview range, so the
            // dimensionless brush returns to white.
            if (overviewDimensionlessResolution.HasSuccessor)
            {
                overviewDimensionlessResolution++;
                OnChanged(nameof(OverviewDimensionlessResolution));
                ResetOverviewToDisplayedDimensionless();
            }
        }

        /// <summary>
        /// Decrease the Overview vertical resolution
        /// </summary>
        public void DecreaseOverviewDimensionlessResolution()
        {
            // Steps back, then resets the overview range to the new default.
            if (overviewDimensionlessResolution.HasPredecessor)
            {
                overviewDimensionlessResolution--;
                OnChanged(nameof(OverviewDimensionlessResolution));
                ResetOverviewToDisplayedDimensionless();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the selected parameters are from the dimensionless group.
        /// </summary>
        public bool IsDimensionlessGroup => SweepAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Dimensionless);

        /// <summary>
        /// Gets the zoom voltage display resolution
        /// </summary>
        public string ZoomVoltageResolution => zoomVoltageResolution.ActualDescription;

        /// <summary>
        /// Increase the Zoom vertical resolution
        /// </summary>
        public void IncreaseZoomVoltageResolution()
        {
            // Steps the zoom voltage scale forward and resets the range and axis unit.
            if (zoomVoltageResolution.HasSuccessor)
            {
                zoomVoltageResolution++;
                OnChanged(nameof(ZoomVoltageResolution));
                ResetZoomToDisplayedVoltage();
            }
        }

        /// <summary>
        /// Decrease the Zoom vertical resolution
        /// </summary>
        public void DecreaseZoomVoltageResolution()
        {
            // Steps the zoom voltage scale back and resets the range and axis unit.
            if (zoomVoltageResolution.HasPredecessor)
            {
                zoomVoltageResolution--;
                OnChanged(nameof(ZoomVoltageResolution));
                ResetZoomToDisplayedVoltage();
            }
        }

        /// <summary>
        /// Gets the overview voltage display resolution
        /// </summary>
        public string OverviewVoltageResolution => overviewVoltageResolution.ActualDescription;

        /// <summary>
        /// Increase the Overview vertical resolution
        /// </summary>
        public void IncreaseOverviewVoltageResolution()
        {
            // Steps the overview voltage scale forward; the reset re-announces the voltage brush.
            if (overviewVoltageResolution.HasSuccessor)
            {
                overviewVoltageResolution++;
                OnChanged(nameof(OverviewVoltageResolution));
                ResetOverviewToDisplayedVoltage();
            }
        }

        /// <summary>
        /// Decrease the Overview vertical resolution
        /// </summary>
        public void DecreaseOverviewVoltageResolution()
        {
            // Steps the overview voltage scale back; the reset re-announces the voltage brush.
            if (overviewVoltageResolution.HasPredecessor)
            {
                overviewVoltageResolution--;
                OnChanged(nameof(OverviewVoltageResolution));
                ResetOverviewToDisplayedVoltage();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the selected parameters are from the voltage group.
        /// </summary>
        public bool IsVoltageGroup => SweepAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Voltage);

        /// <summary>
        /// Gets the zoom time display resolution
        /// </summary>
        public string ZoomTimeResolution => zoomTimeResolution.ActualDescription;

        /// <summary>
        /// Increase the Zoom vertical resolution
        /// </summary>
        public void IncreaseZoomTimeResolution()
        {
            // Steps the zoom time scale forward and resets the range and axis unit.
            if (zoomTimeResolution.HasSuccessor)
            {
                zoomTimeResolution++;
                OnChanged(nameof(ZoomTimeResolution));
                ResetZoomToDisplayedTime();
            }
        }

        /// <summary>
        /// Decrease the Zoom vertical resolution
        /// </summary>
        public void DecreaseZoomTimeResolution()
        {
            // Steps the zoom time scale back and resets the range and axis unit.
            if (zoomTimeResolution.HasPredecessor)
            {
                zoomTimeResolution--;
                OnChanged(nameof(ZoomTimeResolution));
                ResetZoomToDisplayedTime();
            }
        }

        /// <summary>
        /// Gets the overview time display resolution
        /// </summary>
        public string OverviewTimeResolution => overviewTimeResolution.ActualDescription;

        /// <summary>
        /// Increase the Overview vertical resolution
        /// </summary>
        public void IncreaseOverviewTimeResolution()
        {
            // Steps the overview time scale forward; the reset re-announces the time brush.
            if (overviewTimeResolution.HasSuccessor)
            {
                overviewTimeResolution++;
                OnChanged(nameof(OverviewTimeResolution));
                ResetOverviewToDisplayedTime();
            }
        }

        /// <summary>
        /// Decrease the Overview vertical resolution
        /// </summary>
        public void DecreaseOverviewTimeResolution()
        {
            // Steps the overview time scale back; the reset re-announces the time brush.
            if (overviewTimeResolution.HasPredecessor)
            {
                overviewTimeResolution--;
                OnChanged(nameof(OverviewTimeResolution));
                ResetOverviewToDisplayedTime();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the selected parameters are from the time group.
        /// </summary>
        public bool IsTimeGroup => SweepAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Time);

        /// <summary>
        /// Gets the zoom voltage per time display resolution
        /// </summary>
        public string ZoomVoltagePerTimeResolution => zoomVoltagePerTimeResolution.ActualDescription;

        /// <summary>
        /// Increase the Zoom vertical resolution
        /// </summary>
        public void IncreaseZoomVoltagePerTimeResolution()
        {
            // Steps the zoom voltage per time scale forward and resets the range and axis unit.
            if (zoomVoltagePerTimeResolution.HasSuccessor)
            {
                zoomVoltagePerTimeResolution++;
                OnChanged(nameof(ZoomVoltagePerTimeResolution));
                ResetZoomToDisplayedVoltagePerTime();
            }
        }

        /// <summary>
        /// Decrease the Zoom vertical resolution
        /// </summary>
        public void DecreaseZoomVoltagePerTimeResolution()
        {
            // Steps the zoom voltage per time scale back and resets the range and axis unit.
            if (zoomVoltagePerTimeResolution.HasPredecessor)
            {
                zoomVoltagePerTimeResolution--;
                OnChanged(nameof(ZoomVoltagePerTimeResolution));
                ResetZoomToDisplayedVoltagePerTime();
            }
        }

        /// <summary>
        /// Gets the overview voltage per time  display resolution
        /// </summary>
        public string OverviewVoltagePerTimeResolution => overviewVoltagePerTimeResolution.ActualDescription;

        /// <summary>
        /// Increase the Overview vertical resolution
        /// </summary>
        public void IncreaseOverviewVoltagePerTimeResolution()
        {
            // Steps the overview voltage per time scale forward; the reset re-announces its brush.
            if (overviewVoltagePerTimeResolution.HasSuccessor)
            {
                overviewVoltagePerTimeResolution++;
                OnChanged(nameof(OverviewVoltagePerTimeResolution));
                ResetOverviewToDisplayedVoltagePerTime();
            }
        }

        /// <summary>
        /// Decrease the Overview vertical resolution
        /// </summary>
        public void DecreaseOverviewVoltagePerTimeResolution()
        {
            // Steps the overview voltage per time scale back; the reset re-announces its brush.
            if (overviewVoltagePerTimeResolution.HasPredecessor)
            {
                overviewVoltagePerTimeResolution--;
                OnChanged(nameof(OverviewVoltagePerTimeResolution));
                ResetOverviewToDisplayedVoltagePerTime();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the selected parameters are from the voltage per time group.
        /// </summary>
        public bool IsVoltagePerTimeGroup => SweepAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.VoltagePerTime);

        /// <summary>
        /// Resets the overview to the displayed range of the selected parameter group.
        /// </summary>
        /// <value>
        /// The command to reset the overview range.
        /// </value>
        public ICommand CmdResetOverview { get; set; }

        /// <summary>
        /// Resets the zoom to the displayed range of the selected parameter group.
        /// </summary>
        /// <value>
        /// The command to reset the zoom range.
        /// </value>
        public ICommand CmdResetZoom { get; set; }

        /// <summary>
        /// Applies the zoom range of the selected parameter group to the overview.
        /// </summary>
        /// <value>
        /// The command to apply the zoom range to the overview.
        /// </value>
        public ICommand CmdApplyToOverview { get; set; }

        /// <summary>
        /// Gets the zoom multiple voltage time display resolution
        /// </summary>
        public string ZoomVoltageMultipleTimeResolution => zoomVoltageMultipleTimeResolution.ActualDescription;

        /// <summary>
        /// Increase the Zoom vertical resolution
        /// </summary>
        public void IncreaseZoomVoltageMultipleTimeResolution()
        {
            // Steps the zoom voltage multiple time scale forward; the range restarts at 0 up to
            // the new value.
            if (zoomVoltageMultipleTimeResolution.HasSuccessor)
            {
                zoomVoltageMultipleTimeResolution++;
                OnChanged(nameof(ZoomVoltageMultipleTimeResolution));
                ResetZoomToDisplayedVoltageMultipleTime();
            }
        }

        /// <summary>
        /// Decrease the Zoom vertical resolution
        /// </summary>
        public void DecreaseZoomVoltageMultipleTimeResolution()
        {
            // Steps the zoom voltage multiple time scale back; the range restarts at 0 up to the
            // new value.
            if (zoomVoltageMultipleTimeResolution.HasPredecessor)
            {
                zoomVoltageMultipleTimeResolution--;
                OnChanged(nameof(ZoomVoltageMultipleTimeResolution));
                ResetZoomToDisplayedVoltageMultipleTime();
            }
        }

        /// <summary>
        /// Gets the overview multiple voltage time  display resolution
        /// </summary>
        public string OverviewVoltageMultipleTimeResolution => overviewVoltageMultipleTimeResolution.ActualDescription;

        /// <summary>
        /// Increase the Overview vertical resolution
        /// </summary>
        public void IncreaseOverviewVoltageMultipleTimeResolution()
        {
            // Steps the overview voltage multiple time scale forward; the reset re-announces its
            // brush.
            if (overviewVoltageMultipleTimeResolution.HasSuccessor)
            {
                overviewVoltageMultipleTimeResolution++;
                OnChanged(nameof(OverviewVoltageMultipleTimeResolution));
                ResetOverviewToDisplayedVoltageMultipleTime();
            }
        }

        /// <summary>
        /// Decrease the Overview vertical resolution
        /// </summary>
        public void DecreaseOverviewVoltageMultipleTimeResolution()
        {
            // Steps the overview voltage multiple time scale back; the reset re-announces its
            // brush.
            if (overviewVoltageMultipleTimeResolution.HasPredecessor)
            {
                overviewVoltageMultipleTimeResolution--;
                OnChanged(nameof(OverviewVoltageMultipleTimeResolution));
                ResetOverviewToDisplayedVoltageMultipleTime();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the selected parameters are from the voltage multiple time group.
        /// </summary>
        public bool IsVoltageMultipleTimeGroup => SweepAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.VoltageMultipleTime);

        /// <summary>
        /// Sets the number of ROIs in the display config. If only one ROI is enabled, only the Min or Max parameters can be chosen.
        /// </summary>
        /// <param name="numberOfRois">The number of ROIs</param>
        public void SetNumberOfRois(int numberOfRois)
        {
            // Only availability flags change; the current selection is kept even if its entry
            // becomes unavailable.
            foreach (var parameter in parametersList)
            {
                // With more than one ROI every entry is available. With one ROI only entries whose
                // first parameter converts to an integer below 10 stay available; for example, an
                // entry whose first parameter converts to 12 is disabled. For two-parameter
                // entries only the first one is tested.
                parameter.IsAvailable = numberOfRois > 1 || (int)parameter.Parameters.First() < 10;
            }
        }
        #endregion
    }
}
