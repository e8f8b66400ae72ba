/*
 * Manages a rows-by-columns grid of trace view models laid out from an electrode array, and fills
 * them with calibrated sweep segments or averages per hardware channel. SetLayout must run first:
 * it builds SweepDisplayItems and the index from each hardware ID to the cells showing it, and the
 * Add methods skip channels missing from that index. Each Add method builds a time axis that
 * starts before the trigger and converts raw integer samples using the channel's offset and
 * conversion factor. It then replaces the traces of every cell mapped to that channel. Range
 * setters and lookups act on the same grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using GalteLio;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio.SweepExplorerDisplay.SweepRawDisplay
{
    public class SweepOverviewDisplayViewModel : ViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Maps a hardware channel ID to every cell showing it. It holds a list because one ID can
        /// appear in several cells, including ID -1 for cells whose electrode has no hardware
        /// channel.
        /// </summary>
        private readonly Dictionary<int, List<SweepTraceDisplayViewModel>> idxChannelIdToDisplayVM;

        private int rows;

        private int columns;

        #endregion Private Fields

        #region Public Properties

        public ObservableCollection<SweepTraceDisplayViewModel> SweepDisplayItems { get; set; }

        public int Rows
        {
            get { return rows; }
            set
            {
                rows = value;
                OnChanged(nameof(Rows));
            }
        }

        public int Columns
        {
            get { return columns; }
            set
            {
                columns = value;
                OnChanged(nameof(Columns));
            }
        }

        /// <summary>
        /// Raised through OnEvtChannelDisplaySelected, which the overview control calls on a
        /// left-click over a tagged chart.
        /// </summary>
        public event Action<DisplayIdent> EvtChannelDisplaySelected;

        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            EvtChannelDisplaySelected?.Invoke(obj);
        }

        #endregion Public Properties

        #region C'tor

        public SweepOverviewDisplayViewModel()
        {
            SweepDisplayItems = new ObservableCollection<SweepTraceDisplayViewModel>();

            idxChannelIdToDisplayVM = new Dictionary<int, List<SweepTraceDisplayViewModel>>();
            // Starts as a 1 by 1 grid until SetLayout supplies the array's dimensions.
            Rows = 1;
            Columns = 1;
        }

        #endregion C'tor

        /// <summary>
        /// Clears drawn series and cached data of every cell but keeps the layout and channel
        /// index.
        /// </summary>
        public void ClearAllData()
        {
            foreach (var displayDataVM in SweepDisplayItems)
            {
                displayDataVM.ClearAllData();
            }
        }

        /// <summary>
        /// The sample count comes from the first entry of the channel's first segment. Every
        /// segment's first entry is then read for that many samples, so each must be at least that
        /// long. Channels with no segments or no mapped cell are skipped.
        /// </summary>
        public void AddSegmentsPerChannel(Dictionary<int, List<DataSegment<int>>> channelSegments, long preIntervalInMilliSec, double electrodeSampleRate, ElectrodeGains gainValues)
        {
            foreach (var ch in channelSegments)
            {
                if (channelSegments[ch.Key].Count > 0 && idxChannelIdToDisplayVM.ContainsKey(ch.Key))
                {
                    var samplesPerSegment = channelSegments[ch.Key].First().Segments.First().Value.Length;
                    var xValues = new List<double>(samplesPerSegment);
                    var yTraces = new List<List<double>>(channelSegments[ch.Key].Count);

                    for (var i = 0; i < samplesPerSegment; i++)
                    {
                        // Subtracting the pre-interval puts the trigger at zero. Example: with
                        // rate 10000 and pre-interval 5 ms, i = 0 gives -0.005 and i = 50 gives
                        // 0.0.
                        xValues.Add((i / electrodeSampleRate) - (preIntervalInMilliSec / 1000.0));
                    }

                    foreach (DataSegment<int> segment in channelSegments[ch.Key])
                    {
                        var yTrace = new List<double>(samplesPerSegment);

                        for (var i = 0; i < samplesPerSegment; i++)
                        {
                            // Calibration is (raw - Offset) * ConversionFactor. Example: raw 1200,
                            // offset 1000 and factor 0.5 give 100. The channel key must exist in
                            // CalibrationData.
                            yTrace.Add((segment.Segments.First().Value[i] - gainValues.CalibrationData[ch.Key].Offset) * gainValues.CalibrationData[ch.Key].ConversionFactor);
                        }
                        yTraces.Add(yTrace);
                    }

                    // Replaces rather than appends: each mapped cell is cleared first, and all of
                    // them receive the same x and y lists.
                    foreach (SweepTraceDisplayViewModel displayVM in idxChannelIdToDisplayVM[ch.Key])
                    {
                        displayVM.ClearAllData();
                        displayVM.AddSegments(xValues, yTraces);
                    }
                }
            }
        }

        /// <summary>
        /// Works like AddSegmentsPerChannel, but each trace is an average's Mean array, and the
        /// sample count comes from the first average's Mean.
        /// </summary>
        public void AddAveragesPerChannel(Dictionary<int, List<DataAverage<int>>> channelAverages, long preIntervalInMilliSec, double electrodeSampleRate, ElectrodeGains gainValues)
        {
            foreach (var ch in channelAverages)
            {
                if (channelAverages[ch.Key].Count > 0 && idxChannelIdToDisplayVM.ContainsKey(ch.Key))
                {
                    var samplesPerAvg = channelAverages[ch.Key].First().Mean.Length;
                    var xValues = new List<double>(samplesPerAvg);
                    var yTraces = new List<List<double>>(channelAverages[ch.Key].Count);

                    for (var i = 0; i < samplesPerAvg; i++)
                    {
                        xValues.Add((i / electrodeSampleRate) - (preIntervalInMilliSec / 1000.0));
                    }

                    foreach (DataAverage<int> avg in channelAverages[ch.Key])
                    {
                        var yTrace = new List<double>(samplesPerAvg);

                        for (var i = 0; i < samplesPerAvg; i++)
                        {
                            yTrace.Add((avg.Mean[i] - gainValues.CalibrationData[ch.Key].Offset) * gainValues.CalibrationData[ch.Key].ConversionFactor);
                        }
                        yTraces.Add(yTrace);
                    }

                    foreach (SweepTraceDisplayViewModel displayVM in idxChannelIdToDisplayVM[ch.Key])
                    {
                        displayVM.ClearAllData();
                        displayVM.AddSegments(xValues, yTraces);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the traces of the first cell mapped to the hardware ID, which may not be the
        /// cell at the given row and column. The result is null when the ID is unmapped, and also
        /// when that cell has no surface and nothing cached.
        /// </summary>
        public Tuple<List<double>, List<List<double>>> GetTracesOfDisplay(DisplayIdent displayIdent)
        {
            if (idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
            {
                return idxChannelIdToDisplayVM[displayIdent.HardwareID].First().GetAllTraces();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Applies to every cell, placeholders and hidden cells included.
        /// </summary>
        public void SetVoltageRange(double min, double max)
        {
            foreach (SweepTraceDisplayViewModel displayVM in SweepDisplayItems)
            {
                displayVM.SetVoltageRange(min, max);
            }
        }

        public void SetXAxisRange(double from, double to)
        {
            foreach (SweepTraceDisplayViewModel displayVM in SweepDisplayItems)
            {
                // Each cell gets its own DoubleRange with the same bounds.
                IRange<double> range = new DoubleRange(from, to);
                displayVM.XAxisRange = range;
            }
        }

        public SweepTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            // Returns null for unmapped IDs; otherwise it returns the first of possibly several
            // cells.
            return idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID) ? idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault() : null;
        }

        /// <summary>
        /// Rebuilds the grid in row-major order, one item per cell. For example, 2 rows by 3
        /// columns give 6 items, with cell (1,0) at index 3. The old view models and their data are
        /// discarded, so traces must be added again after a layout change.
        /// </summary>
        public void SetLayout(MeaLayout meaLayout, int arrayIndex)
        {
            Rows = meaLayout.DisplayGridRows(arrayIndex);
            Columns = meaLayout.DisplayGridColumns(arrayIndex);
            SweepDisplayItems.Clear();
            idxChannelIdToDisplayVM.Clear();


            for (var row = 0; row < Rows; row++)
            {
                for (var col = 0; col < Columns; col++)
                {
                    var eId = meaLayout.GetElectrodeIDFromRowCol(row, col, arrayIndex);
                    var sweepTraceDisplayViewModel = new SweepTraceDisplayViewModel();

                    // An electrode ID of -1 marks an empty cell, which gets a placeholder view
                    // model with no DisplayIdent and no index entry.
                    if (eId != -1)
                    {
                        var hwid = meaLayout.GetHardwareID(arrayIndex, eId);
                        var dispIdent = new DisplayIdent(row, col, hwid);
                        sweepTraceDisplayViewModel.DisplayIdent = dispIdent;
                        // Electrodes without a hardware channel keep their cell but are hidden.
                        sweepTraceDisplayViewModel.Visibility = hwid == -1 ? Visibility.Hidden : Visibility.Visible;
                        sweepTraceDisplayViewModel.DisplayName = meaLayout.GetNameFromElectrodeId(eId, arrayIndex);
                        SweepDisplayItems.Add(sweepTraceDisplayViewModel);
                        // A hardware ID shown in several cells collects all of them, so data for
                        // that channel updates each one.
                        if (idxChannelIdToDisplayVM.ContainsKey(hwid))
                        {
                            idxChannelIdToDisplayVM[hwid].Add(sweepTraceDisplayViewModel);
                        }
                        else
                        {
                            idxChannelIdToDisplayVM[hwid] = new List<SweepTraceDisplayViewModel> { sweepTraceDisplayViewModel };
                        }
                    }
                    else
                    {
                        sweepTraceDisplayViewModel.DisplayIdent = null;
                        SweepDisplayItems.Add(sweepTraceDisplayViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// hwid must be one that SetLayout mapped, or the dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public void ClearData(int hwid)
        {
            foreach (SweepTraceDisplayViewModel displayVM in idxChannelIdToDisplayVM[hwid])
            {
                displayVM.ClearAllData();
            }
        }

        /// <summary>
        /// Reads the range of the first cell with a real hardware channel. First throws
        /// InvalidOperationException when there is none, so check HasAnyValidViewModel beforehand.
        /// </summary>
        public IRange<double> GetVoltageRange()
        {
            var validViewModels = GetValidViewModels();

            var firstViewModel = validViewModels.First();
            return (IRange<double>)firstViewModel.VoltageRange;
        }

        /// <summary>
        /// Returns only valid view models.
        /// </summary>
        private List<SweepTraceDisplayViewModel> GetValidViewModels()
        {
            var validViewModels = new List<SweepTraceDisplayViewModel>();
            // Valid means the cell has an identity and a non-negative hardware ID, which excludes
            // placeholders and hidden cells.
            validViewModels.AddRange(SweepDisplayItems.Where(vm => vm.DisplayIdent != null && vm.DisplayIdent.HardwareID >= 0));
            return validViewModels;
        }

        public bool HasAnyValidViewModel()
        {
            return GetValidViewModels().Any();
        }

        /// <summary>
        /// Empties the grid and sets its size to 0 by 0; SetLayout rebuilds both the grid and the
        /// channel index.
        /// </summary>
        public void ClearLayout()
        {
            SweepDisplayItems.Clear();
            Rows = 0;
            Columns = 0;
        }
    }
}
