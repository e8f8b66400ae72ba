/*
 * Holds the extension, directory, base file name and description for saving a setup, and derives a
 * shortened form of the directory.
 */
namespace AnalyzerMain.LoadSaveExperiment
{
    using WpfTools.MVVM;
    using CaldaNor;

    public class DlgSaveAnalyzerSetupViewModel : ViewModelBase
    {
        public string SetupFileExtension { get; set; }

        public string ExpSetupDirectory { get; set; }
        public string ShortenedPathToExpSetup
        {
            get
            {
                // Recomputed on every read, so it reflects the current ExpSetupDirectory.
                return StringTools.ShortenPathname(ExpSetupDirectory, 60);
            }
        }
        public string BaseFileName { get; set; }
        
        public string Description { get; set; }
    }
}
