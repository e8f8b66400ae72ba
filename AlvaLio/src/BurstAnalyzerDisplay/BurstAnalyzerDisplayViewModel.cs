/*
 * Coordinates an overview chart of every channel with a zoom chart that mirrors one selected
 * channel, for spike, burst and network-burst events. Incoming data is always appended to the
 * overview. It is forwarded to the zoom only when it belongs to the zoomed channel and lies past
 * what the zoom already plots. Visibility flags and the latest timestamp go to both child view
 * models, while offline flags hold back timestamp updates per chart. A single lock serializes data
 * changes, channel selection and layout changes, so the zoom copy stays consistent with the
 * overview.
 */
using System;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using System.Linq;
using System.Windows;
using WpfTools.MVVM;

namespace AlvaLio.BurstAnalyzerDisplay
{
    public class BurstAnalyzerDisplayViewModel : ViewModelBase
    {
        #region ctors

        /// <summary>
        /// Builds both charts with default time-resolution intervals. Unlike the settings
        /// constructor, it attaches no handler for channel selection in the overview.
        /// </summary>
        public BurstAnalyzerDisplayViewModel()
        {
            BurstAnalyzerOverviewDisplayViewModel = new BurstAnalyzerOverviewDisplayViewModel(new LongTimeResolutionInterval());
            BurstAnalyzerZoomDisplayViewModel = new BurstAnalyzerZoomDisplayViewModel(new LongTimeResolutionInterval());
            // These setters write straight into both child view models, so the children have to be
            // created before these lines run.
            SpikesVisible = true;
            BurstsVisible = true;
            NetworkBurstsVisible = true;
        }

        public BurstAnalyzerDisplayViewModel(BurstAnalyzerDisplaySettings burstAnalyzerDisplaySettings)
        {
            BurstAnalyzerOverviewDisplayViewModel = new BurstAnalyzerOverviewDisplayViewModel(burstAnalyzerDisplaySettings.OverviewDisplayTimeResolutionInterval);
            BurstAnalyzerZoomDisplayViewModel = new BurstAnalyzerZoomDisplayViewModel(burstAnalyzerDisplaySettings.ZoomDisplayTimeResolutionInterval);
            // When a different channel is picked in the overview, the old trace is deselected and
            // the new one is selected. The new trace's current data is then copied into the zoom,
            // and the zoom takes its ident and name. Picking the channel already shown does
            // nothing.
            BurstAnalyzerOverviewDisplayViewModel.EvtChannelDisplaySelected += delegate (DisplayIdent displayIdent)
            {
                if (BurstAnalyzerZoomDisplayViewModel.DisplayIdent != displayIdent)
                {
                    lock (testLock)
                    {
                        if (BurstAnalyzerZoomDisplayViewModel.DisplayIdent!=null)
                        {
                            var burstTraceViewModelForDisplay = BurstAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(BurstAnalyzerZoomDisplayViewModel.DisplayIdent);
                            if (burstTraceViewModelForDisplay!=null)
                            {
                                burstTraceViewModelForDisplay.Selected = false;
                            }
                        }
                        var burstTraceViewModel = BurstAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
                        burstTraceViewModel.Selected = true;
                        UpdateZoomTraceData(burstTraceViewModel);
                        BurstAnalyzerZoomDisplayViewModel.DisplayIdent = burstTraceViewModel.DisplayIdent;
                        BurstAnalyzerZoomDisplayViewModel.DisplayName = burstTraceViewModel.DisplayName;

                        // With tracking on, going live makes the zoom catch up to the stored
                        // latest timestamp. Otherwise the zoom adopts the overview trace's current
                        // x range.
                        if (EnableTracking)
                        {
                            ZoomOffline = false;
                        }
                        else
                        {
                            BurstAnalyzerZoomDisplayViewModel.XAxisRange.SetMinMax(burstTraceViewModel.XAxisRange.Min, burstTraceViewModel.XAxisRange.Max);
                        }
                    }
                }
            };
            SpikesVisible = true;
            BurstsVisible = true;
            NetworkBurstsVisible = true;
        }
        #endregion

        #region Properties of BurstAnalyzerDisplayViewModel

