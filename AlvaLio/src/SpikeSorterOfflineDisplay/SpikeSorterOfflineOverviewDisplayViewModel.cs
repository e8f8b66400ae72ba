/*
 * Holds a grid of per-channel trace displays for offline spike-sorter data and feeds each incoming
 * data segment to the displays of its channel. SetLayout must run first: it rebuilds the grid cell
 * by cell from the electrode layout. It fills both SpikeSorterDisplayItems, the list of displays,
 * and a lookup from hardware ID to displays. AddSegmentData then converts each channel's raw
 * samples to times and scaled values and hands them to every display of that channel. The range
 * and overlay setters push one setting to all displays.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlvaLio.Common;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio.SpikeSorterOfflineDisplay
{
    public class SpikeSorterOfflineOverviewDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Keyed by hardware ID. Each value is a list because the same ID may appear in more than
        /// one grid cell, and every such display receives the same data. Empty cells are not in
        /// this lookup.
        /// </summary>
        private Dictionary<int, List<SpikeSorterTraceDisplayViewModel>> idxChannelIdToDisplayVM;

        private int rows;
        private int columns;
        /// <summary>
        /// Stays 0 until OverlayNumber is set; SetLayout treats 0 as not set.
        /// </summary>
        private int overlayNumber;

        public ObservableCollection<SpikeSorterTraceDisplayViewModel> SpikeSorterDisplayItems { get; set; }

        public int Rows
        {
            get => rows;
            set
            {
                rows = value;
                OnChanged("Rows");
            }
        }

        public int Columns
        {
            get => columns;
            set
            {
                columns = value;
                OnChanged("Columns");
            }
        }

        public int OverlayNumber
        {
            get => overlayNumber;
            set
            {
                // Only a changed value is pushed to the displays, and no change notification is
                // raised for this property.
                if (overlayNumber != value)
                {
                    overlayNumber = value;

                    foreach (var item in SpikeSorterDisplayItems)
                    {
                        item.OverlayNumber = value;
                    }
                }
            }
        }

        public event Action<DisplayIdent> EvtChannelDisplaySelected;
        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            EvtChannelDisplaySelected?.Invoke(obj);
        }

        public SpikeSorterOfflineOverviewDisplayViewModel()
        {
            SpikeSorterDisplayItems = new ObservableCollection<SpikeSorterTraceDisplayViewModel>();
            idxChannelIdToDisplayVM = new Dictionary<int, List<SpikeSorterTraceDisplayViewModel>>();

            Rows = 1;
            Columns = 1;
        }

        /// <summary>
        /// Empties each display's series but keeps the grid and the lookup, so new segments can be
        /// added without calling SetLayout again.
        /// </summary>
        public void ClearAllData()
        {
            foreach (var item in SpikeSorterDisplayItems)
            {
                item.ClearAllData();
            }
        }

        /// <summary>
        /// Channels in the segment that have no display are skipped. Worked example: at a sample
        /// rate of 20000, sample 100 sits at x = 100 / 20000 = 0.005. A raw value of 50 with a step
        /// factor of 100 gives y = 50 * 100 / 1000 = 5.0. Time restarts at 0 for every segment.
        /// </summary>
        public void AddSegmentData(DataSegment<int> segment, double electrodeSampleRate, double electrodeAdcStepFactor)
        {
            foreach (var KVP in segment.Segments) 
            {
                if (idxChannelIdToDisplayVM.ContainsKey(KVP.Key))
                {
                    List<double> x = new List<double>();
                    List<double> y = new List<double>();

                    for (int timeIndex = 0; timeIndex < KVP.Value.Count(); timeIndex++)
                    {
                        x.Add(timeIndex * 1.0 / electrodeSampleRate);
                        y.Add(KVP.Value[timeIndex] * electrodeAdcStepFactor / 1000.0);
                    }

                    // The same x and y lists are passed to all displays of the channel.
                    foreach (var display in idxChannelIdToDisplayVM[KVP.Key])
                    {
                        display.AddSegementData(x, y);
                    }
                }
            }
        }

        public void SetVoltageRange(double min, double max)
        {
            foreach (var display in SpikeSorterDisplayItems)
            {
                // Changes each display's existing range object in place rather than assigning a
                // new one.
                display.VoltageRange.SetMinMax(min, max);
            }
        }

        public void SetXAxisRange(double from, double to)
        {
            foreach (var display in SpikeSorterDisplayItems)
            {
                // Creates a new range per display, so no two displays share one range object.
                IRange<double> xRange = new DoubleRange(from, to);
                display.XAxisRange = xRange;
            }
        }
        /// <summary>
        /// Return the viewmodel for the channel displayIdent
        /// </summary>
        /// <param name="displayIdent">HardwareId of the channel</param>
        /// <returns></returns>
        public SpikeSorterTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            // Looks up by hardware ID alone, ignoring row and column. It returns the first display
            // when the ID occupies several cells, and null when no display has that ID.
            if (idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
            {
                return idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Rebuilds all displays from scratch; earlier displays and their data are discarded, and
        /// the new displays take the stored overlay count.
        /// </summary>
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            Rows = displayLayout.DisplayLayoutRows;
            Columns = displayLayout.DisplayLayoutColumns;
            SpikeSorterDisplayItems.Clear();
            idxChannelIdToDisplayVM.Clear();
            Dictionary<int, string> channelNames = displayLayout.GetChannelDisplayNames(false);

            for (int row = 0; row < displayLayout.DisplayLayoutRows; row++)
            {
                for (int col = 0; col < displayLayout.DisplayLayoutColumns; col++)
                {
                    int hwID = displayLayout.GetHwIDFromRowColumn(row, col);
                    SpikeSorterTraceDisplayViewModel traceDisplay = new SpikeSorterTraceDisplayViewModel();
                    // New displays take the overlay count the overview holds; 0 means none was set
                    // yet, and the display keeps its own default.
                    if (overlayNumber > 0)
                    {
                        traceDisplay.OverlayNumber = overlayNumber;
                    }
                    // -1 marks a grid position without a channel.
                    if (hwID !=  -1)
                    {
                        traceDisplay.DisplayIdent = new DisplayIdent(row, col, hwID);
                        traceDisplay.Visibility = System.Windows.Visibility.Visible;

                        // Fixed starting ranges of -100 to 100 and 0 to 5 overwrite the display's
                        // own defaults; SetVoltageRange and SetXAxisRange change them later.
                        traceDisplay.VoltageRange = new DoubleRange(-100, 100);
                        var xRange = new DoubleRange(0, 5);
                        traceDisplay.XAxisRange = xRange;
                        // A channel missing from the name map shows an empty name.
                        traceDisplay.DisplayName = channelNames.ContainsKey(hwID) ? channelNames[hwID] : string.Empty;

                        SpikeSorterDisplayItems.Add(traceDisplay);

                        if (idxChannelIdToDisplayVM.ContainsKey(hwID))
                        {
                            idxChannelIdToDisplayVM[hwID].Add(traceDisplay);
                        }
                        else
                        {
                            idxChannelIdToDisplayVM[hwID] = new List<SpikeSorterTraceDisplayViewModel>() { traceDisplay };
                        }
                    }
                    else
                    {
                        // Empty cells still get an item with no DisplayIdent. This keeps
                        // SpikeSorterDisplayItems at one entry per cell in row-major order,
                        // aligned with Rows and Columns.
                        traceDisplay.DisplayIdent = null;
                        SpikeSorterDisplayItems.Add(traceDisplay);
                    }

                }
            }
        }
    }
}
