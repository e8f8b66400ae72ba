// Stand-in for the missing Branelor.WebUpdate library: only the members this program calls.
using System.Windows;
using System.Windows.Controls;

namespace Branelor.WebUpdate.Dialog
{
    /// <summary>
    /// Tells which newer version the feed lists; "Download" closes it with true.
    /// </summary>
    public class NewVersionDialog : Window
    {
        public NewVersionDialog(WebUpdateSettings.enDialogStyle style, string productName, string currentVersion, string newVersion, string file)
        {
            Title = style == WebUpdateSettings.enDialogStyle.BranelorNewVersionFound ? "New version found" : "Update";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var download = new Button { Content = "Download", MinWidth = 75, Margin = new Thickness(2), IsDefault = true, IsEnabled = !string.IsNullOrEmpty(file) };
            download.Click += (s, e) => DialogResult = true;
            var close = new Button { Content = "Close", MinWidth = 75, Margin = new Thickness(2), IsCancel = true };

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            buttons.Children.Add(download);
            buttons.Children.Add(close);

            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = $"{productName} {newVersion} is available (installed: {currentVersion})." });
            panel.Children.Add(new TextBlock { Text = file, Margin = new Thickness(0, 5, 0, 0) });
            panel.Children.Add(buttons);
            Content = panel;
        }
    }
}