        private bool spikesVisible;
        private bool burstsVisible;
        private bool networkBurstsVisible;
        private bool enableTracking;
        /// <summary>
        /// Read only when a channel is selected, so changing it does not by itself move the zoom.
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
        /// Each visibility flag notifies the view, then sets the same value on both the zoom and
        /// the overview.
        /// </summary>
        public bool SpikesVisible
        {
            get { return spikesVisible; }
            set
            {
                spikesVisible = value;
                OnChanged(nameof(SpikesVisible));
                BurstAnalyzerZoomDisplayViewModel.SpikesVisible = value;
                BurstAnalyzerOverviewDisplayViewModel.SpikesVisible = value;
            }
        }

        public bool BurstsVisible
        {
            get { return burstsVisible; }
            set
            {
                burstsVisible = value;
                OnChanged(nameof(BurstsVisible));
                BurstAnalyzerZoomDisplayViewModel.BurstsVisible = value;
                BurstAnalyzerOverviewDisplayViewModel.BurstsVisible = value;
            }
        }

        public bool NetworkBurstsVisible
        {
            get { return networkBurstsVisible; }
            set
            {
                networkBurstsVisible = value;
                OnChanged(nameof(NetworkBurstsVisible));
                BurstAnalyzerZoomDisplayViewModel.NetworkBurstsVisible = value;
                BurstAnalyzerOverviewDisplayViewModel.NetworkBurstsVisible = value;
            }
        }
        public BurstAnalyzerOverviewDisplayViewModel BurstAnalyzerOverviewDisplayViewModel { get; set; }
        public BurstAnalyzerZoomDisplayViewModel BurstAnalyzerZoomDisplayViewModel { get; set; }

        /// <summary>
        /// Guards maxTimestamp and every change to chart data and zoom selection. Appends, clears,
        /// selection changes and layout changes all take it.
        /// </summary>
        private readonly object testLock = new object();
        private long maxTimestamp;
        public long MaxTimestamp
        {
            get
            {
                lock (testLock)
                    return maxTimestamp;
            }
            // The value is always stored. Each chart receives it only while that chart is not
            // offline, and an offline chart keeps its old limit until its offline flag is cleared.
            set
            {
                lock (testLock)
                {
                    maxTimestamp = value;
                }
                if (!OverviewOffline) BurstAnalyzerOverviewDisplayViewModel.MaxTimestamp = value;
                if (!ZoomOffline) BurstAnalyzerZoomDisplayViewModel.MaxTimestamp = value;
            }
        }

        public bool OverviewOffline
        {
            get { return BurstAnalyzerOverviewDisplayViewModel.OverviewOffline; }
            // Switching back to live (false) immediately pushes the stored maxTimestamp, so the
            // overview catches up with what arrived while it was offline.
            set
            {
                lock (testLock)
                {
                    BurstAnalyzerOverviewDisplayViewModel.OverviewOffline = value;
                    if (!value) BurstAnalyzerOverviewDisplayViewModel.MaxTimestamp = maxTimestamp;
                }
                OnChanged(nameof(OverviewOffline));
            }
        }

        public bool ZoomOffline
        {
            get { return BurstAnalyzerZoomDisplayViewModel.ZoomOffline; }
            // Works like OverviewOffline, applied to the zoom chart.
            set
            {
                lock (testLock)
                {
                    BurstAnalyzerZoomDisplayViewModel.ZoomOffline = value;
                    if (!value) BurstAnalyzerZoomDisplayViewModel.MaxTimestamp = maxTimestamp;
                }
                OnChanged(nameof(ZoomOffline));
            }
        }
        #endregion

        #region Methods to append data to BurstAnalyzerDisplayViewModel

        /// <summary>
        /// Rebuilds the zoom from scratch: it resets the zoom, then copies the trace's spike, burst
        /// and network-burst x/y series. Called when the zoomed channel changes or when a layout is
        /// reapplied.
        /// </summary>
        private void UpdateZoomTraceData(BurstTraceDisplayViewModel burstTraceViewModel)
        {
            lock (testLock)
            {
                BurstAnalyzerZoomDisplayViewModel.ResetAllData();
                BurstAnalyzerZoomDisplayViewModel.ReactOnSpikeEvents(burstTraceViewModel.SpikeEventData.XValues,burstTraceViewModel.SpikeEventData.YValues);
                BurstAnalyzerZoomDisplayViewModel.ReactOnBurstEvents(burstTraceViewModel.BurstEventData.XValues,burstTraceViewModel.BurstEventData.YValues);
                BurstAnalyzerZoomDisplayViewModel.ReactOnNetworkBurstEvents(burstTraceViewModel.NetworkBurstEventData.XValues,burstTraceViewModel.NetworkBurstEventData.YValues);
            }
        }

