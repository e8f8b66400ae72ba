// Stand-in for the missing Syncfusion library: only the members this program calls.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Syncfusion.Windows.Diagram
{
    /// <summary>
    /// Lists its symbol groups one under the other; their items can be dragged onto a diagram view.
    /// </summary>
    public class SymbolPalette : ItemsControl
    {
        /// <summary>
        /// Indexes of the filters (SymbolFilters) a group or item belongs to.
        /// </summary>
        public static readonly DependencyProperty FilterIndexesProperty =
            DependencyProperty.RegisterAttached("FilterIndexes", typeof(Int32Collection), typeof(SymbolPalette), new PropertyMetadata(null));

        public SymbolPalette()
        {
            ItemsSource = SymbolGroups;
        }

        public ObservableCollection<SymbolPaletteGroup> SymbolGroups { get; } = new ObservableCollection<SymbolPaletteGroup>();

        public ObservableCollection<SymbolPaletteFilter> SymbolFilters { get; } = new ObservableCollection<SymbolPaletteFilter>();

        /// <summary>
        /// Background the palette suggests for its groups.
        /// </summary>
        public Brush SymbolPaletteGroupBackground { get; set; } = Brushes.WhiteSmoke;

        public static void SetFilterIndexes(DependencyObject element, Int32Collection value)
        {
            element.SetValue(FilterIndexesProperty, value);
        }
    }

    /// <summary>
    /// A titled group of palette items.
    /// </summary>
    public class SymbolPaletteGroup : GroupBox
    {
        private readonly ItemsControl itemsHost = new ItemsControl();

        public SymbolPaletteGroup()
        {
            Content = itemsHost;
            Margin = new Thickness(2);
        }

        public ItemCollection Items
        {
            get { return itemsHost.Items; }
        }

        public string Label
        {
            get { return Header as string; }
            set { Header = value; }
        }

        /// <summary>
        /// Visibility of the items below the title.
        /// </summary>
        public Visibility PanelVisibility
        {
            get { return itemsHost.Visibility; }
            set { itemsHost.Visibility = value; }
        }
    }

    /// <summary>
    /// An entry of a palette group. Dragging it with the left button starts a drag and drop that a
    /// diagram view accepts.
    /// </summary>
    public class SymbolPaletteItem : ContentControl
    {
        public SymbolPaletteItem()
        {
            Margin = new Thickness(2);
            Cursor = Cursors.Hand;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed && IsEnabled)
            {
                DragDrop.DoDragDrop(this, new DataObject(typeof(SymbolPaletteItem), this), DragDropEffects.Copy);
            }
        }
    }

    /// <summary>
    /// A named filter of the palette.
    /// </summary>
    public class SymbolPaletteFilter
    {
        public string Label { get; set; }
    }
}
