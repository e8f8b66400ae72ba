// Stand-in for the missing Extended WPF Toolkit (Xceed): only the members this program calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>
    /// Builds the default look of <see cref="ButtonSpinner"/>: the content on the left, a column with
    /// an up and a down repeat button on the right.
    /// </summary>
    internal static class SpinnerTemplate
    {
        public const string IncreaseButtonName = "PART_IncreaseButton";
        public const string DecreaseButtonName = "PART_DecreaseButton";

        public static ControlTemplate Create()
        {
            var grid = new FrameworkElementFactory(typeof(Grid));
            var contentColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
            contentColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Star));
            var buttonColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
            buttonColumn.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
            grid.AppendChild(contentColumn);
            grid.AppendChild(buttonColumn);

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            grid.AppendChild(content);

            var buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.SetValue(Grid.ColumnProperty, 1);
            buttons.AppendChild(CreateButton(IncreaseButtonName, "\u25B2"));
            buttons.AppendChild(CreateButton(DecreaseButtonName, "\u25BC"));
            grid.AppendChild(buttons);

            var template = new ControlTemplate(typeof(ButtonSpinner)) { VisualTree = grid };
            template.Seal();
            return template;
        }

        private static FrameworkElementFactory CreateButton(string name, string arrow)
        {
            var button = new FrameworkElementFactory(typeof(RepeatButton), name);
            button.SetValue(ContentControl.ContentProperty, arrow);
            button.SetValue(Control.FontSizeProperty, 7.0);
            button.SetValue(Control.PaddingProperty, new Thickness(2, 0, 2, 0));
            return button;
        }
    }
}
