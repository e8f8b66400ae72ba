/*
 * Coordinates a PSTH analyzer display made of an overview grid of per-channel traces and a single
 * zoom chart that mirrors whichever trace was last selected in the overview. Display settings
 * supply resolution intervals for the X time axis and for the time, frequency and number value
 * axes; each resolution has its own default Y range and spinner state. The selected parameter set
 * decides which of these value groups is active, and that choice drives the reset and
 * apply-to-overview commands. Incoming data, layout changes and the latest timestamp are forwarded
 * to both children under one shared lock, while the offline flags let either chart stop following
 * new timestamps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using AlvaLio.PsthDisplay;
using AlvaLio.SpikeAnalyzerDisplay;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace AlvaLio.PsthDisplay
{
    using TimeResolutionInterval = AlvaLio.SpikeAnalyzerDisplay.TimeResolutionInterval;
    /// <summary>
    /// Owns the overview and zoom child view models and keeps the zoom chart in step with the
    /// overview selection, the shared maximum timestamp and the active parameter group.
    /// </summary>
    public class PsthAnalyzerDisplayViewModel : ViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Passed to the overview view model when it is built; it is not read anywhere else in this
        /// class.
        /// </summary>
        private readonly bool isTraceDisplay;
        /// <summary>
        /// Active parameter set. It is a private copy, so the combo-box setter can clear and refill
        /// it in place without touching the lists held in ParametersList.
        /// </summary>
        private List<EnPsthAnalyzerParameter> analyzerParameters;
        private PsthAnalyzerDisplaySettings displaySettings;
        /// <summary>
        /// Each entry pairs a label with its parameter set; the combo-box getter matches
        /// analyzerParameters against these sets element by element.
        /// </summary>
        private List<Tuple<string, List<EnPsthAnalyzerParameter>>> parametersList;
        /// <summary>
        /// Pre-trigger length in milliseconds, stored by SetPreTrigger and used as the negative
        /// lower bound of the default time ranges; it stays 0 until SetPreTrigger is called.
        /// </summary>
        private long preTrigger;
        /// <summary>
        /// Guards maxTimestamp and every sequence that touches both children together (data,
        /// layout, selection, clearing, X range). C# lock is re-entrant on the same thread, so the
        /// nested locks taken by CopyOverviewToZoom and the ZoomOffline setter do not deadlock.
        /// </summary>
        private readonly object testLock = new object();
        /// <summary>
        /// Only stored and announced here; no logic in this class reads it.
        /// </summary>
        private bool enableTracking;
        /// <summary>
        /// Latest timestamp, kept even while a chart is offline so it can be pushed to that chart
        /// when it goes back online.
        /// </summary>
        private long maxTimestamp;
        private LongTimeResolutionInterval overviewXTimeResolution;
        private LongTimeResolutionInterval zoomXTimeResolution;
        private TimeResolutionInterval zoomTimeResolution;
        private TimeResolutionInterval overviewTimeResolution;
        private FrequencyResolutionInterval zoomFrequencyResolution;
        private FrequencyResolutionInterval overviewFrequencyResolution;
        private NumberResolutionInterval zoomNumberResolution;
        private NumberResolutionInterval overviewNumberResolution;

        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// Starts with a fresh settings object; InitDisplay then fills in any defaults it lacks.
        /// </summary>
        public PsthAnalyzerDisplayViewModel(bool isTraceDisplay)
        {
            this.isTraceDisplay = isTraceDisplay;
            displaySettings = new PsthAnalyzerDisplaySettings();
            InitDisplay();
        }

        #endregion Constructor

        #region Constructor

        /// <summary>
        /// Uses the caller's settings object; it is kept as the field and its resolution objects
        /// are read into the fields below.
        /// </summary>
        public PsthAnalyzerDisplayViewModel(PsthAnalyzerDisplaySettings displaySettings, bool isTraceDisplay)
        {
            this.isTraceDisplay = isTraceDisplay;
            this.displaySettings = displaySettings;
            InitDisplay();
        }

        /// <summary>
        /// The order matters. Defaults are filled before the resolutions are read, and both
        /// children exist before AnalyzerParameters is assigned, because its setter calls
        /// SetParameters on them. ParametersList is also set before that assignment, since
        /// parametersList[0] is read from it.
        /// </summary>
        private void InitDisplay()
        {
            // Ensures every resolution property read below has a value before it is stored in a
            // field.
            displaySettings.SetDefaultValuesIfNull();

            overviewXTimeResolution = displaySettings.OverviewXTimeResolution;
            overviewTimeResolution = displaySettings.OverviewTimeResolution;
            overviewFrequencyResolution = displaySettings.OverviewFrequencyResolution;
            zoomXTimeResolution = displaySettings.ZoomXTimeResolution;
            zoomTimeResolution = displaySettings.ZoomTimeResolution;
            zoomFrequencyResolution = displaySettings.ZoomFrequencyResolution;
            zoomNumberResolution = displaySettings.ZoomNumberResolution;
            overviewNumberResolution = displaySettings.OverviewNumberResolution;
            PsthAnalyzerOverviewDisplayViewModel = new PsthAnalyzerOverviewDisplayViewModel(overviewXTimeResolution, isTraceDisplay);
            // Clicking a trace in the overview routes to OnOverviewEvtChannelDisplaySelected,
            // which loads that channel into the zoom chart.
            PsthAnalyzerOverviewDisplayViewModel.EvtChannelDisplaySelected += OnOverviewEvtChannelDisplaySelected;
            // The zoom axis label formatters are built from the zoom resolutions;
            // SetDisplaySettings rebuilds them when new settings arrive.
            PsthAnalyzerZoomDisplayViewModel = new PsthAnalyzerZoomDisplayViewModel(zoomXTimeResolution)
            {
                TimeAxisLabelFormatter = new SpikeAnalyzerDisplay.TimeAxisLabelFormatter(zoomTimeResolution),
                FrequencyAxisLabelFormatter = new FrequencyAxisLabelFormatter(zoomFrequencyResolution),
                NumberAxisLabelFormatter = new NumberAxisLabelFormatter(zoomNumberResolution)
            };

            // Three choices, each with a single parameter. The label is the combo-box text, and
            // the list is the value compared against the active set.
            ParametersList = new List<Tuple<string, List<EnPsthAnalyzerParameter>>>
            {
                Tuple.Create("Number Of Spikes", new List<EnPsthAnalyzerParameter>(new[] {EnPsthAnalyzerParameter.EnNOS })),
                Tuple.Create("Mean Spike Frequency", new List<EnPsthAnalyzerParameter>(new[] {EnPsthAnalyzerParameter.EnMSF })),
                Tuple.Create("Relative Time Of First Spike", new List<EnPsthAnalyzerParameter>(new[] {EnPsthAnalyzerParameter.EnRTOF }))
            };

            // Selects the first entry (number of spikes) by copying its list, so later in-place
            // edits of analyzerParameters leave the ParametersList entry unchanged.
            AnalyzerParameters = new List<EnPsthAnalyzerParameter>(parametersList[0].Item2);

            // Each command pairs a handler with a can-execute function that returns true.
            CmdResetOverview = new ActionCommand(ResetOverviewDisplay, CanExecuteResetDisplayRange);
            CmdResetZoom = new ActionCommand(ResetZoomDisplay, CanExecuteResetZoom);
            CmdApplyToOverview = new ActionCommand(ApplyZoomToOverview, CanExecuteApplyZoomChanges);
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Raises change notification on every assignment, even when the value is unchanged.
        /// </summary>
        public bool EnableTracking
        {
            get { return enableTracking; }
            set
            {
                enableTracking = value; 
                OnChanged(nameof(EnableTracking));
            }
        }
        /// <summary>
        /// Recomputed on each read, so it only refreshes in the UI when
        /// OnChanged(nameof(TimeSpinnerBackgroundBrush)) is raised. It is white when the overview
        /// has no valid view model or its time range is exactly 0 to the overview resolution's
        /// microsecond value, and yellow otherwise.
        /// </summary>
        public Brush TimeSpinnerBackgroundBrush
        {
            get
            {
                // HasAnyValidViewModel is checked first; the || short-circuits, so GetTimeRange is
                // only called when a valid view model exists.
                if (!PsthAnalyzerOverviewDisplayViewModel.HasAnyValidViewModel() ||
                    (PsthAnalyzerOverviewDisplayViewModel.GetTimeRange().Max == overviewTimeResolution.ActualValueInMicroSeconds &&
                    PsthAnalyzerOverviewDisplayViewModel.GetTimeRange().Min == 0.0))
                {
                    return new SolidColorBrush(Colors.White);
                }
                else
                {
                    return new SolidColorBrush(Colors.Yellow);
                }
            }
        }

        /// <summary>
        /// Same rule as the time brush, using the frequency range and the overview frequency
        /// resolution in hertz. For example, 0 to 100 Hz with a 100 Hz resolution gives white,
        /// while 0 to 50 Hz gives yellow.
        /// </summary>
        public Brush FrequencySpinnerBackgroundBrush
        {
            get
            {
                if (!PsthAnalyzerOverviewDisplayViewModel.HasAnyValidViewModel() ||
                    (PsthAnalyzerOverviewDisplayViewModel.GetFrequencyRange().Max == overviewFrequencyResolution.ActualValueInHertz &&
                    PsthAnalyzerOverviewDisplayViewModel.GetFrequencyRange().Min == 0.0))
                {
                    return new SolidColorBrush(Colors.White);
                }
                else
                {
                    return new SolidColorBrush(Colors.Yellow);
                }
            }
        }

        /// <summary>
        /// Same rule again for the number range, compared with the overview number resolution's
        /// ActualValue.
        /// </summary>
        public Brush NumberSpinnerBackgroundBrush
        {
            get
            {
                if (!PsthAnalyzerOverviewDisplayViewModel.HasAnyValidViewModel() ||
                    (PsthAnalyzerOverviewDisplayViewModel.GetNumberRange().Max == overviewNumberResolution.ActualValue &&
                    PsthAnalyzerOverviewDisplayViewModel.GetNumberRange().Min == 0.0))
                {
                    return new SolidColorBrush(Colors.White);
                }
                else
                {
                    return new SolidColorBrush(Colors.Yellow);
                }
            }
        }

        /// <summary>
        /// The stored value is read and written under testLock. The setter forwards it to each
        /// child only while that child is online. Assignments made while a child is offline are not
        /// lost, because the offline setters push the stored value back when they switch to false.
        /// </summary>
        public long MaxTimestamp
        {
            get
            {
                lock (testLock)
                {
                    return maxTimestamp;
                }
            }
            set 
            { 
                lock (testLock)
                {
                    maxTimestamp = value;
                }

                // Skipping the offline overview freezes its view at the last timestamp it
                // received.
                if (!OverviewOffline)
                {
                    PsthAnalyzerOverviewDisplayViewModel.MaxTimestamp = value;
                }

                if (!ZoomOffline)
                {
                    PsthAnalyzerZoomDisplayViewModel.MaxTimestamp = value;
                }
            }
        }

        /// <summary>
        /// The flag itself lives on the overview child. Switching it to false immediately sends the
        /// latest stored timestamp, so the overview catches up with data that arrived while it was
        /// frozen.
        /// </summary>
        public bool OverviewOffline
        {
            get { return PsthAnalyzerOverviewDisplayViewModel.OverviewOffline; }
            set
            {
                lock (testLock)
                {
                    PsthAnalyzerOverviewDisplayViewModel.OverviewOffline = value;
                    if (!value)
                    {
                        PsthAnalyzerOverviewDisplayViewModel.MaxTimestamp = maxTimestamp;
                    }
                }

                OnChanged(nameof(OverviewOffline));
            }
        }
        /// <summary>
        /// Mirrors OverviewOffline for the zoom child. Selecting a channel in the overview sets
        /// this to false, so the zoom resumes following timestamps.
        /// </summary>
        public bool ZoomOffline
        {
            get { return PsthAnalyzerZoomDisplayViewModel.ZoomOffline; }
            set
            {
                lock (testLock)
                {
                    PsthAnalyzerZoomDisplayViewModel.ZoomOffline = value;
                    if (!value)
                    {
                        PsthAnalyzerZoomDisplayViewModel.MaxTimestamp = maxTimestamp;
                    }
                }

                OnChanged(nameof(ZoomOffline));
            }
        }

        /// <summary>
        /// Private setter, so only InitDisplay fills the list; the notification lets the combo box
        /// pick up the entries.
        /// </summary>
        public List<Tuple<string, List<EnPsthAnalyzerParameter>>> ParametersList
        {
            get { return parametersList; }
            private set
            {
                parametersList = value;
                OnChanged(nameof(ParametersList));
            }
        }

        /// <summary>
        /// Write-only. It replaces the active set, passes it to both children, and notifies the
        /// combo-box selection and the three group flags that depend on it.
        /// </summary>
        public List<EnPsthAnalyzerParameter> AnalyzerParameters
        {
            set
            {
                analyzerParameters = value;
                PsthAnalyzerOverviewDisplayViewModel.SetParameters(analyzerParameters);
                PsthAnalyzerZoomDisplayViewModel.SetParameters(analyzerParameters);
                // Passed as a string literal; it must match the AnalyzerParametersForComboBox
                // property name for the binding to refresh.
                OnChanged("AnalyzerParametersForComboBox");
                OnChanged(nameof(IsTimeGroup));
                OnChanged(nameof(IsFrequencyGroup));
                OnChanged(nameof(IsNumberGroup));
            }
        }

        /// <summary>
        /// The getter returns the ParametersList entry whose list equals the active set element by
        /// element, or null when none matches. The setter copies the chosen values into the
        /// existing analyzerParameters list rather than replacing it.
        /// </summary>
        public List<EnPsthAnalyzerParameter> AnalyzerParametersForComboBox
        {
            get
            {
                return parametersList.FirstOrDefault(p => p.Item2.SequenceEqual(analyzerParameters))?.Item2;
            }
            set
            {
                // Clearing before the loop is safe because analyzerParameters is a copy. If it
                // were the same list as value, Clear would empty value and the loop would add
                // nothing.
                analyzerParameters.Clear();

                foreach (EnPsthAnalyzerParameter parameter in value)
                {
                    analyzerParameters.Add(parameter);
                }

                // Unlike the AnalyzerParameters setter, this one does not raise
                // AnalyzerParametersForComboBox, since the change came from the combo box itself.
                PsthAnalyzerOverviewDisplayViewModel.SetParameters(analyzerParameters);
                PsthAnalyzerZoomDisplayViewModel.SetParameters(analyzerParameters);
                OnChanged(nameof(IsTimeGroup));
                OnChanged(nameof(IsFrequencyGroup));
                OnChanged(nameof(IsNumberGroup));
            }
        }

        /// <summary>
        /// Resets the overview to default time/frequency min/max values.
        /// </summary>
        public ICommand CmdResetOverview { get; set; }

        /// <summary>
        /// Resets the zoom to default time/frequency min/max values.
        /// </summary>
        public ICommand CmdResetZoom { get; set; }

        /// <summary>
        /// Applies the current zoom to all active overview display models of the same group (time or frequency), changing their min/max value depending on enum.
        /// </summary>
        public ICommand CmdApplyToOverview { get; set; }

        /// <summary>
        /// Both children are created in InitDisplay, and nearly every member here dereferences them
        /// without a null check, so they must not be replaced with null.
        /// </summary>
        public PsthAnalyzerOverviewDisplayViewModel PsthAnalyzerOverviewDisplayViewModel { get; set; }
        public PsthAnalyzerZoomDisplayViewModel PsthAnalyzerZoomDisplayViewModel { get; set; }

        #endregion Public Properties

        #region Commands

        /// <summary>
        /// This function returns true or false for the 'Reset' command. Resetting the overview or zoom min/max range is always possible, so this function always returns true.
        /// MISC null prevents a weird Binding error.
        /// </summary>
        /// <param name="misc"></param>
        /// <returns>Returns true.</returns>
        private bool CanExecuteResetDisplayRange(object misc)
        {
            // Always true, so the reset-overview button is always enabled.
            return true;
        }

        /// <summary>
        /// Resets the overview chart using the default values. Default values depend on the selected parameter group (time, frequency).
        /// MISC null prevents a weird Binding error.
        /// </summary>
        /// <param name="misc"></param>
        private void ResetOverviewDisplay(object misc)
        {
            // The groups are tested in the order time, frequency, number, and only the first match
            // is reset. When no group matches, nothing changes.
            if (IsTimeGroup)
            {
                SetOverviewTimeDefaultRange();
            }
            else if (IsFrequencyGroup)
            {
                SetOverviewFrequencyDefaultRange();
            }
            else if (IsNumberGroup)
            {
                SetOverviewNumberDefaultRange();
            }
        }

        /// <summary>
        /// This function returns true or false for the 'ResetZoom' command. Resetting the overview or zoom min/max range is always possible, so this function always returns true.
        /// MISC null prevents a weird Binding error.
        /// </summary>
        /// <param name="misc"></param>
        /// <returns>Returns true.</returns>
        private bool CanExecuteResetZoom(object misc)
        {
            // Always true, so the reset-zoom button is always enabled.
            return true;
        }

        /// <summary>
        /// Resets the zoom chart using the default values. Default values depend on the selected parameter group (time, frequency).
        /// MISC null prevents a weird Binding error.
        /// </summary>
        /// <param name="misc"></param>
        private void ResetZoomDisplay(object misc)
        {
            // Same order of checks as ResetOverviewDisplay, applied to the zoom chart's default
            // ranges and axis descriptions.
            if (IsTimeGroup)
            {
                SetZoomTimeDefaultRange();
            }
            else if (IsFrequencyGroup)
            {
                SetZoomFrequencyDefaultRange();
            }
            else if (IsNumberGroup) {
                SetZoomNumberDefaultRange();
            }
        }

        /// <summary>
        /// This function returns true or false for the 'ApplyToOverview' command. Applying the zoom to the overview is always possible, so this function always returns true.
        /// MISC null prevents a weird Binding error.
        /// </summary>
        /// <param name="misc"></param>
        /// <returns>Returns true.</returns>
        private bool CanExecuteApplyZoomChanges(object misc)
        {
            // Always true, so the apply button is always enabled.
            return true;
        }

        /// <summary>
        /// Applies the zoom changes to the overview display. Only correct if current display group is identical to the overview group.
        /// </summary>
        /// <param name="misc">MISC null prevents a weird Binding error.</param>
        private void ApplyZoomToOverview(object misc)
        {
            // Copies the zoom chart's current range for the first matching group onto the
            // overview, converted to double. It then notifies that group's brush, which turns
            // yellow unless the copied range equals the default 0-to-resolution range.
            if (IsTimeGroup)
            {
                PsthAnalyzerOverviewDisplayViewModel.SetTimeRange((double)PsthAnalyzerZoomDisplayViewModel.TimeRange.Min, (double)PsthAnalyzerZoomDisplayViewModel.TimeRange.Max);
                OnChanged(nameof(TimeSpinnerBackgroundBrush));
            }
            else if (IsFrequencyGroup)
            {
                PsthAnalyzerOverviewDisplayViewModel.SetFrequencyRange((double)PsthAnalyzerZoomDisplayViewModel.FrequencyRange.Min, (double)PsthAnalyzerZoomDisplayViewModel.FrequencyRange.Max);
                OnChanged(nameof(FrequencySpinnerBackgroundBrush));
            }
            else if (IsNumberGroup)
            {
                PsthAnalyzerOverviewDisplayViewModel.SetNumberRange((double)PsthAnalyzerZoomDisplayViewModel.NumberRange.Min, (double)PsthAnalyzerZoomDisplayViewModel.NumberRange.Max);
                OnChanged(nameof(NumberSpinnerBackgroundBrush));
            }
        }

        #endregion Commands

        #region Helper

        /// <summary>
        /// Runs on EvtChannelDisplaySelected. It deselects the trace the zoom was showing, selects
        /// the clicked one, copies its series into the zoom, and takes over the zoom's identity,
        /// name and visibility. All of this runs under testLock so incoming data cannot interleave
        /// with the switch.
        /// </summary>
        private void OnOverviewEvtChannelDisplaySelected(DisplayIdent displayIdent)
        {
            lock (testLock)
            {
                // With no previous zoom channel (DisplayIdent null), there is nothing to deselect.
                if (PsthAnalyzerZoomDisplayViewModel.DisplayIdent != null)
                {
                    PsthAnalyzerTraceDisplayViewModel oldTraceViewModel = PsthAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(PsthAnalyzerZoomDisplayViewModel.DisplayIdent);

                    if (oldTraceViewModel != null)
                    {
                        oldTraceViewModel.Selected = false;
                    }
                }
                PsthAnalyzerTraceDisplayViewModel newTraceViewModel = PsthAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);

                newTraceViewModel.Selected = true;

                // The data is copied before DisplayIdent changes. From the moment the ident is
                // set, AddParameterData starts appending the new channel's data to the zoom.
                CopyOverviewToZoom(newTraceViewModel);
                
                PsthAnalyzerZoomDisplayViewModel.DisplayIdent = newTraceViewModel.DisplayIdent;
                PsthAnalyzerZoomDisplayViewModel.DisplayName = newTraceViewModel.DisplayName;
                PsthAnalyzerZoomDisplayViewModel.Visibility = newTraceViewModel.Visibility;
                // Brings the zoom back online, which also pushes the latest stored timestamp to
                // it.
                ZoomOffline = false;
            }
        }

        /// <summary>
        /// Clears the zoom first, so the selected trace's series replace the previous channel's
        /// series instead of being added to them.
        /// </summary>
        private void CopyOverviewToZoom(PsthAnalyzerTraceDisplayViewModel newTraceViewModel)
        {
            lock (testLock)
            {
                PsthAnalyzerZoomDisplayViewModel.ClearAllData();
                PsthAnalyzerZoomDisplayViewModel.CopyData(newTraceViewModel.RenderableSeriesViewModels);
            }
        }

        /// <summary>
        /// The default time range runs from minus the pre-trigger, converted from milliseconds to
        /// microseconds, up to the overview resolution's microsecond value. For example, a
        /// pre-trigger of 50 ms with a 200000 µs resolution gives -50000 to 200000.
        /// </summary>
        private void SetOverviewTimeDefaultRange()
        {
            PsthAnalyzerOverviewDisplayViewModel.SetTimeRange(-(preTrigger * 1000), overviewTimeResolution.ActualValueInMicroSeconds);
            // Notifies the brush because its white or yellow state depends on this range.
            OnChanged(nameof(TimeSpinnerBackgroundBrush));
        }

        /// <summary>
        /// Same range rule as the overview, using the zoom resolution; it also updates the zoom
        /// axis caption to that resolution's unit.
        /// </summary>
        private void SetZoomTimeDefaultRange()
        {
            PsthAnalyzerZoomDisplayViewModel.SetTimeRange(-(preTrigger * 1000), zoomTimeResolution.ActualValueInMicroSeconds);
            PsthAnalyzerZoomDisplayViewModel.TimeAxisDescription = zoomTimeResolution.ActualUnit;
        }

        /// <summary>
        /// The frequency default always starts at 0 and ends at the resolution's value in hertz.
        /// </summary>
        private void SetOverviewFrequencyDefaultRange()
        {
            this.PsthAnalyzerOverviewDisplayViewModel.SetFrequencyRange(0.0, overviewFrequencyResolution.ActualValueInHertz);
            OnChanged(nameof(FrequencySpinnerBackgroundBrush));
        }

        private void SetZoomFrequencyDefaultRange()
        {
            PsthAnalyzerZoomDisplayViewModel.SetFrequencyRange(0.0, zoomFrequencyResolution.ActualValueInHertz);
            PsthAnalyzerZoomDisplayViewModel.FrequencyAxisDescription = zoomFrequencyResolution.ActualUnit;
        }

        /// <summary>
        /// The number default runs from 0 to the resolution's ActualValue.
        /// </summary>
        private void SetOverviewNumberDefaultRange()
        {
            this.PsthAnalyzerOverviewDisplayViewModel.SetNumberRange(0.0, overviewNumberResolution.ActualValue);
            OnChanged(nameof(NumberSpinnerBackgroundBrush));
        }

        private void SetZoomNumberDefaultRange()
        {
            PsthAnalyzerZoomDisplayViewModel.SetNumberRange(0.0, zoomNumberResolution.ActualValue);
            PsthAnalyzerZoomDisplayViewModel.NumberAxisDescription = zoomNumberResolution.ActualUnit;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The overview receives every event's data. The zoom receives only the entry whose key
        /// equals the zoomed channel's HardwareID, and nothing when no channel is zoomed or this
        /// batch has no entry for it.
        /// </summary>
        public void AddParameterData(Dictionary<int, PsthAnalyzerData> analyzerDataPerEvent)
        {
            lock (testLock)
            {
                PsthAnalyzerOverviewDisplayViewModel.AddParameterData(analyzerDataPerEvent);

                if (PsthAnalyzerZoomDisplayViewModel.DisplayIdent != null)
                {
                    if (analyzerDataPerEvent.TryGetValue(PsthAnalyzerZoomDisplayViewModel.DisplayIdent.HardwareID, out var psthAnalyzerData))
                    {
                        PsthAnalyzerZoomDisplayViewModel.AddParameterData(psthAnalyzerData);
                    }
                }
            }
        }

        /// <summary>
        /// Each resolution field is assigned before the helper that reads it, so every range is
        /// computed from the new settings. The X-range helpers read the children's MaxTimestamp,
        /// which must already be current. The label formatters are rebuilt at the end because they
        /// were created from the previous zoom resolutions.
        /// </summary>
        public void SetDisplaySettings(PsthAnalyzerDisplaySettings psthAnalyzerDisplaySettings)
        {
            displaySettings = psthAnalyzerDisplaySettings;
            overviewXTimeResolution = displaySettings.OverviewXTimeResolution;
            PsthAnalyzerOverviewDisplayViewModel.TimeResolutionInterval = overviewXTimeResolution;
            SetOverviewXAxisMaximumRangeFromTimeRange();
            zoomXTimeResolution = displaySettings.ZoomXTimeResolution;
            PsthAnalyzerZoomDisplayViewModel.TimeResolutionInterval = zoomXTimeResolution;
            SetXAxisMaximumRangeFromTimeRange();
            overviewTimeResolution = displaySettings.OverviewTimeResolution;
            SetOverviewTimeDefaultRange();
            overviewFrequencyResolution = displaySettings.OverviewFrequencyResolution;
            SetOverviewFrequencyDefaultRange();
            overviewNumberResolution = displaySettings.OverviewNumberResolution;
            SetOverviewNumberDefaultRange();
            zoomTimeResolution = displaySettings.ZoomTimeResolution;
            SetZoomTimeDefaultRange();
            zoomFrequencyResolution = displaySettings.ZoomFrequencyResolution;
            SetZoomFrequencyDefaultRange();
            zoomNumberResolution = displaySettings.ZoomNumberResolution;
            SetZoomNumberDefaultRange();
            PsthAnalyzerZoomDisplayViewModel.TimeAxisLabelFormatter = new SpikeAnalyzerDisplay.TimeAxisLabelFormatter(zoomTimeResolution);
            PsthAnalyzerZoomDisplayViewModel.FrequencyAxisLabelFormatter = new FrequencyAxisLabelFormatter(zoomFrequencyResolution);
            PsthAnalyzerZoomDisplayViewModel.NumberAxisLabelFormatter = new NumberAxisLabelFormatter(zoomNumberResolution);
        }

        /// <summary>
        /// Deselects the zoomed trace, applies the new layout to the overview, and then looks for
        /// the trace at the same array index, row and column. If one is found, the zoom reloads
        /// from it and the method returns early. Otherwise the zoom is cleared, its ident is set to
        /// null and it is collapsed.
        /// </summary>
        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            lock (testLock)
            {
                if (PsthAnalyzerZoomDisplayViewModel.DisplayIdent != null)
                {
                    PsthAnalyzerTraceDisplayViewModel oldTraceViewModel = PsthAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(PsthAnalyzerZoomDisplayViewModel.DisplayIdent);

                    if (oldTraceViewModel != null)
                    {
                        oldTraceViewModel.Selected = false;
                    }
                }

                PsthAnalyzerOverviewDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
                // Recomputed here because the overview view model has just been given the new
                // layout.
                SetOverviewXAxisMaximumRangeFromTimeRange();

                if (PsthAnalyzerZoomDisplayViewModel.DisplayIdent != null)
                {
                    // The lookup uses the old position rather than the old ident, so the zoom
                    // follows the same grid cell in the new layout.
                    PsthAnalyzerTraceDisplayViewModel newTraceViewModel = PsthAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(arrayIndex, PsthAnalyzerZoomDisplayViewModel.DisplayIdent.DisplayRow, PsthAnalyzerZoomDisplayViewModel.DisplayIdent.DisplayColumn);

                    if (newTraceViewModel != null)
                    {
                        newTraceViewModel.Selected = true;
                        CopyOverviewToZoom(newTraceViewModel);
                        PsthAnalyzerZoomDisplayViewModel.DisplayIdent = newTraceViewModel.DisplayIdent;
                        PsthAnalyzerZoomDisplayViewModel.DisplayName = newTraceViewModel.DisplayName;
                        PsthAnalyzerZoomDisplayViewModel.Visibility = newTraceViewModel.Visibility;
                        SetXAxisMaximumRangeFromTimeRange();
                        return;
                    }
                }

                // Reached when no channel was zoomed or its cell no longer exists. Setting
                // DisplayIdent to null also stops AddParameterData from feeding the zoom.
                PsthAnalyzerZoomDisplayViewModel.ClearAllData();
                PsthAnalyzerZoomDisplayViewModel.DisplayIdent = null;
                PsthAnalyzerZoomDisplayViewModel.DisplayName = string.Empty;
                PsthAnalyzerZoomDisplayViewModel.Visibility = Visibility.Collapsed;
            }
        }

        public void ClearAllData()
        {
            lock (testLock)
            {
                PsthAnalyzerOverviewDisplayViewModel.ClearAllData();
                PsthAnalyzerZoomDisplayViewModel.ClearAllData();
            }
        }

        /// <summary>
        /// Exposes the overview X window as a description string for binding. The setter ignores
        /// any string that ContainsDescription rejects; otherwise it selects that range and
        /// recomputes the overview X axis.
        /// </summary>
        public string OverviewXTimeResolution
        {
            get
            {
                return overviewXTimeResolution.ActualDescription;
            }
            set
            {
                if (overviewXTimeResolution.ContainsDescription(value))
                {
                    overviewXTimeResolution.SelectTimeRange(value);
                    SetOverviewXAxisMaximumRangeFromTimeRange();
                    OnChanged(nameof(OverviewXTimeResolution));
                }
            }
        }

        /// <summary>
        /// Applies the same explicit X range to the overview and the zoom, bypassing the
        /// maximum-timestamp window logic.
        /// </summary>
        public void SetXAxisRange(double from, double to)
        {
            PsthAnalyzerOverviewDisplayViewModel.SetXAxisRange(from, to);
            PsthAnalyzerZoomDisplayViewModel.SetXAxisRange(from, to);
        }

        /// <summary>
        /// Shows a window one resolution wide that ends at the later of the latest timestamp and
        /// the window width, with the timestamp divided by 1,000,000 to get seconds. For example, a
        /// timestamp of 12500000 with a 10 s window gives 2.5 to 12.5 s, while 3000000 gives 0 to
        /// 10 s, so the window never starts below 0.
        /// </summary>
        private void SetOverviewXAxisMaximumRangeFromTimeRange()
        {
            lock (testLock)
            {
                double seconds = PsthAnalyzerOverviewDisplayViewModel.MaxTimestamp / 1000000.0;
                PsthAnalyzerOverviewDisplayViewModel.SetXAxisRange(Math.Max(seconds, overviewXTimeResolution.ActualValueInSecondsD) - overviewXTimeResolution.ActualValueInSecondsD, Math.Max(seconds, overviewXTimeResolution.ActualValueInSecondsD));
            }
        }

        /// <summary>
        /// Same window rule as SetOverviewXAxisMaximumRangeFromTimeRange, applied to the zoom chart
        /// with the zoom X resolution and the zoom child's own MaxTimestamp.
        /// </summary>
        private void SetXAxisMaximumRangeFromTimeRange()
        {
            lock (testLock)
            {
                double seconds = PsthAnalyzerZoomDisplayViewModel.MaxTimestamp / 1000000.0;
                PsthAnalyzerZoomDisplayViewModel.SetXAxisRange(Math.Max(seconds, zoomXTimeResolution.ActualValueInSecondsD) - zoomXTimeResolution.ActualValueInSecondsD, Math.Max(seconds, zoomXTimeResolution.ActualValueInSecondsD));
            }
        }

        /// <summary>
        /// Lists every description that the OverviewXTimeResolution setter will accept.
        /// </summary>
        public List<string> OverviewXTimeResolutionList
        {
            get
            {
                return overviewXTimeResolution.GetAllDescriptions();
            }
        }

        /// <summary>
        /// Zoom counterpart of OverviewXTimeResolution: an unknown description is ignored, and a
        /// valid one selects that range and recomputes the zoom X window.
        /// </summary>
        public string ZoomXTimeResolution
        {
            get
            {
                return zoomXTimeResolution.ActualDescription;
            }
            set
            {
                if (zoomXTimeResolution.ContainsDescription(value))
                {
                    zoomXTimeResolution.SelectTimeRange(value);
                    SetXAxisMaximumRangeFromTimeRange();
                    OnChanged(nameof(ZoomXTimeResolution));
                }
            }
        }

        public List<string> ZoomXTimeResolutionList
        {
            get
            {
                return zoomXTimeResolution.GetAllDescriptions();
            }
        }

        /// <summary>
        /// Read-only; it changes only through IncreaseZoomTimeResolution and
        /// DecreaseZoomTimeResolution.
        /// </summary>
        public string ZoomTimeResolution
        {
            get
            {
                return zoomTimeResolution.ActualDescription;
            }
        }

        /// <summary>
        /// Steps to the next resolution only when one exists, so calling it at the last step does
        /// nothing. The default zoom time range is re-applied afterwards, which discards any manual
        /// zoom range.
        /// </summary>
        public void IncreaseZoomTimeResolution()
        {
            if (zoomTimeResolution.HasSuccessor)
            {
                zoomTimeResolution++;
                OnChanged(nameof(ZoomTimeResolution));
                SetZoomTimeDefaultRange();
            }
        }

        /// <summary>
        /// Mirrors IncreaseZoomTimeResolution, stepping back only when a predecessor exists.
        /// </summary>
        public void DecreaseZoomTimeResolution()
        {
            if (zoomTimeResolution.HasPredecessor)
            {
                zoomTimeResolution--;
                OnChanged(nameof(ZoomTimeResolution));
                SetZoomTimeDefaultRange();
            }
        }

        public string OverviewTimeResolution
        {
            get
            {
                return overviewTimeResolution.ActualDescription;
            }
        }

        /// <summary>
        /// Steps the overview time resolution, resets the overview time range and refreshes the
        /// time brush through SetOverviewTimeDefaultRange.
        /// </summary>
        public void IncreaseOverviewTimeResolution()
        {
            if (overviewTimeResolution.HasSuccessor)
            {
                overviewTimeResolution++;
                OnChanged(nameof(OverviewTimeResolution));
                SetOverviewTimeDefaultRange();
            }
        }

        /// <summary>
        /// Mirrors IncreaseOverviewTimeResolution, stepping back only when a predecessor exists.
        /// </summary>
        public void DecreaseOverviewTimeResolution()
        {
            if (overviewTimeResolution.HasPredecessor)
            {
                overviewTimeResolution--;
                OnChanged(nameof(OverviewTimeResolution));
                SetOverviewTimeDefaultRange();
            }
        }

        /// <summary>
        /// Evaluated on every read from the active set, so the AnalyzerParameters and combo-box
        /// setters raise its change notification themselves.
        /// </summary>
        public bool IsTimeGroup => PsthAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Time);

        public string ZoomFrequencyResolution
        {
            get
            {
                return zoomFrequencyResolution.ActualDescription;
            }
        }

        /// <summary>
        /// Same stepping pattern for the zoom frequency resolution; the zoom frequency range is
        /// reset to 0 up to the new value in hertz.
        /// </summary>
        public void IncreaseZoomFrequencyResolution()
        {
            if (zoomFrequencyResolution.HasSuccessor)
            {
                zoomFrequencyResolution++;
                OnChanged(nameof(ZoomFrequencyResolution));
                SetZoomFrequencyDefaultRange();
            }
        }

        public void DecreaseZoomFrequencyResolution()
        {
            if (zoomFrequencyResolution.HasPredecessor)
            {
                zoomFrequencyResolution--;
                OnChanged(nameof(ZoomFrequencyResolution));
                SetZoomFrequencyDefaultRange();
            }
        }

        public string OverviewFrequencyResolution
        {
            get
            {
                return overviewFrequencyResolution.ActualDescription;
            }
        }

        /// <summary>
        /// Same stepping pattern for the overview frequency resolution, which also refreshes its
        /// spinner brush.
        /// </summary>
        public void IncreaseOverviewFrequencyResolution()
        {
            if (overviewFrequencyResolution.HasSuccessor)
            {
                overviewFrequencyResolution++;
                OnChanged(nameof(OverviewFrequencyResolution));
                SetOverviewFrequencyDefaultRange();
            }
        }

        public void DecreaseOverviewFrequencyResolution()
        {
            if (overviewFrequencyResolution.HasPredecessor)
            {
                overviewFrequencyResolution--;
                OnChanged(nameof(OverviewFrequencyResolution));
                SetOverviewFrequencyDefaultRange();
            }
        }

        public bool IsFrequencyGroup => PsthAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Frequency);

        public string ZoomNumberResolution
        {
            get
            {
                return zoomNumberResolution.ActualDescription;
            }
        }

        /// <summary>
        /// Same stepping pattern for the zoom number resolution and its default range.
        /// </summary>
        public void IncreaseZoomNumberResolution()
        {
            if (zoomNumberResolution.HasSuccessor)
            {
                zoomNumberResolution++;
                OnChanged(nameof(ZoomNumberResolution));
                SetZoomNumberDefaultRange();
            }
        }

        public void DecreaseZoomNumberResolution()
        {
            if (zoomNumberResolution.HasPredecessor)
            {
                zoomNumberResolution--;
                OnChanged(nameof(ZoomNumberResolution));
                SetZoomNumberDefaultRange();
            }
        }

        public string OverviewNumberResolution
        {
            get
            {
                return overviewNumberResolution.ActualDescription;
            }
        }

        /// <summary>
        /// Same stepping pattern for the overview number resolution, which also refreshes its
        /// spinner brush.
        /// </summary>
        public void IncreaseOverviewNumberResolution()
        {
            if (overviewNumberResolution.HasSuccessor)
            {
                overviewNumberResolution++;
                OnChanged(nameof(OverviewNumberResolution));
                SetOverviewNumberDefaultRange();
            }
        }

        public void DecreaseOverviewNumberResolution()
        {
            if (overviewNumberResolution.HasPredecessor)
            {
                overviewNumberResolution--;
                OnChanged(nameof(OverviewNumberResolution));
                SetOverviewNumberDefaultRange();
            }
        }

        public bool IsNumberGroup => PsthAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Number);

        /// <summary>
        /// Stores the pre-trigger in milliseconds and moves only the lower time bound of both
        /// charts to its negative value in microseconds. For example, 20 ms gives -20000. Later
        /// default resets reuse the stored value.
        /// </summary>
        public void SetPreTrigger(long preInMilliSec)
        {
            preTrigger = preInMilliSec;
            PsthAnalyzerOverviewDisplayViewModel.SetTimeRangeMin(-(preInMilliSec * 1000));
            PsthAnalyzerZoomDisplayViewModel.SetTimeRangeMin(-(preInMilliSec * 1000));
        }

        #endregion
    }
}
