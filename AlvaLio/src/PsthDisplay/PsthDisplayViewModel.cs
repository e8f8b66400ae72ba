/*
 * Coordinates three PSTH views: an overview of every electrode, a zoomed raster of one selected
 * electrode, and a histogram of that electrode's spikes. Spike timestamps arrive one trigger event
 * at a time through AddSpikeTsPerEvent. They go to the overview for all channels and to the zoom
 * raster only for the selected channel, and then the histogram is rebuilt from the overview's
 * trace. Clicking an electrode in the overview raises EvtChannelDisplaySelected, and
 * ReadjustZoomDisplay copies that trace into the zoom and histogram views. Methods that change
 * displayed data take the same lock, and history depth and bin width live in a shared
 * PsthDisplaySettings object.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using WpfTools.MVVM;

using SciChart.Data.Model;

using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.Common;

using Roi = GalteLio.Parameter.Roi;


namespace AlvaLio.PsthDisplay
{
    /// <summary>
    /// ViewModel class for the PSTH display.</summary>
    public class PsthDisplayViewModel : DisplayViewModelBase
    {
        /// <summary>
        /// Backs HistoryDepth and TimeIntervalOfBinsInMs. SetDisplaySettings replaces this object,
        /// so from then on both properties read the new one.
        /// </summary>
        private PsthDisplaySettings displaySettings;

        #region Bound properties
        public PsthOverviewDisplayViewModel PsthOverviewDisplayViewModel { get; set; }
        public PsthZoomDisplayViewModel PsthZoomDisplayViewModel { get; set; }
        public PsthHistogramZoomDisplayViewModel PsthHistogramZoomDisplayViewModel { get; set; }

        public ObservableCollection<int> AvailableHistoryDepthValues { get; set; }
        /// <summary>
        /// Rows of the raster displays. A changed value resets the y range to 0 through depth-1;
        /// for example, a depth of 10 gives rows 0 to 9.
        /// </summary>
        public int HistoryDepth
        {
            get { return this.displaySettings.HistoryDepth; }
            set
            {
                if (value != this.displaySettings.HistoryDepth)
                {
                    this.displaySettings.HistoryDepth = value;
                    OnChanged("HistoryDepth");

                    // note: this resets the y axis range of the overview and zoom displays to the history depth
                    SetYAxisRange(0, this.displaySettings.HistoryDepth - 1);
                }

                // Runs on every assignment, even when the value is unchanged, so the child views
                // are re-sent the depth each time.
                this.PsthOverviewDisplayViewModel.SetHistoryDepth(displaySettings.HistoryDepth);
                this.PsthZoomDisplayViewModel.SetHistoryDepth(displaySettings.HistoryDepth);
            }
        }

        /// <summary>
        /// Bin width used when histograms are built. Zero or negative values are dropped without
        /// notice.
        /// </summary>
        public int TimeIntervalOfBinsInMs
        {
            get { return this.displaySettings.TimeIntervalOfBinsInMs; }
            set
            {
                if (value > 0)
                {
                    if (this.displaySettings.TimeIntervalOfBinsInMs != value)
                    {
                        this.displaySettings.TimeIntervalOfBinsInMs = value;
                        // Rebuilds the selected channel's histogram with the new width before
                        // listeners are notified.
                        ApplyTimeIntervalOfBinsInMsToCurrentPsthBinType();
                        OnChanged("TimeIntervalOfBinsInMs");
                    }
                }
            }
        }

        /// <summary>
        /// Write-only. It pushes the flag to the zoom and overview views but not to the histogram.
        /// </summary>
        public bool WithAnalyzer
        {
            set
            {
                this.PsthZoomDisplayViewModel.WithAnalyzer = value;
                this.PsthOverviewDisplayViewModel.WithAnalyzer = value;
            }
        }
        
        /// <summary>
        /// Bound command. CanApplyToAll returns true, so the command is always enabled.
        /// </summary>
        public ICommand CmdApplyToAll { get; set; }

        #endregion Bound properties

        // object for synch.
        private readonly object testLock = new object();
        
        #region constructor
        /// <summary>
        /// Builds settings with defaults and hands them to Init.
        /// </summary>
        public PsthDisplayViewModel()
        {
            var displaySettings = new PsthDisplaySettings();
            displaySettings.SetDefaultValuesIfNull();
            this.Init(displaySettings);
        }


        /// <summary>
        /// The child view models must exist before HistoryDepth is assigned at the end, because its
        /// setter calls SetHistoryDepth and SetYAxisRange on them.
        /// </summary>
        private void Init(PsthDisplaySettings psthSettings)
        {
            this.CmdApplyToAll = new ActionCommand(this.ApplyToAll, this.CanApplyToAll);
            this.displaySettings = psthSettings;
            this.AvailableHistoryDepthValues = new ObservableCollection<int>();
            // Copies the settings' depth choices into an observable collection that the view can
            // bind to.
            foreach (int val in this.displaySettings.AvailableHistoryDepthValues)
            {
                this.AvailableHistoryDepthValues.Add(val);
            }

            this.PsthOverviewDisplayViewModel = new PsthOverviewDisplayViewModel();
            this.PsthZoomDisplayViewModel = new PsthZoomDisplayViewModel();
            this.PsthHistogramZoomDisplayViewModel = new PsthHistogramZoomDisplayViewModel();

            // Routes electrode clicks in the overview to the zoom and histogram refresh.
            this.PsthOverviewDisplayViewModel.EvtChannelDisplaySelected += this.ReadjustZoomDisplay;

            this.HistoryDepth = 10;
        }


        /// <summary>
        /// Does nothing until an electrode has been selected, because SetLayout resets the zoom
        /// DisplayIdent to null.
        /// </summary>
        private void ApplyToAll(object obj)
        {
            if (this.PsthZoomDisplayViewModel.DisplayIdent != null)
            {
                this.PsthOverviewDisplayViewModel.SetRoisToZoomRoi(this.PsthZoomDisplayViewModel.Rois);
            }
        }
        private bool CanApplyToAll(object obj) => true;


        /// <summary>
        /// The previous selection is found through the histogram view's DisplayIdent. This method
        /// sets that ident alongside the zoom view's ident.
        /// </summary>
        private void ReadjustZoomDisplay(DisplayIdent selectedElectrodeDisplayIdent)
        {
            lock (this.testLock)
            {
                // deactivate Selection from previous selection
                if (this.PsthHistogramZoomDisplayViewModel.DisplayIdent != null)
                {
                    var prevSelected = this.PsthOverviewDisplayViewModel.GetTraceViewModelForDisplay(this.PsthHistogramZoomDisplayViewModel.DisplayIdent);
                    if (prevSelected != null)
                    {
                        prevSelected.Selected = false;
                    }
                }
                // activate selection
                var electrodeTs = this.PsthOverviewDisplayViewModel.GetTraceViewModelForDisplay(selectedElectrodeDisplayIdent);
                // Assumes the overview holds a trace for the clicked ident, since the lookup
                // result is used without a null check.
                electrodeTs.Selected = true;
                
                // Clears before refilling so the rows of the previously selected electrode do not
                // stay on screen.
                this.PsthZoomDisplayViewModel.ClearTimestampData();
                this.PsthZoomDisplayViewModel.DisplayIdent = electrodeTs.DisplayIdent;
                this.PsthZoomDisplayViewModel.DisplayName = electrodeTs.DisplayName;
                this.PsthZoomDisplayViewModel.Rois = electrodeTs.Rois;
                this.PsthZoomDisplayViewModel.WithAnalyzer = electrodeTs.WithAnalyzer;

                // Replays the stored spikes event by event: Item1 is the event timestamp and Item2
                // is that event's spike timestamps.
                var dataList = electrodeTs.GetOrderedSpikeTss();
                foreach (var timestampPerEvent in dataList)
                {
                    this.PsthZoomDisplayViewModel.AddTimestampsPerEvent(timestampPerEvent.Item1, timestampPerEvent.Item2);
                }

                this.PsthHistogramZoomDisplayViewModel.ClearTimestampData();
                this.PsthHistogramZoomDisplayViewModel.DisplayIdent = electrodeTs.DisplayIdent;
                this.PsthHistogramZoomDisplayViewModel.DisplayName = electrodeTs.DisplayName;
                // Builds the histogram with the current bin width.
                this.PsthHistogramZoomDisplayViewModel.AddTsHistogram(electrodeTs.GetOverallHistogram(this.TimeIntervalOfBinsInMs));
            }
        }
        #endregion



        #region public API
        /// <summary>
        /// Initializes the PSTH displays layout.</summary>
        /// <param name="meaLayout">The MEA layout to be used for initializing the overview.</param>
        /// <param name="roiMap">The ROI map to set.</param>
        /// <param name="arrayIndex">The MEA array index of the device stream (to be used to get the corresponding electrodes).</param>
        public void SetLayout(int arrayIndex, DisplayElectrodeArrayLayout meaLayout, Dictionary<int, List<Roi>> roiMap)
        {
            // Takes the lock so a new layout is not mixed with incoming spike data.
            lock (this.testLock)
            {
                this.PsthOverviewDisplayViewModel.SetLayout(meaLayout);
                this.PsthOverviewDisplayViewModel.SetRois(roiMap);
                // Resets both views to no selection. Until an electrode is clicked,
                // AddSpikeTsPerEvent skips the zoom and the histogram refresh skips the histogram.
                this.PsthZoomDisplayViewModel.DisplayIdent = null;
                this.PsthZoomDisplayViewModel.DisplayName = string.Empty;
                this.PsthZoomDisplayViewModel.ClearTimestampData();
                this.PsthZoomDisplayViewModel.Visibility = Visibility.Visible;
                this.PsthZoomDisplayViewModel.WithAnalyzer = true;
                this.PsthHistogramZoomDisplayViewModel.DisplayIdent = null;
                this.PsthHistogramZoomDisplayViewModel.DisplayName = string.Empty;
                this.PsthHistogramZoomDisplayViewModel.ClearTimestampData();
            }
        }

        /// <summary>
        /// Sets time axis range and display settings (together with resetting of the depth axis range data)</summary>
        /// <param name="preTrigger">The time before the trigger event.</param>
        /// <param name="postTrigger">The time after the trigger event.</param>
        /// <param name="psthDisplaySettings">The settings to be set.</param>
        public void SetDisplaySettings(long preTrigger, long postTrigger, PsthDisplaySettings psthDisplaySettings)
        {
            // Applies the values through the property setters while the old settings object is
            // still in place, so change detection compares against the old values. The object is
            // swapped only at the end.
            this.TimeIntervalOfBinsInMs = psthDisplaySettings.TimeIntervalOfBinsInMs;
            this.HistoryDepth = psthDisplaySettings.HistoryDepth;
            // Called explicitly because the HistoryDepth setter resets the y range only when the
            // depth differs.
            SetYAxisRange(0, psthDisplaySettings.HistoryDepth - 1);
            // Negates the pre-trigger span. For example, pre 100 and post 500 give -100 to 500 on
            // the zoom raster.
            SetZoomXAxisRange(-preTrigger, postTrigger);
            this.displaySettings = psthDisplaySettings;
        }

        /// <summary>
        /// Adds the spike timestamps of one trigger event to the displays.</summary>
        /// <param name="eventTs">The timestamp of the trigger event.</param>
        /// <param name="spikeTsDataPerEvent">The spike timestamps per timestamp entity.</param>
        /// <param name="mapChannelIdToTsId">Maps channel ids to timestamp entity ids.</param>
        public void AddSpikeTsPerEvent(long eventTs, Dictionary<int, TimeStamp[]> spikeTsDataPerEvent, Dictionary<int, int> mapChannelIdToTsId)
        {
            // Takes the lock so events do not interleave with a selection change or a clear.
            lock (this.testLock)
            {
                this.PsthOverviewDisplayViewModel.AddSpikeDataPerEvent(eventTs, spikeTsDataPerEvent, mapChannelIdToTsId);

                if (this.PsthZoomDisplayViewModel.DisplayIdent != null)
                {
                    // The selected channel is keyed by hardware ID. For example, ID 5 with map
                    // {5→12} takes the spikes stored under entity 12. If either key is missing,
                    // the zoom gets no row for this event.
                    var hardwareId = this.PsthZoomDisplayViewModel.DisplayIdent.HardwareID;
                    if (mapChannelIdToTsId.ContainsKey(hardwareId) && spikeTsDataPerEvent.ContainsKey(mapChannelIdToTsId[hardwareId]))
                    {
                        this.PsthZoomDisplayViewModel.AddTimestampsPerEvent(eventTs, spikeTsDataPerEvent[mapChannelIdToTsId[hardwareId]].Select(ts => ts.Timestamp).ToList());
                    }
                }
                // Rebuilds the histogram after every event so it covers all events held in the
                // overview trace.
                ApplyTimeIntervalOfBinsInMsToCurrentPsthBinType();
            }
        }

        /// <summary>
        /// Refreshes the histogram of the selected channel based on the time interval of the bins.</summary>
        private void ApplyTimeIntervalOfBinsInMsToCurrentPsthBinType()
        {
            // Monitor locks are re-entrant, so taking this lock again inside AddSpikeTsPerEvent's
            // lock does not block.
            lock (this.testLock)
            {
                if (this.PsthHistogramZoomDisplayViewModel.DisplayIdent != null)
                {
                    MultiRowSpikeTsDisplayViewModel electrodeTsDisplay =
                        this.PsthOverviewDisplayViewModel.GetTraceViewModelForDisplay(
                            this.PsthHistogramZoomDisplayViewModel.DisplayIdent);
                    // Clears even when no trace matches, which leaves an empty histogram.
                    this.PsthHistogramZoomDisplayViewModel.ClearTimestampData();
                    if (electrodeTsDisplay != null)
                    {
                        this.PsthHistogramZoomDisplayViewModel.AddTsHistogram(electrodeTsDisplay.GetOverallHistogram(this.TimeIntervalOfBinsInMs));
                    }
                }
            }
        }


        /// <summary>
        /// Clears timestamp data in all displays.</summary>
        public void ClearAllData()
        {
            // Clears only timestamp data. The layout, the ROIs and the selected electrode stay.
            lock (this.testLock)
            {
                this.PsthOverviewDisplayViewModel.ClearData();
                this.PsthZoomDisplayViewModel.ClearTimestampData();
                this.PsthHistogramZoomDisplayViewModel.ClearTimestampData();
            }
        }

        #endregion



        #region private methods

        /// <summary>
        /// Sets the X axis range.</summary>
        /// <param name="from">start of the data range on x axis.</param>
        /// <param name="to">end of the data range on x axis.</param>
        private void SetZoomXAxisRange(double from, double to)
        {
            // Sends the same range to all three views. The histogram view scales it by 1000
            // itself.
            this.PsthOverviewDisplayViewModel.SetXAxisRange(from, to);
            this.PsthZoomDisplayViewModel.XAxisRange = new DoubleRange(from, to);
            this.PsthHistogramZoomDisplayViewModel.SetXAxisRange(from, to);
        }
        /// <summary>
        /// Sets the Y axis range.</summary>
        /// <param name="from">start of the data range on y axis.</param>
        /// <param name="to">end of the data range on y axis.</param>
        private void SetYAxisRange(double from, double to)
        {
            // Sets only the raster views, because the histogram's y axis shows counts.
            this.PsthOverviewDisplayViewModel.SetYAxisRange(from, to);
            this.PsthZoomDisplayViewModel.YAxisRange = new DoubleRange(from, to);
        }
        #endregion
    }
}
