// Stand-in for the missing BranelorUserControls library: only the members this program calls.
using System;
using System.Windows.Input;

namespace BranelorUserControls
{
    /// <summary>
    /// One cell of a button panel: the button of an electrode (hardware ID), or an empty cell
    /// (hardware ID -1) where the grid has no electrode.
    /// </summary>
    public class ButtonPanelItem : NotifyBase
    {
        /// <summary>
        /// State of an electrode button. Deselect is off; HasData marks an electrode with data that
        /// is not selected; the others mark a selected (checked) electrode.
        /// </summary>
        public enum EnMeaButtonState
        {
            Deselect,
            Select,
            Checked,
            HasData,
            Selected,
            ActiveSelected
        }

        private EnMeaButtonState buttonState;

        internal ButtonPanelItem(int hardwareID, string label, int row, int column, Action<ButtonPanelItem> clicked)
        {
            HardwareID = hardwareID;
            Label = label ?? string.Empty;
            Row = row;
            Column = column;
            ClickCommand = new RelayCommand(_ => clicked(this));
        }

        public int HardwareID { get; }

        public string Label { get; }

        public int Row { get; }

        public int Column { get; }

        public bool IsElectrode => HardwareID >= 0;

        public ICommand ClickCommand { get; }

        public EnMeaButtonState ButtonState
        {
            get => buttonState;
            set
            {
                buttonState = value;
                OnChanged();
                OnChanged(nameof(IsOn));
            }
        }

        /// <summary>
        /// True for every state that marks the electrode as selected.
        /// </summary>
        public bool IsOn => ButtonState != EnMeaButtonState.Deselect && ButtonState != EnMeaButtonState.HasData;
    }
}
