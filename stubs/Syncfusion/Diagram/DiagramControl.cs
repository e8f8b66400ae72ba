// Stand-in for the missing Syncfusion library: only the members this program calls.
using System.Windows.Controls;
using System.Windows.Data;

namespace Syncfusion.Windows.Diagram
{
    /// <summary>
    /// The diagram with its symbol palette: the palette on the left, the view of the model filling
    /// the rest.
    /// </summary>
    public class DiagramControl : DockPanel
    {
        public DiagramControl()
        {
            Model = new DiagramModel();
            SymbolPalette = new SymbolPalette();
            View = new DiagramView { Model = Model };

            var paletteScroller = new ScrollViewer
            {
                Content = SymbolPalette,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Width = 190
            };
            SetDock(paletteScroller, Dock.Left);
            Children.Add(paletteScroller);
            var viewScroller = new ScrollViewer
            {
                Content = View,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            // The view fills at least the visible area, so that palette items can be dropped anywhere.
            View.SetBinding(MinWidthProperty, new Binding(nameof(ScrollViewer.ViewportWidth)) { Source = viewScroller });
            View.SetBinding(MinHeightProperty, new Binding(nameof(ScrollViewer.ViewportHeight)) { Source = viewScroller });
            Children.Add(viewScroller);
        }

        public DiagramModel Model { get; }

        public DiagramView View { get; }

        public SymbolPalette SymbolPalette { get; }
    }
}
