using AlvaLio.SweepAnalyzerDisplay;
using AlvaLio.SweepAnalyzerParameterDisplay;

namespace CommonInstruments.CommonSweepAnalyzer
{
    /// <summary>
    /// View model of the sweep analyzer: the display of the sweeps with their ROIs and the display
    /// of the parameters over time.
    /// </summary>
    public class SweepAnalyzerViewModel : InstrumentViewModelBase
    {
        private bool isEnabled = true;

        public SweepAnalyzerViewModel(SweepAnalyzerSettings settings) : base("Sweep Analyzer")
        {
            sweepAnalyzerDisplayViewModel = new SweepAnalyzerDisplayViewModel(settings.SweepAnalyzerDisplaySettings);
            SweepAnalyzerParameterDisplayViewModel = new SweepAnalyzerParameterDisplayViewModel(settings.NumberOfRois, settings.SweepAnalyzerParameterDisplaySettings);
        }

        // The instruments name this display in lower camel case.
        public SweepAnalyzerDisplayViewModel sweepAnalyzerDisplayViewModel { get; }

        public SweepAnalyzerParameterDisplayViewModel SweepAnalyzerParameterDisplayViewModel { get; }

        /// <summary>
        /// False while an exploration runs; the ROIs can be changed again when it has finished.
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                OnChanged(nameof(IsEnabled));
            }
        }
    }
}
