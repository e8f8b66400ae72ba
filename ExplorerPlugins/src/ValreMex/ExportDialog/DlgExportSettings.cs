namespace ExplorerPlugins.ValreMex.ExportDialog
{
    /// <summary>
    /// The choices of the raw data explorer's event related export dialog, kept by the explorer's
    /// view model from one opening of the dialog to the next.
    /// </summary>
    public class DlgExportSettings
    {
        public EnExportMethod ExportMethod { get; set; } = EnExportMethod.AroundEvents;

        /// <summary>
        /// Time exported before each (first) event, in ms.
        /// </summary>
        public double PreTimeInMs { get; set; } = 100;

        /// <summary>
        /// Time exported after each (second) event, in ms.
        /// </summary>
        public double PostTimeInMs { get; set; } = 100;

        /// <summary>
        /// Paired events: the longest time from the first event to its partner, in ms.
        /// </summary>
        public double TimeoutInMs { get; set; } = 1000;

        /// <summary>
        /// Display names of the events chosen last; empty when none was chosen.
        /// </summary>
        public string EventName1 { get; set; } = string.Empty;

        public string EventName2 { get; set; } = string.Empty;
    }
}
