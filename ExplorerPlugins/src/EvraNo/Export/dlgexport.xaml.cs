using System.Windows;

namespace ExplorerPlugins.EvraNo.Export
{
    using System.ComponentModel;

    /// <summary>
    /// Interaction logic for DlgExport.xaml
    /// </summary>
    public partial class DlgExport
    {
        #region Construction / Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="DlgExport"/> class.
        /// </summary>
        public DlgExport()
        {
            this.InitializeComponent();
        }

        #endregion
        /// <summary>
        /// Vetoes closing while an export is running, because ShowMessageExporting clears
        /// IsExportActionEnabled until HideMessageExporting sets it again. With any other
        /// DataContext the window always closes.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (this.DataContext is DlgExportViewModel dataContextModel)
            {
                e.Cancel = !dataContextModel.IsExportActionEnabled;
            }
        }
    }
}
