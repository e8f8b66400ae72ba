/*
 * Keeps a grid of per-channel cutout view models and routes spike segments to them. SetLayout
 * builds one cell per layout position and indexes the cells by hardware ID. AddSegmentsPerChannel
 * calibrates raw samples and passes the traces to every cell of that channel. Clearing and trace
 * lookups go through that index, so SetLayout must run before data arrives; a new layout drops the
 * earlier cells and their index.
 */
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using WpfTools.MVVM;

namespace AlvaLio.SpikeExplorerDisplay.CutoutDisplay
{
    public class SpikeCutoutOverviewDisplayViewModel:ViewModelBase
    {

        #region Properties
        /// <summary>
        /// Holds every cell in row-major order, including positions with no channel, so after
        /// SetLayout it has Rows times Columns entries.
        /// </summary>
        public ObservableCollection<SpikeCutoutDisplayViewModel> SpikeCutoutDisplayItems { get; set; }

        private int rows;
        public int Rows
        {
            get { return rows; }
            set { rows = value; OnChanged(nameof(Rows)); }
        }

        private int columns;
        public int Columns
        {
            get { return columns; }
            set { columns = value; OnChanged(nameof(Columns)); }
        }

        /// <summary>
        /// Pushed to every cell when the value changes and to each cell a new layout creates; there is no getter.
        /// </summary>
        private int overlayNumber;
        /// <summary>
        /// Records whether OverlayNumber was ever assigned. This lets the first assignment reach
        /// the cells even when it equals the default of zero, and lets SetLayout apply only a value
        /// that was actually set.
        /// </summary>
        private bool overlayNumberSet;
        public int OverlayNumber
        {
            set
            {
                if (!overlayNumberSet || overlayNumber != value)
                {
                    overlayNumber = value;
                    overlayNumberSet = true;

                    foreach (SpikeCutoutDisplayViewModel displayItem in SpikeCutoutDisplayItems)
                    {
                        displayItem.OverlayNumber = value;
                    }
                }
            }
        }

        public event Action<AlvaLio.Common.DisplayIdent> EvtChannelDisplaySelected;
        #endregion

        public void OnEvtChannelDisplaySelected(AlvaLio.Common.DisplayIdent obj)
        {
            EvtChannelDisplaySelected?.Invoke(obj);
        }


        public SpikeCutoutOverviewDisplayViewModel()
        {
            SpikeCutoutDisplayItems = new ObservableCollection<SpikeCutoutDisplayViewModel>();
            idxChannelIdToDisplayVM = new Dictionary<int, List<SpikeCutoutDisplayViewModel>>();

            Rows = 1;
            Columns = 1;
        }

        public void ClearAllData()
        {
            foreach (SpikeCutoutDisplayViewModel displayItem in SpikeCutoutDisplayItems)
            {
                displayItem.ClearAllData();
            }
        }

