// Stand-in for the missing BranelorUserControls library: only the members this program calls.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.Streams;

namespace BranelorUserControls
{
    /// <summary>
    /// A grid of electrode buttons laid out like one array of an MEA layout. A click switches a
    /// selected button to Deselect and any other to the panel's on-state.
    /// </summary>
    public class ButtonPanelViewModel : NotifyBase
    {
        public enum EnButtonPanelType
        {
            /// <summary>Each click toggles one electrode.</summary>
            SelectionPanel
        }

        private int rows;
        private int columns;
        private bool isEnabled = true;

        public ButtonPanelViewModel()
        {
            Items = new ObservableCollection<ButtonPanelItem>();
            OnState = ButtonPanelItem.EnMeaButtonState.Selected;
        }

        /// <summary>
        /// One item per grid cell, row by row.
        /// </summary>
        public ObservableCollection<ButtonPanelItem> Items { get; }

        public int Rows
        {
            get => rows;
            private set { rows = value; OnChanged(); }
        }

        public int Columns
        {
            get => columns;
            private set { columns = value; OnChanged(); }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set { isEnabled = value; OnChanged(); }
        }

        public EnButtonPanelType PanelType { get; private set; }

        /// <summary>
        /// The state a button gets when it is switched on.
        /// </summary>
        public ButtonPanelItem.EnMeaButtonState OnState { get; private set; }

        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// Raised after a click changed the state of a button.
        /// </summary>
        internal event Action<ButtonPanelItem> ButtonToggled;

        /// <summary>
        /// Builds the buttons of the given array of the layout; initialState gives each electrode's
        /// state from its hardware ID.
        /// </summary>
        internal void SetLayout(MeaLayout layout, int arrayIndex, EnButtonPanelType panelType, ButtonPanelItem.EnMeaButtonState onState,
            bool readOnly, Func<int, ButtonPanelItem.EnMeaButtonState> initialState)
        {
            PanelType = panelType;
            OnState = onState;
            IsReadOnly = readOnly;
            Items.Clear();
            if (layout == null)
            {
                Rows = 0;
                Columns = 0;
                return;
            }

            DisplayElectrodeArrayLayout display = layout.GetDisplayElectrodeArrayLayout(arrayIndex);
            var names = display.GetChannelDisplayNames();
            for (int row = 0; row < display.DisplayLayoutRows; row++)
            {
                for (int column = 0; column < display.DisplayLayoutColumns; column++)
                {
                    int hardwareID = display.GetHwIDFromRowColumn(row, column);
                    names.TryGetValue(hardwareID, out string name);
                    var item = new ButtonPanelItem(hardwareID, name, row, column, OnClicked);
                    if (item.IsElectrode)
                        item.ButtonState = initialState(hardwareID);
                    Items.Add(item);
                }
            }
            Rows = display.DisplayLayoutRows;
            Columns = display.DisplayLayoutColumns;
        }

        /// <summary>
        /// Shows the channel state of the electrode: Selected switches its button on, any other
        /// state off. An electrode without a button is ignored.
        /// </summary>
        public void SetButtonSelected(MeaElectrode electrode, ChannelStateMap.EnChannelState state)
        {
            if (electrode == null || electrode.HardwareID < 0)
                return;
            foreach (var item in Items.Where(i => i.HardwareID == electrode.HardwareID))
                item.ButtonState = state == ChannelStateMap.EnChannelState.Selected ? OnState : ButtonPanelItem.EnMeaButtonState.Deselect;
        }

        private void OnClicked(ButtonPanelItem item)
        {
            if (!IsEnabled || IsReadOnly || !item.IsElectrode)
                return;
            var newState = item.IsOn ? ButtonPanelItem.EnMeaButtonState.Deselect : OnState;
            foreach (var same in Items.Where(i => i.HardwareID == item.HardwareID))
                same.ButtonState = newState;
            ButtonToggled?.Invoke(item);
        }
    }
}
