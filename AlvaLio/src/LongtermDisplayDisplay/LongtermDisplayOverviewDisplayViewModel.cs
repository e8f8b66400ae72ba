/*
 * Lays out one grid of long-term trace view models per electrode array and feeds them data and
 * display settings. SetLayout builds each array's row-major grid and a map from hardware channel
 * ID to the traces showing that channel. AddData routes each channel in a packet through that map,
 * using per-channel calibration from GainValues. Frequency, voltage range and time window are
 * pushed only to mapped traces, so a reinitializing SetLayout must come first and GainValues must
 * be set before data arrives. Raising MaxTimestamp slides the visible window along with the newest
 * data.
 */
#region Using directives

using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using AlvaLio.DaqOverviewDisplay;
using GalteLio;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using WpfTools.MVVM;

#endregion

namespace AlvaLio.LongtermDisplayDisplay
{
    public class LongtermDisplayOverviewDisplayViewModel : ViewModelBase
    {
        #region Private members

        /// <summary>
        /// Keyed by hardware ID, with a list per key because the same ID may map to more than one
        /// grid cell. Cells without a channel are never stored here, so every entry has a non-null
        /// DisplayIdent.
        /// </summary>
        private readonly Dictionary<int, List<LongtermTraceDisplayViewModel>> idxChannelIdToDisplayVM;
        private long maxTimestamp;

        #endregion

        #region Constructor

        public LongtermDisplayOverviewDisplayViewModel(LongTermTimeResolutionInterval timeResolutionInterval)
        {
            ArrayViewModels = new ObservableCollection<ArrayViewModel>();
            idxChannelIdToDisplayVM = new Dictionary<int, List<LongtermTraceDisplayViewModel>>();
            TimeResolutionInterval = timeResolutionInterval;
        }

        #endregion

        #region Public properties

        public ElectrodeGains GainValues { get; set; }

        public ObservableCollection<ArrayViewModel> ArrayViewModels { get; }

        public LongTermTimeResolutionInterval TimeResolutionInterval { get; set; }

        public long MaxTimestamp
        {
            get => maxTimestamp;
            // The value only moves forward: a smaller nonzero value is ignored, while 0 resets it.
            // Each accepted value recomputes the time window for all traces.
            set
            {
                if (value == 0 || maxTimestamp < value)
                {
                    maxTimestamp = value;
                    SetTimeAxisRange();
                }
            }
        }

        public decimal ElectrodeSampleFrequency
        {
            // Reads the first trace found, which relies on the setter giving every trace the same
            // value. Returns zero before any layout, or when the first list is empty.
            get
            {
                List<LongtermTraceDisplayViewModel> firstTraceViewModelCollection;
                if (idxChannelIdToDisplayVM.Any())
                {
                    firstTraceViewModelCollection = idxChannelIdToDisplayVM.Values.First();
                }
                else
                {
                    return decimal.Zero;
                }

                if (!firstTraceViewModelCollection.Any())
                {
                    return decimal.Zero;
                }

                var first = firstTraceViewModelCollection.First();

                return first.ElectrodeSampleFrequency;
            }
            // Reaches only traces that already exist, so traces created by a later reinitializing
            // SetLayout need the frequency set again. Each trace resizes its point buffer from
            // this value.
            set
            {
                foreach (var keyValuePair in idxChannelIdToDisplayVM)
                {
                    foreach (var traceViewModel in keyValuePair.Value)
                    {
                        traceViewModel.ElectrodeSampleFrequency = value;
                    }
                }
            }
        }

        #endregion

        #region Events

        public event Action<DisplayIdent> EvtChannelDisplaySelected;

        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            EvtChannelDisplaySelected?.Invoke(obj);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Channels in the packet with no mapped trace are skipped. Each mapped trace gets the raw
        /// samples plus that channel's calibration, so GainValues.CalibrationData must hold an
        /// entry for every mapped ID.
        /// </summary>
        public void AddData(RawDataPacket<int> dataPacket)
        {
            foreach (var keyValuePair in dataPacket.Data)
            {
                if (!idxChannelIdToDisplayVM.ContainsKey(keyValuePair.Key))
                {
                    continue;
                }

                foreach (var traceViewModel in idxChannelIdToDisplayVM[keyValuePair.Key])
                {
                    traceViewModel.AddChannelData(keyValuePair.Value,
                        GainValues.CalibrationData[keyValuePair.Key], GainValues.Ge2100OffsetCorrection);
                }
            }
        }

