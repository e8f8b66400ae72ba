using System.Windows;

namespace ExplorerPlugins.Common.OpenFileDlg
{
    /// <summary>
    /// Chooses the Panlab SMART report files and videos of a recording; OK applies the choice.
    /// </summary>
    public partial class DlgSelectSmartEventFiles : Window
    {
        public DlgSelectSmartEventFiles(DlgSelectSmartEventFilesViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            ((DlgSelectSmartEventFilesViewModel)DataContext).Apply();
            DialogResult = true;
        }
    }
}
