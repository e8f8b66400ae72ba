using System.Windows;

namespace AnalyzerMain.AboutDialog
{
    /// <summary>
    /// Shows the program's name, edition, version and processor architecture (a DlgAboutViewModel
    /// as DataContext). OK closes it.
    /// </summary>
    public partial class DlgAbout : Window
    {
        public DlgAbout()
        {
            InitializeComponent();
        }
    }
}
