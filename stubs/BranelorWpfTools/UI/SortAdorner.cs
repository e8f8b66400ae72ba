// Stand-in for the missing BranelorWpfTools library: only the members this program calls.
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace BranelorWpfTools.UI
{
    /// <summary>
    /// Small triangle on a list column header showing the sort direction: pointing up for
    /// ascending, down for descending.
    /// </summary>
    public class SortAdorner : Adorner
    {
        private static readonly Geometry AscendingGeometry = Geometry.Parse("M 0,4 L 4,0 L 8,4 Z");
        private static readonly Geometry DescendingGeometry = Geometry.Parse("M 0,0 L 8,0 L 4,4 Z");

        public SortAdorner(UIElement element, ListSortDirection direction) : base(element)
        {
            Direction = direction;
            IsHitTestVisible = false;
        }

        public ListSortDirection Direction { get; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Size size = AdornedElement.RenderSize;
            if (size.Width < 20)
                return;

            drawingContext.PushTransform(new TranslateTransform(size.Width - 12, (size.Height - 4) / 2));
            drawingContext.DrawGeometry(Brushes.Black, null, Direction == ListSortDirection.Ascending ? AscendingGeometry : DescendingGeometry);
            drawingContext.Pop();
        }
    }
}
