// Stand-in for the missing BranelorUserControls library: only the members this program calls.
using System;
using Branelor.MeaConfigurations;

namespace BranelorUserControls
{
    /// <summary>
    /// View model of the MultiwellLayout control: the electrode buttons of one array, whose states
    /// are kept in a MultiwellLayoutSettings.
    /// </summary>
    public class MultiwellLayoutViewModel : NotifyBase
    {
        public MultiwellLayoutViewModel() : this(new MultiwellLayoutSettings())
        {
        }

        public MultiwellLayoutViewModel(MultiwellLayoutSettings settings)
        {
            Settings = settings ?? new MultiwellLayoutSettings();
            ButtonPanelViewModel = new ButtonPanelViewModel();
            ButtonPanelViewModel.ButtonToggled += OnButtonToggled;
        }

        public MultiwellLayoutSettings Settings { get; private set; }

        public ButtonPanelViewModel ButtonPanelViewModel { get; }

        /// <summary>
        /// Raised when a click changed an electrode's button.
        /// </summary>
        public event Action<ButtonChangedEventArgs> EvtChannelButtonChanged;

        /// <summary>
        /// Shows the electrodes of the layout with the button states of the settings (Deselect for
        /// an electrode the settings do not name). A one-array layout shows its array; otherwise
        /// the settings' selected array is shown. With readOnly the buttons do not react to clicks.
        /// </summary>
        public void InitializeLayout(bool readOnly, MeaLayout layout, MultiwellLayoutSettings settings,
            ButtonPanelViewModel.EnButtonPanelType panelType, ButtonPanelItem.EnMeaButtonState onState)
        {
            Settings = settings ?? Settings;
            int arrayIndex = layout == null || layout.GetNumberOfArrays() <= 1 ? 0 : Settings.SelectedArrayIndex;
            ButtonPanelViewModel.SetLayout(layout, arrayIndex, panelType, onState, readOnly, hardwareID =>
                Settings.GetMeaButtonStates().TryGetValue(hardwareID, out MeaButtonStateInfo info) ? info.ButtonState : ButtonPanelItem.EnMeaButtonState.Deselect);
            OnChanged(nameof(Settings));
        }

        private void OnButtonToggled(ButtonPanelItem item)
        {
            var states = Settings.GetMeaButtonStates();
            if (states.TryGetValue(item.HardwareID, out MeaButtonStateInfo info))
                info.ButtonState = item.ButtonState;
            else
                states[item.HardwareID] = new MeaButtonStateInfo(item.HardwareID, item.ButtonState);
            EvtChannelButtonChanged?.Invoke(new ButtonChangedEventArgs(item.HardwareID, item.ButtonState));
        }
    }
}
