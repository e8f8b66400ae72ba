// Stand-in for the missing BranelorUserControls library: only the members this program calls.
namespace BranelorUserControls
{
    /// <summary>
    /// The button state of one electrode (hardware ID) in a multiwell layout.
    /// </summary>
    public class MeaButtonStateInfo
    {
        public MeaButtonStateInfo()
        {
        }

        public MeaButtonStateInfo(int hardwareID, ButtonPanelItem.EnMeaButtonState buttonState)
        {
            HardwareID = hardwareID;
            ButtonState = buttonState;
        }

        public int HardwareID { get; set; }

        public ButtonPanelItem.EnMeaButtonState ButtonState { get; set; }
    }
}
