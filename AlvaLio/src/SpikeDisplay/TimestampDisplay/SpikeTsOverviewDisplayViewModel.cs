/*
 * Builds a grid of per-electrode spike timestamp displays and routes incoming timestamp packets to
 * them by hardware ID. SetLayout rebuilds the grid row by row and indexes each real item by its
 * hardware ID. AddSpikeData and ClearDisplayByChannelId use that index, so they only reach
 * displays created by the most recent SetLayout call. Timestamps are divided by TimeBase to give
 * seconds before they are handed to a display.
 */
using AlvaLio.Common;
using AlvaLio.SpikeDisplay;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using SciChart.Charting;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WpfTools.MVVM;

namespace AlvaLio.SpikeDisplay.TimestampDisplay
{
    public class SpikeTsOverviewDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Divisor that turns raw timestamp values into seconds, e.g. a timestamp of 2500000
        /// becomes 2.5.
        /// </summary>
        public const int TimeBase = 1000000; // 1 mio, 1 µs steps
        /// <summary>
        /// One hardware ID can map to several items if the layout puts it in more than one cell;
        /// cleared and refilled by SetLayout.
        /// </summary>
        private readonly Dictionary<int, List<SpikeTsDisplayViewModel>> idxChannelIdToDisplayVM;

        public event Action<DisplayIdent> EvtChannelDisplaySelected;

        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            EvtChannelDisplaySelected?.Invoke(obj);
        }

        public ObservableCollection<SpikeTsDisplayViewModel> SpikeDisplayItems { get; set; }

        private int rows, columns;
        public int Rows
        {
            get
            {
                return rows;
            }

            set
            {
                rows = value;
                OnChanged("Rows");
            }
        }

        public int Columns
        {
            get
            {
                return columns;
            }

            set
            {
                columns = value;
                OnChanged("Columns");
            }
        }

        public SpikeTsOverviewDisplayViewModel()
        {
            SpikeDisplayItems = new ObservableCollection<SpikeTsDisplayViewModel>();
            idxChannelIdToDisplayVM = new Dictionary<int,List<SpikeTsDisplayViewModel>>();
            Rows = 1; Columns = 1; // Make sure is not 0!
        }

        public void ClearData()
        {
            // Clears data in every item, placeholders included, but keeps the layout and the
            // hardware ID index.
            foreach (var item in SpikeDisplayItems)
            {
                item.ClearTimestampData();
            }
        }

        public void AddSpikeData(Dictionary<int, TimeStamp[]> spikeDataPacket)
        {
            foreach (KeyValuePair<int, TimeStamp[]> kv in spikeDataPacket)
            {
                addTimestampsToHwid(kv.Key, kv.Value);
            }
        }



        private void addTimestampsToHwid(int hwid, TimeStamp[] timestamps)
        {
            // Null or empty arrays and IDs not in the current layout are skipped without error;
            // every display registered for the ID gets the same converted timestamps.
            if (timestamps != null && idxChannelIdToDisplayVM.ContainsKey(hwid) && timestamps.Length > 0)
            {
                foreach (SpikeTsDisplayViewModel vm in idxChannelIdToDisplayVM[hwid])
                {
                    vm.AddTimestamps(timestamps.Select(x => x.Timestamp / (double)TimeBase));
                }
            }
        }

        /// <summary>
        /// Each item, placeholders included, gets its own new DoubleRange; min and max are passed
        /// on without checking their order.
        /// </summary>
        public void SetXAxisRange(double min, double max)
        {
            foreach (var item in SpikeDisplayItems)
            {
                IRange<double> newXrange = new DoubleRange(min, max);
                item.XAxisRange = newXrange;
            }
        }

        /// <summary>
        /// Only the hardware ID of displayIdent is used; returns the first display registered for
        /// it, or null if the ID is not in the current layout.
        /// </summary>
        public SpikeTsDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            if (!this.idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
            {
                return null;
            }
            return this.idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault();
        }
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout, int arrayIndex, long timeOffsetInMilliSec, long timeIntervalInMilliSec, VoltageResolutionInterval voltageRange)
        {
            
            // Both collections are cleared before rebuilding, so earlier display items and their
            // data are dropped. Time arguments in milliseconds become seconds for the X range:
            // offset 2000 and interval 500 give 2.0 to 2.5. The voltage range is symmetric around
            // zero.
            Rows = displayLayout.DisplayLayoutRows;
            Columns = displayLayout.DisplayLayoutColumns;
            SpikeDisplayItems.Clear();
            idxChannelIdToDisplayVM.Clear();
            var displayNames = displayLayout.GetChannelDisplayNames(false);
            for (int row = 0; row < displayLayout.DisplayLayoutRows; row++)
            {
                for (int col = 0; col < displayLayout.DisplayLayoutColumns; col++)
                {
                    var hwid = displayLayout.GetHwIDFromRowColumn(row, col);
                    var item = new SpikeTsDisplayViewModel();
                    if (hwid != -1)
                    {
                        item.DisplayIdent = new DisplayIdent(row, col, hwid);
                        item.Visibility = hwid == -1 ? Visibility.Hidden : Visibility.Visible;
                        item.VoltageRange = new DoubleRange(-voltageRange.ActualValueInMicroVolt, voltageRange.ActualValueInMicroVolt);
                        item.XAxisRange = new DoubleRange(timeOffsetInMilliSec / 1000.0, (timeOffsetInMilliSec + timeIntervalInMilliSec) / 1000.0);
                        item.DisplayName = displayNames.ContainsKey(hwid) ? displayNames[hwid] : string.Empty;
                        SpikeDisplayItems.Add(item);
                        if (idxChannelIdToDisplayVM.ContainsKey(hwid))
                        {
                            idxChannelIdToDisplayVM[hwid].Add(item);
                        }
                        else
                        {
                            idxChannelIdToDisplayVM[hwid] = new List<SpikeTsDisplayViewModel>() { item };
                        }
                    }
                    else
                    {
                        // A cell whose ID is -1 still gets a placeholder item, so
                        // SpikeDisplayItems holds one entry per grid cell in row-major order. It
                        // stays out of the index and never receives data.
                        item.DisplayIdent = null;
                        this.SpikeDisplayItems.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Unknown channel IDs are ignored; every display registered for a known ID is cleared.
        /// </summary>
        internal void ClearDisplayByChannelId(int channelId)
        {
            if (idxChannelIdToDisplayVM.ContainsKey(channelId))
            {
                foreach (var display in idxChannelIdToDisplayVM[channelId])
                {
                    display.ClearTimestampData();
                }
            }
        }
    }
}
