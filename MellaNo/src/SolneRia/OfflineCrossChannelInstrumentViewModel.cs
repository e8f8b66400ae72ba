/*
 * Drives the input and output offline data displays of a cross-channel instrument. A layout change
 * on either side passes through OnLayoutChanged. It installs the layout in the overview display
 * and clears the zoom display. It then re-reads sample rate, ADC step factor and per-channel
 * calibration from the instrument's first input and output ports, and finally moves the focused
 * channel onto the new layout. The static SetGainValues rebuilds a display's calibration table
 * from a stream's channel state map. ResetLayout returns both displays to an empty layout and
 * skips any display that was never created.
 */
using System.Linq;
using CommonInstruments.CommonCrossChannelInstrument;
using AlvaLio.DataDisplayAnalyzer;
using BranelorSDK.Core.Instruments;
using BranelorSDK.Core.Instruments.Contracts;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using WelraTra.Helper;
using GalteLio;
using BranelorSDK.Core.Instruments.Accessories.VisualAppearance;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using static BranelorSDK.Core.Streams.ChannelStateMap;

namespace MellaNo.SolneRia
{
    public class OfflineCrossChannelInstrumentViewModel : CrossChannelInstrumentViewModelBase
    {
        #region Constructors
        /// <summary>
        /// Creates a default <see cref="OfflineCrossChannelInstrumentViewModel"/> without an instrument.
        /// </summary>
        public OfflineCrossChannelInstrumentViewModel()
            : base(null)
        {
        }

        /// <summary>
        /// Creates the view model with the input and output data displays.
        /// </summary>
        /// <param name="crossChannelInstrument">The corresponding experiment instrument</param>
        public OfflineCrossChannelInstrumentViewModel(OfflineCrossChannelInstrument crossChannelInstrument)
            : base(crossChannelInstrument)
        {
            // Each display gets its own settings object, so input and output are configured
            // independently; the parameterless constructor skips this and leaves both properties
            // null.
            InputOfflineDataDisplayVM = new OfflineDataDisplayViewModel(new OfflineDataDisplaySettings());
            OutputOfflineDataDisplayVM = new OfflineDataDisplayViewModel(new OfflineDataDisplaySettings());

            // An instrument passed here keeps its own name; only a null instrument receives the
            // default name below.
            if (crossChannelInstrument != null)
                return;

            this.UserDefinedInstrumentName = "Cross-Channel Instr.";
        }

        /// <summary>
        /// Get-only, so it is set once in the instrument constructor and never replaced; it stays
        /// null after the parameterless constructor, which ResetLayout checks for.
        /// </summary>
        public OfflineDataDisplayViewModel InputOfflineDataDisplayVM { get; }

        public OfflineDataDisplayViewModel OutputOfflineDataDisplayVM { get; }

        #endregion

        #region Properties
        private bool isDataAcquisitionRunning;

        /// <summary>
        /// Gets or sets a value indicating whether data acquisition is running.
        /// </summary>
        public bool IsDataAcquisitionRunning
        {
            get
            {
                return this.isDataAcquisitionRunning;
            }
            set
            {
                this.isDataAcquisitionRunning = value;
                // The notification is raised on every assignment, even when the value is
                // unchanged, and the string must match the property name for bindings to refresh.
                this.OnChanged("IsDataAcquisitionRunning");
            }
        }
        #endregion

        #region Methods

        #region Core

