namespace AlvaLio.BurstAnalyzerDisplay
{
    using AlvaLio.Common;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using WpfTools.MVVM;

    /// <summary>
    /// Main Overview view model class for the Burst Analyzer. Contains array view models with channel visibility and burst/spike views data for
    /// cross channel burst analysis.
    /// </summary>
    public class BurstAnalyzerOverviewDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Dictionary containing key/value pair of hardware id to list of associated overview tile view model.
        /// </summary>
        private readonly Dictionary<int, List<BurstTraceDisplayViewModel>> idxChannelIdToDisplayVM;

        /// <summary>
        /// Channel overvie display selected on mouse click.
        /// </summary>
        private Action<DisplayIdent> evtChannelDisplaySelected;

        /// <summary>
        /// Longg time resolution interval describing overview display time window.
        /// </summary>
        private readonly LongTimeResolutionInterval timeResolutionInterval;

        /// <summary>
        /// Maximal timestamp. Overview display x axis is calculated based on this value and OverviewDisplayTimeResolutionInterval().
        /// </summary>
        private long maxTimestamp;

        #region BurstAnalysis

        /// <summary>
        /// flag indicating whether spikes in the overview are visible
        /// </summary>
        private bool spikesVisible;

        public bool SpikesVisible
        {
            get { return this.spikesVisible; }
            set
            {
                // Stored before notifying so bound views reading the getter see the new value;
                // then pushed to every tile, including tiles that share a hardware id.
                this.spikesVisible = value;
                OnChanged(nameof(this.SpikesVisible));

                // The default constructor leaves idxChannelIdToDisplayVM null, so setting this
                // flag on an instance built that way throws.
                foreach (List<BurstTraceDisplayViewModel> l in this.idxChannelIdToDisplayVM.Values)
                {
                    foreach (BurstTraceDisplayViewModel channel in l)
                    {
                        channel.SpikesVisible = value;
                    }
                }
            }
        }

        /// <summary>
        /// flag indicating whether bursts in the overview are visible
        /// </summary>
        private bool burstsVisible;

        public bool BurstsVisible
        {
            get { return this.burstsVisible; }
            set
            {
                // Same order as SpikesVisible: store, notify, then push to every tile of every
                // hardware id.
                this.burstsVisible = value;
                OnChanged(nameof(this.BurstsVisible));

                foreach (List<BurstTraceDisplayViewModel> l in this.idxChannelIdToDisplayVM.Values)
                {
                    foreach (BurstTraceDisplayViewModel channel in l)
                    {
                        channel.BurstsVisible = value;
                    }
                }
            }
        }

        /// <summary>
        /// flag indicating whether network bursts in the overview are visible
        /// </summary>
        private bool networkBurstsVisible;

