namespace AnalyzerMain.AboutDialog
{
    /// <summary>
    /// What the about dialog shows. The values are set before the dialog gets this as its
    /// DataContext, so they raise no change notification.
    /// </summary>
    public class DlgAboutViewModel
    {
        public string ProgramName { get; set; }

        /// <summary>
        /// Empty for the standard edition.
        /// </summary>
        public string Edition { get; set; } = string.Empty;

        public string ProgramVersion { get; set; }

        public string ProcessorArchitecture { get; set; }
    }
}
