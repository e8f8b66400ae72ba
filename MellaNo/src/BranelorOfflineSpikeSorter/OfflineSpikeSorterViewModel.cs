using System.Collections.Generic;
using System.Linq;
using AlvaLio.SpikeSorterDisplay;
using AlvaLio.SpikeSorterOfflineDisplay;
using Branelor.MeaConfigurations;
using CommonInstruments.CommonSpikeSorter;

namespace MellaNo.BranelorOfflineSpikeSorter
{
    /// <summary>
    /// View model of the offline spike sorter: the incoming cutouts of the shown array and the
    /// sorted units with their clusters.
    /// </summary>
    public class OfflineSpikeSorterViewModel : SpikeSorterViewModelBase
    {
        public OfflineSpikeSorterViewModel(OfflineSpikeSorter spikeSorter) : base(spikeSorter)
        {
            SpikeSorterDisplayViewModel = new SpikeSorterDisplayViewModel(spikeSorter.SpikeSorterSettings.SpikeSorterDisplaySettings);
            SpikeSorterOfflineDisplayViewModel = new SpikeSorterOfflineDisplayViewModel { OverlayNumber = SelectedOverlayNumber };
        }

        /// <summary>
        /// The sorted spikes: waveforms per unit and clusters in the feature space.
        /// </summary>
        public SpikeSorterDisplayViewModel SpikeSorterDisplayViewModel { get; }

        /// <summary>
        /// The incoming cutouts.
        /// </summary>
        public SpikeSorterOfflineDisplayViewModel SpikeSorterOfflineDisplayViewModel { get; }

        /// <summary>
        /// Shows the array in both displays, with the gains and sample rate of the cutouts; the
        /// units display starts with unit 0 (the unsorted spikes).
        /// </summary>
        public override void SetLayout(DisplayElectrodeArrayLayout displayLayout, string arrayName)
        {
            decimal sampleRate = SpikeSorter.GetSampleRate();
            SpikeSorterDisplayViewModel.GainValues = SpikeSorter.GetChannelGains();
            // In nV per step: the cutout display divides by 1000 to show µV.
            SpikeSorterOfflineDisplayViewModel.ElectrodeAdcStepFactor = (decimal)(SpikeSorterDisplayViewModel.GainValues.CalibrationData.Values.FirstOrDefault()?.ConversionFactor ?? 0) * 1000;
            if (sampleRate > 0)
            {
                SpikeSorterDisplayViewModel.ElectrodeSampleRate = sampleRate;
                SpikeSorterOfflineDisplayViewModel.ElectrodeSampleRate = sampleRate;
            }
            SpikeSorterDisplayViewModel.ResetFocusedChannel();
            SpikeSorterDisplayViewModel.SpikeSorterOverviewDisplayViewModel.SetLayout(displayLayout);
            SpikeSorterDisplayViewModel.SpikeSorterClusterOverviewDisplayViewModel.SetLayout(displayLayout);
            var unsorted = new MeaElectrode { HardwareID = 0, Row = 0, Column = 0, Name = "Unit 0" };
            SpikeSorterDisplayViewModel.SpikeSorterUnitsDisplayViewModel.SetLayout(new DisplayElectrodeArrayLayout(1, 1, arrayName, new List<MeaElectrode> { unsorted }));
            SpikeSorterOfflineDisplayViewModel.ResetFocusedChannel();
            SpikeSorterOfflineDisplayViewModel.SpikeSorterOfflineOverviewDisplayViewModel.SetLayout(displayLayout);
        }

        /// <summary>
        /// Empties both displays.
        /// </summary>
        public void ClearData()
        {
            SpikeSorterDisplayViewModel.ClearData();
            SpikeSorterOfflineDisplayViewModel.ClearAllData();
        }

        protected override void SetOverlayNumber(int overlays)
        {
            SpikeSorterOfflineDisplayViewModel.OverlayNumber = overlays;
        }
    }
}
