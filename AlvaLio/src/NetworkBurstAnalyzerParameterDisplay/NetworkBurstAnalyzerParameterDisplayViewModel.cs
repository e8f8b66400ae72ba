/*
 * Drives a network burst display that holds one zoom display view model per MEA in the layout and
 * shows only the selected one. Resolution intervals are read from a settings object into fields;
 * whenever one changes, through its increase or decrease method or through SetDisplaySettings, the
 * matching axis range and unit label are pushed to every zoom display. Per-MEA summary statistics
 * sit in parallel arrays indexed by array position, and the bound statistic properties read the
 * slot at SelectedArrayIndex. SetLayout with reinitialize set, and at least one array, allocates
 * both the zoom displays and those arrays, so it has to run before ClearAllData or
 * SetAggregatedData can index them. ClearAllData, SetLayout and AppendParameterData share one
 * lock, but SetAggregatedData does not take it.
 */
using AlvaLio.BurstAnalyzerParameterDisplay;
using AlvaLio.Common;

using GalteLio.Parameter;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;


using WpfTools.MVVM;


using static System.String;

using static AlvaLio.BurstAnalyzerParameterDisplay.BurstAnalyzerDisplayGroupHelper;

namespace AlvaLio.NetworkBurstAnalyzerParameterDisplay
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;

    using Branelor.MeaConfigurations;

    using AlvaLio.BurstAnalyzerParameterDisplay;
    using AlvaLio.Common;

    using GalteLio.Parameter;

    using SciChart.Charting.Visuals.Axes.LabelProviders;

    using WpfTools.MVVM;

    public class NetworkBurstAnalyzerParameterDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Lock taken by ClearAllData, SetLayout and AppendParameterData, so they never run at the
        /// same time on the zoom collection and the statistic arrays.
        /// </summary>
        private readonly object testLock = new object();
        /// <summary>
        /// Position of the visible MEA; it selects both the visible zoom display and the statistics
        /// slot read by the bound properties.
        /// </summary>
        private int selectedArrayIndex;
        private NetworkBurstAnalyzerParameterDisplaySettings displaySettings;
        /// <summary>
        /// Resolution intervals taken from displaySettings in InitializeResolutions and again in
        /// SetDisplaySettings; each one sets the range and unit of one axis kind on every zoom
        /// display.
        /// </summary>
        private LongTimeResolutionInterval xTimeResolution;
        private TimeResolutionInterval timeResolution;
        private NumberResolutionInterval numberResolution;
        private FrequencyResolutionInterval frequencyResolution;
        private TimeIbiResolutionInterval timeIbiResolution;
        /// <summary>
        /// Current parameter selection. It holds whatever list reference was last given to
        /// AnalyzerParameters, and the combo box setter edits that same list in place.
        /// </summary>
        private List<EnBurstAnalyzerParameter> analyzerParameters;
        /// <summary>
        /// Pairs of a combo box label and the parameter list it stands for, filled in
        /// InitializeResolutions.
        /// </summary>
        private List<Tuple<string, List<EnBurstAnalyzerParameter>>> parametersList;
        private bool zoomOffline;
        /// <summary>
        /// Statistic arrays with one slot per MEA, allocated in SetLayout. Until then they are null
        /// and the statistic properties report 0.
        /// </summary>
        private long[] totalSpikeCount;
        private long[] totalBurstCount;
        private double[] meanSpikesInBursts;
        private double[] meanSpikeRate;
        private double[] meanBurstDuration;
        private double[] meanInterBurstInterval;
        private double[] percentageSpikesInBursts;
        /// <summary>
        /// Starts as true. Its value is copied into each zoom display only when SetLayout creates
        /// that display, so later changes reach only displays created afterwards.
        /// </summary>
        private bool allowXAxisManipulations = true;

        #region Properties

        /// <summary>
        /// Private; the setter raises every statistic notification so bound values switch to the
        /// newly selected MEA's slot.
        /// </summary>
        private int SelectedArrayIndex
        {
            get => selectedArrayIndex;
            set
            {
                selectedArrayIndex = value;
                OnAggregatedDataChanged();
            }
        }

        /// <summary>
        /// The setter ignores any description the interval does not contain. A valid one selects
        /// that range and resets every zoom display's x range to 0 through the new span in seconds.
        /// </summary>
        public string XTimeResolution
        {
            get => xTimeResolution.ActualDescription;

            set
            {
                if (xTimeResolution.ContainsDescription(value))
                {
                    xTimeResolution.SelectTimeRange(value);
                    UpdateNetworkTimeResolution();
                    OnChanged("XTimeResolution");
                }
            }
        }

        public List<string> XTimeResolutionList => xTimeResolution.GetAllDescriptions();

        public string TimeResolution => timeResolution.ActualDescription;

        public string NumberResolution => numberResolution.ActualDescription;

        public string FrequencyResolution => frequencyResolution.ActualDescription;

        public string TimeIbiResolution => timeIbiResolution.ActualDescription;

        public bool ZoomOffline
        {
            get => zoomOffline;
            set
            {
                zoomOffline = value;
                OnChanged(nameof(ZoomOffline));
            }
        }

        /// <summary>
        /// Yields 0 while the array is unallocated. Once allocated, a selected index outside the
        /// array length throws IndexOutOfRangeException.
        /// </summary>
        public long TotalSpikeCount => totalSpikeCount?[SelectedArrayIndex] ?? 0;

        public long TotalBurstCount => totalBurstCount?[SelectedArrayIndex] ?? 0;

        public double MeanBurstDuration => meanBurstDuration?[SelectedArrayIndex] ?? 0;

        public double MeanSpikesInBursts => meanSpikesInBursts?[SelectedArrayIndex] ?? 0;

        public double MeanSpikeRate => meanSpikeRate?[SelectedArrayIndex] ?? 0;

        public double MeanInterBurstInterval => meanInterBurstInterval?[SelectedArrayIndex] ?? 0;

        public double PercentageSpikesInBursts => percentageSpikesInBursts?[SelectedArrayIndex] ?? 0;

        /// <summary>
        /// Write-only. It stores the reference, hands it to every current zoom display, and
        /// refreshes the combo selection and the four group flags that depend on it.
        /// </summary>
        public List<EnBurstAnalyzerParameter> AnalyzerParameters
        {
            set
            {
                analyzerParameters = value;
                foreach(var networkBurstAnalyzerParameterZoomDisplayViewmModel in NetworkBurstAnalyzerParameterZoomDisplayViewModelItems)
                {
                    networkBurstAnalyzerParameterZoomDisplayViewmModel.SetParameters(analyzerParameters);
                }
                OnChanged(nameof(AnalyzerParametersForComboBox));
                OnChanged(nameof(IsTimeGroup));
                OnChanged(nameof(IsCountGroup));
                OnChanged(nameof(IsFrequencyGroup));
                OnChanged(nameof(IsTime2Group));
            }
        }

        /// <summary>
        /// Looks for the entry whose list matches the current parameters element by element and
        /// returns that entry's own list instance, so the combo box can match its items by
        /// reference. For example, a current selection of [SpikeCount] returns the list of the
        /// "Spike Count" entry. It returns null when no entry matches, such as after
        /// SetDisplaySettings passes a combination that is not in the list.
        /// </summary>
        public List<EnBurstAnalyzerParameter> AnalyzerParametersForComboBox
        {
            get
            {
                foreach (var stringListTuple in this.parametersList)
                {
                    if (stringListTuple.Item2.SequenceEqual(analyzerParameters))
                    {
                        return stringListTuple.Item2;
                    }
                }

                return null;
            }
            // Copies the chosen items into the existing list instead of replacing it. For that to
            // work, analyzerParameters must never be the same instance as a parametersList entry,
            // otherwise the Clear would empty that entry before it is read.
            set
            {
                analyzerParameters.Clear();
                foreach (var x in value)
                {
                    analyzerParameters.Add(x);
                }

                foreach (var networkBurstAnalyzerParameterZoomDisplayViewmModel in NetworkBurstAnalyzerParameterZoomDisplayViewModelItems)
                {
                    networkBurstAnalyzerParameterZoomDisplayViewmModel.SetParameters(analyzerParameters);
                }

                OnChanged(nameof(IsTimeGroup));
                OnChanged(nameof(IsCountGroup));
                OnChanged(nameof(IsFrequencyGroup));
                OnChanged(nameof(IsTime2Group));
            }
        }

        /// <summary>
        /// Each group flag calls the shared helper on the current parameters at every read, so the
        /// flags stay correct only if their change notifications are raised after the parameters
        /// change.
        /// </summary>
        public bool IsTimeGroup => GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Time);

        public bool IsCountGroup => GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Count);

        public bool IsFrequencyGroup => GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Frequency);

        public bool IsTime2Group => GetDisplayGroups(analyzerParameters).Contains(DisplayGroup.Time2);

        public List<Tuple<string, List<EnBurstAnalyzerParameter>>> ParametersList
        {
            get => parametersList;
            set
            {
                parametersList = value;
                OnChanged(nameof(ParametersList));
            }
        }

        /// <summary>
        /// Filled by SetLayout with one display per MEA. The position in this collection matches
        /// the index into the statistic arrays.
        /// </summary>
        public ObservableCollection<BurstAnalyzerParameterZoomDisplayViewModel> NetworkBurstAnalyzerParameterZoomDisplayViewModelItems { get; set; }

        public bool AllowXAxisManipulations
        {
            get => allowXAxisManipulations;
            set
            {
                allowXAxisManipulations = value;
                OnChanged(nameof(AllowXAxisManipulations));
            }
        }

        #endregion

        /// <summary>
        /// Uses a fresh settings object, which InitializeResolutions then fills with defaults.
        /// </summary>
        public NetworkBurstAnalyzerParameterDisplayViewModel()
        {
            displaySettings = new NetworkBurstAnalyzerParameterDisplaySettings();
            InitializeResolutions();
        }

        /// <summary>
        /// Uses the caller's settings object; InitializeResolutions fills any missing values in it
        /// with defaults.
        /// </summary>
        public NetworkBurstAnalyzerParameterDisplayViewModel(NetworkBurstAnalyzerParameterDisplaySettings displaySettings)
        {
            this.displaySettings = displaySettings;
            InitializeResolutions();
        }

        /// <summary>
        /// The order matters. Defaults are filled first so the resolution reads find values, the
        /// zoom collection is created before the AnalyzerParameters setter loops over it, and
        /// ParametersList is set before its first entry is read.
        /// </summary>
        private void InitializeResolutions()
        {
            displaySettings.SetDefaultValuesIfNull();

            xTimeResolution = displaySettings.XTimeResolution;
            timeResolution = displaySettings.TimeResolution;
            numberResolution = displaySettings.NumberResolution;
            frequencyResolution = displaySettings.FrequencyResolution;
            timeIbiResolution = displaySettings.TimeIbiResolution;

            NetworkBurstAnalyzerParameterZoomDisplayViewModelItems = new ObservableCollection<BurstAnalyzerParameterZoomDisplayViewModel>();

            ParametersList = new List<Tuple<string, List<EnBurstAnalyzerParameter>>>()
                                 {
                                     Tuple.Create("Burst Duration", new List<EnBurstAnalyzerParameter>() { EnBurstAnalyzerParameter.BurstDuration }),
                                     Tuple.Create("Spike Count", new List<EnBurstAnalyzerParameter>() { EnBurstAnalyzerParameter.SpikeCount}),
                                     Tuple.Create("Spike Frequency", new List<EnBurstAnalyzerParameter>() { EnBurstAnalyzerParameter.SpikeFrequency }),
                                     Tuple.Create("Interburst Interval", new List<EnBurstAnalyzerParameter>() { EnBurstAnalyzerParameter.InterBurstInterval })
                                 };
            // A copy of the first entry's list, so later in-place edits from the combo box setter
            // cannot change the stored "Burst Duration" entry.
            AnalyzerParameters = new List<EnBurstAnalyzerParameter>(parametersList[0].Item2);
        }

        /// <summary>
        /// Forwards an explicit x range to every zoom display without changing xTimeResolution.
        /// </summary>
        public void SetXAxisRange(double from, double to)
        {
            foreach (var networkBurstAnalyzerParameterZoomDisplayViewmModel in NetworkBurstAnalyzerParameterZoomDisplayViewModelItems)
            {
                networkBurstAnalyzerParameterZoomDisplayViewmModel.SetXAxisRange(from, to);
            }
        }

        /// <summary>
        /// Sets each display's x axis to start at 0 and span the selected time resolution in
        /// seconds.
        /// </summary>
        private void UpdateNetworkTimeResolution()
        {
            foreach (var networkBurstAnalyzerParameterZoomDisplayViewmModel in NetworkBurstAnalyzerParameterZoomDisplayViewModelItems)
            {
                networkBurstAnalyzerParameterZoomDisplayViewmModel.SetXAxisRange(0, xTimeResolution.ActualValueInSecondsD);
            }
        }

        /// <summary>
        /// Does nothing once the interval has no successor, so repeated calls stop at the last
        /// step. Label and axes update only when the step actually moves.
        /// </summary>
        public void IncreaseTimeResolution()
        {
            if (timeResolution.HasSuccessor)
            {
                ++timeResolution;
                OnChanged(nameof(TimeResolution));
                UpdateTimeResolution();
            }
        }

        /// <summary>
        /// Mirror of IncreaseTimeResolution; it stops at the first step.
        /// </summary>
        public void DecreaseTimeResolution()
        {
            if (timeResolution.HasPredecessor)
            {
                --timeResolution;
                OnChanged(nameof(TimeResolution));
                UpdateTimeResolution();
            }
        }

        /// <summary>
        /// Sets each display's time range to 0 through the interval's value in microseconds, and
        /// sets its axis caption to the interval's unit.
        /// </summary>
        private void UpdateTimeResolution()
        {
            foreach (var networkBurstAnalyzerParameterZoomDisplayViewmModel in NetworkBurstAnalyzerParameterZoomDisplayViewModelItems)
            {
                networkBurstAnalyzerParameterZoomDisplayViewmModel.SetTimeRange(0, timeResolution.ActualValueInMicroSeconds);
                networkBurstAnalyzerParameterZoomDisplayViewmModel.TimeAxisDescription = timeResolution.ActualUnit;
            }
        }

        /// <summary>
        /// Bounded by HasSuccessor in the same way as the time resolution.
        /// </summary>
        public void IncreaseNumberResolution()
        {
            if (numberResolution.HasSuccessor)
            {
                ++numberResolution;
                OnChanged(nameof(NumberResolution));
                UpdateNumberResolution();
            }
        }

        public void DecreaseNumberResolution()
        {
            if (numberResolution.HasPredecessor)
            {
                --numberResolution;
                OnChanged(nameof(NumberResolution));
                UpdateNumberResolution();
            }
        }

        /// <summary>
        /// Sets each display's count range to 0 through the current number resolution value, and
        /// sets its caption to that unit.
        /// </summary>
        private void UpdateNumberResolution()
        {
            foreach (var networkBurstAnalyzerParameterZoomDisplayViewmModel in NetworkBurstAnalyzerParameterZoomDisplayViewModelItems)
            {
                networkBurstAnalyzerParameterZoomDisplayViewmModel.SetCountRange(0, numberResolution.ActualValue);
                networkBurstAnalyzerParameterZoomDisplayViewmModel.CountAxisDescription = numberResolution.ActualUnit;
            }
        }

        /// <summary>
        /// Bounded by HasSuccessor; it updates the frequency axes only when the step changes.
        /// </summary>
        public void IncreaseFrequencyResolution()
        {
            if (frequencyResolution.HasSuccessor)
            {
                ++frequencyResolution;
                OnChanged(nameof(FrequencyResolution));
                UpdateFrequencyResolution();
            }
        }

        public void DecreaseFrequencyResolution()
        {
            if (frequencyResolution.HasPredecessor)
            {
                --frequencyResolution;
                OnChanged(nameof(FrequencyResolution));
                UpdateFrequencyResolution();
            }
        }

        /// <summary>
        /// Sets each display's frequency range to 0 through the interval's value in hertz, and sets
        /// its unit caption.
        /// </summary>
        private void UpdateFrequencyResolution()
        {
            foreach (var networkBurstAnalyzerParameterZoomDisplayViewmModel in NetworkBurstAnalyzerParameterZoomDisplayViewModelItems)
            {
                networkBurstAnalyzerParameterZoomDisplayViewmModel.SetFrequencyRange(0, frequencyResolution.ActualValueInHertz);
                networkBurstAnalyzerParameterZoomDisplayViewmModel.FrequencyAxisDescription = frequencyResolution.ActualUnit;
            }
        }

        /// <summary>
        /// Has no increase or decrease pair in this class; only SetDisplaySettings calls it.
        /// </summary>
        private void UpdateTimeIbiResolution()
        {
            foreach (var networkBurstAnalyzerParameterZoomDisplayViewmModel in NetworkBurstAnalyzerParameterZoomDisplayViewModelItems)
            {
                networkBurstAnalyzerParameterZoomDisplayViewmModel.SetTime2Range(0, timeIbiResolution.ActualValueInMicroSeconds);
                networkBurstAnalyzerParameterZoomDisplayViewmModel.Time2AxisDescription = timeIbiResolution.ActualUnit;
            }
        }

        /// <summary>
        /// Replaces the settings and pushes each resolution to the displays as soon as it is read.
        /// Unlike InitializeResolutions, it does not fill defaults, so every interval in the given
        /// settings must already be set. It then rebuilds the label formatters from the new
        /// intervals and finally stores the caller's parameter list by reference.
        /// </summary>
        public void SetDisplaySettings(NetworkBurstAnalyzerParameterDisplaySettings networkBurstAnalyzerParameterDisplaySettings,
                                       List<EnBurstAnalyzerParameter> analyzerParameterList)
        {
            this.displaySettings = networkBurstAnalyzerParameterDisplaySettings;
            xTimeResolution = displaySettings.XTimeResolution;
            UpdateNetworkTimeResolution();
            timeResolution = displaySettings.TimeResolution;
            UpdateTimeResolution();
            numberResolution = displaySettings.NumberResolution;
            UpdateNumberResolution();
            frequencyResolution = displaySettings.FrequencyResolution;
            UpdateFrequencyResolution();
            timeIbiResolution = displaySettings.TimeIbiResolution;
            UpdateTimeIbiResolution();
            OnChanged(nameof(XTimeResolution));
            OnChanged(nameof(XTimeResolutionList));
            OnChanged(nameof(TimeResolution));
            OnChanged(nameof(NumberResolution));
            OnChanged(nameof(FrequencyResolution));
            OnChanged(nameof(TimeIbiResolution));

            // Replaces the label formatters as well, because each formatter is built from a
            // specific interval and would otherwise keep formatting with the previous one.
            foreach (var networkBurstAnalyzerParameterZoomDisplayViewModel in NetworkBurstAnalyzerParameterZoomDisplayViewModelItems)
            {
                networkBurstAnalyzerParameterZoomDisplayViewModel.TimeAxisLabelFormatter = new TimeAxisLabelFormatter(timeResolution);
                networkBurstAnalyzerParameterZoomDisplayViewModel.NumberAxisLabelFormatter = new NumberAxisLabelFormatter(numberResolution);
                networkBurstAnalyzerParameterZoomDisplayViewModel.FrequencyAxisLabelFormatter = new AlvaLio.BurstAnalyzerParameterDisplay.FrequencyAxisLabelFormatter(frequencyResolution);
                networkBurstAnalyzerParameterZoomDisplayViewModel.Time2AxisLabelFormatter = new AlvaLio.BurstAnalyzerParameterDisplay.TimeAxisLabelFormatter(timeIbiResolution);
            }

            AnalyzerParameters = analyzerParameterList;
        }

        /// <summary>
        /// Uses each display's position in the collection as the index into the statistic arrays.
        /// This needs those arrays to exist with at least as many slots as there are displays,
        /// which SetLayout provides when it creates both.
        /// </summary>
        public void ClearAllData()
        {
            lock (testLock)
            {
                for (var index = 0; index < NetworkBurstAnalyzerParameterZoomDisplayViewModelItems.Count; index++)
                {
                    var networkBurstAnalyzerParameterZoomDisplayViewModel = NetworkBurstAnalyzerParameterZoomDisplayViewModelItems[index];

                    //Aggregated data
                    totalSpikeCount[index] = 0;
                    totalBurstCount[index] = 0;
                    meanInterBurstInterval[index] = 0.0;
                    meanBurstDuration[index] = 0.0;
                    meanSpikesInBursts[index] = 0.0;
                    percentageSpikesInBursts[index] = 0.0;
                    meanSpikeRate[index] = 0.0;

                    networkBurstAnalyzerParameterZoomDisplayViewModel.ClearAllData();
                }

                // Raised once after all slots are zeroed, so bound statistics show 0 for the
                // selected MEA.
                OnAggregatedDataChanged();
            }
        }

        /// <summary>
        /// When reinitialize is false, it reuses the existing displays and only changes which one
        /// is visible and which statistics slot is selected.
        /// </summary>
        public void SetLayout(bool reinitialize, int selectedArrayIndex, MeaLayout meaLayout)
        {
            lock (testLock)
            {
                // Determine number of MEAs in view
                var numberOfArrays = meaLayout.GetNumberOfArrays();

                // When reinitializing, create a new display per MEA
                if (reinitialize)
                {
                    // Drops the old displays, so data they held is gone along with them.
                    NetworkBurstAnalyzerParameterZoomDisplayViewModelItems.Clear();
                    // Each new display takes its formatters from the current resolutions. The
                    // unqualified TimeAxisLabelFormatter resolves to the class declared later in
                    // this namespace, while the Time2 formatter names the other namespace's class
                    // of the same name.
                    for (var i = 0; i < numberOfArrays; i++)
                    {
                        NetworkBurstAnalyzerParameterZoomDisplayViewModelItems.Add(new BurstAnalyzerParameterZoomDisplayViewModel(xTimeResolution, 8)
                                                                                   {
                                                                                       TimeAxisLabelFormatter = new TimeAxisLabelFormatter(timeResolution),
                                                                                       NumberAxisLabelFormatter = new NumberAxisLabelFormatter(numberResolution),
                                                                                       FrequencyAxisLabelFormatter = new AlvaLio.BurstAnalyzerParameterDisplay.FrequencyAxisLabelFormatter(frequencyResolution),
                                                                                       Time2AxisLabelFormatter = new AlvaLio.BurstAnalyzerParameterDisplay.TimeAxisLabelFormatter(timeIbiResolution),
                                                                                       DisplayIdent = new DisplayIdent(0, 0, i),
                                                                                       AllowXAxisManipulations = allowXAxisManipulations,
                                                                                   });
                        // Gives each new display an initial x range of 0 through the selected time
                        // span in seconds.
                        NetworkBurstAnalyzerParameterZoomDisplayViewModelItems[i].SetXAxisRange(0, xTimeResolution.ActualValueInSecondsD);

                        // Reinitiate aggregated data with correct MEA count
                        totalSpikeCount = new long[numberOfArrays];
                        // These allocations sit inside the per-display loop, so all slots end up
                        // zero after reinitialization. With zero arrays they keep their previous
                        // contents.
                        totalBurstCount = new long[numberOfArrays];
                        meanSpikesInBursts = new double[numberOfArrays];
                        meanSpikeRate = new double[numberOfArrays];
                        meanBurstDuration = new double[numberOfArrays];
                        meanInterBurstInterval = new double[numberOfArrays];
                        percentageSpikesInBursts = new double[numberOfArrays];
                    }
                }

                // Ensure only existing displays are visible
                for (var i = 0; i < numberOfArrays; i++)
                {
                    NetworkBurstAnalyzerParameterZoomDisplayViewModelItems[i].Visibility = i == selectedArrayIndex
                                                                                               ? Visibility.Visible
                                                                                               : Visibility.Collapsed;
                }

                // Assigned through the property and last of all, so the statistic notifications
                // fire after visibility is settled.
                SelectedArrayIndex = selectedArrayIndex;
            }
        }

        /// <summary>
        /// Routes the data to every display whose identity's HardwareID equals the data's Hwid.
        /// With no match the data is dropped, and with several matches each of them receives it.
        /// </summary>
        public void AppendParameterData(BurstAnalyzerData burstAnalyzerData)
        {
            lock (testLock)
            {
                foreach (var zoom in NetworkBurstAnalyzerParameterZoomDisplayViewModelItems)
                {
                    if (zoom.DisplayIdent != null && zoom.DisplayIdent.HardwareID == burstAnalyzerData.Hwid)
                    {
                        zoom.AddData(burstAnalyzerData);
                    }
                }
            }
        }

        /// <summary>
        /// The aggregate's ID is used directly as the array index, so it must lie inside the range
        /// SetLayout allocated. It runs without the lock.
        /// </summary>
        public void SetAggregatedData(BurstAnalyzerAggregatedData aggregatedData)
        {
            var i = aggregatedData.ID;
            totalSpikeCount[i] = aggregatedData.TotalSpikeCount;
            totalBurstCount[i] = aggregatedData.TotalBurstCount;
            // Duration and inter-burst interval are stored divided by 1000; for example, an
            // incoming mean duration of 2500 is kept as 2.5.
            meanBurstDuration[i] = aggregatedData.MeanDuration / 1000;
            meanSpikesInBursts[i] = aggregatedData.MeanSpikesInBursts;
            meanSpikeRate[i] = aggregatedData.MeanSpikeRate;
            meanInterBurstInterval[i] = aggregatedData.MeanInterBurstInterval / 1000;
            percentageSpikesInBursts[i] = aggregatedData.PercentageSpikesInBursts;

            // Only the selected MEA raises notifications. Other slots are stored silently and
            // appear when SelectedArrayIndex changes.
            if (i == SelectedArrayIndex)
                OnAggregatedDataChanged();
        }

        /// <summary>
        /// Called whenever the selection or the selected slot's values change; each bound statistic
        /// property rereads its array.
        /// </summary>
        private void OnAggregatedDataChanged()
        {
            OnChanged(nameof(TotalSpikeCount));
            OnChanged(nameof(TotalBurstCount));
            OnChanged(nameof(MeanSpikesInBursts));
            OnChanged(nameof(MeanSpikeRate));
            OnChanged(nameof(MeanBurstDuration));
            OnChanged(nameof(MeanInterBurstInterval));
            OnChanged(nameof(PercentageSpikesInBursts));
        }
    }


    /// <summary>
    /// SciChart label provider that shows axis values in the current time unit by dividing them by
    /// the interval's unit factor.
    /// </summary>
    public class TimeAxisLabelFormatter : LabelProviderBase
    {
        private readonly TimeResolutionInterval currentTimeResolutionInterval;

        public TimeAxisLabelFormatter(TimeResolutionInterval currentTimeResolutionInterval)
        {
            this.currentTimeResolutionInterval = currentTimeResolutionInterval;
        }

        /// <summary>
        /// Any IComparable that Convert can turn into a double is accepted; a non-convertible value
        /// throws. For example, 1234567 with a unit factor of 1000 becomes 1234.567, which the G4
        /// format rounds to "1235".
        /// </summary>
        public override string FormatLabel(IComparable dataValue)
        {
            var valueToFormat = (double)Convert.ChangeType(dataValue, typeof(double));
            valueToFormat /= currentTimeResolutionInterval.ActualUnitFactor;
            return valueToFormat.ToString("G4");
        }

        /// <summary>
        /// Formats cursor labels the same way as axis labels, so the cursor readout matches the
        /// tick text.
        /// </summary>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            var valueToFormat = (double)Convert.ChangeType(dataValue, typeof(double));
            valueToFormat /= currentTimeResolutionInterval.ActualUnitFactor;
            return valueToFormat.ToString("G4");
        }
    }
}