        /// <summary>
        /// Chart x values are timestamps divided by 1E6, so a first timestamp of 2,500,000 becomes
        /// 2.5. The batch is added to the zoom only if no spike is plotted yet or the last plotted
        /// spike lies below 2.5, which stops points already copied from the overview from being
        /// added twice.
        /// </summary>
        public void AppendSpikeData(int hwid, TimeStamp[] timeStamps)
        {
            lock (testLock)
            {
                BurstAnalyzerOverviewDisplayViewModel.AppendDataToDisplay(hwid, timeStamps);
                
                if (BurstAnalyzerZoomDisplayViewModel.DisplayIdent != null && BurstAnalyzerZoomDisplayViewModel.DisplayIdent.HardwareID == hwid &&
                    (BurstAnalyzerZoomDisplayViewModel.SpikeEventData.XValues.Count == 0 || timeStamps.First().Timestamp / 1E6 >
                         BurstAnalyzerZoomDisplayViewModel.SpikeEventData.XValues.Last()))
                {
                    BurstAnalyzerZoomDisplayViewModel.ReactOnSpikeEvents(timeStamps);
                }
            }
        }

        /// <summary>
        /// A burst reaches the zoom only if its end lies past the end of the last zoomed burst. For
        /// example, timestamp 3,000,000 with duration 200,000 ends at 3.2, which must exceed
        /// EndOfLastBurst.
        /// </summary>
        public void AppendBurstData(int hwid, long timestamp, long duration, bool startBurst)
        {
            lock (testLock)
            {
                BurstAnalyzerOverviewDisplayViewModel.AppendBurstData(hwid, timestamp, duration, startBurst);
                
                if (BurstAnalyzerZoomDisplayViewModel.DisplayIdent != null && BurstAnalyzerZoomDisplayViewModel.DisplayIdent.HardwareID == hwid &&
                    (BurstAnalyzerZoomDisplayViewModel.BurstEventData.XValues.Count == 0 || (timestamp + duration) / 1E6 > BurstAnalyzerZoomDisplayViewModel.EndOfLastBurst))
                {
                    BurstAnalyzerZoomDisplayViewModel.InsertNextBurst(timestamp, duration, startBurst);
                }
            }
        }

        /// <summary>
        /// Network bursts are matched by array index rather than hardware id. The overview gets
        /// every one, but the zoom gets only those whose array index equals selectedArrayIndex and
        /// whose end passes EndOfLastNetworkBurst.
        /// </summary>
        public void AppendNetworkBurstData(int selectedArrayIndex, int arrayIndexOfNetworkBurst, long timestamp, long duration)
        {
            lock (testLock)
            {
                BurstAnalyzerOverviewDisplayViewModel.AppendNetworkBurstData(arrayIndexOfNetworkBurst, timestamp, duration);
                
                if (BurstAnalyzerZoomDisplayViewModel.DisplayIdent != null && selectedArrayIndex == arrayIndexOfNetworkBurst &&
                    (BurstAnalyzerZoomDisplayViewModel.NetworkBurstEventData.XValues.Count == 0 || (timestamp + duration) / 1E6 > BurstAnalyzerZoomDisplayViewModel.EndOfLastNetworkBurst))
                {
                    BurstAnalyzerZoomDisplayViewModel.InsertNextNetworkBurst(timestamp, duration);
                }
            }
        }

        /// <summary>
        /// Clears all data of all MEA Channels with the specified hardwareId
        /// </summary>
        /// <param name="hwid">HwID of the MEA of which all data shall be cleared</param>
        public void ClearData(int hwid)
        {
            lock (testLock)
            {
                // The overview drops this hardware id's data. The zoom is reset only when it
                // currently shows a channel of that hardware id.
                BurstAnalyzerOverviewDisplayViewModel.ClearData(hwid);
                if (BurstAnalyzerZoomDisplayViewModel.DisplayIdent == null)    
                    return;
                if (BurstAnalyzerZoomDisplayViewModel.DisplayIdent.HardwareID == hwid)
                {
                    BurstAnalyzerZoomDisplayViewModel.ResetAllData();
                }
            }
        }
        
