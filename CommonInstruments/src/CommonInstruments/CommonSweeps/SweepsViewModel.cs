using System.Collections.Generic;
using System.Linq;
using AlvaLio.SweepsDisplay;

namespace CommonInstruments.CommonSweeps
{
    /// <summary>
    /// View model of the sweeps instrument: the display of the sweeps, the display of the
    /// averages, and the number of sweeps each trigger setup has given.
    /// </summary>
    public class SweepsViewModel : InstrumentViewModelBase
    {
        private readonly Dictionary<int, int> sweepCounters = new Dictionary<int, int>();

        public SweepsViewModel(SweepsSettings settings) : base("Sweeps")
        {
            SweepsDisplayViewModel = new SweepsDisplayViewModel(settings.SweepsDisplaySettings);
            AverageDisplayViewModel = new SweepsDisplayViewModel(settings.AverageDisplaySettings);
        }

        public SweepsDisplayViewModel SweepsDisplayViewModel { get; }

        public SweepsDisplayViewModel AverageDisplayViewModel { get; }

        /// <summary>
        /// Sweeps of all trigger setups since the start.
        /// </summary>
        public int SweepCount => sweepCounters.Values.Sum();

        public void IncrementSweepCounter(int triggerIndex)
        {
            sweepCounters.TryGetValue(triggerIndex, out int count);
            sweepCounters[triggerIndex] = count + 1;
            OnChanged(nameof(SweepCount));
        }

        public int GetSweepCounter(int triggerIndex)
        {
            return sweepCounters.TryGetValue(triggerIndex, out int count) ? count : 0;
        }

        public void ResetSweepCounters()
        {
            sweepCounters.Clear();
            OnChanged(nameof(SweepCount));
        }
    }
}
