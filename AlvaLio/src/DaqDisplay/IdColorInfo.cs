/*
 * Holds a read-only ID and a brush built from the given color, plus a selection flag that raises a
 * change notification on every assignment, even when the value is unchanged.
 */
using System.Windows.Media;
using WpfTools.MVVM;

namespace AlvaLio.DaqDisplay
{
    public class IdColorInfo : ViewModelBase
    {
        public IdColorInfo(int id, Color color, bool isSelected)
        {
            ID = id;
            Color = new SolidColorBrush(color);
            IsSelected = isSelected;
        }

        public int ID { get; }

        public SolidColorBrush Color { get; }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnChanged(nameof(IsSelected));
            }
        }

        private bool isSelected;
    }
}
