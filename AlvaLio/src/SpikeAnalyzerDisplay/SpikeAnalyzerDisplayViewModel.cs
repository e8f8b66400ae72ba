/*
 * Coordinates a two-level spike-analyzer display: an overview grid of per-electrode traces and a
 * zoom view for one selected trace. Incoming data and the latest timestamp go through this class
 * to both child view models. A shared lock serializes data, layout and selection changes against
 * each other. Resolution steps chosen in the UI or taken from display settings decide the overview
 * and zoom axis ranges. The selected parameter set decides whether reset and apply commands act on
 * the time, frequency or number axis. InitDisplay must run from a constructor before any member
 * that touches the child view models.
 */
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using GalteLio.Parameter;
using CaldaNor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WpfTools.MVVM;

namespace AlvaLio.SpikeAnalyzerDisplay
{
    public class SpikeAnalyzerDisplayViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Passed only to the overview view model's constructor, to choose between a trace display
        /// and a time stamp variable group.
        /// </summary>
        private readonly bool isTraceDisplay;
        /// <summary>
        /// Working parameter set shared by both child view models. The combo-box setter refills it
        /// in place instead of replacing it.
        /// </summary>
        private List<EnAllSpikeAnalyzerParameter> analyzerParameters;
        /// <summary>
        /// Source of the initial resolutions and of any later ones applied through
        /// SetDisplaySettings.
        /// </summary>
        private SpikeAnalyzerDisplaySettings displaySettings;
        /// <summary>
        /// Combo-box entries, each pairing a label with its parameter list. InitDisplay builds one
        /// entry for each parameter it is given.
        /// </summary>
        private List<Tuple<string, List<EnAllSpikeAnalyzerParameter>>> parametersList;
        /// <summary>
        /// When true, selecting a trace puts the zoom view back online so it follows the newest
        /// timestamp instead of copying the trace's x range.
        /// </summary>
        private bool enableTracking;
        /// <summary>
        /// Latest timestamp reported to this view model, kept so an offline child view can catch up
        /// once it goes back online.
        /// </summary>
        private long maxTimestamp;
        /// <summary>
        /// The two X resolutions set the width of the horizontal time window, in seconds, for the
        /// overview and for the zoom view.
        /// </summary>
        private LongTimeResolutionInterval overviewXTimeResolution;
        private LongTimeResolutionInterval zoomXTimeResolution;
        /// <summary>
        /// The remaining resolutions set the vertical axis range for the time, frequency and number
        /// display groups, one pair each for zoom and overview.
        /// </summary>
        private TimeResolutionInterval zoomTimeResolution;
        private TimeResolutionInterval overviewTimeResolution;
        private FrequencyResolutionInterval zoomFrequencyResolution;
        private FrequencyResolutionInterval overviewFrequencyResolution;
        private NumberResolutionInterval zoomNumberResolution;
        private NumberResolutionInterval overviewNumberResolution;

        /// <summary>
        /// Serializes data insertion, selection, layout changes and timestamp updates, which all
        /// reach into the same child view models.
        /// </summary>
        private readonly object testLock = new object();

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the SpikeAnalyzerDisplayViewModel class.
        /// </summary>
        /// <param name="isTraceDisplay">Determines if a trace is displayed or a time stamp variable group</param>
        public SpikeAnalyzerDisplayViewModel(bool isTraceDisplay)
        {
            // Builds a display with new default settings and a single spike parameter, so the
            // parameters list has exactly one entry.
            this.isTraceDisplay = isTraceDisplay;
            displaySettings = new SpikeAnalyzerDisplaySettings();

            List<EnAllSpikeAnalyzerParameter> defaultParameters = new List<EnAllSpikeAnalyzerParameter>()
            {
                EnAllSpikeAnalyzerParameter.SPIKE_ANALYZER_SPIKE
            };
            InitDisplay(defaultParameters);
        }

        /// <summary>
        /// The settings object passed here is used as is, so the defaulting call in InitDisplay
        /// runs on the caller's own instance.
        /// </summary>
        public SpikeAnalyzerDisplayViewModel(List<EnAllSpikeAnalyzerParameter> parameter, SpikeAnalyzerDisplaySettings displaySettings, bool isTraceDisplay)
        {
            this.displaySettings = displaySettings;
            this.isTraceDisplay = isTraceDisplay;
            InitDisplay(parameter);
        }

        #endregion Constructor

        #region Properties


        /// <summary>
        /// Read by EvtChannelDisplaySelected to decide whether a newly selected trace puts the zoom
        /// view online or only takes over the trace's x range.
        /// </summary>
        public bool EnableTracking
        {
            get { return enableTracking; }
            set
            {
                enableTracking = value;
                OnChanged("EnableTracking");
            }
        }

