namespace AlvaLio.SpikeExplorerDisplay.TimestampDisplay
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;

    using Branelor.DataStream;
    using Branelor.MeaConfigurations;

    using SciChart.Data.Model;

    using WpfTools.MVVM;

    /// <summary>
    /// The view model for displaying a group of SpikeTsDisplayIndividual timestamp displays
    /// laid out in a grid similar to the layout for TsDensity display.
    /// </summary>
    public class SpikeTsOverviewDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// All ticks are measured relative to microseconds instead of [100ns].
        /// </summary>
        private const int TimeBase = 1000 * 1000;

        /// <summary>
        /// Indexes <see cref="SpikeTsDisplayViewModel"/>s to allow an apply-pattern
        /// strategy to pass the data to the appropriate ViewModel (instance of <see cref="SpikeTsDisplayViewModel"/>).
        /// </summary>
        private readonly Dictionary<int, List<SpikeTsDisplayViewModel>> idxChannelIdToDisplayVM;

        /// <summary>
        /// These are bound to the UniformGrid, so they must match the number of items for the cells
        /// to line up with the electrode grid.
        /// </summary>
        private int rows;
        private int columns;

        /// <summary>
        /// Event that will be raised when a channel display was clicked.
        /// </summary>
        public event Action<Common.DisplayIdent> EvtChannelDisplaySelected;

        /// <summary>
        /// This is raised from the view when a channel cell is clicked.
        /// </summary>
        public void OnEvtChannelDisplaySelected(Common.DisplayIdent obj)
        {
            this.EvtChannelDisplaySelected?.Invoke(obj);
        }

        /// <summary>
        /// Gets or sets the timestamp displays stacked in a spike train display.
        /// </summary>
        public ObservableCollection<SpikeTsDisplayViewModel> SpikeDisplayItems { get; set; }

        /// <summary>
        /// Gets or sets Rows.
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
                this.OnChanged("Rows");
            }
        }

        /// <summary>
        /// Gets or sets Columns.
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
                this.OnChanged("Columns");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpikeTsOverviewDisplayViewModel"/> class.
        /// </summary>
        public SpikeTsOverviewDisplayViewModel()
        {
            this.SpikeDisplayItems = new ObservableCollection<SpikeTsDisplayViewModel>();
            this.idxChannelIdToDisplayVM = new Dictionary<int, List<SpikeTsDisplayViewModel>>();
            this.Rows = 1;
            this.Columns = 1;
        }

        /// <summary>
        /// Clears previously added timestamps in all visible timestamp displays.
        /// </summary>
        public void ClearData()
        {
            foreach (var spikeDisplayItem in this.SpikeDisplayItems)
            {
                spikeDisplayItem.ClearTimestampData();
            }
        }

        /// <summary>
        /// Channels that have no display, and empty or null arrays, are skipped.
        /// </summary>
        public void AddSpikeData(Dictionary<int, TimeStamp[]> spikeDataPacket)
        {
            foreach (var spikeData in spikeDataPacket)
            {
                var idx = spikeData.Key;
                var timestamps = spikeData.Value;
                this.AddSpikeData(idx, timestamps);
            }
        }

        private void AddSpikeData(int idx, TimeStamp[] timestamps)
        {
            if (timestamps != null)
            {
                if (this.idxChannelIdToDisplayVM.ContainsKey(idx) && timestamps.Length > 0)
                {
                    foreach (var vm in this.idxChannelIdToDisplayVM[idx])
                    {
                        // Every display mapped to the channel receives its own projection of the
                        // timestamps, each paired with its tag.
                        vm.AddTimestamps(
                            timestamps.Select(
                                ts => new Tuple<double, int>((double)ts.Timestamp / TimeBase, ts.Tag)),
                            true);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the visible x axis range of all timestamp displays.
        /// </summary>
        /// <param name="min">Minimum value to set.</param>
        /// <param name="max">Maximum value to set.</param>
        public void SetXAxisRange(double min, double max)
        {
            foreach (var spikeDisplayItem in this.SpikeDisplayItems)
            {
                // Each display gets its own new DoubleRange instance.
                spikeDisplayItem.XAxisRange = new DoubleRange(min, max);
            }
        }

        /// <summary>
        /// Returns the first spike display for the given axis.
        /// This method is for testing purposes only.
        /// </summary>
        /// <param name="displayIdent">Requested display identifier.</param>
        /// <returns>The corresponding <see cref="SpikeTsDisplayViewModel"/> instance for display.</returns>
        public SpikeTsDisplayViewModel GetTraceViewModelForDisplay(Common.DisplayIdent displayIdent)
            => this.idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID)
                   ? this.idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault()
                   : null;

        /// <summary>
        /// The method sets up the timestamp display layout with the geometry
        /// and positioning of the channels from the BRANELOR core code.
        /// </summary>
        /// <param name="displayLayout">Branelor core's representation of the electrode array.</param>
        /// <param name="arrayIndex">Array index of the array to take the layout from.</param>
        /// <param name="fromInSec">Starting point of the timestamp interval.</param>
        /// <param name="toInSec">Last point of the timestamp interval.</param>
        /// <param name="voltageRange">Voltage range that will be applied to all displays.</param>
        public void SetLayout(
            DisplayElectrodeArrayLayout displayLayout,
            int arrayIndex,
            double fromInSec,
            double toInSec,
            VoltageResolutionInterval voltageRange)
        {
            this.Rows = displayLayout.DisplayLayoutRows;
            this.Columns = displayLayout.DisplayLayoutColumns;
            var spikeDisplaysItems = this.SpikeDisplayItems;
            // The items are cleared and rebuilt before re-indexing, so any view models left over
            // from an earlier layout receive no further data.
            spikeDisplaysItems.Clear();
            this.idxChannelIdToDisplayVM.Clear();
            var channelDisposition = displayLayout.GetChannelDisplayNames(false);
            for (int r = 0; r < displayLayout.DisplayLayoutRows; r++)
            {
                for (int c = 0; c < displayLayout.DisplayLayoutColumns; c++)
                {
                    var hwId = displayLayout.GetHwIDFromRowColumn(r, c);
                    var vm = new SpikeTsDisplayViewModel();
                    // A hardware id of -1 marks an empty grid position. It still gets a view model
                    // so the UniformGrid positions stay aligned, but it has no DisplayIdent and is
                    // not indexed.
                    if (hwId != -1)
                    {
                        var idnt = new Common.DisplayIdent(r, c, hwId);
                        vm.DisplayIdent = idnt;
                        vm.Visibility = Visibility.Visible;
                        // The voltage range is symmetric around zero.
                        vm.VoltageRange = new DoubleRange(
                            -voltageRange.ActualValueInMicroVolt,
                            voltageRange.ActualValueInMicroVolt);
                        vm.XAxisRange = new DoubleRange(fromInSec, toInSec);
                        vm.DisplayName = channelDisposition.ContainsKey(hwId)
                                             ? channelDisposition[hwId]
                                             : string.Empty;
                        this.SpikeDisplayItems.Add(vm);
                        // One hardware id can appear in several grid cells, so each channel maps
                        // to a list of displays.
                        if (this.idxChannelIdToDisplayVM.ContainsKey(hwId))
                        {
                            this.idxChannelIdToDisplayVM[hwId].Add(vm);
                        }
                        else
                        {
                            this.idxChannelIdToDisplayVM[hwId] =
                                new List<SpikeTsDisplayViewModel>() { vm };
                        }
                    }
                    else
                    {
                        vm.DisplayIdent = null;
                        this.SpikeDisplayItems.Add(vm);
                    }
                }
            }
        }

        /// <summary>
        /// Clears previously added timestamps in the displays of the given channel.
        /// </summary>
        /// <param name="hardwareId">Hardware id of the channel.</param>
        internal void ClearChannelData(int hardwareId)
        {
            if (this.idxChannelIdToDisplayVM.ContainsKey(hardwareId))
            {
                foreach (var timestampVM in this.idxChannelIdToDisplayVM[hardwareId])
                {
                    timestampVM.ClearTimestampData();
                }
            }
        }
    }
}
