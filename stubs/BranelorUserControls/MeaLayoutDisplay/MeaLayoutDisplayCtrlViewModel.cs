// Stand-in for the missing BranelorUserControls library: only the members this program calls.
using System;
using System.Collections.Generic;
using Branelor.MeaConfigurations;

namespace BranelorUserControls.MeaLayoutDisplay
{
    /// <summary>
    /// View model of the MEA layout display of the explorers: a button per electrode of one array
    /// and, for multiwell layouts, a 6-well or 9-well array selector.
    /// </summary>
    public class MeaLayoutDisplayCtrlViewModel : NotifyBase
    {
        private bool isMultiwellLayout;
        private bool mea6WellSelectorVisible;
        private bool mea9WellSelectorVisible;

        public MeaLayoutDisplayCtrlViewModel()
        {
            ButtonPanelViewModel = new ButtonPanelViewModel();
            ButtonPanelViewModel.ButtonToggled += item => EvtPanelButtonClicked?.Invoke(item.HardwareID, item.IsOn);
            Mea6WellArraySelectorViewModel = new ArraySelectorViewModel(2, 3);
            Mea6WellArraySelectorViewModel.SelectedArrayChanged += index => EvtSelectedArrayChanged?.Invoke(index);
            Mea9WellArraySelectorViewModel = new ArraySelectorViewModel(3, 3);
            Mea9WellArraySelectorViewModel.SelectedArrayChanged += index => EvtSelectedArrayChanged?.Invoke(index);
        }

        /// <summary>
        /// A click on an electrode: its hardware ID and whether it is now selected.
        /// </summary>
        public event Action<int, bool> EvtPanelButtonClicked;

        /// <summary>
        /// A click in an array selector chose this array index.
        /// </summary>
        public event Action<int> EvtSelectedArrayChanged;

        public ButtonPanelViewModel ButtonPanelViewModel { get; }

        public ArraySelectorViewModel Mea6WellArraySelectorViewModel { get; }

        public ArraySelectorViewModel Mea9WellArraySelectorViewModel { get; }

        public bool IsMultiwellLayout
        {
            get => isMultiwellLayout;
            set { isMultiwellLayout = value; OnChanged(); }
        }

        public bool Mea6WellSelectorVisible
        {
            get => mea6WellSelectorVisible;
            set { mea6WellSelectorVisible = value; OnChanged(); }
        }

        public bool Mea9WellSelectorVisible
        {
            get => mea9WellSelectorVisible;
            set { mea9WellSelectorVisible = value; OnChanged(); }
        }

        /// <summary>
        /// Shows a button per electrode of the layout's first array, all deselected; with
        /// keepSelection an electrode that was shown before keeps its state.
        /// </summary>
        public void InitializeLayout(MeaLayout layout, bool keepSelection = false)
        {
            var previous = new Dictionary<int, ButtonPanelItem.EnMeaButtonState>();
            if (keepSelection)
            {
                foreach (var item in ButtonPanelViewModel.Items)
                {
                    if (item.IsElectrode)
                        previous[item.HardwareID] = item.ButtonState;
                }
            }
            ButtonPanelViewModel.SetLayout(layout, 0, ButtonPanelViewModel.EnButtonPanelType.SelectionPanel, ButtonPanelItem.EnMeaButtonState.Selected, false,
                hardwareID => previous.TryGetValue(hardwareID, out var state) ? state : ButtonPanelItem.EnMeaButtonState.Deselect);
        }
    }
}