        /// <summary>
        /// Yellow signals that the overview's time range is no longer the full range from zero to
        /// the current overview resolution. White means it is at the full range, or that no valid
        /// overview exists.
        /// </summary>
        public Brush TimeSpinnerBackgroundBrush
        {
            get
            {
                if (SpikeAnalyzerOverviewDisplayViewModel.HasAnyValidViewModel())
                {
                    // Example: with a resolution of 1000 µs, a range of 0 to 1000 stays white,
                    // while 0 to 500 or 100 to 1000 turns yellow.
                    if ((SpikeAnalyzerOverviewDisplayViewModel.GetTimeRange().Min != 0.0) ||
                        (SpikeAnalyzerOverviewDisplayViewModel.GetTimeRange().Max !=
                         overviewTimeResolution.ActualValueInMicroSeconds))
                    {
                        return new SolidColorBrush(Colors.Yellow);
                    }
                }

                return new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Same rule as the time brush, applied to the frequency range in hertz.
        /// </summary>
        public Brush FrequencySpinnerBackgroundBrush
        {
            get
            {
                if (SpikeAnalyzerOverviewDisplayViewModel.HasAnyValidViewModel())
                {
                    if ((SpikeAnalyzerOverviewDisplayViewModel.GetFrequencyRange().Min != 0.0) ||
                        (SpikeAnalyzerOverviewDisplayViewModel.GetFrequencyRange().Max !=
                         overviewFrequencyResolution.ActualValueInHertz))
                    {
                        return new SolidColorBrush(Colors.Yellow);
                    }
                }

                return new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Same rule as the time brush, applied to the number range.
        /// </summary>
        public Brush NumberSpinnerBackgroundBrush
        {
            get
            {
                if (SpikeAnalyzerOverviewDisplayViewModel.HasAnyValidViewModel())
                {
                    if ((SpikeAnalyzerOverviewDisplayViewModel.GetNumberRange().Min != 0.0) ||
                        (SpikeAnalyzerOverviewDisplayViewModel.GetNumberRange().Max !=
                         overviewNumberResolution.ActualValue))
                    {
                        return new SolidColorBrush(Colors.Yellow);
                    }
                }

                return new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Reads and writes of the stored value go under the lock. Forwarding to the child view
        /// models happens outside it.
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
                // A child in offline mode keeps its old timestamp and so stops scrolling. The
                // stored value is pushed to it when it goes back online.
                if (!OverviewOffline)
                {
                    SpikeAnalyzerOverviewDisplayViewModel.MaxTimestamp = value;
                }
                if (!ZoomOffline)
                {
                    SpikeAnalyzerZoomDisplayViewModel.MaxTimestamp = value;
                }
            }
        }

        /// <summary>
        /// The flag lives in the overview view model. This property only forwards it.
        /// </summary>
        public bool OverviewOffline
        {
            get { return SpikeAnalyzerOverviewDisplayViewModel.OverviewOffline; }
            set
            {
                lock (testLock)
                {
                    SpikeAnalyzerOverviewDisplayViewModel.OverviewOffline = value;
                    // Going back online right away applies the newest timestamp kept in
                    // maxTimestamp, so the overview catches up without waiting for the next
                    // update.
                    if (!value)
                    {
                        SpikeAnalyzerOverviewDisplayViewModel.MaxTimestamp = maxTimestamp;
                    }
                }

                OnChanged("OverviewOffline");
            }
        }

        /// <summary>
        /// Zoom counterpart of OverviewOffline. It is also set from EvtChannelDisplaySelected while
        /// the lock is held, which works because a C# lock can be re-entered on the same thread.
        /// </summary>
        public bool ZoomOffline
        {
            get { return SpikeAnalyzerZoomDisplayViewModel.ZoomOffline; }
            set
            {
                lock (testLock)
                {
                    SpikeAnalyzerZoomDisplayViewModel.ZoomOffline = value;
                    if (!value)
                    {
                        SpikeAnalyzerZoomDisplayViewModel.MaxTimestamp = maxTimestamp;
                    }
                }

                OnChanged("ZoomOffline");
            }
        }


        public List<Tuple<string, List<EnAllSpikeAnalyzerParameter>>> ParametersList
        {
            get => parametersList;
            private set
            {
                parametersList = value;
                OnChanged("ParametersList");
            }
        }

        /// <summary>
        /// Replaces the working list and hands it to both children. It then raises the combo-box
        /// selection and the three group flags, because all of them derive from this list.
        /// </summary>
        public List<EnAllSpikeAnalyzerParameter> AnalyzerParameters
        {
            set
            {
                analyzerParameters = value;
                SpikeAnalyzerOverviewDisplayViewModel.SetParameters(analyzerParameters);
                SpikeAnalyzerZoomDisplayViewModel.SetParameters(analyzerParameters);
                OnChanged("AnalyzerParametersForComboBox");
                OnChanged("IsTimeGroup");
                OnChanged("IsFrequencyGroup");
                OnChanged("IsNumberGroup");
            }
        }

        /// <summary>
        /// Returns the parametersList entry whose items match the working list in order, so the
        /// combo box gets an instance it holds. Returns null when no entry matches.
        /// </summary>
        public List<EnAllSpikeAnalyzerParameter> AnalyzerParametersForComboBox
        {
            get
            {
                foreach (Tuple<string, List<EnAllSpikeAnalyzerParameter>> t in parametersList)
                {
                    if (t.Item2.SequenceEqual(analyzerParameters))
                    {
                        return t.Item2;
                    }
                }
                return null;
            }
            set
            {
                // Clears and refills the existing list. The working list is a separate copy of the
                // first entry (see InitDisplay), so clearing it never empties a combo-box entry.
                analyzerParameters.Clear();
                foreach (EnAllSpikeAnalyzerParameter param in value)
                {
                    analyzerParameters.Add(param);
                }
                SpikeAnalyzerOverviewDisplayViewModel.SetParameters(analyzerParameters);
                SpikeAnalyzerZoomDisplayViewModel.SetParameters(analyzerParameters);
                OnChanged("IsTimeGroup");
                OnChanged("IsFrequencyGroup");
                OnChanged("IsNumberGroup");
            }
        }

        //do not remove public setter
        public SpikeAnalyzerOverviewDisplayViewModel SpikeAnalyzerOverviewDisplayViewModel { get; set; }

        //do not remove public setter
        public SpikeAnalyzerZoomDisplayViewModel SpikeAnalyzerZoomDisplayViewModel { get; set; }


        #endregion Properties

        #region Methods

        /// <summary>
        /// Precondition: parameter must contain at least one element, because the first entry of
        /// the built list is read at the end.
        /// </summary>
        private void InitDisplay(List<EnAllSpikeAnalyzerParameter> parameter)
        {
            // The resolution fields are read from the settings right after this call, so the call
            // must come first.
            displaySettings.SetDefaultValuesIfNull();

            overviewXTimeResolution = displaySettings.OverviewXTimeResolution;
            OnChanged("OverviewXTimeResolution");
            overviewTimeResolution = displaySettings.OverviewTimeResolution;
            overviewFrequencyResolution = displaySettings.OverviewFrequencyResolution;
            overviewNumberResolution = displaySettings.OverviewNumberResolution;
            zoomXTimeResolution = displaySettings.ZoomXTimeResolution;
            OnChanged("ZoomXTimeResolution");
            zoomTimeResolution = displaySettings.ZoomTimeResolution;
            zoomFrequencyResolution = displaySettings.ZoomFrequencyResolution;
            zoomNumberResolution = displaySettings.ZoomNumberResolution;

            // Both child view models must exist before AnalyzerParameters is assigned below,
            // because its setter calls SetParameters on them.
            SpikeAnalyzerOverviewDisplayViewModel = new SpikeAnalyzerOverviewDisplayViewModel(overviewXTimeResolution, isTraceDisplay);
            SpikeAnalyzerOverviewDisplayViewModel.EvtChannelDisplaySelected += EvtChannelDisplaySelected;
            // The zoom label formatters are built from the zoom resolutions, so a later change of
            // those resolutions needs new formatters (see SetDisplaySettings).
            SpikeAnalyzerZoomDisplayViewModel = new SpikeAnalyzerZoomDisplayViewModel(zoomXTimeResolution)
            {
                TimeAxisLabelFormatter = new TimeAxisLabelFormatter(zoomTimeResolution),
                FrequencyAxisLabelFormatter = new FrequencyAxisLabelFormatter(zoomFrequencyResolution),
                NumberAxisLabelFormatter = new NumberAxisLabelFormatter(zoomNumberResolution)
            };

            ParametersList = new List<Tuple<string, List<EnAllSpikeAnalyzerParameter>>>();
            foreach (EnAllSpikeAnalyzerParameter param in parameter)
            {
                // Each parameter gets its own single-item group, labelled with the parameter's
                // enum name.
                ParametersList.Add(Tuple.Create(param.ToString(), new List<EnAllSpikeAnalyzerParameter>() { param }));
            }
            // Copies the first entry's list so the working list and the combo-box entry are
            // separate objects. The combo-box setter relies on this when it clears the working
            // list.
            AnalyzerParameters = new List<EnAllSpikeAnalyzerParameter>(parametersList[0].Item2);

            // The Can* predicates always return true, so the commands are never disabled.
            CmdResetOverview = new ActionCommand(args => ResetOverview(args), args => CanResetOverview(args));
            CmdResetZoom = new ActionCommand(args => ResetZoom(args), args => CanResetZoom(args));
            CmdApplyToOverview = new ActionCommand(args => ApplyToOverview(args), args => CanApplyToOverview(args));
        }

        private bool CanResetOverview(object args)
        {
            return true;
        }

        /// <summary>
        /// The branches are exclusive: if a parameter set belongs to more than one group, only time
        /// is reset, then frequency, then number, in that order of priority.
        /// </summary>
        private void ResetOverview(object args)
        {
            if (IsTimeGroup)
            {
                ZoomOutAllViewsOnTime();
            }
            else if (IsFrequencyGroup)
            {
                ZoomOutAllViewsOnFrequency();
            }
            else if (IsNumberGroup)
            {
                ZoomOutAllViewsOnNumber();
            }
        }

        private bool CanResetZoom(object args)
        {
            return true;
        }

        /// <summary>
        /// Resets only the zoom view's vertical axis for the active group, using the same priority
        /// as ResetOverview.
        /// </summary>
        private void ResetZoom(object args)
        {
            if (IsTimeGroup)
            {
                ZoomOutZoomedViewOnTime();
            }
            else if (IsFrequencyGroup)
            {
                ZoomOutZoomedViewOnFrequency();
            }
            else if (IsNumberGroup)
            {
                ZoomOutZoomedViewOnNumber();
            }
        }

        private bool CanApplyToOverview(object args)
        {
            return true;
        }

        /// <summary>
        /// Copies the zoom view's current range for the active group onto the overview. It then
        /// refreshes that group's spinner brush, which usually turns yellow because the range no
        /// longer spans from zero to the full resolution.
        /// </summary>
        private void ApplyToOverview(object args)
        {
            if (IsTimeGroup)
            {
                SpikeAnalyzerOverviewDisplayViewModel.SetTimeRange((double)SpikeAnalyzerZoomDisplayViewModel.TimeRange.Min, (double)SpikeAnalyzerZoomDisplayViewModel.TimeRange.Max);
                OnChanged("TimeSpinnerBackgroundBrush");
            }
            else if (IsFrequencyGroup)
            {
                SpikeAnalyzerOverviewDisplayViewModel.SetFrequencyRange((double)SpikeAnalyzerZoomDisplayViewModel.FrequencyRange.Min, (double)SpikeAnalyzerZoomDisplayViewModel.FrequencyRange.Max);
                OnChanged("FrequencySpinnerBackgroundBrush");
            }
            else if (IsNumberGroup)
            {
                SpikeAnalyzerOverviewDisplayViewModel.SetNumberRange((double)SpikeAnalyzerZoomDisplayViewModel.NumberRange.Min, (double)SpikeAnalyzerZoomDisplayViewModel.NumberRange.Max);
                OnChanged("NumberSpinnerBackgroundBrush");
            }
        }

        /// <summary>
        /// Handles a click on an overview trace: clears the old selection mark, marks the new
        /// trace, copies its series into the zoom view, and moves the zoom view's identity over to
        /// it.
        /// </summary>
        private void EvtChannelDisplaySelected(DisplayIdent displayIdent)
        {
            lock (testLock)
            {
                // The old mark is cleared by looking up the zoom view's current identity. A
                // missing old trace is tolerated.
                if (SpikeAnalyzerZoomDisplayViewModel.DisplayIdent != null)
                {
                    SpikeAnalyzerTraceDisplayViewModel traceViewModel;
                    traceViewModel = SpikeAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeAnalyzerZoomDisplayViewModel.DisplayIdent);
                    if (traceViewModel != null)
                    {
                        traceViewModel.Selected = false;
                    }
                }

                // The new trace is not null-checked, so the overview must return a trace view
                // model for every display it raises this event for.
                var traceVM = SpikeAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
                traceVM.Selected = true;

                // Data is copied before the identity is switched. From then on, AddParameterData
                // routes new data for this hardware ID to the zoom view.
                CopyData(traceVM);

                SpikeAnalyzerZoomDisplayViewModel.DisplayIdent = traceVM.DisplayIdent;
                SpikeAnalyzerZoomDisplayViewModel.DisplayName = traceVM.DisplayName;
                SpikeAnalyzerZoomDisplayViewModel.Visibility = traceVM.Visibility;

                if (EnableTracking)
                {
                    // Going online pushes the stored maxTimestamp to the zoom view. Otherwise the
                    // zoom view takes over the trace's current x window.
                    ZoomOffline = false;
                }
                else
                {
                    SpikeAnalyzerZoomDisplayViewModel.XAxisRange.SetMinMax(traceVM.XAxisRange.Min, traceVM.XAxisRange.Max);
                }
            }
        }

        /// <summary>
        /// Clears first so the zoom view holds only the selected trace's series, not those of the
        /// trace shown before.
        /// </summary>
        private void CopyData(SpikeAnalyzerTraceDisplayViewModel traceViewModel)
        {
            SpikeAnalyzerZoomDisplayViewModel.ClearAllData();
            SpikeAnalyzerZoomDisplayViewModel.CopyData(traceViewModel.RenderableSeriesViewModels);
        }

        /// <summary>
        /// Resets the overview's time axis to the range from zero to the full overview resolution,
        /// then refreshes the brush so it returns to white.
        /// </summary>
        private void ZoomOutAllViewsOnTime()
        {
            SpikeAnalyzerOverviewDisplayViewModel.SetTimeRange(0.0, overviewTimeResolution.ActualValueInMicroSeconds);
            OnChanged("TimeSpinnerBackgroundBrush");
        }

        /// <summary>
        /// Also sets the zoom axis caption to the resolution's unit, so the caption matches a
        /// resolution that was just stepped.
        /// </summary>
        private void ZoomOutZoomedViewOnTime()
        {
            SpikeAnalyzerZoomDisplayViewModel.SetTimeRange(0.0, zoomTimeResolution.ActualValueInMicroSeconds);
            SpikeAnalyzerZoomDisplayViewModel.TimeAxisDescription = zoomTimeResolution.ActualUnit;
        }

        private void ZoomOutAllViewsOnFrequency()
        {
            SpikeAnalyzerOverviewDisplayViewModel.SetFrequencyRange(0.0, overviewFrequencyResolution.ActualValueInHertz);
            OnChanged("FrequencySpinnerBackgroundBrush");
        }

        private void ZoomOutZoomedViewOnFrequency()
        {
            SpikeAnalyzerZoomDisplayViewModel.SetFrequencyRange(0.0, zoomFrequencyResolution.ActualValueInHertz);
            SpikeAnalyzerZoomDisplayViewModel.FrequencyAxisDescription = zoomFrequencyResolution.ActualUnit;
        }

        private void ZoomOutAllViewsOnNumber()
        {
            SpikeAnalyzerOverviewDisplayViewModel.SetNumberRange(0.0, overviewNumberResolution.ActualValue);
            OnChanged("NumberSpinnerBackgroundBrush");
        }

        private void ZoomOutZoomedViewOnNumber()
        {
            SpikeAnalyzerZoomDisplayViewModel.SetNumberRange(0.0, zoomNumberResolution.ActualValue);
            SpikeAnalyzerZoomDisplayViewModel.NumberAxisDescription = zoomNumberResolution.ActualUnit;
        }

        #endregion Methods

        #region Public Methods


        /// <summary>
        /// The overview always gets the data. The zoom view gets it only when it currently shows
        /// the display with the same hardware ID.
        /// </summary>
        public void AddParameterData(int hwid, List<SpikeAnalyzerData> analyzerData)
        {
            lock (testLock)
            {
                SpikeAnalyzerOverviewDisplayViewModel.AddParameterData(hwid, analyzerData);

                if (SpikeAnalyzerZoomDisplayViewModel.DisplayIdent != null)
                {
                    if (SpikeAnalyzerZoomDisplayViewModel.DisplayIdent.HardwareID == hwid)
                    {
                        SpikeAnalyzerZoomDisplayViewModel.AddParameterData(analyzerData);
                    }
                }
            }
        }

        /// <summary>
        /// Each new resolution is stored before the reset call that reads it, so every axis is
        /// rebuilt with the new values. The zoom label formatters are recreated last from the new
        /// zoom resolutions.
        /// </summary>
        public void SetDisplaySettings(SpikeAnalyzerDisplaySettings spikeAnalyzerDisplaySettings)
        {
            displaySettings = spikeAnalyzerDisplaySettings;

            overviewXTimeResolution = displaySettings.OverviewXTimeResolution;
            // The child gets the new X resolution before ResetTimeAxis reads the field, so the
            // window width and the child stay in step.
            SpikeAnalyzerOverviewDisplayViewModel.TimeResolutionInterval = overviewXTimeResolution;
            ResetTimeAxis();
            zoomXTimeResolution = displaySettings.ZoomXTimeResolution;
            SpikeAnalyzerZoomDisplayViewModel.TimeResolutionInterval = zoomXTimeResolution;
            overviewTimeResolution = displaySettings.OverviewTimeResolution;
            ZoomOutAllViewsOnTime();
            overviewFrequencyResolution = displaySettings.OverviewFrequencyResolution;
            ZoomOutAllViewsOnFrequency();
            overviewNumberResolution = displaySettings.OverviewNumberResolution;
            ZoomOutAllViewsOnNumber();
            zoomTimeResolution = displaySettings.ZoomTimeResolution;
            ZoomOutZoomedViewOnTime();
            zoomFrequencyResolution = displaySettings.ZoomFrequencyResolution;
            ZoomOutZoomedViewOnFrequency();
            zoomNumberResolution = displaySettings.ZoomNumberResolution;
            ZoomOutZoomedViewOnNumber();
            SpikeAnalyzerZoomDisplayViewModel.TimeAxisLabelFormatter = new TimeAxisLabelFormatter(zoomTimeResolution);
            SpikeAnalyzerZoomDisplayViewModel.FrequencyAxisLabelFormatter = new FrequencyAxisLabelFormatter(zoomFrequencyResolution);
            SpikeAnalyzerZoomDisplayViewModel.NumberAxisLabelFormatter = new NumberAxisLabelFormatter(zoomNumberResolution);
        }

        /// <summary>
        /// Clears both views under the lock. ResetTimeAxis and ApplyPreviousSelectionToOverview
        /// take the lock again on their own, after it has been released.
        /// </summary>
        public void ResetDisplays()
        {
            lock (testLock)
            {
                SpikeAnalyzerOverviewDisplayViewModel.ClearAllData();
                SpikeAnalyzerZoomDisplayViewModel.ClearAllData();
            }
            ResetTimeAxis();
            ApplyPreviousSelectionToOverview();
        }

        /// <summary>
        /// Changes the overview layout and then tries to keep the zoom view on the same electrode
        /// position. If no trace exists at that position in the new layout, the zoom view is
        /// cleared and collapsed.
        /// </summary>
        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            lock (testLock)
            {
                // Clears the mark of the old selection before the layout changes, while its
                // identity can still be looked up.
                if (SpikeAnalyzerZoomDisplayViewModel.DisplayIdent != null)
                {
                    SpikeAnalyzerTraceDisplayViewModel traceViewModel;
                    traceViewModel =
                        SpikeAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeAnalyzerZoomDisplayViewModel.DisplayIdent);
                    if (traceViewModel != null)
                    {
                        traceViewModel.Selected = false;
                    }
                }

                SpikeAnalyzerOverviewDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
                ResetTimeAxis();

                if (SpikeAnalyzerZoomDisplayViewModel.DisplayIdent != null)
                {
                    // The lookup uses arrayIndex plus the old row and column rather than the old
                    // identity object, so the selection follows the grid position into the new
                    // layout.
                    SpikeAnalyzerTraceDisplayViewModel traceViewModel = SpikeAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(arrayIndex, SpikeAnalyzerZoomDisplayViewModel.DisplayIdent.DisplayRow, SpikeAnalyzerZoomDisplayViewModel.DisplayIdent.DisplayColumn);
                    if (traceViewModel != null)
                    {
                        traceViewModel.Selected = true;
                        CopyData(traceViewModel);

                        SpikeAnalyzerZoomDisplayViewModel.DisplayIdent = traceViewModel.DisplayIdent;
                        SpikeAnalyzerZoomDisplayViewModel.DisplayName = traceViewModel.DisplayName;
                        SpikeAnalyzerZoomDisplayViewModel.Visibility = traceViewModel.Visibility;
                        ApplyPreviousSelectionToOverview();
                        // Early return skips the clearing below, which only runs when nothing
                        // could be reselected.
                        return;
                    }
                }

                // Setting DisplayIdent to null stops AddParameterData from sending data to the
                // zoom view until a trace is selected again.
                SpikeAnalyzerZoomDisplayViewModel.ClearAllData();
                SpikeAnalyzerZoomDisplayViewModel.DisplayIdent = null;

                SpikeAnalyzerZoomDisplayViewModel.DisplayName = string.Empty;
                SpikeAnalyzerZoomDisplayViewModel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Forwards the totals to the overview under the lock, so they do not overlap with data
        /// insertion. The zoom view is not involved.
        /// </summary>
        public void SetTotalSpikeCounts(Dictionary<int, int> totalSpikeCounts)
        {
            lock (testLock)
            {
                SpikeAnalyzerOverviewDisplayViewModel.SetTotalSpikeCounts(totalSpikeCounts);
            }
        }

        public void ClearTotalSpikeCounts()
        {
            lock (testLock)
            {
                SpikeAnalyzerOverviewDisplayViewModel.ClearTotalSpikeCounts();
            }
        }

        public void ClearAllData()
        {
            lock (testLock)
            {
                SpikeAnalyzerOverviewDisplayViewModel.ClearAllData();
                SpikeAnalyzerZoomDisplayViewModel.ClearAllData();
            }
        }

        #endregion Public Methods

        #region Public Overview Time Methods

        /// <summary>
        /// The setter ignores descriptions the resolution does not contain, so an unknown value
        /// leaves the selection and axis unchanged.
        /// </summary>
        public string OverviewXTimeResolution
        {
            get { return overviewXTimeResolution.ActualDescription; }
            set
            {
                if (overviewXTimeResolution.ContainsDescription(value))
                {
                    overviewXTimeResolution.SelectTimeRange(value);
                    ResetTimeAxis();
                    OnChanged("OverviewXTimeResolution");
                }
            }
        }

        /// <summary>
        /// Applies the same x window to both views directly, without the lock and without regard to
        /// the resolutions.
        /// </summary>
        public void SetXAxisRange(double from, double to)
        {
            SpikeAnalyzerOverviewDisplayViewModel.SetXAxisRange(from, to);
            SpikeAnalyzerZoomDisplayViewModel.SetXAxisRange(from, to);
        }

        /// <summary>
        /// Shows a window one overview resolution wide that ends at the latest timestamp, or at the
        /// window width if the data is shorter. Example: a timestamp of 25,000,000 gives 25 s, and
        /// with a 10 s window the range is 15 to 25. A timestamp of 3,000,000 gives 3 s, max(3, 10)
        /// is 10, and the range is 0 to 10.
        /// </summary>
        private void ResetTimeAxis()
        {
            double maxTS;
            lock (testLock)
            {
                // The division by 1e6 puts the timestamp in the same seconds unit as
                // ActualValueInSecondsD.
                maxTS = SpikeAnalyzerOverviewDisplayViewModel.MaxTimestamp / 1e6;
                SpikeAnalyzerOverviewDisplayViewModel
                    .SetXAxisRange(Math.Max(maxTS, overviewXTimeResolution.ActualValueInSecondsD) - overviewXTimeResolution.ActualValueInSecondsD,
                        Math.Max(maxTS, overviewXTimeResolution.ActualValueInSecondsD));
            }
        }

        /// <summary>
        /// Same windowing rule as ResetTimeAxis, but applied to the zoom view with its own
        /// timestamp and the zoom X resolution.
        /// </summary>
        private void ApplyPreviousSelectionToOverview()
        {
            double maxTS;
            lock (testLock)
            {
                maxTS = SpikeAnalyzerZoomDisplayViewModel.MaxTimestamp / 1e6;
                SpikeAnalyzerZoomDisplayViewModel
                    .SetXAxisRange(Math.Max(maxTS, zoomXTimeResolution.ActualValueInSecondsD) - zoomXTimeResolution.ActualValueInSecondsD,
                        Math.Max(maxTS, zoomXTimeResolution.ActualValueInSecondsD));
            }
        }

        public List<string> OverviewXTimeResolutionList => overviewXTimeResolution.GetAllDescriptions();

        #endregion Public Overview Time Methods

        #region Public Zoom Time Methods

        /// <summary>
        /// Unknown descriptions are ignored. A valid one narrows or widens the zoom view's window
        /// right away.
        /// </summary>
        public string ZoomXTimeResolution
        {
            get { return zoomXTimeResolution.ActualDescription; }
            set
            {
                if (zoomXTimeResolution.ContainsDescription(value))
                {
                    zoomXTimeResolution.SelectTimeRange(value);
                    ApplyPreviousSelectionToOverview();
                    OnChanged("ZoomXTimeResolution");
                }
            }
        }

        public List<string> ZoomXTimeResolutionList => zoomXTimeResolution.GetAllDescriptions();

        public string ZoomTimeResolution => zoomTimeResolution.ActualDescription;

        /// <summary>
        /// The loop runs at most once because of the break, so this steps one resolution up, or
        /// does nothing at the last step.
        /// </summary>
        public void IncreaseZoomTimeResolution()
        {
            // After the step the zoom time axis goes back to the full new range, so the visible
            // range always matches the chosen resolution.
            while (zoomTimeResolution.HasSuccessor)
            {
                zoomTimeResolution++;
                OnChanged("ZoomTimeResolution");

                ZoomOutZoomedViewOnTime();
                break;
            }
        }

        public void DecreaseZoomTimeResolution()
        {
            while (zoomTimeResolution.HasPredecessor)
            {
                zoomTimeResolution--;
                OnChanged("ZoomTimeResolution");

                ZoomOutZoomedViewOnTime();
                break;
            }
        }

        #endregion Public Zoom Time Methods

        #region Public Overview Time Methods

        public string OverviewTimeResolution => overviewTimeResolution.ActualDescription;

        /// <summary>
        /// Steps the overview time resolution once, then resets the overview time axis and its
        /// spinner brush to the new full range.
        /// </summary>
        public void IncreaseOverviewTimeResolution()
        {
            while (overviewTimeResolution.HasSuccessor)
            {
                overviewTimeResolution++;
                OnChanged("OverviewTimeResolution");

                ZoomOutAllViewsOnTime();
                break;
            }
        }

        public void DecreaseOverviewTimeResolution()
        {
            while (overviewTimeResolution.HasPredecessor)
            {
                overviewTimeResolution--;
                OnChanged("OverviewTimeResolution");

                ZoomOutAllViewsOnTime();
                break;
            }
        }

        /// <summary>
        /// Computed from the working list on each read. The setters of the two parameter properties
        /// raise a change for it.
        /// </summary>
        public bool IsTimeGroup => SpikeAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Time);

        #endregion Public Overview Time Methods

        #region Public Zoom Frequency Methods

        public string ZoomFrequencyResolution => zoomFrequencyResolution.ActualDescription;

        /// <summary>
        /// Single step in the zoom frequency resolution with the same at-most-once loop, followed
        /// by a reset of the zoom frequency axis and its caption.
        /// </summary>
        public void IncreaseZoomFrequencyResolution()
        {
            while (zoomFrequencyResolution.HasSuccessor)
            {
                zoomFrequencyResolution++;
                OnChanged("ZoomFrequencyResolution");

                ZoomOutZoomedViewOnFrequency();
                break;
            }
        }

        public void DecreaseZoomFrequencyResolution()
        {
            while (zoomFrequencyResolution.HasPredecessor)
            {
                zoomFrequencyResolution--;
                OnChanged("ZoomFrequencyResolution");

                ZoomOutZoomedViewOnFrequency();
                break;
            }
        }

        #endregion Public Zoom Frequency Methods

        #region Public Overview Frequency Methods

        public string OverviewFrequencyResolution => overviewFrequencyResolution.ActualDescription;

        /// <summary>
        /// Steps the overview frequency resolution once, then returns the overview frequency axis
        /// and its brush to the full new range.
        /// </summary>
        public void IncreaseOverviewFrequencyResolution()
        {
            while (overviewFrequencyResolution.HasSuccessor)
            {
                overviewFrequencyResolution++;
                OnChanged("OverviewFrequencyResolution");

                ZoomOutAllViewsOnFrequency();
                break;
            }
        }

        public void DecreaseOverviewFrequencyResolution()
        {
            while (overviewFrequencyResolution.HasPredecessor)
            {
                overviewFrequencyResolution--;
                OnChanged("OverviewFrequencyResolution");

                ZoomOutAllViewsOnFrequency();
                break;
            }
        }

        public bool IsFrequencyGroup => SpikeAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Frequency);

        #endregion Public Overview Frequency Methods

        #region Public Zoom Number Methods

        public string ZoomNumberResolution => zoomNumberResolution.ActualDescription;

        /// <summary>
        /// Single step in the zoom number resolution, followed by a reset of the zoom number axis
        /// and its caption.
        /// </summary>
        public void IncreaseZoomNumberResolution()
        {
            while (zoomNumberResolution.HasSuccessor)
            {
                zoomNumberResolution++;
                OnChanged("ZoomNumberResolution");

                ZoomOutZoomedViewOnNumber();
                break;
            }
        }

        public void DecreaseZoomNumberResolution()
        {
            while (zoomNumberResolution.HasPredecessor)
            {
                zoomNumberResolution--;
                OnChanged("ZoomNumberResolution");

                ZoomOutZoomedViewOnNumber();
                break;
            }
        }

        #endregion Public Zoom Number Methods

        #region Public Overview Number Methods

        public string OverviewNumberResolution => overviewNumberResolution.ActualDescription;

        /// <summary>
        /// Steps the overview number resolution once, then returns the overview number axis and its
        /// brush to the full new range.
        /// </summary>
        public void IncreaseOverviewNumberResolution()
        {
            while (overviewNumberResolution.HasSuccessor)
            {
                overviewNumberResolution++;
                OnChanged("OverviewNumberResolution");

                ZoomOutAllViewsOnNumber();
                break;
            }
        }

        public void DecreaseOverviewNumberResolution()
        {
            while (overviewNumberResolution.HasPredecessor)
            {
                overviewNumberResolution--;
                OnChanged("OverviewNumberResolution");

                ZoomOutAllViewsOnNumber();
                break;
            }
        }

        public bool IsNumberGroup => SpikeAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Number);

        /// <summary>
        /// The three commands are assigned in InitDisplay and are null before it runs.
        /// </summary>
        public ICommand CmdResetOverview { get; set; }
        public ICommand CmdResetZoom { get; set; }
        public ICommand CmdApplyToOverview { get; set; }

        #endregion
    }
}
