/*
 * Code-behind for a dialog window: clicking OK sets DialogResult to true, which closes a window
 * opened with ShowDialog.
 */
using System.Windows;

namespace AlvaLio.SweepsDisplay
{
    /// <summary>
    /// Interaction logic for ChannelNameDialog.xaml
    /// </summary>
    public partial class ChannelNameDialog : Window
    {
        public ChannelNameDialog()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
