/*
 * Keeps a grid of per-electrode SpikeTraceThresholdsViewModel items and a map from hardware ID to
 * the traces that show it. SetLayout rebuilds both and must run before data arrives, because
 * AddElectrodeData skips channels that have no mapped trace. Each data packet is turned into
 * time/voltage arrays per channel and pushed to the mapped traces, and then spike timestamps are
 * pushed as event markers. AppendSpikeData and PlotSpikeValues share two arrays that are
 * reallocated for each electrode. Threshold, axis range and clear calls fan out to every item or
 * every mapped trace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using AlvaLio.Common;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using GalteLio;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio.SpikeOfflineDisplay.TimestampDisplay
{
    public class SpikeTsOverviewDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared buffers for one electrode's spikes at a time; InitializeSpikeArrays sizes them to
        /// that electrode's spike count before PlotSpikeValues fills them.
        /// </summary>
        private double[] spikeTime;
        private double[] spikeValue;
        /// <summary>
        /// Holds a list per hardware ID because SetLayout appends to an existing entry when the
        /// same ID occurs in several cells; hidden placeholder cells are never added.
        /// </summary>
        readonly Dictionary<int, List<SpikeTraceThresholdsViewModel>> idxChannelIdToDisplayVM;

        public event Action<DisplayIdent> EvtChannelDisplaySelected;
        public void OnEvtChannelDisplaySelected(DisplayIdent obj) { EvtChannelDisplaySelected?.Invoke(obj); }

        public ObservableCollection<SpikeTraceThresholdsViewModel> SpikeDisplayItems { get; set; }
        int rows;
        public int Rows
        {
            get => rows;
            set
            {
                rows = value;
                OnChanged("Rows");
            }
        }

        int columns;
        public int Columns
        {
            get => columns;
            set
            {
                columns = value;
                OnChanged("Columns");
            }
        }

        public SpikeTsOverviewDisplayViewModel()
        {
            SpikeDisplayItems = new ObservableCollection<SpikeTraceThresholdsViewModel>();
            idxChannelIdToDisplayVM = new Dictionary<int, List<SpikeTraceThresholdsViewModel>>();
            Rows = 1;
            Columns = 1;
        }

        public SpikeTsOverviewDisplayViewModel(SpikeTsOverviewDisplay spikeOfflineOverviewDisplay)
        {
            SpikeDisplayItems = new ObservableCollection<SpikeTraceThresholdsViewModel>();
            idxChannelIdToDisplayVM = new Dictionary<int, List<SpikeTraceThresholdsViewModel>>();
            Rows = 1;
            Columns = 1;
        }

        /// <summary>
        /// This method clears all spike data (<see cref="SpikeTraceThresholdsViewModel.ClearAllData"/>) on the current or next displayed recording.
        /// </summary>
        public void ClearAllData()
        {
            foreach (SpikeTraceThresholdsViewModel viewModel in SpikeDisplayItems)
            {
                viewModel.ClearAllData();
            }
        }

        public void ClearSpikeData()
        {
            foreach (SpikeTraceThresholdsViewModel viewModel in SpikeDisplayItems)
            {
                viewModel.ClearSpikeData();
            }
        }

        public void AddElectrodeData(RawDataPacket<int> rawDataPacket, Dictionary<int, List<long>> spikeDataPacket, decimal electrodeSampleRate,
            decimal electrodeAdcStepFactor, ElectrodeGains gainValues)
        {
            //Update channel data displays
            foreach (KeyValuePair<int, Branelor.DataStream.DataChunk<int>> dataChunk in rawDataPacket.Data)
            {
                // A channel with no trace in the current layout is skipped before any conversion
                // work.
                if (idxChannelIdToDisplayVM.ContainsKey(dataChunk.Key) == false)
                    continue;

                //Transform data array into values graph arrays
                List<double> xArray = new List<double>();
                List<double> yArray = new List<double>();
                for (int i = 0; i < dataChunk.Value.Data.Length; i++)
                {
                    //Divide the timestamp (microseconds) by 1e6 to get seconds and add the sample offset
                    xArray.Add(rawDataPacket.Data[dataChunk.Key].TimeStamp / 1e6 + i * 1 /(double)electrodeSampleRate);
                    // Voltage is (raw − offset) × conversion factor from that channel's
                    // calibration, e.g. raw 520, offset 512, factor 0.5 gives 4.0.
                    yArray.Add((dataChunk.Value.Data[i] - gainValues.CalibrationData[dataChunk.Key].Offset) * gainValues.CalibrationData[dataChunk.Key].ConversionFactor);
                }

                //Fill display bank with new data
                foreach (SpikeTraceThresholdsViewModel spikeTraceVM in idxChannelIdToDisplayVM[dataChunk.Key])
                {
                    // Every trace mapped to the channel receives the same two lists.
                    spikeTraceVM.AddChannelData(xArray, yArray);
                }
            }

                        // Spike markers are added only after all channel samples in the packet
                        // have been pushed.
                        AppendSpikeData(spikeDataPacket);

        }

        /// <summary>
        /// Relies on InitializeSpikeArrays having just sized spikeTime and spikeValue to this
        /// electrode's spike count; a shorter array would throw on indexing. Unmapped electrodes,
        /// missing keys and empty spike lists reach no trace at all.
        /// </summary>
        private void PlotSpikeValues(int electrodeId,
                                     Dictionary<int, List<long>> spikes)
        {
            if (spikes != null)
            {
                if (idxChannelIdToDisplayVM.ContainsKey(electrodeId) == true)
                {
                    if (spikes.ContainsKey(electrodeId) == true)
                    {
                        if (spikes[electrodeId].Count > 0)
                        {
                            //Transform data array into values graph arrays
                            for (int j = 0; j < spikes[electrodeId].Count; j++)
                            {
                                //Transform timestamp into s value
                                spikeTime[j] = spikes[electrodeId][j] / 1000000.0;
                                // Every spike gets the same y value, so only its time position
                                // differs between markers.
                                spikeValue[j] = 0.1;
                            }

                            foreach (SpikeTraceThresholdsViewModel spikeTraceVM in idxChannelIdToDisplayVM[electrodeId])
                            {
                                // The next electrode gets freshly allocated arrays, so later fills
                                // never write into the arrays handed over here.
                                spikeTraceVM.AddSpikeEventData(spikeTime, spikeValue);
                            }
                        }
                    }
                }
            }
        }

        private void InitializeSpikeArrays(int spikeNumber)
        {
            this.spikeTime = new double[spikeNumber];
            this.spikeValue = new double[spikeNumber];
        }

        public void SetXAxisRange(double min, double max)
        {
            foreach (SpikeTraceThresholdsViewModel viewModel in SpikeDisplayItems)
            {
                // A new range is created per trace, so no two traces share one range instance.
                IRange<double> xRange = new DoubleRange(min, max);
                viewModel.XAxisRange = xRange;
            }
        }
        
        public void SetVoltageRange(double min, double max)
        {
            foreach (SpikeTraceThresholdsViewModel viewModel in SpikeDisplayItems)
            {
                IRange<double> voltageRange = new DoubleRange();
                voltageRange.Min = min;
                voltageRange.Max = max;
                viewModel.VoltageRange = voltageRange;
            }
        }

		/// <summary>
		/// This method appends the given spike data (for electrodes) to the display.
		/// </summary>
		public void AppendSpikeData(Dictionary<int, List<long>> spikes)
        {
			foreach (KeyValuePair<int, List<long>> electrodeSpikes in spikes)
			{
				// Arrays are reallocated before plotting, even for electrodes that PlotSpikeValues
				// will then skip as unmapped.
				InitializeSpikeArrays(electrodeSpikes.Value.Count());
				PlotSpikeValues(electrodeSpikes.Key, spikes);
			}
		}

        /// <summary>
        /// Returns the first trace mapped to the hardware ID, or null when the ID is not in the
        /// current layout.
        /// </summary>
        public SpikeTraceThresholdsViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            if (idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
            {
                return idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault();
            }

            return null;
        }

        public void SetLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            // Rows and Columns are set first so the bound grid takes the new shape, and then the
            // items are rebuilt from scratch.
            Rows = displayLayout.DisplayLayoutRows;
            Columns = displayLayout.DisplayLayoutColumns;

            SpikeDisplayItems.Clear();
            idxChannelIdToDisplayVM.Clear();
            Dictionary<int, string> channelDisplayNames = displayLayout.GetChannelDisplayNames(false);

            // Cells are added row by row, e.g. a 2×3 layout yields items in order
            // (0,0),(0,1),(0,2),(1,0),(1,1),(1,2), so SpikeDisplayItems always holds rows ×
            // columns entries that line up with the grid.
            for (int row = 0; row < displayLayout.DisplayLayoutRows; row++)
            {
                for (int column = 0; column < displayLayout.DisplayLayoutColumns; column++)
                {
                    int hwId = displayLayout.GetHwIDFromRowColumn(row, column);
                    SpikeTraceThresholdsViewModel spikeTrace = new SpikeTraceThresholdsViewModel();
                    if (hwId != -1)
                    {
                        DisplayIdent displayIdent = new DisplayIdent(row, column, hwId);
                        spikeTrace.DisplayIdent = displayIdent;

                        spikeTrace.Visibility = hwId != -1 ? Visibility.Visible : Visibility.Hidden;
                        // New traces start with a −100..100 voltage range and a 0..5 s time range
                        // until SetVoltageRange or SetXAxisRange changes them.
                        spikeTrace.VoltageRange = new DoubleRange(-100, 100);
                        spikeTrace.XAxisRange = new DoubleRange(0, 5);
                        // A hardware ID without a display name gets an empty name.
                        spikeTrace.DisplayName = channelDisplayNames.ContainsKey(hwId) ? channelDisplayNames[hwId] : string.Empty;

                        SpikeDisplayItems.Add(spikeTrace);

                        if (idxChannelIdToDisplayVM.ContainsKey(hwId))
                        {
                            idxChannelIdToDisplayVM[hwId].Add(spikeTrace);
                        }
                        else
                        {
                            idxChannelIdToDisplayVM[hwId] = new List<SpikeTraceThresholdsViewModel> { spikeTrace };
                        }
                    }
                    else
                    {
                        //This is important to not crash when a empty column is at the end of the last electrode display row
                        spikeTrace.Visibility = Visibility.Hidden;
                        // A null DisplayIdent marks the cell as a placeholder, and
                        // GetValidViewModels filters such cells out.
                        spikeTrace.DisplayIdent = null;
                        spikeTrace.HideRisingThreshold = true;
                        spikeTrace.HideFallingThreshold = true;
                        SpikeDisplayItems.Add(spikeTrace);
                    }
                }
            }

        }

        /// <summary>
        /// For each mapped trace, turning detection off hides both thresholds and zeroes them. When
        /// detection is on, each direction is handled on its own: if a value exists for the
        /// electrode, it is set and the flag decides visibility, otherwise the line is hidden and
        /// reset to 0. For example, risingThreshold false with a value of 30 stores 30 but keeps
        /// the rising line hidden.
        /// </summary>
        public void SetThresholds(bool thresholdDetectionActive, bool risingThreshold, bool fallingThreshold, Dictionary<int, decimal> risingThresholdValue, Dictionary<int, decimal> fallingThresholdValue)
        {
            foreach (KeyValuePair<int, List<SpikeTraceThresholdsViewModel>> keyValuePair in idxChannelIdToDisplayVM)
            {
                int electrodeId = keyValuePair.Key;

                foreach (SpikeTraceThresholdsViewModel spikeTrace in idxChannelIdToDisplayVM[electrodeId])
                {
                    if (thresholdDetectionActive == true)
                    {
                        if (risingThresholdValue.ContainsKey(electrodeId))
                        {
                            spikeTrace.HideRisingThreshold = !risingThreshold;
                            spikeTrace.RisingSpikeThreshold = (double)risingThresholdValue[electrodeId];
                        }
                        else
                        {
                            //Hide
                            spikeTrace.HideRisingThreshold = true;
                            spikeTrace.RisingSpikeThreshold = 0d;
                        }

                        if (fallingThresholdValue.ContainsKey(electrodeId))
                        {
                            spikeTrace.HideFallingThreshold = !fallingThreshold;
                            spikeTrace.FallingSpikeThreshold = (double)fallingThresholdValue[electrodeId];
                        }
                        else
                        {
                            //Hide
                            spikeTrace.HideFallingThreshold = true;
                            spikeTrace.FallingSpikeThreshold = 0d;
                        }
                    }
                    else
                    {
                        spikeTrace.HideFallingThreshold = true;
                        spikeTrace.FallingSpikeThreshold = 0d;
                        spikeTrace.HideRisingThreshold = true;
                        spikeTrace.RisingSpikeThreshold = 0d;
                    }
                    
                }
            }
        }
        
        public IRange<double> GetVoltageRange()
        {
            // First() throws when no valid trace exists, so callers should check
            // HasAnyValidViewModel before calling this.
            return (IRange<double>)GetValidViewModels().First().VoltageRange;
        }

        private List<SpikeTraceThresholdsViewModel> GetValidViewModels()
        {
            List<SpikeTraceThresholdsViewModel> viewModelsWithDisplayIdent = new List<SpikeTraceThresholdsViewModel>();
            foreach (KeyValuePair<int, List<SpikeTraceThresholdsViewModel>> keyValuePair in idxChannelIdToDisplayVM)
            {
                // Keeps only traces with a DisplayIdent and a non-negative hardware ID; the result
                // follows the dictionary's order of hardware IDs, not the grid order.
                viewModelsWithDisplayIdent.AddRange(keyValuePair.Value.Where(b => b.DisplayIdent != null && b.DisplayIdent.HardwareID >= 0));
            }

            return viewModelsWithDisplayIdent;
        }

        public bool HasAnyValidViewModel()
        {
            return GetValidViewModels().Any();
        }
    }

    public class XYPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
