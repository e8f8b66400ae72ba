// Stand-in for the missing BranelorUserControls library: only the members this program calls.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace BranelorUserControls.MeaLayoutDisplay
{
    /// <summary>
    /// One well button of an array selector.
    /// </summary>
    public class ArraySelectorItem : NotifyBase
    {
        private bool isSelected;

        internal ArraySelectorItem(int arrayIndex, string label, Action<ArraySelectorItem> clicked)
        {
            ArrayIndex = arrayIndex;
            Label = label;
            ClickCommand = new RelayCommand(_ => clicked(this));
        }

        public int ArrayIndex { get; }

        public string Label { get; }

        public ICommand ClickCommand { get; }

        public bool IsSelected
        {
            get => isSelected;
            set { isSelected = value; OnChanged(); }
        }
    }

    /// <summary>
    /// Selector of one array (well) of a multiwell plate with rows x columns wells, numbered row by
    /// row from 0 and labelled A1, A2, ... B1, ...
    /// </summary>
    public class ArraySelectorViewModel : NotifyBase
    {
        private bool isEnabled = true;

        public ArraySelectorViewModel(int rows, int columns)
        {
            Rows = rows;
            Columns = columns;
            Items = new ObservableCollection<ArraySelectorItem>();
            for (int i = 0; i < rows * columns; i++)
                Items.Add(new ArraySelectorItem(i, ((char)('A' + i / columns)).ToString() + (i % columns + 1), OnClicked));
            InitSelectedArrayIndex(0);
        }

        public int Rows { get; }

        public int Columns { get; }

        public ObservableCollection<ArraySelectorItem> Items { get; }

        public int SelectedArrayIndex { get; private set; }

        public bool IsEnabled
        {
            get => isEnabled;
            set { isEnabled = value; OnChanged(); }
        }

        /// <summary>
        /// Raised when a click selected another array.
        /// </summary>
        public event Action<int> SelectedArrayChanged;

        /// <summary>
        /// Marks the array as selected without raising SelectedArrayChanged.
        /// </summary>
        public void InitSelectedArrayIndex(int arrayIndex)
        {
            SelectedArrayIndex = arrayIndex;
            foreach (var item in Items)
                item.IsSelected = item.ArrayIndex == arrayIndex;
            OnChanged(nameof(SelectedArrayIndex));
        }

        private void OnClicked(ArraySelectorItem item)
        {
            if (!IsEnabled || item.ArrayIndex == SelectedArrayIndex)
                return;
            InitSelectedArrayIndex(item.ArrayIndex);
            SelectedArrayChanged?.Invoke(item.ArrayIndex);
        }
    }
}
