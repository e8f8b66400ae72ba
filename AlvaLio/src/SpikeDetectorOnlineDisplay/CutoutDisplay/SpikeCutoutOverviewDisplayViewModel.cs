/*
 * Arranges spike cutout trace view models in a grid, one per layout cell, and routes incoming
 * cutout segments to every cell showing that channel. SetLayout rebuilds the grid and the map from
 * hardware ID to cells. It has to run before either Add method, because those skip any channel
 * missing from the map. Raw integer samples become doubles in one of two ways: a single ADC step
 * factor, or per-channel calibration with an optional offset. Each channel gets one time axis in
 * seconds, built from the sample rate and shared by all its segments. The last voltage range is
 * remembered so that cells from a later layout start with it.
 */
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using GalteLio;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using WpfTools.MVVM;

namespace AlvaLio.SpikeDetectorOnlineDisplay.CutoutDisplay
{
    public class SpikeCutoutOverviewDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Keyed by hardware ID, with a list because one channel can occupy several grid cells.
        /// Hidden cells with ID -1 are never entered here.
        /// </summary>
        private readonly Dictionary<int, List<SpikeCutoutTraceDisplayViewModel>> idxChannelIdToDisplayVM;
        private int rows;
        private int columns;
        /// <summary>
        /// The field is readonly, but SetMinMax changes its contents. It starts at -100 to 100 and
        /// is handed to every visible cell in SetLayout.
        /// </summary>
        private readonly DoubleRange lastVoltageRange;
        private int overlayNumber;

        public ObservableCollection<SpikeCutoutTraceDisplayViewModel> SpikeCutoutDisplayItems { get; set; }

        public int Rows
        {
            get { return rows; }
            set
            {
                rows = value;
                OnChanged("Rows");
            }
        }

        public int Columns
        {
            get { return columns; }
            set
            {
                columns = value;
                OnChanged("Columns");
            }
        }

        /// <summary>
        /// The value is pushed to existing cells only when it changes. SetLayout also copies it
        /// into the cells it creates.
        /// </summary>
        public int OverlayNumber
        {
            get { return overlayNumber; }
            set
            {
                if (overlayNumber != value)
                {
                    overlayNumber = value;
                    foreach (var displayViewModel in SpikeCutoutDisplayItems)
                    {
                        displayViewModel.OverlayNumber = value;
                    }
                }
            }
        }

