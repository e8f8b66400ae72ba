using AlvaLio.FilterAnalyzerDisplay;
using Branelor.MeaConfigurations;
using CommonInstruments.CommonFilterInstrument;

namespace MellaNo.BranelorOfflineFilterInstrument
{
    /// <summary>
    /// View model of the offline filter: the filter settings of the base, the input's sample rate,
    /// and the display of raw and filtered data.
    /// </summary>
    public class OfflineFilterInstrumentViewModel : FilterInstrumentViewModelBase
    {
        private bool isDataAcquisitionRunning;
        private decimal signalSampleFrequency;

        public OfflineFilterInstrumentViewModel(OfflineFilterInstrument filterInstrument) : base(filterInstrument)
        {
            FilterOfflineDisplayViewModel = new FilterOfflineDisplayViewModel();
        }

        public FilterOfflineDisplayViewModel FilterOfflineDisplayViewModel { get; }

        public bool IsDataAcquisitionRunning
        {
            get => isDataAcquisitionRunning;
            set
            {
                isDataAcquisitionRunning = value;
                OnChanged(nameof(IsDataAcquisitionRunning));
            }
        }

        /// <summary>
        /// Sample rate of the input in Hz.
        /// </summary>
        public decimal SignalSampleFrequency
        {
            get => signalSampleFrequency;
            set
            {
                signalSampleFrequency = value;
                OnChanged(nameof(SignalSampleFrequency));
            }
        }

        public void SetLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            FilterOfflineDisplayViewModel.FilterOfflineOverviewDisplayViewModel.SetLayout(displayLayout);
        }
    }
}
