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
            var panel = new FrameworkElementFactory(typeof(DockPanel));

            var buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.AppendChild(CreateButton(IncreaseButtonName, "\u25B2"));
            buttons.AppendChild(CreateButton(DecreaseButtonName, "\u25BC"));
            panel.AppendChild(buttons);

            // The last child fills the rest of the panel.
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(content);

            var template = new ControlTemplate(typeof(ButtonSpinner)) { VisualTree = panel };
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
