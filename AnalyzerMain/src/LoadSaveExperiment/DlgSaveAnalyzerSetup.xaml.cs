using System.Windows;
using CommonGui;

namespace AnalyzerMain.LoadSaveExperiment
{
    /// <summary>
    /// Asks for the name and description of an experiment setup to be saved, through a
    /// DlgSaveAnalyzerSetupViewModel.
    /// </summary>
    public partial class DlgSaveAnalyzerSetup : Window, ISaveSetupDialog
    {
        private readonly DlgSaveAnalyzerSetupViewModel viewModel = new DlgSaveAnalyzerSetupViewModel();

        public DlgSaveAnalyzerSetup()
        {
            InitializeComponent();
        }

        public string BaseFileName
        {
            get { return viewModel.BaseFileName; }
        }

        public string Description
        {
            get { return viewModel.Description; }
        }

        /// <summary>
        /// The view model raises no change notification, so it becomes the DataContext only once
        /// its values are set.
        /// </summary>
        public bool? ShowSaveDialog(string directory, string baseFileName, string description, string extension)
        {
            viewModel.ExpSetupDirectory = directory;
            viewModel.BaseFileName = baseFileName;
            viewModel.Description = description;
            viewModel.SetupFileExtension = extension;
            DataContext = viewModel;

            if (Owner == null && Application.Current?.MainWindow != null && Application.Current.MainWindow != this && Application.Current.MainWindow.IsVisible)
            {
                Owner = Application.Current.MainWindow;
            }
            return ShowDialog();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