        /// <summary>
        /// Copies stream parameters from the instrument ports into the two display view models.
        /// Only the first input port's first stream settings and the first output port are read,
        /// and index 0 assumes each list is non-empty. A display is left untouched when its
        /// settings are not SampledDataStreamSettings or have no PhysicalUnitInfoHandler.
        /// </summary>
        private void ProcessInputPortConfiguration()
        {
            var inputPorts = this.CrossChannelInstrument.Ports.GetDataInPorts();

            if (inputPorts[0].InPortStreamSettings.Count > 0)
            {
                var streamSettings = inputPorts[0].InPortStreamSettings[0] as SampledDataStreamSettings;
                if (streamSettings?.PhysicalUnitInfoHandler != null)
                {
                    this.InputOfflineDataDisplayVM.ElectrodeSampleRate = streamSettings.PhysicalUnitInfoHandler.GetSampleRate();
                    // The conversion factor is divided by one million as a decimal, so 250000
                    // becomes 0.25. Gains are rebuilt only when a channel state map is present.
                    this.InputOfflineDataDisplayVM.ElectrodeAdcStepFactor = streamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000m;

                    if (streamSettings.ChannelStateMap != null)
                    {
                        SetGainValues(this.InputOfflineDataDisplayVM, streamSettings);
                    }
                }
            }

            var outputPort = this.CrossChannelInstrument.Ports.GetDataOutPorts();

            // Unlike the input side, the output port holds a single settings object rather than a
            // list.
            if (outputPort[0].OutPortStreamSettings != null)
            {
                var sampledDataStreamSettings = outputPort[0].OutPortStreamSettings as SampledDataStreamSettings;
                if (sampledDataStreamSettings?.PhysicalUnitInfoHandler != null)
                {
                    this.OutputOfflineDataDisplayVM.ElectrodeSampleRate = sampledDataStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
                    this.OutputOfflineDataDisplayVM.ElectrodeAdcStepFactor = sampledDataStreamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000m;

                    if (sampledDataStreamSettings.ChannelStateMap != null)
                    {
                        SetGainValues(this.OutputOfflineDataDisplayVM, sampledDataStreamSettings);
                    }

                    this.OutputOfflineDataDisplayVM.ElectrodeAdcStepFactor = sampledDataStreamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000m;
                }
            }
        }

        /// <summary>
        /// Replaces the display's gain table with a fresh ElectrodeGains, so channels from an
        /// earlier call do not survive. Each enabled channel gets calibration data from the analog
        /// info stream entity with the same key. That data is the conversion factor divided by 1e6,
        /// so a factor of 2000 gives 0.002, plus the entity offset unchanged. Disabled channels get
        /// no entry.
        /// </summary>
        public static void SetGainValues(OfflineDataDisplayViewModel crossChannelDisplayVm, SampledDataStreamSettings sampledDataStreamSettings)
        {
            var analogInfoSream = sampledDataStreamSettings.InfoStream as InfoStreamAnalog;

            crossChannelDisplayVm.GainValues = new ElectrodeGains();

            foreach (var streamSettingsChannelID in sampledDataStreamSettings.ChannelStateMap.ChannelIDs)
            {
                if (streamSettingsChannelID.Value == EnChannelState.Enabled)
                {
                    crossChannelDisplayVm.GainValues.CalibrationData[streamSettingsChannelID.Key] =
                        new ChannelCalibrationData(analogInfoSream.Entities[streamSettingsChannelID.Key].ConversionFactor / 1e6,
                        analogInfoSream.Entities[streamSettingsChannelID.Key].Offset);
                }
            }
        }

        #endregion

        #region Layout changes

        /// <summary>
        /// After the base reset, both displays are set to no layout and their zoom views are
        /// emptied. Each display is skipped when null, as happens after the parameterless
        /// constructor.
        /// </summary>
        public override void ResetLayout()
        {
            base.ResetLayout();

            if (InputOfflineDataDisplayVM != null)
            {
                var layoutSettings = InputOfflineDataDisplayVM.OfflineDataOverviewDisplayViewModel;

                // The typed variable here and the cast on the output side decide which SetLayout
                // overload receives the null.
                DisplayElectrodeArrayLayout electrodeLayout = null;
                layoutSettings.SetLayout(electrodeLayout);

                InputOfflineDataDisplayVM.OfflineDataZoomDisplayViewModel.ClearData();
            }

            if (OutputOfflineDataDisplayVM != null)
            {
                OutputOfflineDataDisplayVM.OfflineDataOverviewDisplayViewModel.SetLayout((IChannelLayoutDescription)null);
                OutputOfflineDataDisplayVM.OfflineDataZoomDisplayViewModel.ClearData();
            }
        }

