using System.Collections.Generic;
using System.Linq;
using AlvaLio.PsthDisplay;
using BranelorSDK.Core.Instruments.TriggerHandling;
using LorreNia.BranelorPSTH;

namespace CommonInstruments.CommonPSTH
{
    /// <summary>
    /// View model of the PSTH instruments: the raster (PsTs), histogram (PSTH) and analyzer
    /// displays, the trigger counters, and the trigger of every setup (event entity, pre- and
    /// post-trigger time in ms) as the UI sets it.
    /// </summary>
    public class PsthInstrumentViewModel : InstrumentViewModelBase
    {
        private readonly PsthInstrumentBase psthInstrument;
        private readonly List<int> triggerCounters = new List<int>();
        private List<KeyValuePair<int, string>> eventEntities = new List<KeyValuePair<int, string>>();
        private bool isEnabled;

        public PsthInstrumentViewModel(PsthInstrumentBase psthInstrument) : base("PSTH")
        {
            this.psthInstrument = psthInstrument;
            PsTsDisplayViewModel = new PsTsDisplayViewModel();
            PsthDisplayViewModel = new PsthDisplayViewModel();
            PsthAnalyzerDisplayViewModel = new PsthAnalyzerDisplayViewModel(Settings.PsthAnalyzerSettings.PsthAnalyzerDisplaySettings, true);
            IsEnabled = true;
        }

        public PsTsDisplayViewModel PsTsDisplayViewModel { get; }

        public PsthDisplayViewModel PsthDisplayViewModel { get; }

        public PsthAnalyzerDisplayViewModel PsthAnalyzerDisplayViewModel { get; }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                OnChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// The trigger events analyzed, all triggers.
        /// </summary>
        public int TriggerCount => triggerCounters.Sum();

        /// <summary>
        /// The event entities of the trigger stream: ID and label.
        /// </summary>
        public List<KeyValuePair<int, string>> EventEntities
        {
            get => eventEntities;
            set
            {
                eventEntities = value ?? new List<KeyValuePair<int, string>>();
                OnChanged(nameof(EventEntities));
                OnChanged(nameof(SelectedEventEntityID));
            }
        }

        public int SelectedEventEntityID
        {
            get => FirstTrigger.EventEntityIDStart;
            set => SetTrigger(c => c.EventEntityIDStart = value);
        }

        public List<long> AvailablePreTrigger => Settings.AvailablePreTrigger;

        public List<long> AvailablePostTrigger => Settings.AvailablePostTrigger;

        public long PreTrigger
        {
            get => FirstTrigger.PreTriggerTimeMilliSec;
            set => SetTrigger(c => c.PreTriggerTimeMilliSec = System.Math.Max(0, value));
        }

        public long PostTrigger
        {
            get => FirstTrigger.PostTriggerTimeMilliSec;
            set => SetTrigger(c => c.PostTriggerTimeMilliSec = System.Math.Max(1, value));
        }

        private PsthInstrumentSettings Settings => psthInstrument.PsthSettings;

        private TriggerConfig FirstTrigger => Settings.TriggerSetupDictionary.Values.First().TriggerConfig1;

        public void ResetTriggerCounters()
        {
            triggerCounters.Clear();
            OnChanged(nameof(TriggerCount));
        }

        /// <summary>
        /// Counts one more event of a trigger; returns the trigger's count.
        /// </summary>
        public int IncrementTriggerCounter(int triggerIndex)
        {
            while (triggerCounters.Count <= triggerIndex)
            {
                triggerCounters.Add(0);
            }
            triggerCounters[triggerIndex]++;
            OnChanged(nameof(TriggerCount));
            return triggerCounters[triggerIndex];
        }

        /// <summary>
        /// Gives the pre- and post-trigger time to the displays.
        /// </summary>
        public void ApplyTriggerTimesToDisplays()
        {
            PsTsDisplayViewModel.SetPreAndPostTrigger(PreTrigger, PostTrigger);
            PsthDisplayViewModel.SetDisplaySettings(PreTrigger, PostTrigger, Settings.PsthDisplaySettings);
            PsthAnalyzerDisplayViewModel.SetPreTrigger(PreTrigger);
        }

        /// <summary>
        /// The UI sets one trigger for all setups.
        /// </summary>
        private void SetTrigger(System.Action<TriggerConfig> set)
        {
            foreach (TriggerSetup setup in Settings.TriggerSetupDictionary.Values)
            {
                set(setup.TriggerConfig1);
            }
            ApplyTriggerTimesToDisplays();
            OnChanged(nameof(SelectedEventEntityID));
            OnChanged(nameof(PreTrigger));
            OnChanged(nameof(PostTrigger));
        }
    }
}
