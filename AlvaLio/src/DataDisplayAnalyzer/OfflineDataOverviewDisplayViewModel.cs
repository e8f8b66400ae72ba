namespace AlvaLio.DataDisplayAnalyzer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;

    using AlvaLio.Common;

    using WelraTra.Helper;

    using Branelor.DataStream;
    using Branelor.MeaConfigurations;

    using GalteLio;

    using SciChart.Data.Model;

    using WpfTools.MVVM;

    /// <summary>
    ///     The ViewModel part in the sense of an MVVM implementation, which serves data to the "code-behind" <see cref="OfflineDataOverviewDisplay"/>.
    /// </summary>
    public class OfflineDataOverviewDisplayViewModel : ViewModelBase
    {
        /// <summary>
        ///     Holds the DataTraceDisplayViewModels to match them to Electrode-Hardware IDs
        /// </summary>
        private readonly Dictionary<int, List<DataTraceDisplayViewModel>> idxChannelIdToDisplayVM;

        /// <summary>
        ///     Stores amount of rows the overviewDisplay has to support and to show
        /// </summary>
        private int rows;

        /// <summary>
        ///     Stores amount of columns the overviewDisplay has to support and to show
        /// </summary>
        private int columns;

        /// <summary>
        ///   Gets or sets the display items.
        /// </summary>
        public ObservableCollection<DataTraceDisplayViewModel> DataDisplayItems { get; set; }

        /// <summary>
        ///   Gets or sets the rows.
        /// </summary>
        public int Rows
        {
            get
            {
                return rows;
            }

            set
            {
                rows = value;
                this.OnChanged();
            }
        }

        /// <summary>
        ///     Gets or sets the columns.
        /// </summary>
        public int Columns
        {
            get
            {
                return columns;
            }

            set
            {
                columns = value;
                this.OnChanged();
            }
        }

        /// <summary>
        ///     Triggered after the display of a channel has been selected.
        /// </summary>
        public event Action<DisplayIdent> EvtChannelDisplaySelected;

        /// <summary>
        ///     Notifies subscribers <see cref="EvtChannelDisplaySelected" /> the display has been selected.
        /// </summary>
        /// <param name="obj">The display ident.</param>
        public void OnEvtChannelDisplaySelected(DisplayIdent obj)
        {
            EvtChannelDisplaySelected?.Invoke(obj);
        }

        /// <summary>
        ///     The constructor which initializes data.
        /// </summary>
        public OfflineDataOverviewDisplayViewModel()
        {
            this.DataDisplayItems = new ObservableCollection<DataTraceDisplayViewModel>();
            idxChannelIdToDisplayVM = new Dictionary<int, List<DataTraceDisplayViewModel>>();
            this.Rows = 1;
            this.Columns = 1;
        }

        /// <summary>
        ///     Filters channels from the triggered packet to display them in their matching DisplayViewModel
        /// </summary>
        /// <param name="rawDataPacket">Packet holding the raw channel data</param>
        /// <param name="electrodeSampleRate">Sample rate for the electrode data stream</param>
        public void AddElectrodeData(RawDataPacket<int> rawDataPacket, decimal electrodeSampleRate, decimal electrodeAdcStepFactor, ElectrodeGains gainValues)
        {
            // Channels without a display in the current layout are skipped, so packets may carry
            // more channels than are shown.
            foreach (KeyValuePair<int, DataChunk<int>> data in rawDataPacket.Data)
            {
                if (!idxChannelIdToDisplayVM.ContainsKey(data.Key))
                {
                    continue;
                }

                var dataX = new List<double>();
                var dataY = new List<double>();

                for (int i = 0; i < data.Value.Data.Length; i++)
                {
                    // The timestamp is divided by 1e6 to give seconds, and each sample is offset
                    // by i / sampleRate; e.g. timestamp 2,000,000 at 10,000 Hz puts sample 5 at
                    // 2.0005 s.
                    dataX.Add((data.Value.TimeStamp / 1e6) + (i * 1 / (double)electrodeSampleRate));
                    // Raw ADC counts are turned into voltage with that channel's own calibration:
                    // (raw - offset) * factor. For raw 1100, offset 1000 and factor 0.5 this gives
                    // 50.
                    dataY.Add((data.Value.Data[i] - gainValues.CalibrationData[data.Key].Offset) * gainValues.CalibrationData[data.Key].ConversionFactor);
                }

                // One hardware channel may sit in several grid slots, so the same point lists go
                // to every display mapped to it.
                foreach (DataTraceDisplayViewModel dataDisplayItem in idxChannelIdToDisplayVM[data.Key])
                {
                    dataDisplayItem.AddChannelData(dataX, dataY);
                }
            }
        }

        /// <summary>
        ///     Sets the voltage range.
        /// </summary>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        public void SetVoltageRange(double min, double max)
        {
            foreach (DataTraceDisplayViewModel dataDisplayItem in this.DataDisplayItems)
            {
                dataDisplayItem.VoltageRange.SetMinMax(min, max);
            }
        }

        /// <summary>
        ///     Sets the x axis range.
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        public void SetXAxisRange(double from, double to)
        {
            foreach (DataTraceDisplayViewModel dataDisplayItem in this.DataDisplayItems)
            {
                // A new range object is built for each display rather than one being shared.
                IRange<double> range = new DoubleRange(from, to);
                dataDisplayItem.XAxisRange = range;
            }
        }

        /// <summary>
        ///     Gets the trace view model for display.
        /// </summary>
        /// <param name="displayIdent">The display ident.</param>
        /// <returns>DataTraceDisplayViewModel.</returns>
        public DataTraceDisplayViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            if (idxChannelIdToDisplayVM.ContainsKey(displayIdent.HardwareID))
            {
                // When a channel appears in several slots, only the first display mapped to it is
                // returned.
                return idxChannelIdToDisplayVM[displayIdent.HardwareID].FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        ///     Sets the layout.
        /// </summary>
        /// <param name="displayLayout">The display layout.</param>
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            // Both collections are cleared before the null check, so passing null leaves an empty
            // 0 x 0 grid.
            DataDisplayItems.Clear();
            idxChannelIdToDisplayVM.Clear();
            if (displayLayout == null)
            {
                this.Rows = 0;
                this.Columns = 0;
                return;
            }

            this.Rows = displayLayout.DisplayLayoutRows;
            this.Columns = displayLayout.DisplayLayoutColumns;

            Dictionary<int, string> channelDisplayNames = displayLayout.GetChannelDisplayNames(false);

            for (int row = 0; row < displayLayout.DisplayLayoutRows; row++)
            {
                for (int col = 0; col < displayLayout.DisplayLayoutColumns; col++)
                {
                    int hwID = displayLayout.GetHwIDFromRowColumn(row, col);
                    var dataTraceDisplayViewModel = new DataTraceDisplayViewModel();

                    // A hardware ID of -1 marks an empty slot; it still gets a view model so the
                    // grid keeps one item per cell in row-major order.
                    if (hwID != -1)
                    {
                        var displayIdent = new DisplayIdent(row, col, hwID);
                        dataTraceDisplayViewModel.DisplayIdent = displayIdent;
                        // At this point hwID is never -1, so this always gives Visible.
                        dataTraceDisplayViewModel.Visibility = hwID == -1 ? Visibility.Hidden : Visibility.Visible;
                        // Every new display starts at -100..100 on the voltage axis and 0..5 on
                        // the time axis until SetVoltageRange or SetXAxisRange changes it.
                        dataTraceDisplayViewModel.VoltageRange = new DoubleRange(-100, 100);
                        dataTraceDisplayViewModel.XAxisRange = new DoubleRange(0, 5);
                        // Channels missing from the name table get an empty display name instead
                        // of failing the lookup.
                        dataTraceDisplayViewModel.DisplayName = channelDisplayNames.ContainsKey(hwID) ? channelDisplayNames[hwID] : string.Empty;
                        this.DataDisplayItems.Add(dataTraceDisplayViewModel);
                        // Duplicate hardware IDs are allowed; all of their displays are gathered
                        // in one list.
                        if (idxChannelIdToDisplayVM.ContainsKey(hwID))
                        {
                            idxChannelIdToDisplayVM[hwID].Add(dataTraceDisplayViewModel);
                        }
                        else
                        {
                            idxChannelIdToDisplayVM[hwID] = new List<DataTraceDisplayViewModel> { dataTraceDisplayViewModel };
                        }
                    }
                    else
                    {
                        // Empty slots have no DisplayIdent, so they never appear in the channel
                        // map and never get data.
                        dataTraceDisplayViewModel.DisplayIdent = null;
                        DataDisplayItems.Add(dataTraceDisplayViewModel);
                    }
                }
            }
        }

        /// <summary>
        ///     Iterates over the layout array and sets depending on the entry a <see cref="DataTraceDisplayViewModel" />.
        /// </summary>
        /// <param name="displayChannelLayout">The layout array with information about the display array.</param>
        public void SetLayout(IChannelLayoutDescription displayChannelLayout)
        {
            // Same as the other overload, but an empty slot is shown by a null channel instead of
            // -1.
            DataDisplayItems.Clear();
            idxChannelIdToDisplayVM.Clear();
            if (displayChannelLayout == null)
            {
                this.Rows = 0;
                this.Columns = 0;
                return;
            }

            this.Rows = displayChannelLayout.Rows;
            this.Columns = displayChannelLayout.Cols;

            for (var row = 0; row < displayChannelLayout.Rows; row++)
            {
                for (var col = 0; col < displayChannelLayout.Cols; col++)
                {
                    int? hwid = displayChannelLayout.GetChannelForSlot(row, col);
                    var dataTraceDisplayViewModel = new DataTraceDisplayViewModel();
                    if (hwid != null)
                    {
                        var displayIdent = new DisplayIdent(row, col, (int)hwid);
                        dataTraceDisplayViewModel.DisplayIdent = displayIdent;
                        // hwid can still be -1 here, and then the slot is hidden while still being
                        // mapped.
                        dataTraceDisplayViewModel.Visibility = hwid == -1 ? Visibility.Hidden : Visibility.Visible;
                        dataTraceDisplayViewModel.VoltageRange = new DoubleRange(-100, 100);
                        dataTraceDisplayViewModel.XAxisRange = new DoubleRange(0, 5);
                        dataTraceDisplayViewModel.DisplayName = displayChannelLayout.GetDisplayNameOfChannel((int)hwid);
                        DataDisplayItems.Add(dataTraceDisplayViewModel);
                        if (idxChannelIdToDisplayVM.ContainsKey((int)hwid))
                        {
                            idxChannelIdToDisplayVM[(int)hwid].Add(dataTraceDisplayViewModel);
                        }
                        else
                        {
                            idxChannelIdToDisplayVM[(int)hwid] = new List<DataTraceDisplayViewModel> { dataTraceDisplayViewModel };
                        }
                    }
                    else
                    {
                        dataTraceDisplayViewModel.DisplayIdent = null;
                        DataDisplayItems.Add(dataTraceDisplayViewModel);
                    }
                }
            }
        }

        /// <summary>
        ///     Returns the voltage range of the first display item.
        /// </summary>
        /// <returns> IRange&lt;System.Double&gt;.</returns>
        public IRange<double> GetVoltageRange()
        {
            // Throws if the layout has no valid channel; callers can check HasAnyValidViewModel
            // first. Any single display's range stands for all of them, because SetVoltageRange
            // sets them together.
            return (IRange<double>)GetFilteredDisplayItems().First().VoltageRange;
        }

        /// <summary>
        ///     Filters out invalid display items.
        /// </summary>
        /// <returns>List&lt;DataTraceDisplayViewModel&gt;.</returns>
        private List<DataTraceDisplayViewModel> GetFilteredDisplayItems()
        {
            var filteredList = new List<DataTraceDisplayViewModel>();
            foreach (KeyValuePair<int, List<DataTraceDisplayViewModel>> kvp in idxChannelIdToDisplayVM)
            {
                // Only mapped displays with a DisplayIdent and a non-negative hardware ID count,
                // which leaves out slots marked -1.
                filteredList.AddRange(kvp.Value.Where(b => b.DisplayIdent != null && b.DisplayIdent.HardwareID >= 0));
            }

            return filteredList;
        }

        /// <summary>
        ///     Determines whether [has any valid view model].
        /// </summary>
        /// <returns><c>true</c> if [has any valid view model]; otherwise, <c>false</c>.</returns>
        public bool HasAnyValidViewModel()
        {
            return GetFilteredDisplayItems().Any();
        }
    }
}