        /// <summary>
        /// Clears cells, then takes each channel that has segments and at least one indexed cell.
        /// For that channel it builds one shared time axis and calibrated traces and hands them to
        /// its cells. The first block of the first segment sets the sample count that every segment
        /// of the channel is read to.
        /// </summary>
        public void AddSegmentsPerChannel(double preIntervalInSec, Dictionary<int, List<DataSegment<int>>> channelSegments, double electrodeSampleRate, double electrodeAdcStepFactor, bool onlyClearSegmentsChannels, GalteLio.ElectrodeGains gainValues)
        {
            // With onlyClearSegmentsChannels set, only channels named in channelSegments are
            // cleared, including those with an empty list; all other cells keep their traces.
            if(onlyClearSegmentsChannels)
            {
                foreach (KeyValuePair<int, List<DataSegment<int>>> channelData in channelSegments)
                {
                    if (!idxChannelIdToDisplayVM.ContainsKey(channelData.Key))
                    {
                        continue;
                    }
                    foreach (SpikeCutoutDisplayViewModel singleDisplay in idxChannelIdToDisplayVM[channelData.Key])
                    {
                        singleDisplay.ClearAllData();
                    }
                }
            }
            else
            {
                ClearAllData();
            }

            foreach (KeyValuePair<int, List<DataSegment<int>>> channelData in channelSegments)
            {
                if(channelData.Value.Count==0 || !idxChannelIdToDisplayVM.ContainsKey(channelData.Key))
                {
                    continue;
                }
                int numElementsPerSegment = channelData.Value.First().Segments.First().Value.Length;
                List<double> xAxisValues = new List<double>(numElementsPerSegment);
                for (int i = 0; i < numElementsPerSegment; i++)
                {
                    // Gives the time of sample i. For example, preIntervalInSec = -0.001 and
                    // electrodeSampleRate = 10000 put sample 3 at -0.001 + 0.0003 = -0.0007 s.
                    xAxisValues.Add(preIntervalInSec+(i*1.0d / electrodeSampleRate));
                }
                List<List<double>> convertedTraces = new List<List<double>>(channelData.Value.Count);
                List<int> tags = new List<int>(channelData.Value.Count);
                foreach (DataSegment<int> singleSegment in channelData.Value)
                {
                    List<double> convertedValues = new List<double>(numElementsPerSegment);
                    for (int i = 0; i < numElementsPerSegment; i++)
                    {
                        // Subtracts the channel's calibration offset and scales by its conversion
                        // factor: a raw 1200 with offset 1000 and factor 0.5 gives 100. Only the
                        // first block of each segment is used.
                        convertedValues.Add((singleSegment.Segments.First().Value[i]- gainValues.CalibrationData[channelData.Key].Offset) * gainValues.CalibrationData[channelData.Key].ConversionFactor);
                    }

                    convertedTraces.Add(convertedValues);
                    // Tags stay index-aligned with convertedTraces, so tags[k] belongs to trace k.
                    tags.Add(singleSegment.Tag);
                }

                foreach (SpikeCutoutDisplayViewModel singleElecDisplay in idxChannelIdToDisplayVM[channelData.Key])
                {
                    singleElecDisplay.AddSegments(tags, xAxisValues, convertedTraces);
                }
            }
        }

