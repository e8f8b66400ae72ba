using System.ComponentModel;
using System.Windows;

namespace ExplorerPlugins.ValreMex.ExportDialog
{
    /// <summary>
    /// The raw data explorer's event related export dialog.
    /// </summary>
    public partial class DlgExport : Window
    {
        public DlgExport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The dialog stays open while an export runs.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (DataContext is DlgExportViewModel viewModel)
            {
                e.Cancel = !viewModel.IsExportActionEnabled;
            }
        }
    }
}
