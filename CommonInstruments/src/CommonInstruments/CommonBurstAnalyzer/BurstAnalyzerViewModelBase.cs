/*
 * Wraps a BurstAnalyzerBase for the UI: three display view models built from the analyzer's
 * settings, bound parameter properties, and an export command that only raises an event. The
 * parameter properties hold no values of their own. Each get or set goes through the analyzer's
 * settings object for the selected array index. SetLayout changes that index, forwards the layout
 * to the displays and then calls RefreshParameters, so the bindings re-read from the new array.
 * Setters clamp their input and notify through SetParameter, so the UI shows the clamped value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AlvaLio.BurstAnalyzerDisplay;
using AlvaLio.BurstAnalyzerParameterDisplay;
using AlvaLio.NetworkBurstAnalyzerParameterDisplay;
using Branelor.MeaConfigurations;
using Branelor.NeuroTools;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace CommonInstruments.CommonBurstAnalyzer
{
    /// <summary>
    /// View model of the burst analyzers: the three burst displays, the detection parameters of the
    /// selected array (the text boxes of the UI) and the export command.
    /// </summary>
    public class BurstAnalyzerViewModelBase : InstrumentViewModelBase
    {
        /// <summary>
        /// Source of every parameter. The settings objects are looked up on each access and not
        /// cached here.
        /// </summary>
        private readonly BurstAnalyzerBase burstAnalyzer;
        private bool isEnabled;
        /// <summary>
        /// Changed only by SetLayout; it is 0 until the first layout arrives.
        /// </summary>
        private int selectedArrayIndex;

        public BurstAnalyzerViewModelBase(BurstAnalyzerBase burstAnalyzer) : base("Burst Analyzer")
        {
            this.burstAnalyzer = burstAnalyzer;
            // The display view models receive the settings objects present at construction;
            // SetDisplaySettings passes them replacement objects after a load.
            BurstAnalyzerSettings settings = burstAnalyzer.BurstAnalyzerSettings;
            BurstAnalyzerDisplayViewModel = new BurstAnalyzerDisplayViewModel(settings.BurstAnalyzerDisplaySettings);
            BurstAnalyzerParameterDisplayViewModel = new BurstAnalyzerParameterDisplayViewModel(settings.BurstAnalyzerParameterDisplaySettings);
            NetworkBurstAnalyzerParameterDisplayViewModel = new NetworkBurstAnalyzerParameterDisplayViewModel(settings.NetworkBurstAnalyzerParameterDisplaySettings);
            // Can execute only while IsEnabled is true. Executing it raises EvtExportResults,
            // which does nothing when no handler is attached.
            CmdExportResults = new ActionCommand(o => EvtExportResults?.Invoke(), o => IsEnabled);
            // Every member of the spike count enum, in declaration order, as the choices for
            // SpikeCountMode.
            AvailableSpikeCountModes = Enum.GetValues(typeof(NetworkBurstDetectorAlgorithm.enSpikeCountMode)).Cast<NetworkBurstDetectorAlgorithm.enSpikeCountMode>().ToList();
            IsEnabled = true;
        }

        /// <summary>
        /// Raised by the export command.
        /// </summary>
        public event Action EvtExportResults;

        public BurstAnalyzerDisplayViewModel BurstAnalyzerDisplayViewModel { get; }

        public BurstAnalyzerParameterDisplayViewModel BurstAnalyzerParameterDisplayViewModel { get; }

        public NetworkBurstAnalyzerParameterDisplayViewModel NetworkBurstAnalyzerParameterDisplayViewModel { get; }

        public ICommand CmdExportResults { get; }

        public bool IsEnabled
        {
            get => isEnabled;
            // Notifies even when the value is unchanged.
            set
            {
                isEnabled = value;
                OnChanged(nameof(IsEnabled));
            }
        }

        public int SelectedArrayIndex => selectedArrayIndex;

        public long MaxIntervalToStart
        {
            get => DetectorSettings.MaxIntervalToStart;
            // Negative input is stored as 0, e.g. -20 becomes 0. SetParameter then raises a change
            // for "MaxIntervalToStart", because CallerMemberName takes the name of the enclosing
            // property.
            set => SetParameter(() => DetectorSettings.MaxIntervalToStart = Math.Max(0, value));
        }

        public long MaxIntervalToEnd
        {
            get => DetectorSettings.MaxIntervalToEnd;
            set => SetParameter(() => DetectorSettings.MaxIntervalToEnd = Math.Max(0, value));
        }

        public long MinIntervalBetweenBursts
        {
            get => DetectorSettings.MinIntervalBetweenBursts;
            set => SetParameter(() => DetectorSettings.MinIntervalBetweenBursts = Math.Max(0, value));
        }

        public long MinDuration
        {
            get => DetectorSettings.MinDuration;
            set => SetParameter(() => DetectorSettings.MinDuration = Math.Max(0, value));
        }

        public int MinNumberOfSpikesInBurst
        {
            get => DetectorSettings.MinNumberOfSpikesInBurst;
            // At least 2 spikes: an entry of 0 or 1 is stored as 2 and the text box is refreshed
            // to show it.
            set => SetParameter(() => DetectorSettings.MinNumberOfSpikesInBurst = Math.Max(2, value));
        }

        public int MinChannelsActive
        {
            get => NetworkSettings.MinChannelsActive;
            // Stored as at least 1; an entry of 0 becomes 1.
            set => SetParameter(() => NetworkSettings.MinChannelsActive = Math.Max(1, value));
        }

        public int MinSimultaneousChannels
        {
            get => NetworkSettings.MinSimultaneousChannels;
            set => SetParameter(() => NetworkSettings.MinSimultaneousChannels = Math.Max(1, value));
        }

        public NetworkBurstDetectorAlgorithm.enSpikeCountMode SpikeCountMode
        {
            get => NetworkSettings.SpikeCountMode;
            // Not clamped, because only enum values come from the combo box list.
            set => SetParameter(() => NetworkSettings.SpikeCountMode = value);
        }

        public List<NetworkBurstDetectorAlgorithm.enSpikeCountMode> AvailableSpikeCountModes { get; }

        /// <summary>
        /// Re-resolved on every access from selectedArrayIndex, so after SetLayout all parameter
        /// properties address the new array.
        /// </summary>
        private BurstDetectorSettings DetectorSettings => burstAnalyzer.GetDetectorSettings(selectedArrayIndex);

        private NetworkBurstDetectorSettings NetworkSettings => burstAnalyzer.GetNetworkBurstDetectorSettings(selectedArrayIndex);

        /// <summary>
        /// Shows the array of the layout in the three displays (and its parameters).
        /// </summary>
        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            // The index must be set before RefreshParameters below runs; otherwise the notified
            // bindings would re-read the previous array's settings.
            selectedArrayIndex = arrayIndex;
            BurstAnalyzerDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
            BurstAnalyzerParameterDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
            NetworkBurstAnalyzerParameterDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
            RefreshParameters();
        }

        /// <summary>
        /// Gives the displays their settings (after settings were loaded).
        /// </summary>
        public void SetDisplaySettings(BurstAnalyzerSettings settings)
        {
            BurstAnalyzerDisplayViewModel.SetDisplaySettings(settings.BurstAnalyzerDisplaySettings);
            // Passes a new copy of the display's current combo box parameter list, or a list
            // holding only Duration when that list is null.
            BurstAnalyzerParameterDisplayViewModel.SetDisplaySettings(settings.BurstAnalyzerParameterDisplaySettings,
                new List<EnBurstAnalyzerParameter>(BurstAnalyzerParameterDisplayViewModel.AnalyzerParametersForComboBox ?? new List<EnBurstAnalyzerParameter> { EnBurstAnalyzerParameter.Duration }));
            NetworkBurstAnalyzerParameterDisplayViewModel.SetDisplaySettings(settings.NetworkBurstAnalyzerParameterDisplaySettings,
                new List<EnBurstAnalyzerParameter>(NetworkBurstAnalyzerParameterDisplayViewModel.AnalyzerParametersForComboBox ?? new List<EnBurstAnalyzerParameter> { EnBurstAnalyzerParameter.Duration }));
            // The analyzer's settings may now be different objects, so every parameter binding is
            // re-read.
            RefreshParameters();
        }

        public void RefreshParameters()
        {
            // Each name must match a parameter property exactly; a property left out of this list
            // keeps showing its old value after a layout or settings change.
            foreach (string name in new[] { nameof(MaxIntervalToStart), nameof(MaxIntervalToEnd), nameof(MinIntervalBetweenBursts), nameof(MinDuration),
                nameof(MinNumberOfSpikesInBurst), nameof(MinChannelsActive), nameof(MinSimultaneousChannels), nameof(SpikeCountMode) })
            {
                OnChanged(name);
            }
        }

        /// <summary>
        /// Runs the assignment first and then notifies, so bound controls read the already clamped
        /// value.
        /// </summary>
        private void SetParameter(Action set, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            set();
            OnChanged(name);
        }
    }
}