        public void ClearData()
        {
            foreach (var keyValuePair in idxChannelIdToDisplayVM)
            {
                foreach (var traceViewModel in keyValuePair.Value)
                {
                    traceViewModel.ClearData();
                }
            }
        }

        public void SetVoltageRange(double min, double max)
        {
            foreach (var keyValuePair in idxChannelIdToDisplayVM)
            {
                foreach (var longtermDisplayViewModel in keyValuePair.Value)
                {
                    var voltageRange = new DoubleRange(min, max);
                    longtermDisplayViewModel.VoltageRange = voltageRange;
                }
            }
        }

        /// <summary>
        /// With reinitialize false, only the per-array visibility is updated. That path needs
        /// ArrayViewModels to already hold one entry per array from an earlier rebuild.
        /// </summary>
        public void SetLayout(bool reinitialize, int selectedArrayIndex, MeaLayout meaLayout)
        {
            if (reinitialize)
            {
                idxChannelIdToDisplayVM.Clear();
                ArrayViewModels.Clear();

                for (var ar = 0; ar < meaLayout.GetNumberOfArrays(); ar++)
                {
                    var arrayvm = new ArrayViewModel
                    {
                        Rows = meaLayout.GetDisplayElectrodeArrayLayout(ar).DisplayLayoutRows,
                        Columns = meaLayout.GetDisplayElectrodeArrayLayout(ar).DisplayLayoutColumns
                    };

                    var cur = meaLayout.GetDisplayElectrodeArrayLayout(ar);
                    var displayNames = cur.GetChannelDisplayNames(false);

                    // Cells are visited row by row, so the items list matches the Rows by Columns
                    // grid in row-major order.
                    for (var i = 0; i < cur.DisplayLayoutRows; i++)
                    for (var j = 0; j < cur.DisplayLayoutColumns; j++)
                    {
                        var hwId = cur.GetHwIDFromRowColumn(i, j);
                        var vm = new LongtermTraceDisplayViewModel(TimeResolutionInterval);

                        // -1 marks a grid position without a channel. It still gets a placeholder
                        // view model with no DisplayIdent, so later cells keep their positions.
                        if (hwId != -1)
                        {
                            var display = new DisplayIdent(i, j, hwId);

                            vm.DisplayIdent = display;
                            vm.Visibility = hwId == -1 ? Visibility.Hidden : Visibility.Visible;
                            vm.DisplayName = displayNames.ContainsKey(hwId) ? displayNames[hwId] : string.Empty;

                            arrayvm.longtermDisplayDisplayItems.Add(vm);

                            if (idxChannelIdToDisplayVM.ContainsKey(hwId))
                            {
                                idxChannelIdToDisplayVM[hwId].Add(vm);
                            }
                            else
                            {
                                idxChannelIdToDisplayVM[hwId] = new List<LongtermTraceDisplayViewModel> { vm };
                            }
                        }
                        else
                        {
                            vm.DisplayIdent = null;
                            arrayvm.longtermDisplayDisplayItems.Add(vm);
                        }
                    }

                    ArrayViewModels.Add(arrayvm);
                }
            }

            for (var ar = 0; ar < meaLayout.GetNumberOfArrays(); ar++)
            {
                // Only the selected array is shown; the others are collapsed so they take no
                // layout space.
                ArrayViewModels[ar].Visibility = ar == selectedArrayIndex ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// MaxTimestamp is in microseconds, so dividing by one million gives seconds. The window
        /// ends at the larger of that time and the window length, and spans one window length back,
        /// never below zero. For example, 5,400,000,000 µs with a 3600 s window gives 1800 to 5400
        /// s, and 1,000,000,000 µs gives 0 to 3600 s.
        /// </summary>
        public void SetTimeAxisRange()
        {
            var max = Math.Max(
                MaxTimestamp / 1000000.0, 
                TimeResolutionInterval.ActualValueInSecondsD);
            var min = max > TimeResolutionInterval.ActualValueInSecondsD
                ? max - TimeResolutionInterval.ActualValueInSecondsD
                : 0;
            foreach (var keyValuePair in idxChannelIdToDisplayVM)
            {
                foreach (var longtermTraceDisplayViewModel in keyValuePair.Value)
                {
                    // Reassigned so that each trace's point reduction uses the current window
                    // length.
                    longtermTraceDisplayViewModel.TimeResolutionInterval = this.TimeResolutionInterval;
                    longtermTraceDisplayViewModel.SetTimeAxisRange(min, max, MaxTimestamp);
                }
            }
        }

        /// <summary>
        /// Returns the first view model mapped to the identifier's hardware ID, or null when that
        /// ID has no trace.
        /// </summary>
        public LongtermTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            if (idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
            {
                return idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault();
            }

            return null;
        }

        public LongtermTraceDisplayViewModel GetTraceViewModelForDisplay(int hardwareID)
        {
            if (idxChannelIdToDisplayVM.ContainsKey(hardwareID))
            {
                return idxChannelIdToDisplayVM[hardwareID].FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Finds a grid cell by row and column in the given array, skipping placeholder cells.
        /// Returns null when no channel sits there.
        /// </summary>
        public LongtermTraceDisplayViewModel GetTraceViewModelForDisplay(int selectedArrayIndex, int row, int col)
        {
            return ArrayViewModels[selectedArrayIndex].longtermDisplayDisplayItems
                .FirstOrDefault(b => 
                    b.DisplayIdent != null && 
                    b.DisplayIdent.DisplayRow == row && 
                    b.DisplayIdent.DisplayColumn == col);
        }

        /// <summary>
        /// Takes the range of the first valid trace, so it throws when there is none.
        /// HasAnyValidViewModel tells callers whether this can be called.
        /// </summary>
        public SciChart.Data.Model.IRange<double> GetVoltageRange()
        {
            return (IRange<double>)this.GetValidViewModelList().First().VoltageRange;
        }

        /// <summary>
        /// Collects, from all mapped lists, the traces that have a DisplayIdent and a non-negative
        /// hardware ID.
        /// </summary>
        private List<LongtermTraceDisplayViewModel> GetValidViewModelList()
        {
            List<LongtermTraceDisplayViewModel> list = new List<LongtermTraceDisplayViewModel>();
            foreach (KeyValuePair<int, List<LongtermTraceDisplayViewModel>> keyValue in idxChannelIdToDisplayVM)
            {
                list.AddRange(keyValue.Value.Where(b => b.DisplayIdent != null && b.DisplayIdent.HardwareID >= 0));
            }
            return list;
        }

        public bool HasAnyValidViewModel()
        {
            return this.GetValidViewModelList().Any();
        }

        #endregion

        #region Nested classes

        /// <summary>
        /// Holds one array's grid size, its trace items and whether the array is shown. It starts
        /// as a 1 by 1 grid with no items.
        /// </summary>
        public class ArrayViewModel : ViewModelBase
        {
            #region Private members

            private int columns;

            public ObservableCollection<LongtermTraceDisplayViewModel> longtermDisplayDisplayItems;
            private int rows;

            private Visibility visibility;

            #endregion

            #region Constructors

            public ArrayViewModel()
            {
                rows = 1;
                columns = 1;
                longtermDisplayDisplayItems = new ObservableCollection<LongtermTraceDisplayViewModel>();
            }

            #endregion

            #region Public properties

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

            public ObservableCollection<LongtermTraceDisplayViewModel> LongtermDisplayDisplayItems
            {
                get => longtermDisplayDisplayItems;
                set => longtermDisplayDisplayItems = value;
            }

            public Visibility Visibility
            {
                get => visibility;
                set
                {
                    visibility = value;
                    OnChanged("Visibility");
                }
            }

            #endregion
        }

        #endregion
    }
}
