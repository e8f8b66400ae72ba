// Stand-in for the missing BranelorUserControls library: only the members this program calls.
using System;

namespace BranelorUserControls
{
    /// <summary>
    /// A click changed the button of this electrode to this state.
    /// </summary>
    public class ButtonChangedEventArgs : EventArgs
    {
        public ButtonChangedEventArgs(int hardwareID, ButtonPanelItem.EnMeaButtonState buttonState)
        {
            HardwareID = hardwareID;
            ButtonState = buttonState;
        }

        public int HardwareID { get; }

        public ButtonPanelItem.EnMeaButtonState ButtonState { get; }
    }
}