        public bool NetworkBurstsVisible
        {
            get { return this.networkBurstsVisible; }
            set
            {
                // Store and notify first, then push the flag to every tile so all arrays render
                // network bursts alike.
                this.networkBurstsVisible = value;
                OnChanged(nameof(this.NetworkBurstsVisible));

                foreach (List<BurstTraceDisplayViewModel> l in this.idxChannelIdToDisplayVM.Values)
                {
                    foreach (BurstTraceDisplayViewModel channel in l)
                    {
                        channel.NetworkBurstsVisible = value;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public BurstAnalyzerOverviewDisplayViewModel()
        {
        }

        /// <summary>
        /// Burst analyzer main overview view model constructor.
        /// </summary>
        /// <param name="overviewDisplayTimeResolutionInterval">Time resolution interval for the overview display</param>
        public BurstAnalyzerOverviewDisplayViewModel(LongTimeResolutionInterval overviewDisplayTimeResolutionInterval)
        {
            // Only this constructor creates the collections and the interval; every method below
            // relies on them being non-null.
            this.ArrayViewModels = new ObservableCollection<ArrayViewModel>();
            this.idxChannelIdToDisplayVM = new Dictionary<int, List<BurstTraceDisplayViewModel>>();
            this.timeResolutionInterval = overviewDisplayTimeResolutionInterval;
        }

        #region Public Properties

        /// <summary>
        /// Array view models collection.
        /// </summary>
        public ObservableCollection<ArrayViewModel> ArrayViewModels { get; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Event for selecting channel overview display using mouse click.
        /// </summary>
        public event Action<DisplayIdent> EvtChannelDisplaySelected
        {
            add
            {
                // Lock-free subscribe: combine against a snapshot and retry if another thread
                // swapped the delegate meanwhile, so no handler is lost under concurrent add.
                Action<DisplayIdent> initialHandler;
                Action<DisplayIdent> currentHandler = this.evtChannelDisplaySelected;

                do
                {
                    initialHandler = currentHandler;

                    Action<DisplayIdent> newHandler = (Action<DisplayIdent>)Delegate.Combine(initialHandler, value);

                    currentHandler = System.Threading.Interlocked.CompareExchange(ref this.evtChannelDisplaySelected, newHandler, initialHandler);
                } while (initialHandler != currentHandler);
            }
            remove
            {
                // Same compare-and-swap loop as add; removing a handler that was never added
                // leaves the delegate unchanged and the loop ends after one pass.
                Action<DisplayIdent> initialHandler;
                Action<DisplayIdent> currentHandler = this.evtChannelDisplaySelected;

                do
                {
                    initialHandler = currentHandler;

                    Action<DisplayIdent> newHandler = (Action<DisplayIdent>)Delegate.Remove(initialHandler, value);

                    currentHandler = System.Threading.Interlocked.CompareExchange(ref this.evtChannelDisplaySelected, newHandler, initialHandler);
                } while (initialHandler != currentHandler);
            }
        }

        /// <summary>
        /// Raise event on channel display overview selection
        /// </summary>
        /// <param name="obj"></param>
        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            // The null-conditional reads the field once, so a handler removed on another thread
            // cannot cause a null call here.
            this.evtChannelDisplaySelected?.Invoke(obj);
        }

        /// <summary>
        /// Appends explicit timestamp data to the channel display.
        /// </summary>
        /// <param name="hwid">Hardware id of the display to be updated.</param>
        /// <param name="meaTimestamps">Collection of timestamps</param>
        internal void AppendDataToDisplay(int hwid, Branelor.DataStream.TimeStamp[] meaTimestamps)
        {
            // Unknown hardware ids, e.g. data arriving before SetLayout or for an electrode not in
            // the layout, are ignored silently.
            if (this.idxChannelIdToDisplayVM.ContainsKey(hwid))
            {
                foreach (BurstTraceDisplayViewModel vm in this.idxChannelIdToDisplayVM[hwid])
                {
                    vm.ReactOnSpikeEvents(meaTimestamps);
                }
            }
        }

        /// <summary>
        /// Appends burst data to the display. Depending on the parameter startBurst the burst data are added to either the
        /// start or end timestamp collections.
        /// </summary>
        /// <param name="hwid">Hardware id of the display</param>
        /// <param name="timestamp">Timestamp</param>
        /// <param name="duration">Duration</param>
        /// <param name="startBurst">Burst start flag</param>
        public void AppendBurstData(int hwid, long timestamp, long duration, bool startBurst)
        {
            // Ids absent from the layout are ignored; every tile mapped to the id receives the
            // same burst edge.
            if (this.idxChannelIdToDisplayVM.ContainsKey(hwid))
            {
                foreach (BurstTraceDisplayViewModel vm in this.idxChannelIdToDisplayVM[hwid])
                {
                    vm.InsertNextBurst(timestamp, duration, startBurst);
                }
            }
        }

        /// <summary>
        /// Append network burst data to the correct overview
        /// </summary>
        /// <param name="arrayIndex"></param>
        /// <param name="timestamp"></param>
        /// <param name="duration"></param>
        public void AppendNetworkBurstData(int arrayIndex, long timestamp, long duration)
        {
            // the network burst needs to be added to all overviews, because the user might switch between them at any time
            foreach (BurstTraceDisplayViewModel burstAnalyzerDisplayItem in this.ArrayViewModels[arrayIndex].BurstAnalyzerDisplayItems)
            {
                // Placeholder tiles for grid cells without an electrode have no DisplayIdent and
                // must not receive data.
                if (burstAnalyzerDisplayItem.DisplayIdent == null)
                {
                    continue;
                }

                burstAnalyzerDisplayItem.InsertNextNetworkBurst(timestamp, duration);
            }
        }

        /// <summary>
        /// Clears data of the associated view model and charts attached to are cleared too for the given hardware ID (triggered by segment or recording stop).
        /// </summary>
        /// <param name="hwid">Hardware ID of the associated view model.</param>
        public void ClearData(int hwid)
        {
            if (this.idxChannelIdToDisplayVM.ContainsKey(hwid))
            {
                foreach (BurstTraceDisplayViewModel vm in this.idxChannelIdToDisplayVM[hwid])
                {
                    vm.ResetAllData();
                }
            }
        }

        /// <summary>
        /// Clears all data from all channels (triggered by segment or recording stop)
        /// </summary>
        public void ClearAllData()
        {
            foreach (KeyValuePair<int, List<BurstTraceDisplayViewModel>> keyValuePair in this.idxChannelIdToDisplayVM)
            {
                foreach (BurstTraceDisplayViewModel vm in keyValuePair.Value)
                {
                    vm.ResetAllData();
                }
            }
        }

        /// <summary>
        /// Gets associated view model based on hardware ID.
        /// </summary>
        /// <param name="displayIdent">The hardware ID or display ident of the electrode tile.</param>
        /// <returns>The corresponding trace display view model .</returns>
        public BurstTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            // Throws if displayIdent is null. When several tiles share the hardware id, only the
            // first one registered is returned.
            if (this.idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
            {
                return this.idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Gets view model based on given row and column in the given array.
        /// </summary>
        /// <param name="selectedArrayIndex">Index of the array to search for view model.</param>
        /// <param name="row">Row to search for view model.</param>
        /// <param name="col">Column to search for view model.</param>
        /// <returns>Requested view model, NULL if not found.</returns>
        public BurstTraceDisplayViewModel GetTraceViewModelForDisplay(int selectedArrayIndex, int row, int col)
        {
            // Throws if the array index is out of range; placeholder tiles never match because
            // their DisplayIdent is null.
            return this.ArrayViewModels[selectedArrayIndex].BurstAnalyzerDisplayItems.FirstOrDefault(item => item.DisplayIdent?.DisplayRow == row && item.DisplayIdent?.DisplayColumn == col);
        }

        /// <summary>
        /// Sets layout for all displays in all arrays according to a given MeaLayout.
        /// </summary>
        /// <param name="reinitialize">Reinitialize flag.</param>
        /// <param name="selectedArrayIndex">Selected array for displaying, the rest will be hidden</param>
        /// <param name="meaLayout">MeaLayout containing all arrays and displays</param>
        public void SetLayout(bool reinitialize, int selectedArrayIndex, Branelor.MeaConfigurations.MeaLayout meaLayout)
        {
            // Without reinitialize only array visibility and the time axis are refreshed; the
            // existing tiles and their data are kept.
            if (reinitialize)
            {
                // Both indexes are rebuilt together so hardware-id lookups never point at tiles
                // from a previous layout.
                this.idxChannelIdToDisplayVM.Clear();
                this.ArrayViewModels.Clear();

                for (int i = 0; i < meaLayout.GetNumberOfArrays(); i++)
                {
                    // Create new array view model and setup rows and columns.
                    var arrayViewModel = new ArrayViewModel
                    {
                        Rows = meaLayout.GetDisplayElectrodeArrayLayout(i).DisplayLayoutRows,
                        Columns = meaLayout.GetDisplayElectrodeArrayLayout(i).DisplayLayoutColumns
                    };

                    // Array layout based on array index
                    Branelor.MeaConfigurations.DisplayElectrodeArrayLayout displayElectrodeArrayLayout = meaLayout.GetDisplayElectrodeArrayLayout(i);

                    // Get display channel names, use true to get natural display name without custom naming
                    Dictionary<int, string> channelNames = displayElectrodeArrayLayout.GetChannelDisplayNames(false);

                    // Tiles are added row-major, one per grid cell including empty cells, so the
                    // item order matches a Rows x Columns panel.
                    for (int rows = 0; rows < displayElectrodeArrayLayout.DisplayLayoutRows; rows++)
                    {
                        for (int cols = 0; cols < displayElectrodeArrayLayout.DisplayLayoutColumns; cols++)
                        {
                            // Hardware ID based on row an column ID
                            int hwid = displayElectrodeArrayLayout.GetHwIDFromRowColumn(rows, cols);

                            // Create new burst trace display view model.
                            var btvm = new BurstTraceDisplayViewModel();

                            // Check if the hwid exists or not.
                            if (hwid != -1)
                            {
                                // Create and set display ident
                                var displayIdent = new DisplayIdent(rows, cols, hwid);
                                btvm.DisplayIdent = displayIdent;
                                // Inside this branch hwid is never -1, so the tile is always set
                                // to Visible here.
                                btvm.Visibility = hwid == -1 ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
                                btvm.DisplayName = channelNames.ContainsKey(hwid) ? channelNames[hwid] : string.Empty;

                                // flags for the display rendering
                                btvm.SpikesVisible = this.SpikesVisible;
                                // New tiles copy the current flags so a relayout does not reset
                                // what the user chose to show.
                                btvm.BurstsVisible = this.BurstsVisible;
                                btvm.NetworkBurstsVisible = this.NetworkBurstsVisible;

                                // Add created view model to the array view model
                                arrayViewModel.burstAnalyzerDisplayItems.Add(btvm);

                                // Add created view model to the idxChannelIdToDisplayVM list of book marks with hw id as key
                                if (this.idxChannelIdToDisplayVM.ContainsKey(hwid)) // Add display ident to the dictionary.
                                {
                                    // One hardware id can map to several tiles, e.g. when it
                                    // appears in more than one array, so each id keeps a list.
                                    this.idxChannelIdToDisplayVM[hwid].Add(btvm);
                                }
                                else
                                {
                                    this.idxChannelIdToDisplayVM[hwid] = new List<BurstTraceDisplayViewModel> { btvm };
                                }
                            }
                            else
                            {
                                // Empty cells still get a tile to keep the grid positions, but the
                                // tile stays out of the hardware-id index.
                                btvm.DisplayIdent = null;
                                arrayViewModel.burstAnalyzerDisplayItems.Add(btvm);
                            }
                        }
                    }

                    // Add array view model to the parent collection
                    this.ArrayViewModels.Add(arrayViewModel);
                }
            }

            // Assumes ArrayViewModels already holds one entry per array in meaLayout; calling
            // without reinitialize after the array count changed throws.
            for (int i = 0; i < meaLayout.GetNumberOfArrays(); i++)
            {
                // Mark array as visible
                this.ArrayViewModels[i].Visibility = i == selectedArrayIndex ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }

            // The axis is recomputed for the new tiles, which would otherwise keep their default
            // range.
            this.RaiseThresholdCrossingOverviewOnMaxTimestampChanged();
        }

        /// <summary>
        /// Maximal timestamp. X Axis range of the main overview display depends on this value as well as
        /// on the value selected in the combo box associated with <see cref="TimeResolution"/> property.
        /// </summary>
        public long MaxTimestamp
        {
            get
            {
                return this.maxTimestamp;
            }

            set
            {
                // Zero resets the value, otherwise the value may only grow.
                if (value == 0 || this.maxTimestamp < value)
                {
                    this.maxTimestamp = value;
                    this.RaiseThresholdCrossingOverviewOnMaxTimestampChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets selected interval for overview time axis visible range
        /// </summary>
        public string TimeResolution
        {
            get
            {
                return this.timeResolutionInterval.ActualDescription;
            }

            set
            {
                // Update current time only if the value exists. Combo box doesn't provide locking mechanism.
                if (this.timeResolutionInterval.ContainsDescription(value))
                {
                    this.timeResolutionInterval.SelectTimeRange(value);
                    this.OnChanged(nameof(this.TimeResolution));
                    this.RaiseThresholdCrossingOverviewOnMaxTimestampChanged();
                }
            }
        }

        /// <summary>
        /// Gets time resolution list.
        /// </summary>
        public List<string> TimeResolutionList => this.timeResolutionInterval.GetAllDescriptions();

        /// <summary>
        /// Flag indicating whether the overview charts are offline, i.e. showing a snapshot only or whether they are synchronized with the recording
        /// </summary>
        private bool overviewOffline;

        public bool OverviewOffline
        {
            get { return this.overviewOffline; }
            set
            {
                this.overviewOffline = value;
                OnChanged(nameof(this.OverviewOffline));
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Sets X axis range of inner charts after the xAxisVisibleRange and maxTimestamp properties were changed.
        /// </summary>
        private void RaiseThresholdCrossingOverviewOnMaxTimestampChanged()
        {
            // Enforce the selected time resolution as minimal size for overview display.
            double internalMaxTimestamp = Math.Max(this.MaxTimestamp / 1e6, this.timeResolutionInterval.ActualValueInSecondsD);

            // Shows the last window of the selected length, clamped at 0. Example: max 12,500,000
            // µs with a 10 s window gives 12.5 s, so from 2.5 to 12.5; with max 4,000,000 µs the
            // range is 0 to 10.
            double from = internalMaxTimestamp > this.timeResolutionInterval.ActualValueInSecondsD ? internalMaxTimestamp - this.timeResolutionInterval.ActualValueInSecondsD : 0;

            foreach (KeyValuePair<int, List<BurstTraceDisplayViewModel>> keyValuePair in this.idxChannelIdToDisplayVM)
            {
                foreach (BurstTraceDisplayViewModel vm in keyValuePair.Value)
                {
                    // Passes the window in seconds together with the raw maximum timestamp, which
                    // is in microseconds given the 1e6 divisor.
                    vm.ReactOnZoomExtentChanged(from, internalMaxTimestamp, this.MaxTimestamp);
                }
            }
        }

        /// <summary>
        /// Set the XAxisRange property of the display view models
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public void SetXAxisRange(double from, double to)
        {
            foreach (KeyValuePair<int, List<BurstTraceDisplayViewModel>> keyValuePair in this.idxChannelIdToDisplayVM)
            {
                foreach (BurstTraceDisplayViewModel vm in keyValuePair.Value)
                {
                    // A new range object per tile, so no two tiles share one instance.
                    SciChart.Data.Model.IRange<double> newRange = new SciChart.Data.Model.DoubleRange(from, to);
                    vm.XAxisRange = newRange;
                }
            }
        }
        #endregion

        /// <summary>
        /// View model class for the array representation.
        /// </summary>
        public class ArrayViewModel : ViewModelBase
        {
            public ObservableCollection<BurstTraceDisplayViewModel> burstAnalyzerDisplayItems;

            private int columns;
            private int rows;
            private System.Windows.Visibility visibility;

            /// <summary>
            /// Constructor. Using defaults row and col count of 1 and initializes burst analyzer threshold crossing list.
            /// </summary>
            public ArrayViewModel()
            {
                // Defaults of 1x1 keep a bound grid valid before a layout sets the real size.
                this.rows = 1;
                this.columns = 1;
                this.burstAnalyzerDisplayItems = new ObservableCollection<BurstTraceDisplayViewModel>();
            }

            /// <summary>
            /// Rows count. Each role holds multiple children
            /// </summary>
            public int Rows
            {
                get
                {
                    return this.rows;
                }

                set
                {
                    this.rows = value;
                    this.OnChanged(nameof(this.Rows));
                }
            }

            /// <summary>
            /// Column count. <see cref="Rows"/> property description applies to columns too.
            /// </summary>
            public int Columns
            {
                get
                {
                    return this.columns;
                }

                set
                {
                    this.columns = value;
                    this.OnChanged(nameof(this.Columns));
                }
            }

            /// <summary>
            /// Observable collection of items for the array.
            /// </summary>
            public ObservableCollection<BurstTraceDisplayViewModel> BurstAnalyzerDisplayItems
            {
                get
                {
                    return this.burstAnalyzerDisplayItems;
                }

                set
                {
                    this.burstAnalyzerDisplayItems = value;
                }
            }

            /// <summary>
            /// Visibility property of array which determines whether the array view model is visible in the view or not.
            /// </summary>
            public System.Windows.Visibility Visibility
            {
                get
                {
                    return this.visibility;
                }

                set
                {
                    this.visibility = value;
                    this.OnChanged(nameof(this.Visibility));
                }
            }
        }
    }
}