        /// <summary>
        /// Clears all data of all MEA Channels
        /// </summary>
        public void ClearAllData()
        {
            lock (testLock)
            {
                // Both charts are cleared under the same lock as the appends, so no append can
                // interleave with the clear.
                BurstAnalyzerOverviewDisplayViewModel.ClearAllData();
                BurstAnalyzerZoomDisplayViewModel.ResetAllData();
            }
        }

        /// <summary>
        /// Sets the layout of the Overview chart. This will reinitialize all underlying data and discard collected and displayed live burst data.
        /// </summary>
        /// <param name="meaLayout">The MEA layout that is used</param>
        public void SetLayout(bool reinitialize,int arrayIndex,MeaLayout meaLayout)
        {
            lock (testLock)
            {
                // The old trace is deselected before the overview is rebuilt. A trace is then
                // looked up by the zoom's row and column within arrayIndex: for example, a zoom on
                // row 2, column 3 stays on row 2, column 3 of the new layout if that position
                // exists.
                if (BurstAnalyzerZoomDisplayViewModel.DisplayIdent != null)
                {
                    var burstTraceViewModelForDisplay = BurstAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(BurstAnalyzerZoomDisplayViewModel.DisplayIdent);
                    if (burstTraceViewModelForDisplay != null)
                    {
                        burstTraceViewModelForDisplay.Selected = false;
                    }
                }
                BurstAnalyzerOverviewDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
                if (BurstAnalyzerZoomDisplayViewModel.DisplayIdent != null)
                {
                    var burstTraceViewModelForDisplay = BurstAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(arrayIndex,BurstAnalyzerZoomDisplayViewModel.DisplayIdent.DisplayRow, BurstAnalyzerZoomDisplayViewModel.DisplayIdent.DisplayColumn);
                    if (burstTraceViewModelForDisplay != null)
                    {
                        burstTraceViewModelForDisplay.Selected = true;
                        UpdateZoomTraceData(burstTraceViewModelForDisplay);
                        // The zoom takes the new trace's ident, so later appends are matched
                        // against the hardware id of the new layout.
                        BurstAnalyzerZoomDisplayViewModel.DisplayIdent = burstTraceViewModelForDisplay.DisplayIdent;
                        BurstAnalyzerZoomDisplayViewModel.DisplayName = burstTraceViewModelForDisplay.DisplayName;
                        BurstAnalyzerZoomDisplayViewModel.Visibility = burstTraceViewModelForDisplay.Visibility;
                        return;
                    }
                }
                // Reached when there was no prior selection or the old position no longer exists.
                // The zoom is emptied, unselected and hidden.
                BurstAnalyzerZoomDisplayViewModel.ResetAllData();
                BurstAnalyzerZoomDisplayViewModel.DisplayIdent = null;
                BurstAnalyzerZoomDisplayViewModel.DisplayName=String.Empty;
                BurstAnalyzerZoomDisplayViewModel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sets the currently visible x-axis range for the timeline.
        /// </summary>
        /// <param name="from">The starting timestamp of the timeline</param>
        /// <param name="to">The ending timestamp of the timeline</param>
        public void SetXAxisRange(double from, double to)
        {
            // Both charts receive the same range.
            BurstAnalyzerOverviewDisplayViewModel.SetXAxisRange(from,to);
            BurstAnalyzerZoomDisplayViewModel.SetXAxisRange(from,to);
        }

        /// <summary>
        /// Sets the display settings for the current BurstAnalyzerChart
        /// </summary>
        public void SetDisplaySettings(BurstAnalyzerDisplaySettings burstAnalyzerDisplaySettings)
        {
            // Only the interval descriptions are passed on, and each chart reads its own interval
            // from the settings.
            BurstAnalyzerOverviewDisplayViewModel.TimeResolution = burstAnalyzerDisplaySettings.OverviewDisplayTimeResolutionInterval.ActualDescription;
            BurstAnalyzerZoomDisplayViewModel.TimeResolution = burstAnalyzerDisplaySettings.ZoomDisplayTimeResolutionInterval.ActualDescription;
        }
        #endregion
    }
}
