using System.Collections.Generic;
using WpfTools.MVVM;

namespace AlvaLio.EventExplorerDisplay
{
    /// <summary>
    /// Width of the time window the event panels show, stepped through 1-2-5 values in
    /// milliseconds up to MaxValue (the length of the recording).
    /// </summary>
    public class EventDisplayTimeRanges : ViewModelBase
    {
        private static readonly List<long> Steps = new List<long>
        {
            10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000,
            100000, 200000, 500000, 1000000, 2000000, 5000000, 10000000
        };

        private const long DefaultValue = 1000;

        private long actualValue;
        private long maxValue;

        public EventDisplayTimeRanges()
        {
            maxValue = long.MaxValue;
            actualValue = DefaultValue;
        }

        /// <summary>
        /// Window width in milliseconds.
        /// </summary>
        public long ActualValue
        {
            get { return actualValue; }
            private set
            {
                actualValue = value;
                OnChanged(nameof(ActualValue));
                OnChanged(nameof(ActualValueInMicroSeconds));
                OnChanged(nameof(ActualDescription));
            }
        }

        public long ActualValueInMicroSeconds => ActualValue * 1000;

        public string ActualDescription
        {
            get
            {
                if (ActualValue >= 1000 && ActualValue % 1000 == 0)
                    return $"{ActualValue / 1000} s";
                if (ActualValue > 1000)
                    return $"{ActualValue / 1000.0} s";
                return $"{ActualValue} ms";
            }
        }

        /// <summary>
        /// Largest width in milliseconds; setting it shows the whole range.
        /// </summary>
        public long MaxValue
        {
            get { return maxValue; }
            set
            {
                maxValue = value > 0 ? value : 1;
                ActualValue = maxValue;
            }
        }

        /// <summary>
        /// Next larger step, or MaxValue when no step lies below it.
        /// </summary>
        public void Increment()
        {
            foreach (long step in Steps)
            {
                if (step > ActualValue && step < MaxValue)
                {
                    ActualValue = step;
                    return;
                }
            }

            if (MaxValue != long.MaxValue)
                ActualValue = MaxValue;
        }

        /// <summary>
        /// Next smaller step; the smallest step stays.
        /// </summary>
        public void Decrement()
        {
            for (int i = Steps.Count - 1; i >= 0; i--)
            {
                if (Steps[i] < ActualValue)
                {
                    ActualValue = Steps[i];
                    return;
                }
            }
        }
    }
}