        /// <summary>
        /// Returns the GetAllTraces result of the channel's first indexed cell, or null when no
        /// cell shows that hardware ID.
        /// </summary>
        public Tuple<List<int>, List<double>, List<List<double>>> GetTracesOfDisplay(Common.DisplayIdent displayIdent)
        {
            if(idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
            {
                //we return the traces of only one of the spike cutout display viewmodels, for example in case of spike sorting there could be many
                //since the data is identical this is no problem
                return idxChannelIdToDisplayVM[displayIdent.HardwareID].First().GetAllTraces();
            }

            return null;
        }

        /// <summary>
        /// Moves the bounds of each cell's existing VoltageRange in place, placeholders included,
        /// whereas SetXAxisRange gives every cell a new DoubleRange.
        /// </summary>
        public void SetVoltageRange(double min, double max)
        {
            foreach (SpikeCutoutDisplayViewModel displayItem in SpikeCutoutDisplayItems)
            {
                displayItem.VoltageRange.SetMinMax(min, max);
            }
        }

        public void SetXAxisRange(double from, double to)
        {
            foreach (SpikeCutoutDisplayViewModel displayItem in SpikeCutoutDisplayItems)
            {
                displayItem.XAxisRange = new DoubleRange(from, to);
            }
        }

        /// <summary>
        /// Returns null for an unknown hardware ID; when several cells show the channel, the
        /// earliest created one is returned.
        /// </summary>
        public SpikeCutoutDisplayViewModel GetTraceViewModelForDisplay(Common.DisplayIdent displayIdent)
        {
            if(idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
            {
                return idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the grid row by row. Positions with a hardware ID get identity, visibility,
        /// ranges and a name; the others stay as cells with a null DisplayIdent.
        /// </summary>
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout, int arrayIndex, double preIntervalInSec, double postIntervalInSec, VoltageResolutionInterval voltageRange)
        {
            Rows = displayLayout.DisplayLayoutRows;
            Columns = displayLayout.DisplayLayoutColumns;

            SpikeCutoutDisplayItems.Clear();

            // The index is rebuilt alongside the collection, because AddSegmentsPerChannel and
            // ClearData reach cells only through it.
            idxChannelIdToDisplayVM.Clear();

            var chNames = displayLayout.GetChannelDisplayNames(false);
            for (int i = 0; i < displayLayout.DisplayLayoutRows; i++)
            {
                for (int j = 0; j < displayLayout.DisplayLayoutColumns; j++)
                {
                    int hwID = displayLayout.GetHwIDFromRowColumn(i, j);
                    SpikeCutoutDisplayViewModel vm = new SpikeCutoutDisplayViewModel();
                    if (overlayNumberSet)
                    {
                        vm.OverlayNumber = overlayNumber;
                    }
                    if (hwID != -1)
                    {
                        AlvaLio.Common.DisplayIdent displayIdent = new Common.DisplayIdent(i, j, hwID);
                        vm.DisplayIdent = displayIdent;
                        vm.Visibility = Visibility.Visible;
                        // The voltage axis is symmetric around zero, so an interval of 50 gives
                        // -50 to 50. The time axis runs from the pre interval to the post
                        // interval.
                        vm.VoltageRange = new DoubleRange(-voltageRange.ActualValueInMicroVolt, voltageRange.ActualValueInMicroVolt);
                        vm.XAxisRange = new DoubleRange(preIntervalInSec, postIntervalInSec);
                        vm.DisplayName = chNames.ContainsKey(hwID) ? chNames[hwID] : string.Empty;

                        SpikeCutoutDisplayItems.Add(vm);

                        // One hardware ID may occupy several positions, so each ID maps to a list
                        // of cells.
                        if (idxChannelIdToDisplayVM.ContainsKey(hwID))
                        {
                            idxChannelIdToDisplayVM[hwID].Add(vm);
                        }
                        else
                        {
                            idxChannelIdToDisplayVM[hwID] = new List<SpikeCutoutDisplayViewModel>() { vm };
                        }

                    }
                    else
                    {
                        // Placeholders keep their grid position but are never indexed, so they
                        // receive no data, and GetValidSpikeCutoutDisplayItems filters them out.
                        vm.DisplayIdent = null;
                        SpikeCutoutDisplayItems.Add(vm);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a hardware ID to every cell that shows it, in creation order. No list is empty,
        /// because an entry is created together with its first cell.
        /// </summary>
        private readonly Dictionary<int, List<SpikeCutoutDisplayViewModel>> idxChannelIdToDisplayVM;

        public void ClearData(int hwid)
        {
            if(idxChannelIdToDisplayVM.ContainsKey(hwid))
            {
                foreach (SpikeCutoutDisplayViewModel singleDisplay in idxChannelIdToDisplayVM[hwid])
                {
                    singleDisplay.ClearAllData();
                }
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when no cell has a valid channel, so check
        /// HasAnyValidViewModel beforehand.
        /// </summary>
        public IRange GetVoltageRange()
        {
            List<SpikeCutoutDisplayViewModel> validModels = GetValidSpikeCutoutDisplayItems();
            return validModels.First().VoltageRange;
        }

        private List<SpikeCutoutDisplayViewModel> GetValidSpikeCutoutDisplayItems()
        {
            List<SpikeCutoutDisplayViewModel> validModels = new List<SpikeCutoutDisplayViewModel>();
            // A cell counts as valid when it has a DisplayIdent with a non-negative hardware ID.
            validModels.AddRange(SpikeCutoutDisplayItems.Where(item => item.DisplayIdent != null && item.DisplayIdent.HardwareID >= 0));
            return validModels;
        }

        public bool HasAnyValidViewModel()
        {
            return GetValidSpikeCutoutDisplayItems().Any();
        }
    }
}
