/*
 * Code-behind of the modal options dialog; clicking OK sets DialogResult to true, which closes the
 * window and reports acceptance.
 */
using System.Windows;

namespace AnalyzerMain.OptionsDialog {
    /// <summary>
    /// Interaction logic for DlgOptions.xaml
    /// </summary>
    public partial class DlgOptions : Window {
        public DlgOptions() {
            InitializeComponent();
        }

        #region Private Methods
        private void BtnOK_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }
        #endregion
    }
}