        public override void InputChannelLayoutChangedTo(DisplayElectrodeArrayLayout displayLayout, string arrayName)
        {
            // The factory turns the electrode array layout into the channel layout description
            // used for focus handling; a null layout stays null, which later resets focus.
            IChannelLayoutDescription layout = displayLayout != null
                ? ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(displayLayout)
                : null;

            OnLayoutChanged(InputOfflineDataDisplayVM, layout);
            // After the common handling, the overview also receives the electrode array layout
            // through its own SetLayout overload.
            InputOfflineDataDisplayVM.OfflineDataOverviewDisplayViewModel.SetLayout(displayLayout);
        }

        public override void OutputChannelLayoutChangeTo(IChannelLayoutDescription outputLayout)
        {
            OnLayoutChanged(OutputOfflineDataDisplayVM, outputLayout);
            OutputOfflineDataDisplayVM.OfflineDataOverviewDisplayViewModel.SetLayout(outputLayout);
        }

        /// <summary>
        /// Serves both input and output changes. ProcessInputPortConfiguration runs on every call,
        /// so a layout change on either side refreshes the sample rates and gains of both displays.
        /// Focus stays on the same hardware channel when the new layout contains it, moved to that
        /// channel's slot. Otherwise it goes to the channel at slot (0, 0), then to the first
        /// listed channel, and is reset if the layout has none. When no channel was focused, focus
        /// is left as it is.
        /// </summary>
        private void OnLayoutChanged(OfflineDataDisplayViewModel crossChannelDisplayViewModel, IChannelLayoutDescription layout)
        {
            var overviewDisplayVm = crossChannelDisplayViewModel.OfflineDataOverviewDisplayViewModel;
            overviewDisplayVm.SetLayout(layout);

            crossChannelDisplayViewModel.OfflineDataZoomDisplayViewModel.ClearData();

            ProcessInputPortConfiguration();

            if (layout == null)
            {
                crossChannelDisplayViewModel.ResetFocusedChannel();
            }
            else if (crossChannelDisplayViewModel.OfflineDataZoomDisplayViewModel.DisplayIdent != null)
            {
                if (layout.ContainsChannel(crossChannelDisplayViewModel.OfflineDataZoomDisplayViewModel.DisplayIdent.HardwareID))
                {
                    // A channel may occupy several slots; the first one returned is used.
                    var channelSlot = layout.GetSlotOfChannel(crossChannelDisplayViewModel.OfflineDataZoomDisplayViewModel.DisplayIdent.HardwareID).First();
                    var displayIdent = new DisplayIdent(channelSlot.Item1, channelSlot.Item2, crossChannelDisplayViewModel.OfflineDataZoomDisplayViewModel.DisplayIdent.HardwareID);
                    crossChannelDisplayViewModel.SetFocusedChannelTo(displayIdent);
                }
                else
                {
                    // A null result means slot (0, 0) holds no channel, so the next branch falls
                    // back to the first entry of the layout's Channels collection.
                    var firstChannelPos = layout.GetChannelForSlot(0, 0);

                    if (firstChannelPos.HasValue)
                    {
                        var channelSlot = layout.GetSlotOfChannel(firstChannelPos.Value).First();
                        var displayIdent = new DisplayIdent(channelSlot.Item1, channelSlot.Item2, firstChannelPos.Value);
                        crossChannelDisplayViewModel.SetFocusedChannelTo(displayIdent);
                    }
                    else if (layout.Channels.Count > 0)
                    {
                        firstChannelPos = layout.Channels.First();
                        var channelSlot = layout.GetSlotOfChannel(firstChannelPos.Value).First();
                        var displayIdent = new DisplayIdent(channelSlot.Item1, channelSlot.Item2, firstChannelPos.Value);
                        crossChannelDisplayViewModel.SetFocusedChannelTo(displayIdent);
                    }
                    else
                        crossChannelDisplayViewModel.ResetFocusedChannel();
                }
            }
        }

        #endregion

        #region ThemeChange

        /// <summary>
        /// This function is called when instrument should change colors with new theme,
        /// using oldTheme and newTheme parameters for comparision reasons.
        /// </summary>
        /// <param name="oldTheme">The old VisualAppearance.Theme</param>
        /// <param name="newTheme">The new VisualAppearance.Theme</param>
        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
        }
        #endregion
        #endregion
    }
}
