using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using AlvaLio.Common;
using Branelor.MeaConfigurations;
using WpfTools.MVVM;

namespace AlvaLio.SpikeSorterDisplay
{
    /// <summary>
    /// ViewModel a SpikeSorter-Overview Page.
    /// </summary>
    public class SpikeSorterClusterOverviewDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Databindable collection of display entries.
        /// </summary>
        public ObservableCollection<SpikeSorterScatterDisplayViewModel> SpikeSorterClusterDisplayItems { get; set; }

        /// <summary>
        /// Backing field for <see cref="Rows"/>
        /// </summary>
        private int rows;

        /// <summary>
        /// The Number of Rows if the channel map.
        /// </summary>
        public int Rows
        {
            get => rows;
            set
            {
                rows = value;
                OnChanged(nameof(Rows));
            }
        }

        /// <summary>
        /// Backing field for <see cref="Columns"/>
        /// </summary>
        private int columns;

        /// <summary>
        /// The number of columns of the channel map.
        /// </summary>
        public int Columns {
            get => columns;
            set
            {
                columns = value;
                OnChanged(nameof(Columns));
            }
        }

        /// <summary>
        /// The overlay duration for the Spike Filter
        /// </summary>
        public long OverlayDuration
        {
            set
            {
                // Only the displays that exist now get the value. Displays built by a later
                // SetLayout do not get it until it is set again.
                foreach (var display in SpikeSorterClusterDisplayItems)
                {
                    display.OverlayDuration = value;
                }
            }
        }

        /// <summary>
        /// Translation of hwid to ScatterDisplays in the view
        /// </summary>
        private readonly Dictionary<int, List<SpikeSorterScatterDisplayViewModel>> idxChannelIdToDisplayVm;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SpikeSorterClusterOverviewDisplayViewModel()
        {
            SpikeSorterClusterDisplayItems = new ObservableCollection<SpikeSorterScatterDisplayViewModel>();
            idxChannelIdToDisplayVm = new Dictionary<int, List<SpikeSorterScatterDisplayViewModel>>();
            // A 1 × 1 grid stands until SetLayout is called.
            Rows = 1;
            Columns = 1;
        }

        /// <summary>
        /// When a channel was double-clicked within the scatterplots.
        /// </summary>
        public event Action<DisplayIdent> EvtChannelDisplaySelected;

        /// <summary>
        /// Channel was double-clicked.
        /// </summary>
        /// <param name="obj">The display that was selected.</param>
        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            EvtChannelDisplaySelected?.Invoke(obj);
        }

        /// <summary>
        /// Clear the data the scatter displays.
        /// </summary>
        public void ClearData()
        {
            // Only the data is cleared, and the grid and its displays stay.
            foreach (var scatterDisplay in SpikeSorterClusterDisplayItems)
            {
                scatterDisplay.ClearData();
            }
        }

        /// <summary>
        /// The display corresponding to the DisplayIdent.
        /// </summary>
        /// <param name="displayIdent">The displayIdent to search for</param>
        public SpikeSorterScatterDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            if (idxChannelIdToDisplayVm.ContainsKey(displayIdent.HardwareID))
            {
                // Only the hardware ID is used and the row and column are ignored. If the ID fills
                // several cells, the first one added is returned.
                return idxChannelIdToDisplayVm[displayIdent.HardwareID].FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Setup the Overviewmap from the DisplayElectrodeArrayLayout.
        /// </summary>
        /// <param name="displayLayout">The displaylayout to use.</param>
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            Rows = displayLayout.DisplayLayoutRows;
            Columns = displayLayout.DisplayLayoutColumns;
            // Old displays are dropped here, so data and units must be sent again after a new
            // layout.
            SpikeSorterClusterDisplayItems.Clear();
            idxChannelIdToDisplayVm.Clear();
            var displayNames = displayLayout.GetChannelDisplayNames(false);

            // Cells are added row by row, one item per cell including empty ones, so the flat
            // collection lines up with a Rows × Columns grid. A 2 × 3 layout always gives six
            // items, with cell (1, 0) at index 3.
            for (var row = 0; row < displayLayout.DisplayLayoutRows; row++)
            {
                for (var col = 0; col < displayLayout.DisplayLayoutColumns; col++)
                {
                    // Get the hwID for the row and column of the display
                    int hwId = displayLayout.GetHwIDFromRowColumn(row, col);
 
                    if (hwId != -1)
                    {
                        SpikeSorterScatterDisplayViewModel ssvm = new SpikeSorterScatterDisplayViewModel(false);
                        ssvm.DisplayIdent = new DisplayIdent(row, col, hwId);
                        ssvm.Visibility = hwId == -1 ? Visibility.Hidden : Visibility.Visible;
                        // Channels without a name get an empty label.
                        ssvm.DisplayName = displayNames.ContainsKey(hwId) ? displayNames[hwId] : string.Empty;

                        SpikeSorterClusterDisplayItems.Add(ssvm);

                        /*No translation for empty cells.*/
                        if (idxChannelIdToDisplayVm.ContainsKey(hwId))
                        {
                            idxChannelIdToDisplayVm[hwId].Add(ssvm);
                        }
                        else
                        {
                            // One hardware ID may fill several cells, so each ID maps to a list.
                            // Data goes to every cell in the list.
                            idxChannelIdToDisplayVm[hwId] = new List<SpikeSorterScatterDisplayViewModel> { ssvm };
                        }
                    }
                    else
                    {
                        // Empty cells get a placeholder with no DisplayIdent and no dictionary
                        // entry, so they keep their grid position but never receive units or data.
                        SpikeSorterScatterDisplayViewModel ssvm = new SpikeSorterScatterDisplayViewModel(false)
                        {
                            DisplayIdent = null
                        };
                        SpikeSorterClusterDisplayItems.Add(ssvm);
                    }
                }
            }
        }

        /// <summary>
        /// Set the units shown in all scatter displays.
        /// </summary>
        /// <param name="units">The unit numbers.</param>
        public void SetUnits(List<int> units)
        {
            // Max throws on an empty list. Each display gets only the largest unit number, so
            // units {1, 4} pass 4.
            var maxUnit = units.Max();
            foreach (var scatterList in idxChannelIdToDisplayVm.Values)
            {
                foreach (var vm in scatterList)
                {
                    vm.Initialize(maxUnit);
                }
            }
        }

        /// <summary>
        /// Add Clustering data for a specific display.
        /// </summary>
        /// <param name="hwid">The HardwareID which the data is for.</param>
        /// <param name="clusterData">The clustered spikes and times.</param>
        /// <param name="to">The end of the time range of the new data.</param>
        public void AddClusterData(int hwid, List<ClusterData> clusterData, long to)
        {
            // Data for a hardware ID that is not in the current layout is dropped without error.
            if (idxChannelIdToDisplayVm.ContainsKey(hwid))
            {
                foreach (var ssvm in idxChannelIdToDisplayVm[hwid])
                {
                    ssvm.SetTimestamp(clusterData, to);
                }
            }
        }
    }
}
