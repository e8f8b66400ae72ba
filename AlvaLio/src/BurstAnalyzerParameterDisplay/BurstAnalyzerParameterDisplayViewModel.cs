/*
 * Coordinates a burst-analysis display made of an overview grid of per-channel traces and one zoom
 * view, showing a single selected channel in detail. Display settings supply eight resolution
 * intervals, which set each axis's default range, the zoom axis label formatters and the spinner
 * highlight colours. Each of the four parameter groups (time, count, frequency, IBI time) has its
 * own range. The commands and Increase/Decrease methods act only on the groups that the current
 * analyzer parameters select. Incoming burst data and layout changes pass through this class to
 * both child view models under one lock, and the stored max timestamp is forwarded only to views
 * that are not offline.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AlvaLio.Common;
using GalteLio;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    /// <summary>
    /// Owns the overview and zoom child view models and is the only place in this file where they
    /// are linked: trace selection, data routing, range copies and timestamp forwarding all go
    /// through here.
    /// </summary>
    public class BurstAnalyzerParameterDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Current parameter selection; the IsXGroup properties, the combobox getter and both
        /// children's SetParameters all read this one list.
        /// </summary>
        private List<EnBurstAnalyzerParameter> analyzerParameters;
        /// <summary>
        /// Source of every resolution field below; replaced wholesale by SetDisplaySettings.
        /// </summary>
        private BurstAnalyzerParameterDisplaySettings displaySettings;

        /// <summary>
        /// Fixed choices for the parameter combobox, pairing a label with the parameter list it
        /// selects; filled once in Initialize.
        /// </summary>
        private List<Tuple<string, List<EnBurstAnalyzerParameter>>> parametersList;

        /// <summary>
        /// Overview and zoom X (time axis) window lengths, shared with the child view models
        /// through their TimeResolutionInterval property.
        /// </summary>
        private LongTimeResolutionInterval overviewXTimeResolution;
        private LongTimeResolutionInterval zoomXTimeResolution;
        /// <summary>
        /// Y-axis resolutions per group; each interval's current value is the upper bound of its
        /// range after a reset (the lower bound is always 0).
        /// </summary>
        private TimeResolutionInterval zoomTimeResolution;
        private TimeResolutionInterval overviewTimeResolution;
        private NumberResolutionInterval zoomNumberResolution;
        private NumberResolutionInterval overviewNumberResolution;
        private FrequencyResolutionInterval zoomFrequencyResolution;
        private FrequencyResolutionInterval overviewFrequencyResolution;
        private TimeIbiResolutionInterval zoomIbiTimeResolution;
        private TimeIbiResolutionInterval overviewIbiTimeResolution;

        /// <summary>
        /// When true, selecting a trace puts the zoom view online so it follows the live timestamp
        /// instead of copying the trace's X range.
        /// </summary>
        private bool enableTracking;

        public bool EnableTracking
        {
            get
            {
                return enableTracking;
            }
            set
            {
                enableTracking = value;
                OnChanged(nameof(EnableTracking));
            }
        }

        /// <summary>
        /// Serializes access to maxTimestamp and to the child view models' data, selection and axis
        /// operations across every public entry point that takes it.
        /// </summary>
        private readonly object testLock = new object();

        /// <summary>
        /// Uses freshly created settings; Initialize fills any unset values with defaults before
        /// reading them.
        /// </summary>
        public BurstAnalyzerParameterDisplayViewModel ()
        {
            displaySettings = new BurstAnalyzerParameterDisplaySettings();

            Initialize();
        }
        /// <summary>
        /// The passed settings object is kept by reference, not copied.
        /// </summary>
        public BurstAnalyzerParameterDisplayViewModel (BurstAnalyzerParameterDisplaySettings displaySettings)
        {
            this.displaySettings = displaySettings; 
            Initialize();
        }
       
        /// <summary>
        /// White while no overview view model is valid or the overview time range is still the
        /// default 0..resolution; yellow once it differs. Example: with a resolution value of 1000
        /// µs, range 0..1000 gives white, range 200..800 after Apply gives yellow.
        /// </summary>
        public Brush TimeSpinnerBackgroundBrush
        {
            get
            {              
                if (!BurstAnalyzerParameterOverviewDisplayViewModel.HasAnyValidViewModel() ||
                    (BurstAnalyzerParameterOverviewDisplayViewModel.GetTimeRange().Max == overviewTimeResolution.ActualValueInMicroSeconds &&
                    BurstAnalyzerParameterOverviewDisplayViewModel.GetTimeRange().Min == 0))
                    return new SolidColorBrush(Colors.White);

                return new SolidColorBrush(Colors.Yellow);
            }
        }
        /// <summary>
        /// Same white/yellow rule as the time brush, compared against the overview number
        /// resolution's value.
        /// </summary>
        public Brush NumberSpinnerBackgroundBrush
        {
            get
            {
                if (!BurstAnalyzerParameterOverviewDisplayViewModel.HasAnyValidViewModel() ||
                    (BurstAnalyzerParameterOverviewDisplayViewModel.GetNumberRange().Max == overviewNumberResolution.ActualValue &&
                    BurstAnalyzerParameterOverviewDisplayViewModel.GetNumberRange().Min == 0))
                    return new SolidColorBrush(Colors.White);

                return new SolidColorBrush(Colors.Yellow);
            }
        }
        /// <summary>
        /// Same white/yellow rule, compared against the overview frequency resolution's value in
        /// hertz.
        /// </summary>
        public Brush FrequencySpinnerBackgroundBrush
        {
            get
            {
                if (!BurstAnalyzerParameterOverviewDisplayViewModel.HasAnyValidViewModel() ||
                    (BurstAnalyzerParameterOverviewDisplayViewModel.GetFrequencyRange().Max == overviewFrequencyResolution.ActualValueInHertz &&
                    BurstAnalyzerParameterOverviewDisplayViewModel.GetFrequencyRange().Min == 0))
                    return new SolidColorBrush(Colors.White);
                
                return new SolidColorBrush(Colors.Yellow);
            }
        }

        /// <summary>
        /// Same white/yellow rule for the IBI (Time2) range, compared against the overview IBI
        /// resolution in microseconds.
        /// </summary>
        public Brush Time2SpinnerBackgroundBrush
        {
            get
            {
                if (!BurstAnalyzerParameterOverviewDisplayViewModel.HasAnyValidViewModel() ||
                    (BurstAnalyzerParameterOverviewDisplayViewModel.GetTime2Range().Max == overviewIbiTimeResolution.ActualValueInMicroSeconds &&
                    BurstAnalyzerParameterOverviewDisplayViewModel.GetTime2Range().Min == 0))
                    return new SolidColorBrush(Colors.White);

                return new SolidColorBrush(Colors.Yellow);
            }
        }

        /// <summary>
        /// Latest timestamp seen, kept here even while a child view is offline so it can be re-sent
        /// when that view goes back online.
        /// </summary>
        private long maxTimestamp;

        public long MaxTimestamp
        {
            get
            {
                lock (testLock)
                {
                    return maxTimestamp;
                }
            }
            // Only the field write is inside the lock; forwarding to the children happens after it
            // is released.
            set
            {
                lock (testLock)
                {
                    maxTimestamp = value;                    
                }
                
                // An offline view keeps its old timestamp, so its X axis stops following new data
                // until it is set online again.
                if (!OverviewOffline)
                    BurstAnalyzerParameterOverviewDisplayViewModel.MaxTimestamp = value;

                if (!ZoomOffline)
                    BurstAnalyzerParameterZoomDisplayViewModel.MaxTimestamp = value;
            }
        }

        /// <summary>
        /// Delegates storage to the overview child; this class keeps no copy of the flag.
        /// </summary>
        public bool OverviewOffline
        {
            get
            {
                return BurstAnalyzerParameterOverviewDisplayViewModel.OverviewOffline;
            }
            set
            {
                lock (testLock)
                {
                    BurstAnalyzerParameterOverviewDisplayViewModel.OverviewOffline = value;

                    // Going back online immediately pushes the stored timestamp so the view
                    // catches up to data that arrived while it was offline.
                    if (!value)
                        BurstAnalyzerParameterOverviewDisplayViewModel.MaxTimestamp = maxTimestamp;
                }
                OnChanged(nameof(OverviewOffline));
            }
        }

        /// <summary>
        /// Mirrors OverviewOffline for the zoom child. The lock is re-entrant, so
        /// TraceDisplaySelected can set this while already holding testLock.
        /// </summary>
        public bool ZoomOffline
        {
            get
            {
                return BurstAnalyzerParameterZoomDisplayViewModel.ZoomOffline;
            }
            set
            {
                lock (testLock)
                {
                    BurstAnalyzerParameterZoomDisplayViewModel.ZoomOffline = value;

                    if (!value)
                        BurstAnalyzerParameterZoomDisplayViewModel.MaxTimestamp = maxTimestamp;
                }
                OnChanged(nameof(ZoomOffline));
            }
        }

        /// <summary>
        /// Private setter raises change notification so the combobox picks up the list assigned in
        /// Initialize.
        /// </summary>
        public List<Tuple<string, List<EnBurstAnalyzerParameter>>> ParametersList
        {
            get
            {
                return parametersList;
            }
            private set
            {               
                 parametersList = value;
                OnChanged(nameof(ParametersList));
            }
        }

        /// <summary>
        /// Write-only entry point: stores the list by reference, pushes it to both children, then
        /// notifies the combobox and all four group flags so bound controls re-evaluate.
        /// </summary>
        public List<EnBurstAnalyzerParameter> AnalyzerParameters
        {
            set
            {
                analyzerParameters = value;
                BurstAnalyzerParameterOverviewDisplayViewModel.SetParameters(analyzerParameters);
                BurstAnalyzerParameterZoomDisplayViewModel.SetParameters(analyzerParameters);

                OnChanged(nameof(AnalyzerParametersForComboBox));
                OnChanged(nameof(IsTimeGroup));
                OnChanged(nameof(IsFrequencyGroup));
                OnChanged(nameof(IsCountGroup));
                OnChanged(nameof(IsTime2Group));
            }
        }

        /// <summary>
        /// Returns the ParametersList entry whose items equal the current selection in order, so
        /// the combobox can select that exact entry object; null when no entry matches.
        /// </summary>
        public List<EnBurstAnalyzerParameter> AnalyzerParametersForComboBox
        {
            get
            {
                foreach (var tuple in parametersList)
                {
                    if (tuple.Item2.SequenceEqual(analyzerParameters))
                        return tuple.Item2;
                }

                return null;
            }
            // Copies the chosen entry's items into the existing list instead of replacing it. The
            // copy made in Initialize keeps this list separate from the ParametersList entries, so
            // the Clear does not empty the entry being read.
            set
            {
                analyzerParameters.Clear();
                foreach (var item in value)
                {
                    analyzerParameters.Add(item);
                }
        
                BurstAnalyzerParameterOverviewDisplayViewModel.SetParameters(analyzerParameters);
                BurstAnalyzerParameterZoomDisplayViewModel.SetParameters(analyzerParameters);
            
                OnChanged(nameof(IsTimeGroup));
                OnChanged(nameof(IsFrequencyGroup));
                OnChanged(nameof(IsCountGroup));
                OnChanged(nameof(IsTime2Group));
            }
        }



        

        /// <summary>
        /// Created in Initialize and used everywhere afterwards; the many members that dereference
        /// them assume Initialize has run.
        /// </summary>
        public BurstAnalyzerParameterOverviewDisplayViewModel BurstAnalyzerParameterOverviewDisplayViewModel { get; set; }
        public BurstAnalyzerParameterZoomDisplayViewModel BurstAnalyzerParameterZoomDisplayViewModel { get; set; }

        // Initialize
        private void Initialize ()
        {
            // Fills unset values in the settings before they are read into the fields below.
            displaySettings.SetDefaultValuesIfNull();

            overviewTimeResolution = displaySettings.OverviewTimeResolution;

            overviewXTimeResolution = displaySettings.OverviewXTimeResolution;
            overviewNumberResolution = displaySettings.OverviewNumberResolution;
            overviewFrequencyResolution = displaySettings.OverviewFrequencyResolution;
            overviewIbiTimeResolution = displaySettings.OverviewIbiTimeResolution;

            zoomXTimeResolution = displaySettings.ZoomXTimeResolution;
            zoomTimeResolution = displaySettings.ZoomTimeResolution;
            zoomNumberResolution = displaySettings.ZoomNumberResolution;
            zoomFrequencyResolution = displaySettings.ZoomFrequencyResolution;
            zoomNumberResolution = displaySettings.ZoomNumberResolution;

            zoomIbiTimeResolution = displaySettings.ZoomIbiTimeResolution;

            // The overview gets the X-axis interval object itself, so later SelectTimeRange calls
            // on overviewXTimeResolution change the interval the child holds.
            BurstAnalyzerParameterOverviewDisplayViewModel = new BurstAnalyzerParameterOverviewDisplayViewModel(overviewXTimeResolution);
            // Clicking a trace in the overview raises this event, which drives the zoom view's
            // selection.
            BurstAnalyzerParameterOverviewDisplayViewModel.EvtChannelDisplaySelected += TraceDisplaySelected;

            // Zoom axis labels are formatted from the zoom resolutions only; SetDisplaySettings
            // rebuilds these formatters when the resolutions change.
            BurstAnalyzerParameterZoomDisplayViewModel = new BurstAnalyzerParameterZoomDisplayViewModel(zoomXTimeResolution, 4)
            {
                TimeAxisLabelFormatter = new TimeAxisLabelFormatter(zoomTimeResolution),
                NumberAxisLabelFormatter = new NumberAxisLabelFormatter(zoomNumberResolution),
                FrequencyAxisLabelFormatter = new FrequencyAxisLabelFormatter(zoomFrequencyResolution),
                Time2AxisLabelFormatter = new TimeAxisLabelFormatter(zoomIbiTimeResolution)
            };


            // Each entry selects a single parameter; the label is what the combobox shows.
            ParametersList = new List<Tuple<string, List<EnBurstAnalyzerParameter>>>
            {
                Tuple.Create("Burst Duration", new List<EnBurstAnalyzerParameter> { EnBurstAnalyzerParameter.BurstDuration }),
                Tuple.Create("Spike Count", new List<EnBurstAnalyzerParameter> { EnBurstAnalyzerParameter.SpikeCount }),
                Tuple.Create("Spike Frequency", new List<EnBurstAnalyzerParameter> { EnBurstAnalyzerParameter.SpikeFrequency }),
                Tuple.Create("Interburst Interval", new List<EnBurstAnalyzerParameter> { EnBurstAnalyzerParameter.InterburstInterval })
            };

            // A new list, not the entry's own, so in-place edits by the combobox setter do not
            // alter ParametersList; Burst Duration is selected first.
            AnalyzerParameters = new List<EnBurstAnalyzerParameter>(parametersList[0].Item2);

            // Checks groups in the fixed order time, frequency, count, IBI time and resets only
            // the first one that is active.
            CmdResetOverview = new ActionCommand((_)
            =>
            {
                if (IsTimeGroup)
                {
                    ResetOverviewTimeRange();
                    return;
                }

                if (IsFrequencyGroup)
                {                
                    ResetOverviewFrequencyRange();
                    return;
                }

                if (IsCountGroup)
                {
                    ResetOverviewNumberRange();
                    return;
                }

                if (IsTime2Group)
                    ResetOverviewTime2Range();

            }, (_) => true);

            // Same group order as the overview reset, applied to the zoom ranges; these also
            // restore the zoom axis descriptions.
            CmdResetZoom = new ActionCommand((_)
            =>
            {
                if (IsTimeGroup)
                {
                    ResetZoomTimeRange();
                    return;
                }

                if (IsFrequencyGroup)
                {
                    ResetZoomFrequencyRange();
                    return;
                }

                if (IsCountGroup)
                {
                    ResetZoomNumberRange();
                    return;
                }

                if (IsTime2Group)
                    ResetZoomTime2Range();

            }, (_) => true);

            // Copies the zoom view's range for the first active group onto the overview, then
            // refreshes that group's brush, which turns yellow unless the copied range equals the
            // default.
            CmdApplyToOverview = new ActionCommand((_) => {

                if(IsTimeGroup)
                {
                    BurstAnalyzerParameterOverviewDisplayViewModel.SetTimeRange((double)BurstAnalyzerParameterZoomDisplayViewModel.TimeRange.Min, (double)BurstAnalyzerParameterZoomDisplayViewModel.TimeRange.Max);
                    OnChanged(nameof(TimeSpinnerBackgroundBrush));
                    return;
                }

                if (IsFrequencyGroup)
                {
                    BurstAnalyzerParameterOverviewDisplayViewModel.SetFrequencyRange((double)BurstAnalyzerParameterZoomDisplayViewModel.FrequencyRange.Min, (double)BurstAnalyzerParameterZoomDisplayViewModel.FrequencyRange.Max);
                    OnChanged(nameof(FrequencySpinnerBackgroundBrush));
                    return;
                }

                if (IsCountGroup)
                {
                    BurstAnalyzerParameterOverviewDisplayViewModel.SetCountRange((double)BurstAnalyzerParameterZoomDisplayViewModel.CountRange.Min, (double)BurstAnalyzerParameterZoomDisplayViewModel.CountRange.Max);
                    OnChanged(nameof(NumberSpinnerBackgroundBrush));
                    return;
                }

                if (IsTime2Group)
                {
                    BurstAnalyzerParameterOverviewDisplayViewModel.SetTime2Range((double)BurstAnalyzerParameterZoomDisplayViewModel.Time2Range.Min, (double)BurstAnalyzerParameterZoomDisplayViewModel.Time2Range.Max);
                    OnChanged(nameof(Time2SpinnerBackgroundBrush));
                }

            },(_)=>true);
        }

        public ICommand CmdResetOverview { get; set; }
        public ICommand CmdResetZoom { get; set; }
        public ICommand CmdApplyToOverview { get; set; }

        // Event handlers
        private void TraceDisplaySelected(DisplayIdent displayIdent)
        {
            // Runs the whole switch under the lock so data appends cannot land in the zoom view
            // between clearing it and copying the new trace.
            lock (testLock)
            {
                // Un-highlights the previously selected overview trace; on first selection the
                // zoom has no ident and this is skipped.
                if (BurstAnalyzerParameterZoomDisplayViewModel.DisplayIdent != null)
                {
                    var traceViewModel = BurstAnalyzerParameterOverviewDisplayViewModel.GetTraceViewModelForDisplay(BurstAnalyzerParameterZoomDisplayViewModel.DisplayIdent);
                    if (traceViewModel != null)
                        traceViewModel.Selected = false;
                }

                var newTraceViewModel = BurstAnalyzerParameterOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
                newTraceViewModel.Selected = true;

                // Data is copied before the zoom ident changes, so AppendParameterData cannot
                // route new data to the zoom view in between.
                CopyTraceViewModelValues(newTraceViewModel);

                BurstAnalyzerParameterZoomDisplayViewModel.DisplayIdent = newTraceViewModel.DisplayIdent;
                BurstAnalyzerParameterZoomDisplayViewModel.DisplayName = newTraceViewModel.DisplayName;
                BurstAnalyzerParameterZoomDisplayViewModel.Visibility = newTraceViewModel.Visibility;

                // With tracking on, the X axis follows the live timestamp (pushed by the
                // ZoomOffline setter) instead of the trace's current window.
                if (EnableTracking)
                {
                    ZoomOffline = false;
                    return;
                }

                // Without tracking, the zoom shows the same X window the selected overview trace
                // has.
                BurstAnalyzerParameterZoomDisplayViewModel.XAxisRange.SetMinMax(
                    newTraceViewModel.XAxisRange.Min, 
                    newTraceViewModel.XAxisRange.Max);
            }
        }

        /// <summary>
        /// Replaces rather than merges: the zoom series are cleared first so no points from the
        /// previously selected channel remain.
        /// </summary>
        private void CopyTraceViewModelValues(BurstAnalyzerParameterTraceDisplayViewModel sourceViewModel)
        {           
            lock (testLock)
            {
                BurstAnalyzerParameterZoomDisplayViewModel.ClearAllData();
            
                BurstAnalyzerParameterZoomDisplayViewModel.CopyData(sourceViewModel.RenderableSeriesViewModels);
            }
        }

        
        // commands
        private void ResetOverviewTimeRange ()
        {
            // Reset means 0..resolution value; the brush refresh then shows white because the
            // range matches the default again.
            BurstAnalyzerParameterOverviewDisplayViewModel.SetTimeRange(0, overviewTimeResolution.ActualValueInMicroSeconds);
            OnChanged(nameof(TimeSpinnerBackgroundBrush));
        }

        /// <summary>
        /// Zoom resets have no brush, but they update the axis caption to the unit of the current
        /// resolution.
        /// </summary>
        private void ResetZoomTimeRange()
        {
            BurstAnalyzerParameterZoomDisplayViewModel.SetTimeRange(0, zoomTimeResolution.ActualValueInMicroSeconds);
            BurstAnalyzerParameterZoomDisplayViewModel.TimeAxisDescription = zoomTimeResolution.ActualUnit;
        }

        private void ResetOverviewNumberRange()
        {
            BurstAnalyzerParameterOverviewDisplayViewModel.SetCountRange(0, overviewNumberResolution.ActualValue);
            OnChanged(nameof(NumberSpinnerBackgroundBrush));
        }

        private void ResetZoomNumberRange()
        {
            BurstAnalyzerParameterZoomDisplayViewModel.SetCountRange(0, zoomNumberResolution.ActualValue);
            BurstAnalyzerParameterZoomDisplayViewModel.CountAxisDescription = zoomNumberResolution.ActualUnit;
        }

        private void ResetOverviewFrequencyRange()
        {
            BurstAnalyzerParameterOverviewDisplayViewModel.SetFrequencyRange(0, overviewFrequencyResolution.ActualValueInHertz);
            OnChanged(nameof(FrequencySpinnerBackgroundBrush));
        }

        private void ResetZoomFrequencyRange()
        {
            BurstAnalyzerParameterZoomDisplayViewModel.SetFrequencyRange(0, zoomFrequencyResolution.ActualValueInHertz);
            BurstAnalyzerParameterZoomDisplayViewModel.FrequencyAxisDescription = zoomFrequencyResolution.ActualUnit;
        }

        private void ResetOverviewTime2Range()
        {
            BurstAnalyzerParameterOverviewDisplayViewModel.SetTime2Range(0, overviewIbiTimeResolution.ActualValueInMicroSeconds);
            OnChanged(nameof(Time2SpinnerBackgroundBrush));
        }

        private void ResetZoomTime2Range()
        {
            BurstAnalyzerParameterZoomDisplayViewModel.SetTime2Range(0, zoomIbiTimeResolution.ActualValueInMicroSeconds);
            BurstAnalyzerParameterZoomDisplayViewModel.Time2AxisDescription = zoomIbiTimeResolution.ActualUnit;
        }

        // public functions
        public void SetDisplaySettings (BurstAnalyzerParameterDisplaySettings burstAnalyzerParameterDisplaySettings, List<EnBurstAnalyzerParameter> analyzerParameters)
        {
            // Order matters: X-axis intervals are handed to the children before
            // SetOverviewXAxis/SetZoomXAxis compute windows from them, and each Y resolution is
            // assigned before its Reset so the new value is used.
            displaySettings = burstAnalyzerParameterDisplaySettings;
          
            overviewXTimeResolution = displaySettings.OverviewXTimeResolution;
            BurstAnalyzerParameterOverviewDisplayViewModel.TimeResolutionInterval = overviewXTimeResolution;           
            SetOverviewXAxis();

            zoomXTimeResolution = displaySettings.ZoomXTimeResolution;
            BurstAnalyzerParameterZoomDisplayViewModel.TimeResolutionInterval = zoomXTimeResolution;
            SetZoomXAxis();

            overviewTimeResolution = displaySettings.OverviewTimeResolution;
            ResetOverviewTimeRange();

            overviewNumberResolution = displaySettings.OverviewNumberResolution;
            ResetOverviewNumberRange();

            overviewFrequencyResolution = displaySettings.OverviewFrequencyResolution;
            ResetOverviewFrequencyRange();

            overviewIbiTimeResolution = displaySettings.OverviewIbiTimeResolution;
            ResetOverviewTime2Range();

            zoomTimeResolution = displaySettings.ZoomTimeResolution;
            ResetZoomTimeRange();

            zoomNumberResolution = displaySettings.ZoomNumberResolution;
            ResetZoomNumberRange();

            zoomFrequencyResolution = displaySettings.ZoomFrequencyResolution;
            ResetZoomFrequencyRange();

            zoomIbiTimeResolution = displaySettings.ZoomIbiTimeResolution;
            ResetZoomTime2Range();

            // Rebuilt after the new zoom resolutions are in place, since each formatter was
            // created from the old interval object.
            BurstAnalyzerParameterZoomDisplayViewModel.TimeAxisLabelFormatter = new TimeAxisLabelFormatter(zoomTimeResolution);
            BurstAnalyzerParameterZoomDisplayViewModel.NumberAxisLabelFormatter = new NumberAxisLabelFormatter(zoomNumberResolution);
            BurstAnalyzerParameterZoomDisplayViewModel.FrequencyAxisLabelFormatter = new FrequencyAxisLabelFormatter(zoomFrequencyResolution);
            BurstAnalyzerParameterZoomDisplayViewModel.Time2AxisLabelFormatter = new TimeAxisLabelFormatter(zoomIbiTimeResolution);

            // Last step; pushes the parameter list to both children and re-notifies the group
            // flags and combobox.
            AnalyzerParameters = analyzerParameters;
        }

        public void SetLayout (bool reinitialize, int arrayIndex, Branelor.MeaConfigurations.MeaLayout meaLayout)
        {
            // Re-maps the zoom selection onto the new layout: old trace is deselected, overview
            // rebuilt, then the same row and column is looked up in the new layout.
            lock (testLock)
            {
                if (BurstAnalyzerParameterZoomDisplayViewModel.DisplayIdent != null)
                {
                    var oldDisplayViewModel = BurstAnalyzerParameterOverviewDisplayViewModel.GetTraceViewModelForDisplay(BurstAnalyzerParameterZoomDisplayViewModel.DisplayIdent);
                    if (oldDisplayViewModel != null)
                        oldDisplayViewModel.Selected = false;
                }

                // The overview rebuilds its traces here, so trace view models fetched before this
                // call belong to the old layout.
                BurstAnalyzerParameterOverviewDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);

                // Recomputes the overview window against the new layout's timestamp.
                SetOverviewXAxis();

                if (BurstAnalyzerParameterZoomDisplayViewModel.DisplayIdent != null)
                {
                    // Lookup by array index plus the old row and column, not by the old ident,
                    // since the ident may refer to a trace that no longer exists.
                    var newDisplayViewModel = BurstAnalyzerParameterOverviewDisplayViewModel.GetTraceViewModelForDisplay(arrayIndex, BurstAnalyzerParameterZoomDisplayViewModel.DisplayIdent.DisplayRow, BurstAnalyzerParameterZoomDisplayViewModel.DisplayIdent.DisplayColumn);
                    if(newDisplayViewModel != null)
                    {
                        newDisplayViewModel.Selected = true;

                        CopyTraceViewModelValues(newDisplayViewModel);

                        BurstAnalyzerParameterZoomDisplayViewModel.DisplayIdent = newDisplayViewModel.DisplayIdent;
                        BurstAnalyzerParameterZoomDisplayViewModel.DisplayName = newDisplayViewModel.DisplayName;
                        BurstAnalyzerParameterZoomDisplayViewModel.Visibility = newDisplayViewModel.Visibility;

                        SetZoomXAxis();

                        return;
                    }
                }

                // Reached when nothing was selected or the old position has no trace in the new
                // layout; the zoom is emptied and hidden so it shows no stale channel.
                BurstAnalyzerParameterZoomDisplayViewModel.ClearAllData();
                BurstAnalyzerParameterZoomDisplayViewModel.DisplayIdent = null;
                BurstAnalyzerParameterZoomDisplayViewModel.DisplayName = string.Empty;
                BurstAnalyzerParameterZoomDisplayViewModel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clears both views but leaves selection, ranges and maxTimestamp unchanged.
        /// </summary>
        public void ClearAllData ()
        {
            lock (testLock)
            {
                BurstAnalyzerParameterOverviewDisplayViewModel.ClearAllData();
                BurstAnalyzerParameterZoomDisplayViewModel.ClearAllData();
            }
        }

        /// <summary>
        /// Every data packet goes to the overview; the zoom only receives packets from the channel
        /// it currently shows.
        /// </summary>
        public void AppendParameterData (BurstAnalyzerData burstAnalyzerData)
        {
            lock (testLock)
            {
                 BurstAnalyzerParameterOverviewDisplayViewModel.AddParameterData (burstAnalyzerData);

                    // Matches the zoom ident's HardwareID against the packet's Hwid; with no
                    // selected trace the zoom gets nothing.
                    if (BurstAnalyzerParameterZoomDisplayViewModel.DisplayIdent != null && BurstAnalyzerParameterZoomDisplayViewModel.DisplayIdent.HardwareID == burstAnalyzerData.Hwid)
                        BurstAnalyzerParameterZoomDisplayViewModel.AddData(burstAnalyzerData);
               
            }
        }

        /// <summary>
        /// Setter ignores descriptions the interval does not know, so a stale or mistyped binding
        /// value leaves the window unchanged.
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
                    SetOverviewXAxis();
                    OnChanged(nameof(OverviewXTimeResolution));
                }
            }
        }

        /// <summary>
        /// Applies one X range to both views at once, bypassing the resolution-based window.
        /// </summary>
        public void SetXAxisRange(double from, double to)
        {
            BurstAnalyzerParameterOverviewDisplayViewModel.SetXAxisRange(from, to);
            BurstAnalyzerParameterZoomDisplayViewModel.SetXAxisRange(from, to);
        }


        /// <summary>
        /// Computes a window of the resolution's length that ends at the newest timestamp. Example:
        /// MaxTimestamp 12,500,000 with a 10 s window gives 12.5 s and range 2.5..12.5; at 3 s the
        /// Max with 10 keeps it at 0..10 so the axis never starts below zero.
        /// </summary>
        private void SetOverviewXAxis()
        {
            lock (testLock)
            {
                // Divides by one million, treating the child's MaxTimestamp as microseconds and
                // the axis as seconds.
                var timeStamp = BurstAnalyzerParameterOverviewDisplayViewModel.MaxTimestamp / 1000000.0;
                BurstAnalyzerParameterOverviewDisplayViewModel.SetXAxisRange(Math.Max(timeStamp, overviewXTimeResolution.ActualValueInSecondsD) - overviewXTimeResolution.ActualValueInSecondsD, Math.Max(timeStamp, overviewXTimeResolution.ActualValueInSecondsD));
            }            
        }

        /// <summary>
        /// Same windowing as SetOverviewXAxis, using the zoom child's timestamp and zoom X
        /// resolution.
        /// </summary>
        private void SetZoomXAxis()
        {
            lock (testLock)
            {
                var timeStamp = BurstAnalyzerParameterZoomDisplayViewModel.MaxTimestamp / 1000000.0;
                BurstAnalyzerParameterZoomDisplayViewModel.SetXAxisRange(Math.Max(timeStamp, zoomXTimeResolution.ActualValueInSecondsD) - zoomXTimeResolution.ActualValueInSecondsD, Math.Max(timeStamp, zoomXTimeResolution.ActualValueInSecondsD));
            }
        }

        /// <summary>
        /// Choices for the overview X window selector; each is accepted by the
        /// OverviewXTimeResolution setter.
        /// </summary>
        public List<String> OverviewXTimeResolutionList
        {
            get
            {
                return overviewXTimeResolution.GetAllDescriptions();
            }
        }

        /// <summary>
        /// Same guarded description selection as OverviewXTimeResolution, for the zoom window.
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
                    SetZoomXAxis();
                    OnChanged(nameof(ZoomXTimeResolution));
                }
            }
        }
        public List<String> ZoomXTimeResolutionList
        {
            get
            {
                return zoomXTimeResolution.GetAllDescriptions();
            }
        }

        /// <summary>
        /// Read-only here; the value changes only through the Increase/Decrease methods below.
        /// </summary>
        public string ZoomTimeResolution
        {
            get
            {
                return zoomTimeResolution.ActualDescription;
            }
        }

        /// <summary>
        /// Steps to the next interval only if one exists, so repeated calls stop at the last; the
        /// range is then reset to 0..new value and the caption updated.
        /// </summary>
        public void IncreaseZoomTimeResolution()
        {
            if (zoomTimeResolution.HasSuccessor)
            {
                zoomTimeResolution++;
                OnChanged(nameof(ZoomTimeResolution));
                ResetZoomTimeRange();
            }
        }

        /// <summary>
        /// Mirrors the increase step, stopping at the first interval.
        /// </summary>
        public void DecreaseZoomTimeResolution()
        {
            if (zoomTimeResolution.HasPredecessor)
            {
                zoomTimeResolution--;
                OnChanged(nameof(ZoomTimeResolution));
                ResetZoomTimeRange();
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
        /// Overview counterpart; the reset also refreshes the time spinner brush to white.
        /// </summary>
        public void IncreaseOverviewTimeResolution()
        {
            if (overviewTimeResolution.HasSuccessor)
            {
                overviewTimeResolution++;
                OnChanged(nameof(OverviewTimeResolution));
                ResetOverviewTimeRange();
            }
        }

        public void DecreaseOverviewTimeResolution()
        {
            if (overviewTimeResolution.HasPredecessor)
            {
                overviewTimeResolution--;
                OnChanged(nameof(OverviewTimeResolution));
                ResetOverviewTimeRange();
            }
        }

        /// <summary>
        /// Recomputed on every read from the current parameters; notifications come from the
        /// AnalyzerParameters and combobox setters.
        /// </summary>
        public bool IsTimeGroup
        {
            get
            {
                return BurstAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Time);
            }
        }

      
        public string ZoomNumberResolution
        {
            get
            {
                return zoomNumberResolution.ActualDescription;
            }
        }

        /// <summary>
        /// Steps the zoom count resolution within its bounds, then resets the count range and
        /// caption.
        /// </summary>
        public void IncreaseZoomNumberResolution()
        {
            if (zoomNumberResolution.HasSuccessor)
            {
                zoomNumberResolution++;
                OnChanged(nameof(ZoomNumberResolution));
                ResetZoomNumberRange();
            }
        }

        public void DecreaseZoomNumberResolution()
        {
            if (zoomNumberResolution.HasPredecessor)
            {
                zoomNumberResolution--;
                OnChanged(nameof(ZoomNumberResolution));
                ResetZoomNumberRange();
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
        /// Steps the overview count resolution within its bounds; the reset returns the number
        /// brush to white.
        /// </summary>
        public void IncreaseOverviewNumberResolution()
        {
            if (overviewNumberResolution.HasSuccessor)
            {
                overviewNumberResolution++;
                OnChanged(nameof(OverviewNumberResolution));
                ResetOverviewNumberRange();
            }
        }

        public void DecreaseOverviewNumberResolution()
        {
            if (overviewNumberResolution.HasPredecessor)
            {
                overviewNumberResolution--;
                OnChanged(nameof(OverviewNumberResolution));
                ResetOverviewNumberRange();
            }
        }
        /// <summary>
        /// Selects which range the reset and apply commands act on when only the count group is
        /// active.
        /// </summary>
        public bool IsCountGroup
        {
            get
            {
                return BurstAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Count);
            }
        }

        public string ZoomFrequencyResolution
        {
            get
            {
                return zoomFrequencyResolution.ActualDescription;
            }
        }

        /// <summary>
        /// Steps the zoom frequency resolution within its bounds and resets that range to 0..new
        /// value in hertz.
        /// </summary>
        public void IncreaseZoomFrequencyResolution()
        {
            if (zoomFrequencyResolution.HasSuccessor)
            {
                zoomFrequencyResolution++;
                OnChanged(nameof(ZoomFrequencyResolution));
                ResetZoomFrequencyRange();
            }
        }

        public void DecreaseZoomFrequencyResolution()
        {
            if (zoomFrequencyResolution.HasPredecessor)
            {
                zoomFrequencyResolution--;
                OnChanged(nameof(ZoomFrequencyResolution));
                ResetZoomFrequencyRange();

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
        /// Overview frequency counterpart; stops at either end without changing the range.
        /// </summary>
        public void IncreaseOverviewFrequencyResolution()
        {
            if (overviewFrequencyResolution.HasSuccessor)
            {
                overviewFrequencyResolution++;
                OnChanged(nameof(OverviewFrequencyResolution));
                ResetOverviewFrequencyRange();
            }
        }

        public void DecreaseOverviewFrequencyResolution()
        {
            if (overviewFrequencyResolution.HasPredecessor)
            {
                overviewFrequencyResolution--;
                OnChanged(nameof(OverviewFrequencyResolution));
                ResetOverviewFrequencyRange();
            }
        }

        
        /// <summary>
        /// Frequency is checked before count in the commands, so if both groups were active only
        /// frequency would be acted on.
        /// </summary>
        public bool IsFrequencyGroup
        {
            get
            {
                return BurstAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Frequency);
            }
        }

        public string ZoomIbiTimeResolution
        {
            get
            {
                return zoomIbiTimeResolution.ActualDescription;
            }
        }

        /// <summary>
        /// IBI resolution changes drive the Time2 range, not the burst time range.
        /// </summary>
        public void IncreaseZoomIbiTimeResolution()
        {
            if (zoomIbiTimeResolution.HasSuccessor)
            {
                zoomIbiTimeResolution++;
                OnChanged(nameof(ZoomIbiTimeResolution));
                ResetZoomTime2Range();
            }
        }

        public void DecreaseZoomIbiTimeResolution()
        {
            if (zoomIbiTimeResolution.HasPredecessor)
            {
                zoomIbiTimeResolution--;
                OnChanged(nameof(ZoomIbiTimeResolution));
                ResetZoomTime2Range();
            }
        }
        public string OverviewIbiTimeResolution
        {
            get
            {
                return overviewIbiTimeResolution.ActualDescription;
            }
        }

        /// <summary>
        /// Overview IBI counterpart; the reset sets the Time2 range and refreshes its brush.
        /// </summary>
        public void IncreaseOverviewIbiTimeResolution()
        {
            if (overviewIbiTimeResolution.HasSuccessor)
            {
                overviewIbiTimeResolution++;
                OnChanged(nameof(OverviewIbiTimeResolution));
                ResetOverviewTime2Range();
            }
        }

        public void DecreaseOverviewIbiTimeResolution()
        {
            if (overviewIbiTimeResolution.HasPredecessor)
            {
                overviewIbiTimeResolution--;
                OnChanged(nameof(OverviewIbiTimeResolution));
                ResetOverviewTime2Range();
            }
        }

        /// <summary>
        /// Checked last by all three commands, so it is acted on only when none of the other groups
        /// is active.
        /// </summary>
        public bool IsTime2Group
        {
            get
            {
                return BurstAnalyzerDisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Time2);
            }
        }
    }
}
