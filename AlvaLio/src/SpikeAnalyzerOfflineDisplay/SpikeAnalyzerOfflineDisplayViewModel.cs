using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AlvaLio.Common;
using AlvaLio.SpikeAnalyzerDisplay;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
    using TimeResolutionInterval = AlvaLio.SpikeAnalyzerDisplay.TimeResolutionInterval;
    /// <summary>
    /// View model that encapsulates SpikeAnalyzer display and its behavior.
    /// </summary>
    public class SpikeAnalyzerOfflineDisplayViewModel : ViewModelBase
    {
        #region Variables

        /// <summary>
        ///     Variable determines whether display shows <see cref="BranelorRawEventsStream" />
        ///     or <see cref="BranelorFilteredStream" />.
        /// </summary>
        private readonly bool isTraceDisplay;

        /// <summary>
        /// List with all currently visualized analyzer parameters.
        /// </summary>
        private List<EnAllSpikeAnalyzerParameter> analyzerParameters;

        private bool enableTracking;

        /// <summary>
        /// Spike analyzer display settings.
        /// </summary>
        private SpikeAnalyzerDisplaySettings displaySettings;

        /// <summary>
        /// List with all available parameters.
        /// </summary>
        private List<Tuple<string, List<EnAllSpikeAnalyzerParameter>>> parametersList;

        /// <summary>
        /// Variable determines whether zoom display should be independent or not.
        /// </summary>
        private bool zoomOffline;

        #region Resolution dynamic stuff

        /// <summary>
        /// Specifies resolution used for time in overview.
        /// </summary>
        private LongTimeResolutionInterval overviewXTimeResolution;

        /// <summary>
        /// Specifies resolution used for time in zoom display.
        /// </summary>
        private LongTimeResolutionInterval zoomXTimeResolution;

        /// <summary>
        /// Specifies resolution used for time in zoom display.
        /// </summary>
        private TimeResolutionInterval zoomTimeResolution;

        /// <summary>
        /// Specifies resolution used for time in overview display.
        /// </summary>
        private TimeResolutionInterval overviewTimeResolution;

        /// <summary>
        /// Specifies resolution used for frequency in zoom display.
        /// </summary>
        private FrequencyResolutionInterval zoomFrequencyResolution;

        /// <summary>
        /// Specifies resolution used for frequency in overview display.
        /// </summary>
        private FrequencyResolutionInterval overviewFrequencyResolution;

        /// <summary>
        /// Specifies resolution used for numbers in the zoom display.
        /// </summary>
        private NumberResolutionInterval zoomNumberResolution;

        /// <summary>
        /// Specifies resolution used for number in the overview display.
        /// </summary>
        private NumberResolutionInterval overviewNumberResolution;

        #endregion

        #endregion

        #region C'tor

        /// <summary>
        /// Initialize a new instance of the <see cref="SpikeAnalyzerOfflineDisplayViewModel" /> class.
        /// </summary>
        /// <param name="isTraceDisplay">Determines if display shows <see cref="BranelorRawEventsStream" /> or <see cref="BranelorFilteredStream" />.</param>
        public SpikeAnalyzerOfflineDisplayViewModel(bool isTraceDisplay)
        {
            this.isTraceDisplay = isTraceDisplay;

            // This constructor always builds a fresh settings object. InitializeViewModel then
            // fills in its defaults, and only DetectedSpikes is offered for plotting.
            displaySettings = new SpikeAnalyzerDisplaySettings();
            List<EnAllSpikeAnalyzerParameter> spikeAnalyzerParameters =
                new List<EnAllSpikeAnalyzerParameter> { EnAllSpikeAnalyzerParameter.DetectedSpikes };

            InitializeViewModel(spikeAnalyzerParameters);
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="SpikeAnalyzerOfflineDisplayViewModel" /> class.
        /// </summary>
        /// <param name="parameter">SpikeAnalzer parameters to be visualized.</param>
        /// <param name="displaySettings">Settings for displaying spike analyzer.</param>
        /// <param name="isTraceDisplay">Determines if display shows <see cref="BranelorRawEventsStream" /> or <see cref="BranelorFilteredStream" />.</param>
        public SpikeAnalyzerOfflineDisplayViewModel(List<EnAllSpikeAnalyzerParameter> parameter,
                                                    SpikeAnalyzerDisplaySettings displaySettings, bool isTraceDisplay)
        {
            // This settings object is kept and later completed in place by SetDefaultValuesIfNull,
            // so the caller's instance is changed as well.
            this.displaySettings = displaySettings;
            this.isTraceDisplay = isTraceDisplay;
            InitializeViewModel(parameter);
        }
        #endregion

        #region Bindable members

        /// <summary>
        /// Gets or sets the maximal time stamp to be visualized.
        /// </summary>
        /// <remarks>
        /// If <see cref="ZoomOffline" /> is false, the maximal time
        /// stamp will be taken for both displays.
        /// </remarks>
        /// <value>The maximal time stamp.</value>
        public long MaxTimestamp
        {
            get { return SpikeAnalyzerZoomDisplayViewModel.MaxTimestamp; }
            set
            {
                // The overview display always receives the new maximum. The zoom display receives
                // it only while ZoomOffline is false, so an independent zoom display keeps its own
                // maximum, and the getter then reports that independent value.
                SpikeAnalyzerOfflineOverviewDisplayViewModel.MaxTimestamp = value;
                if (!ZoomOffline)
                    SpikeAnalyzerZoomDisplayViewModel.MaxTimestamp = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the zoom display is independent or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if zoom display is independent, <c>false</c> if zoom display is using
        /// the maximal time stamp of the overview display.
        /// </value>
        public bool ZoomOffline
        {
            get { return zoomOffline; }
            set
            {
                zoomOffline = value;
                OnChanged("ZoomOffline");
            }
        }

        /// <summary>
        /// While tracking is on, selecting a trace lets the zoom display follow the overview again.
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
        /// Gets or sets the list with all available scalar results to be visualized.
        /// </summary>
        /// <value>
        /// List with <see cref="EnAllSpikeAnalyzerParameter"/>.
        /// </value>
        public List<Tuple<string, List<EnAllSpikeAnalyzerParameter>>> ParametersList
        {
            get { return parametersList; }
            set
            {
                parametersList = value;
                OnChanged("ParametersList");
            }
        }

        /// <summary>
        /// Sets the list of <see cref="EnAllSpikeAnalyzerParameter"/>
        /// that will be visualized.
        /// </summary>
        public List<EnAllSpikeAnalyzerParameter> AnalyzerParameters
        {
            set
            {
                analyzerParameters = value;
                SpikeAnalyzerOfflineOverviewDisplayViewModel.SetParameters(analyzerParameters);
                SpikeAnalyzerZoomDisplayViewModel.SetParameters(analyzerParameters);
                // The group flags depend on analyzerParameters, so the view is notified after the
                // list is replaced. This makes the resolution controls that do not apply hide.
                OnChanged("AnalyzerParametersForComboBox");
                OnChanged("IsTimeGroup");
                OnChanged("IsFrequencyGroup");
                OnChanged("IsNumberGroup");
            }
        }

        /// <summary>
        /// Gets or sets the list of <see cref="EnAllSpikeAnalyzerParameter"/>
        /// that will be visualized.
        /// </summary>
        public List<EnAllSpikeAnalyzerParameter> AnalyzerParametersForComboBox
        {
            get
            {
                // The getter matches by sequence, so the same parameters in a different order
                // count as no match. In that case null is returned and the combo box shows no
                // selection.
                foreach (Tuple<string, List<EnAllSpikeAnalyzerParameter>> parametersForComboBox in parametersList)
                    if (parametersForComboBox.Item2.SequenceEqual(analyzerParameters))
                        return parametersForComboBox.Item2;

                return null;
            }
            set
            {
                // The existing list is refilled rather than replaced, so both child displays keep
                // the same list instance that was passed to them earlier through SetParameters.
                analyzerParameters.Clear();

                foreach (EnAllSpikeAnalyzerParameter spikeAnalyzerParameter in value)
                    analyzerParameters.Add(spikeAnalyzerParameter);

                SpikeAnalyzerOfflineOverviewDisplayViewModel.SetParameters(analyzerParameters);
                SpikeAnalyzerZoomDisplayViewModel.SetParameters(analyzerParameters);
                OnChanged("IsTimeGroup");
                OnChanged("IsFrequencyGroup");
                OnChanged("IsNumberGroup");
            }
        }

        /// <summary>
        /// Gets the overview display view model.
        /// </summary>
        public SpikeAnalyzerOfflineOverviewDisplayViewModel SpikeAnalyzerOfflineOverviewDisplayViewModel { get; set; }

        /// <summary>
        /// Gets the zoom display view model.
        /// </summary>
        public SpikeAnalyzerZoomDisplayViewModel SpikeAnalyzerZoomDisplayViewModel { get; set; }
        #endregion

        #region Private methods

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        /// <param name="spikeAnalyzerParameters">All spike analyzer parameters to be visualized.</param>
        private void InitializeViewModel(List<EnAllSpikeAnalyzerParameter> spikeAnalyzerParameters)
        {
            // Missing resolutions are filled with defaults before they are read, because every
            // resolution field below is dereferenced without a null check.
            displaySettings.SetDefaultValuesIfNull();
            overviewXTimeResolution = displaySettings.OverviewXTimeResolution;
            overviewTimeResolution = displaySettings.OverviewTimeResolution;
            overviewFrequencyResolution = displaySettings.OverviewFrequencyResolution;

            zoomXTimeResolution = displaySettings.ZoomXTimeResolution;
            zoomTimeResolution = displaySettings.ZoomTimeResolution;
            zoomFrequencyResolution = displaySettings.ZoomFrequencyResolution;

            zoomNumberResolution = displaySettings.ZoomNumberResolution;
            overviewNumberResolution = displaySettings.OverviewNumberResolution;

            // The overview display is created before the zoom display. The handler attached here
            // reads SpikeAnalyzerZoomDisplayViewModel, so a selection event must not arrive before
            // that property is set.
            SpikeAnalyzerOfflineOverviewDisplayViewModel = new SpikeAnalyzerOfflineOverviewDisplayViewModel(overviewXTimeResolution, isTraceDisplay);
            SpikeAnalyzerOfflineOverviewDisplayViewModel.EvtChannelDisplaySelected +=
                SpikeAnalyzerOfflineOverviewDisplayViewModel_EvtChannelDisplaySelected;

            SpikeAnalyzerZoomDisplayViewModel =
                new SpikeAnalyzerZoomDisplayViewModel(zoomXTimeResolution)
                    {
                        TimeAxisLabelFormatter = new TimeAxisLabelFormatter(zoomTimeResolution),
                        FrequencyAxisLabelFormatter = new FrequencyAxisLabelFormatter(zoomFrequencyResolution),
                        NumberAxisLabelFormatter = new NumberAxisLabelFormatter(zoomNumberResolution),
                    };

            // Each selectable entry holds exactly one parameter, and its label is the enum name.
            ParametersList = new List<Tuple<string, List<EnAllSpikeAnalyzerParameter>>>();
            foreach (EnAllSpikeAnalyzerParameter spikeAnalyzerParameter in spikeAnalyzerParameters)
                ParametersList.Add(new Tuple<string, List<EnAllSpikeAnalyzerParameter>>(spikeAnalyzerParameter.ToString(), 
                    new List<EnAllSpikeAnalyzerParameter> { spikeAnalyzerParameter }));
            // The combo box starts on the first entry, so the parameter list must not be empty. A
            // copy is assigned because the AnalyzerParametersForComboBox setter clears and refills
            // this list in place, which would otherwise empty the list stored in ParametersList as
            // well.
            AnalyzerParameters = new List<EnAllSpikeAnalyzerParameter>(parametersList[0].Item2);
        }

        /// <summary>
        /// Handles the EvtChannelDisplaySelected event of the SpikeAnalyzerViewModel control.
        /// </summary>
        /// <param name="value">The <see cref="DisplayIdent" /> describing the selected display.</param>
        private void SpikeAnalyzerOfflineOverviewDisplayViewModel_EvtChannelDisplaySelected(DisplayIdent value)
        {
            // Only one trace in the overview may be marked as selected at a time, so the previous
            // channel is deselected before the new one is marked.
            DisplayIdent oldDisplayIdent = SpikeAnalyzerZoomDisplayViewModel.DisplayIdent;

            if (oldDisplayIdent != null)
            {
                SpikeAnalyzerTraceDisplayViewModel traceViewModel =
                    SpikeAnalyzerOfflineOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeAnalyzerZoomDisplayViewModel
                                                                                                 .DisplayIdent);
                if (traceViewModel != null)
                    traceViewModel.Selected = false;
            }

            SpikeAnalyzerTraceDisplayViewModel selectedTraceViewModel =
                SpikeAnalyzerOfflineOverviewDisplayViewModel.GetTraceViewModelForDisplay(value);
            selectedTraceViewModel.Selected = true;

            // The zoom series are rebuilt from the selected trace's current series. Data added
            // after this point reaches the zoom display only through AddParameterData.
            CopyRenderableSeriesViewModels(selectedTraceViewModel);
            // DisplayIdent is set after the data has been copied. AddParameterData compares its
            // hardware ID to decide whether incoming data also goes to the zoom display.
            SpikeAnalyzerZoomDisplayViewModel.DisplayIdent = selectedTraceViewModel.DisplayIdent;
            SpikeAnalyzerZoomDisplayViewModel.DisplayName = selectedTraceViewModel.DisplayName;
            SpikeAnalyzerZoomDisplayViewModel.Visibility = selectedTraceViewModel.Visibility;

            if (EnableTracking)
                ZoomOffline = false;
        }

        /// <summary>
        /// Copy <see cref="RenderableSeriesViewModel"/>s from selected trace view model.
        /// </summary>
        /// <param name="traceViewModel">Spike analyzer trace view model.</param>
        private void CopyRenderableSeriesViewModels(SpikeAnalyzerTraceDisplayViewModel traceViewModel)
        {
            // The old series are cleared first, so series from the previously zoomed channel do
            // not remain next to the copied ones.
            SpikeAnalyzerZoomDisplayViewModel.ClearAllData();
            SpikeAnalyzerZoomDisplayViewModel.CopyData(traceViewModel.RenderableSeriesViewModels);
        }

        #region Time

        /// <summary>
        /// Sets the time resolution in the overview display.
        /// </summary>
        private void SetOverviewTimeResolutionInDisplays()
        {
            // The overview time axis runs from zero to the chosen interval in microseconds. Only
            // the zoom display also receives an axis unit description.
            SpikeAnalyzerOfflineOverviewDisplayViewModel.SetTimeRange(0, overviewTimeResolution.ActualValueInMicroSeconds);
        }

        private void SetZoomTimeResolutionInDisplays()
        {
            // The range goes from zero to the interval in microseconds. The unit text is updated
            // together with it so that the axis title matches the scale.
            SpikeAnalyzerZoomDisplayViewModel.SetTimeRange(0, zoomTimeResolution.ActualValueInMicroSeconds);
            SpikeAnalyzerZoomDisplayViewModel.TimeAxisDescription = zoomTimeResolution.ActualUnit;
        }
        #endregion

        #region Frequency

        private void SetOverviewFrequencyResolutionInDisplays()
        {
            // The overview frequency axis runs from zero to the selected value in hertz.
            SpikeAnalyzerOfflineOverviewDisplayViewModel.SetFrequencyRange(0, overviewFrequencyResolution.ActualValueInHertz);
        }

        /// <summary>
        /// Sets the frequency resolution in the zoom display.
        /// </summary>
        private void SetZoomFrequencyResolutionInDisplays()
        {
            // The range and unit are set together, so the axis title always matches the scale in
            // hertz.
            SpikeAnalyzerZoomDisplayViewModel.SetFrequencyRange(0, zoomFrequencyResolution.ActualValueInHertz);
            SpikeAnalyzerZoomDisplayViewModel.FrequencyAxisDescription = zoomFrequencyResolution.ActualUnit;
        }
        #endregion

        /// <summary>
        ///     Calls <see cref="SpikeAnalyzerOfflineOverviewDisplayViewModel.SetNumberRange" /> of
        ///     <see cref="SpikeAnalyzerOfflineOverviewDisplayViewModel" /> property using
        ///     <see cref="overviewNumberResolution" />.
        /// </summary>
        private void SetOverviewNumberResolutionInDisplays()
        {
            // Number axes also start at zero and end at the selected count limit.
            SpikeAnalyzerOfflineOverviewDisplayViewModel.SetNumberRange(0, overviewNumberResolution.ActualValue);
        }

        /// <summary>
        ///     Calls <see cref="SpikeAnalyzerZoomDisplayViewModel.SetNumberRange" /> of
        ///     <see cref="SpikeAnalyzerZoomDisplayViewModel" /> property using
        ///     <see cref="zoomNumberResolution" />.
        /// </summary>
        private void SetZoomNumberResolutionInDisplays()
        {
            // The range and unit are updated together so that the axis description matches the
            // count scale.
            SpikeAnalyzerZoomDisplayViewModel.SetNumberRange(0, zoomNumberResolution.ActualValue);
            SpikeAnalyzerZoomDisplayViewModel.NumberAxisDescription = zoomNumberResolution.ActualUnit;
        }
        #endregion

        #region Public methods
        /// <summary>
        ///     Adds the parameter data.
        /// </summary>
        /// <param name="hwid">The hardware ID.</param>
        /// <param name="analyzerData">The list of <see cref="SpikeAnalyzerData" />.</param>
        public void AddParameterData(int hwid, List<SpikeAnalyzerData> analyzerData)
        {
            SpikeAnalyzerOfflineOverviewDisplayViewModel.AddParameterData(hwid, analyzerData);
            // Live data is mirrored to the zoom display only when the zoom display follows the
            // overview and shows the same hardware channel. For example, with the zoom display on
            // hwid 12, data for hwid 7 updates only the overview.
            if (!ZoomOffline && SpikeAnalyzerZoomDisplayViewModel.DisplayIdent != null &&
                SpikeAnalyzerZoomDisplayViewModel.DisplayIdent.HardwareID == hwid)
                SpikeAnalyzerZoomDisplayViewModel.AddParameterData(analyzerData);
        }

        /// <summary>
        ///     Sets the display settings. Can be used also for updating display settings.
        /// </summary>
        /// <param name="spikeAnalyzerDisplaySettings">The spike analyzer display settings.</param>
        public void SetDisplaySettings(SpikeAnalyzerDisplaySettings spikeAnalyzerDisplaySettings)
        {
            // The new settings replace the resolutions by reference. Each value is pushed to the
            // displays right away so that the axes match the new settings.
            displaySettings = spikeAnalyzerDisplaySettings;
            overviewXTimeResolution = displaySettings.OverviewXTimeResolution;
            SetOverviewXTimeResolutionInDisplays();
            zoomXTimeResolution = displaySettings.ZoomXTimeResolution;
            SetZoomXTimeResolutionInDisplays();

            overviewTimeResolution = displaySettings.OverviewTimeResolution;
            SetOverviewTimeResolutionInDisplays();

            overviewFrequencyResolution = displaySettings.OverviewFrequencyResolution;
            SetOverviewFrequencyResolutionInDisplays();

            overviewNumberResolution = displaySettings.OverviewNumberResolution;
            SetOverviewNumberResolutionInDisplays();

            zoomTimeResolution = displaySettings.ZoomTimeResolution;
            SetZoomTimeResolutionInDisplays();

            zoomFrequencyResolution = displaySettings.ZoomFrequencyResolution;
            SetZoomFrequencyResolutionInDisplays();

            zoomNumberResolution = displaySettings.ZoomNumberResolution;
            SetZoomNumberResolutionInDisplays();

            // The axis label formatters are rebuilt for the new zoom resolutions, because
            // formatters are created with a fixed resolution in InitializeViewModel.
            SpikeAnalyzerZoomDisplayViewModel.TimeAxisLabelFormatter = new TimeAxisLabelFormatter(zoomTimeResolution);
            SpikeAnalyzerZoomDisplayViewModel.FrequencyAxisLabelFormatter = new FrequencyAxisLabelFormatter(zoomFrequencyResolution);
            SpikeAnalyzerZoomDisplayViewModel.NumberAxisLabelFormatter = new NumberAxisLabelFormatter(zoomNumberResolution);
        }

        /// <summary>
        ///     Resets the displays.
        /// </summary>
        public void ResetDisplays()
        {
            // Clearing the data keeps the current resolutions. Only the X ranges are reset, back
            // to zero through the selected intervals.
            SpikeAnalyzerOfflineOverviewDisplayViewModel.ClearAllData();
            SpikeAnalyzerZoomDisplayViewModel.ClearAllData();

            SetOverviewXTimeResolutionInDisplays();
            SetZoomXTimeResolutionInDisplays();
        }

        /// <summary>
        /// Sets the layout.
        /// </summary>
        /// <param name="reinitialize">Determines whether to ereinitialize the layout</param>
        /// <param name="arrayIndex">The array index.</param>
        /// <param name="meaLayout">The mea layout</param>
        public void SetLayout(bool reinitialize, int arrayIndex, Branelor.MeaConfigurations.MeaLayout meaLayout)
        {
            // Before the overview is rebuilt for the new layout, the old selection highlight is
            // cleared on its trace. The saved row and column are then used below to select again.
            DisplayIdent displayIdent = SpikeAnalyzerZoomDisplayViewModel.DisplayIdent;

            if (displayIdent != null)
            {
                SpikeAnalyzerTraceDisplayViewModel traceViewModel =
                    SpikeAnalyzerOfflineOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeAnalyzerZoomDisplayViewModel
                                                                                                 .DisplayIdent);
                if (traceViewModel != null)
                    traceViewModel.Selected = false;
            }

            SpikeAnalyzerOfflineOverviewDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
            SpikeAnalyzerOfflineOverviewDisplayViewModel.SetParameters(analyzerParameters);
            SetOverviewXTimeResolutionInDisplays();

            // The zoom display keeps the previous channel only when the new layout has a trace at
            // the same row and column of the given array. Otherwise the code falls through and
            // empties the zoom display.
            if (SpikeAnalyzerZoomDisplayViewModel.DisplayIdent != null)
            {
                SpikeAnalyzerTraceDisplayViewModel traceAnalyzers =
                    SpikeAnalyzerOfflineOverviewDisplayViewModel.GetTraceViewModelForDisplay(arrayIndex,
                                                                                             SpikeAnalyzerZoomDisplayViewModel
                                                                                                 .DisplayIdent.DisplayRow,
                                                                                             SpikeAnalyzerZoomDisplayViewModel
                                                                                                 .DisplayIdent.DisplayColumn);
                if (traceAnalyzers != null)
                {
                    traceAnalyzers.Selected = true;
                    CopyRenderableSeriesViewModels(traceAnalyzers);
                    SpikeAnalyzerZoomDisplayViewModel.DisplayIdent = traceAnalyzers.DisplayIdent;
                    SpikeAnalyzerZoomDisplayViewModel.DisplayName = traceAnalyzers.DisplayName;
                    SpikeAnalyzerZoomDisplayViewModel.Visibility = traceAnalyzers.Visibility;
                    SetZoomXTimeResolutionInDisplays();
                    // Returning here skips the clearing below, so the zoom display keeps showing
                    // the reselected channel.
                    return;
                }
            }

            foreach (EnSweepAnalyzerParameter sweepParameter in Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)).Cast<EnAllSpikeAnalyzerParameter>().Distinct())
                SpikeAnalyzerZoomDisplayViewModel.RenderableSeriesViewModels[(int)sweepParameter].DataSeries.Clear();
                
            // With no DisplayIdent, AddParameterData and ClearAllData(int) no longer forward data
            // to the zoom display, and the display is collapsed until a channel is picked again.
            SpikeAnalyzerZoomDisplayViewModel.DisplayIdent = null;
            SpikeAnalyzerZoomDisplayViewModel.DisplayName = String.Empty;
            SpikeAnalyzerZoomDisplayViewModel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the totals spike counts from general spike counts
        /// </summary>
        /// <param name="totalSpikeCounts">The dicrionary with total spike counts per channel id.</param>
        public void SetTotalSpikeCounts(Dictionary<int, int> totalSpikeCounts)
        {
            // The counts are passed on only to the overview display and are keyed by channel ID.
            SpikeAnalyzerOfflineOverviewDisplayViewModel.SetTotalSpikeCounts(totalSpikeCounts);
        }

        /// <summary>
        ///     Clears the total spike counts.
        /// </summary>
        public void ClearTotalSpikeCounts()
        {
            SpikeAnalyzerOfflineOverviewDisplayViewModel.ClearTotalSpikeCounts();
        }

        /// <summary>
        /// Clears all data.
        /// </summary>
        public void ClearAllData(int hwid)
        {
            SpikeAnalyzerOfflineOverviewDisplayViewModel.ClearAllData(hwid);
            // The null-conditional check makes this false when no channel is zoomed, so only the
            // overview is cleared in that case.
            if (SpikeAnalyzerZoomDisplayViewModel.DisplayIdent?.HardwareID == hwid)
                SpikeAnalyzerZoomDisplayViewModel.ClearAllData();
        }

        /// <summary> Clears all data. </summary>
        public void ClearAllData()
        {
            SpikeAnalyzerOfflineOverviewDisplayViewModel.ClearAllData();
            SpikeAnalyzerZoomDisplayViewModel.ClearAllData();
        }
        #endregion

        #region X - resolution

        #region overview

        public string OverviewXTimeResolution
        {
            get => overviewXTimeResolution.ActualDescription;

            set
            {
                // Descriptions that the interval does not know are ignored without raising a
                // change notification, so the binding keeps the current value.
                if (!overviewXTimeResolution.ContainsDescription(value))
                    return;

                overviewXTimeResolution.SelectTimeRange(value);
                SetOverviewXTimeResolutionInDisplays();
                OnChanged(nameof(OverviewXTimeResolution));
            }
        }

        /// <summary>
        /// This applies the same explicit X range to both displays, whatever ZoomOffline is set to.
        /// </summary>
        public void SetXAxisRange(double from, double to)
        {
            SpikeAnalyzerOfflineOverviewDisplayViewModel.SetXAxisRange(from, to);
            SpikeAnalyzerZoomDisplayViewModel.SetXAxisRange(from, to);
        }

        private void SetOverviewXTimeResolutionInDisplays()
        {
            // The X axis always starts at zero and extends over the selected interval in seconds.
            SpikeAnalyzerOfflineOverviewDisplayViewModel.SetXAxisRange(0, overviewXTimeResolution.ActualValueInSecondsD);
        }

        private void SetZoomXTimeResolutionInDisplays()
        {
            // The zoom X axis always starts at zero and uses the zoom display's own interval,
            // independent of the overview.
            SpikeAnalyzerZoomDisplayViewModel.SetXAxisRange(0, zoomXTimeResolution.ActualValueInSecondsD);
        }

        /// <summary>
        /// Gets the list of binding values for time resolution for title bar.
        /// </summary>
        /// <value>The time resolution list.</value>
        public List<string> OverviewXTimeResolutionList => overviewXTimeResolution.GetAllDescriptions();

        #endregion

        #region zoom

        public string ZoomXTimeResolution
        {
            get => zoomXTimeResolution.ActualDescription;

            set
            {
                // Descriptions that the interval does not know are ignored, and the zoom X range
                // stays unchanged.
                if (!zoomXTimeResolution.ContainsDescription(value))
                    return;

                zoomXTimeResolution.SelectTimeRange(value);
                SetZoomXTimeResolutionInDisplays();
                OnChanged(nameof(ZoomXTimeResolution));
            }
        }

        /// <summary>
        /// Gets the list of binding values for X time resolution for title bar.
        /// </summary>
        /// <value>The Xtime resolution list.</value>
        public List<string> ZoomXTimeResolutionList => zoomXTimeResolution.GetAllDescriptions();

        #endregion

        #endregion

        #region Time - resolution

        #region zoom

        /// <summary>
        /// Gets the binding value for time resolution for title bar
        /// </summary>
        /// <value>Display value for time resolution.</value>
        public string ZoomTimeResolution => zoomTimeResolution.ActualDescription;

        /// <summary>
        /// Sets the new zoom time resolution in zoom display.
        /// Increases time resolution if there is the next <see cref="EnTimeResolution" />.
        /// </summary>
        public void IncreaseZoomTimeResolution()
        {
            // Stepping stops at the last interval. When there is no successor, nothing changes and
            // no notification is sent.
            if (zoomTimeResolution.HasSuccessor)
            {
                zoomTimeResolution++;
                OnChanged(nameof(ZoomTimeResolution));
                SetZoomTimeResolutionInDisplays();
            }
        }

        /// <summary>
        /// Sets the new zoom time resolution in zoom display.
        /// Decreases time resolution if there is the previous <see cref="EnTimeResolution" />.
        /// </summary>
        public void DecreaseZoomTimeResolution()
        {
            // Stepping stops at the first interval, so a decrease at the lower end does nothing.
            if (zoomTimeResolution.HasPredecessor)
            {
                zoomTimeResolution--;
                OnChanged(nameof(ZoomTimeResolution));
                SetZoomTimeResolutionInDisplays();
            }
        }

        #endregion

        #region overview

        /// <summary>
        /// Gets the binding value for time resolution for title bar
        /// </summary>
        /// <value>Display value for time resolution.</value>
        public string OverviewTimeResolution => overviewTimeResolution.ActualDescription;

        /// <summary>
        /// Sets the new overview time resolution in both displays.
        /// Increases time resolution if there is the next <see cref="EnTimeResolution" />.
        /// </summary>
        public void IncreaseOverviewTimeResolution()
        {
            // At the upper end of the available intervals the call does nothing.
            if (overviewTimeResolution.HasSuccessor)
            {
                overviewTimeResolution++;
                OnChanged(nameof(OverviewTimeResolution));
                SetOverviewTimeResolutionInDisplays();
            }
        }

        /// <summary>
        /// Sets the new overview time resolution in both displays.
        /// Decreases time resolution if there is the previous <see cref="EnTimeResolution" />.
        /// </summary>
        public void DecreaseOverviewTimeResolution()
        {
            // At the lower end of the available intervals the call does nothing.
            if (overviewTimeResolution.HasPredecessor)
            {
                overviewTimeResolution--;
                OnChanged(nameof(OverviewTimeResolution));
                SetOverviewTimeResolutionInDisplays();
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether configuration contains time parameter.
        /// </summary>

        public bool IsTimeGroup => DisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Time);
        #endregion

        #endregion

        #region Frequency - resolution

        #region zoom

        /// <summary>
        /// Gets the binding value for frequency resolution for title bar
        /// </summary>
        /// <value>Display value for frequency resolution.</value>
        public string ZoomFrequencyResolution => zoomFrequencyResolution.ActualDescription;

        /// <summary>
        /// Sets the new frequency resolution in zoom display.
        /// Increases frequency resolution if there is the next <see cref="EnFrequencyResolution" />.
        /// </summary>
        public void IncreaseZoomFrequencyResolution()
        {
            // Stepping up stops once the frequency interval has no successor.
            if (zoomFrequencyResolution.HasSuccessor)
            {
                zoomFrequencyResolution++;
                OnChanged(nameof(ZoomFrequencyResolution));
                SetZoomFrequencyResolutionInDisplays();
            }
        }

        /// <summary>
        /// Sets the new frequency resolution in zoom display.
        /// Decreases frequency resolution if there is the previous <see cref="EnFrequencyResolution" />.
        /// </summary>
        public void DecreaseZoomFrequencyResolution()
        {
            // Stepping down stops once the frequency interval has no predecessor.
            if (zoomFrequencyResolution.HasPredecessor)
            {
                zoomFrequencyResolution--;
                OnChanged(nameof(ZoomFrequencyResolution));
                SetZoomFrequencyResolutionInDisplays();
            }
        }
        #endregion

        #region overview

        /// <summary>
        /// Gets the binding value for frequency resolution for title bar
        /// </summary>
        /// <value>Display value for frequency resolution.</value>
        public string OverviewFrequencyResolution => overviewFrequencyResolution.ActualDescription;

        /// <summary>
        /// Sets the new overview frequency resolution in both displays.
        /// Increases frequency resolution if there is the next <see cref="EnFrequencyResolution" />.
        /// </summary>
        public void IncreaseOverviewFrequencyResolution()
        {
            // The overview frequency range changes only if a higher interval exists.
            if (overviewFrequencyResolution.HasSuccessor)
            {
                overviewFrequencyResolution++;
                OnChanged(nameof(OverviewFrequencyResolution));
                SetOverviewFrequencyResolutionInDisplays();
            }
        }

        /// <summary>
        /// Sets the new overview frequency resolution in both displays.
        /// Decreases time frequency if there is the previous <see cref="EnFrequencyResolution" />.
        /// </summary>
        public void DecreaseOverviewFrequencyResolution()
        {
            // The overview frequency range changes only if a lower interval exists.
            if (overviewFrequencyResolution.HasPredecessor)
            {
                overviewFrequencyResolution--;
                OnChanged(nameof(OverviewFrequencyResolution));
                SetOverviewFrequencyResolutionInDisplays();
            }
        }
        /// <summary>
        /// Gets a value indicating whether configuration contains frequency parameter.
        /// </summary>
        public bool IsFrequencyGroup => DisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Frequency);
        #endregion
        #endregion

        #region Number - resolution

        #region zoom
        /// <summary>
        /// Gets the binding value for number resolution for title bar
        /// and returns the <see cref="NumberResolutionInterval.ActualDescription" />.
        /// </summary>
        /// <value>Display value for number resolution.</value>
        public string ZoomNumberResolution => zoomNumberResolution.ActualDescription;

        /// <summary>
        /// Sets the new number resolution in zoom display.
        /// Increases number resolution if there is the next <see cref="EnNumberResolution" />.
        /// Calls <see cref="SetZoomNumberResolutionInDisplays" /> method.
        /// </summary>
        public void IncreaseZoomNumberResolution()
        {
            // The count scale only moves up while a next interval exists.
            if (zoomNumberResolution.HasSuccessor)
            {
                zoomNumberResolution++;
                OnChanged(nameof(ZoomNumberResolution));
                SetZoomNumberResolutionInDisplays();
            }
        }

        /// <summary>
        /// Sets the new number resolution in zoom display.
        /// Decreases number resolution if there is the previous
        /// <see cref="EnNumberResolution" />.
        /// Calls <see cref="SetZoomNumberResolutionInDisplays" /> method.
        /// </summary>
        public void DecreaseZoomNumberResolution()
        {
            // The count scale only moves down while a previous interval exists.
            if (zoomNumberResolution.HasPredecessor)
            {
                zoomNumberResolution--;
                OnChanged(nameof(ZoomNumberResolution));
                SetZoomNumberResolutionInDisplays();
            }
        }
        #endregion

        #region overview

        /// <summary>
        /// Gets the binding value for number resolution title bar
        /// from <see cref="NumberResolutionInterval.ActualDescription" />.
        /// </summary>
        /// <value>Display value for number resolution.</value>
        public string OverviewNumberResolution => overviewNumberResolution.ActualDescription;

        /// <summary>
        /// Sets the new overview number resolution in both displays.
        /// Increases number resolution if there is the next <see cref="EnNumberResolution" />.
        /// Calls <see cref="SetOverviewNumberResolutionInDisplays" /> method.
        /// </summary>
        public void IncreaseOverviewNumberResolution()
        {
            // The overview count range changes only if a higher interval exists.
            if (overviewNumberResolution.HasSuccessor)
            {
                overviewNumberResolution++;
                OnChanged(nameof(OverviewNumberResolution));
                SetOverviewNumberResolutionInDisplays();
            }
        }

        /// <summary>
        /// Sets the new overview number resolution in both displays.
        /// Decreases number resolution if there is the previous
        /// <see cref="EnNumberResolution" />.
        /// Calls <see cref="SetOverviewNumberResolutionInDisplays" /> method.
        /// </summary>
        public void DecreaseOverviewNumberResolution()
        {
            // The overview count range changes only if a lower interval exists.
            if (overviewNumberResolution.HasPredecessor)
            {
                overviewNumberResolution--;
                OnChanged(nameof(OverviewNumberResolution));
                SetOverviewNumberResolutionInDisplays();
            }
        }
        #endregion
        #endregion

        #region Number group
        /// <summary>
        /// Gets a value indicating whether configuration contains number parameter.
        /// </summary>
        public bool IsNumberGroup => DisplayGroupHelper.GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Number);
        #endregion
    }
}