        public event Action<DisplayIdent> EvtChannelDisplaySelected;

        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            EvtChannelDisplaySelected?.Invoke(obj);
        }

        public SpikeCutoutOverviewDisplayViewModel()
        {
            this.SpikeCutoutDisplayItems = new ObservableCollection<SpikeCutoutTraceDisplayViewModel>();
            this.idxChannelIdToDisplayVM = new Dictionary<int, List<SpikeCutoutTraceDisplayViewModel>>();
            this.Rows = 1;
            this.Columns = 1;
            this.lastVoltageRange = new DoubleRange(-100, 100);
        }

        public void ClearAllData()
        {
            foreach (var item in SpikeCutoutDisplayItems)
            {
                item.ClearAllData();
         
            }
        }
        /// <summary>
        /// Only channels that have at least one segment and a cell in the map are handled. The time
        /// axis holds i / sampleRate seconds, so 2000 samples at 20000 Hz run from 0 to 0.09995 s.
        /// Each segment's samples are multiplied by the step factor. Every cell of the channel
        /// receives the same axis and value lists.
        /// </summary>
        public void AddSegmentsPerChannel( Dictionary<int, List<DataSegment<int>>> channelSegments, double electrodeSampleRate, double electrodeAdcStepFactor)
        {
            foreach (var ch in channelSegments)
            {
                if (ch.Value.Count > 0)
                {
                    if (idxChannelIdToDisplayVM.ContainsKey(ch.Key))
                    {
                        var signalsPerElectrode = ch.Value;
                        // The sample count comes from the first segment alone, and every later
                        // segment is read for exactly this many samples.
                        var signalsPerElectrodePerSec = signalsPerElectrode.First().Segments.First().Value.Length;
                        var electrodeSignalTimeAxis = new List<double>(signalsPerElectrodePerSec);
                        var electrodeAllSignalValuesInSec = new List<List<double>>(signalsPerElectrode.Count);
                        for (int i = 0; i < signalsPerElectrodePerSec; i++)
                        {
                            electrodeSignalTimeAxis.Add(i * 1.0 / electrodeSampleRate);
                        }


                        foreach (var signalsPerElectrodeSegment in signalsPerElectrode)
                        {
                            var elecSignalPerSec = new List<double>(signalsPerElectrodePerSec);
                            for (int i = 0; i < signalsPerElectrodePerSec; i++)
                            {
                                // Only the first entry of each segment's Segments collection is
                                // used.
                                elecSignalPerSec.Add(signalsPerElectrodeSegment.Segments.First().Value[i] * electrodeAdcStepFactor);
                            }
                            electrodeAllSignalValuesInSec.Add(elecSignalPerSec);
                        }

                        foreach (var item in idxChannelIdToDisplayVM[ch.Key])
                        {
                            item.AddSegments(electrodeSignalTimeAxis, electrodeAllSignalValuesInSec);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This follows the same path as AddSegmentsPerChannel, but each sample becomes (raw -
        /// offset) * conversionFactor. The offset is subtracted only when ge2100OffsetCorrection is
        /// set. For example, raw 520 with offset 512 and factor 0.1 gives 0.8, or 52 without the
        /// offset. calibrationDatas needs an entry for every mapped channel, or the dictionary
        /// indexer throws.
        /// </summary>
        public void AddSegmentsPerChannelGainValues(Dictionary<int, List<DataSegment<int>>> channelSegments, double electrodeSampleRate, Dictionary<int, ChannelCalibrationData> calibrationDatas, bool ge2100OffsetCorrection)
        {
            foreach (var ch in channelSegments)
            {
                if (ch.Value.Count > 0)
                {
                    if (idxChannelIdToDisplayVM.ContainsKey(ch.Key))
                    {
                        var signalsPerElectrode = ch.Value;
                        var signalsPerElectrodePerSec = signalsPerElectrode.First().Segments.First().Value.Length;
                        var electrodeSignalTimeAxis = new List<double>(signalsPerElectrodePerSec);
                        var electrodeAllSignalValuesInSec = new List<List<double>>(signalsPerElectrode.Count);
                        for (int i = 0; i < signalsPerElectrodePerSec; i++)
                        {
                            electrodeSignalTimeAxis.Add(i * 1.0 / electrodeSampleRate);
                        }


                        foreach (var signalsPerElectrodeSegment in signalsPerElectrode)
                        {
                            var elecSignalPerSec = new List<double>(signalsPerElectrodePerSec);
                            for (int i = 0; i < signalsPerElectrodePerSec; i++)
                            {
                                var conversionFactor = calibrationDatas[ch.Key].ConversionFactor;
                                elecSignalPerSec.Add((signalsPerElectrodeSegment.Segments.First().Value[i] - (ge2100OffsetCorrection ? calibrationDatas[ch.Key].Offset : 0)) * conversionFactor);
                            }

                            electrodeAllSignalValuesInSec.Add(elecSignalPerSec);
                        }

                        foreach (var item in idxChannelIdToDisplayVM[ch.Key])
                        {
                            item.AddSegments(electrodeSignalTimeAxis, electrodeAllSignalValuesInSec);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the hardware ID of the ident is used, and the traces come from the first cell for
        /// that channel. It returns null when no cell shows the channel.
        /// </summary>
        public Tuple<List<double>, List<List<double>>> GetTracesOfDisplay(DisplayIdent displayIdent)
        {

            if (idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
            {
                return idxChannelIdToDisplayVM[displayIdent.HardwareID].First().GetAllTraces();
            }
            return null;
        }


        /// <summary>
        /// The stored range is updated too, so cells built by the next SetLayout start with these
        /// limits.
        /// </summary>
        public void SetVoltageRange(double min, double max)
        {
            this.lastVoltageRange.SetMinMax(min, max);
            foreach (var displayViewModel in SpikeCutoutDisplayItems)
            {
                displayViewModel.VoltageRange.SetMinMax(min, max);
            }
        }

        public void SetXAxisRange(double from, double to)
        {
            foreach (var displayViewModel in SpikeCutoutDisplayItems)
            {
                // A new range object is made for each cell, so the cells never hold the same
                // x-range instance.
                IRange<double> xAxisRange = new DoubleRange(from, to);
                displayViewModel.XAxisRange = xAxisRange;
            }
        }

        public SpikeCutoutTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            if (idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
            {
                return idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault();
            }
            return null;

        }

        /// <summary>
        /// Both collections are cleared, then one cell is added per grid position in row-major
        /// order, so item index equals row * Columns + col. Cells whose position has no hardware ID
        /// are added hidden with a null ident, which keeps the grid shape, but they are left out of
        /// the map. The x range spans the interval in seconds, so 500 ms gives 0 to 0.5. The
        /// display name is empty when the layout has none for the ID.
        /// </summary>
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout,  int arrayIndex, int timeIntervalInMilliSec)
        {
            this.Rows = displayLayout.DisplayLayoutRows;
            this.Columns = displayLayout.DisplayLayoutColumns;
            this.SpikeCutoutDisplayItems.Clear();
            this.idxChannelIdToDisplayVM.Clear();
            var displayChannelNames = displayLayout.GetChannelDisplayNames(false);
            for (int row = 0; row < displayLayout.DisplayLayoutRows; row++)
            {
                for (int col = 0; col < displayLayout.DisplayLayoutColumns; col++)
                {
                    int hwId = displayLayout.GetHwIDFromRowColumn(row, col);

                    var displayViewModel = new SpikeCutoutTraceDisplayViewModel();

                    if (hwId != -1)
                    {
                        displayViewModel.OverlayNumber = this.OverlayNumber;

                        var displayIdent = new DisplayIdent(row, col, hwId);
                        displayViewModel.DisplayIdent = displayIdent;
                        displayViewModel.Visibility = Visibility.Visible;
                        displayViewModel.VoltageRange = this.lastVoltageRange;
                        displayViewModel.XAxisRange = new DoubleRange(0, timeIntervalInMilliSec/1000.0);
                        displayViewModel.DisplayName = displayChannelNames.ContainsKey(hwId) ? displayChannelNames[hwId] : String.Empty;
                        this.SpikeCutoutDisplayItems.Add(displayViewModel);
                        if (!this.idxChannelIdToDisplayVM.ContainsKey(hwId))
                        {
                            this.idxChannelIdToDisplayVM[hwId] = new List<SpikeCutoutTraceDisplayViewModel>() {displayViewModel};
                        }
                        else
                        {

                            this.idxChannelIdToDisplayVM[hwId].Add(displayViewModel);
                        }



                    }
                    else
                    {
                        displayViewModel.DisplayIdent = null;
                        displayViewModel.Visibility = Visibility.Hidden;
                        this.SpikeCutoutDisplayItems.Add(displayViewModel);
                    }
                }
            }



        }

        /// <summary>
        /// First throws when no valid cell exists, so HasAnyValidViewModel should be checked
        /// beforehand.
        /// </summary>
        public IRange<double> GetVoltageRange()
        {
            return (IRange<double>)GetAllValidViewModels().First().VoltageRange;
        }

        /// <summary>
        /// A cell counts as valid when it has an ident with a non-negative hardware ID. The result
        /// follows the map's enumeration order, not the grid order.
        /// </summary>
        private List<SpikeCutoutTraceDisplayViewModel> GetAllValidViewModels()
        {
            List<SpikeCutoutTraceDisplayViewModel> validViewModels = new List<SpikeCutoutTraceDisplayViewModel>();

            foreach (var item in this.idxChannelIdToDisplayVM)
            {
                validViewModels.AddRange(item.Value.Where(b => b.DisplayIdent != null && b.DisplayIdent.HardwareID >= 0));
            }


            return validViewModels;
        }

        public bool HasAnyValidViewModel()
        {
            return  GetAllValidViewModels().Any();
        }
    }
}
