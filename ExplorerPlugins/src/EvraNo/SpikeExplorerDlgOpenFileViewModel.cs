using ExplorerPlugins.Common.OpenFileDlg;

namespace ExplorerPlugins.EvraNo
{
    /// <summary>
    /// Specialized open file dialog view model for the SpikeExplorer.
    /// </summary>
    public class SpikeExplorerDlgOpenFileViewModel : DlgOpenFileViewModel
    {
        /// <summary>
        /// Create a new instance of this view model.
        /// </summary>
        public SpikeExplorerDlgOpenFileViewModel()
        {
            // only required for the windows designer
        }

        /// <summary>
        /// Create a new instance of this view model.
        /// </summary>
        /// <param name="dataFilePath">The selected file path.</param>
        /// <param name="configFilePath">The path to the selected configuration or empty if no one was selected.</param>
        /// <param name="dlg">The data object of the dialog.</param>
        /// <param name="isCampden">True if Campden.</param>
        /// <param name="isPanlab">True if Panlab.</param>
        public SpikeExplorerDlgOpenFileViewModel(string dataFilePath, string configFilePath, DlgOpenFile dlg, bool isCampden, bool isPanlab)
            : base(dataFilePath, configFilePath, dlg, EnExplorerType.SpikeExplorer, isCampden, isPanlab)
        {
        }

        /// <summary>
        /// Return the view model of the settings file info.
        /// </summary>
        /// <param name="info">The settings file info</param>
        /// <returns>The view model of the settings file info.</returns>
        protected override GalteLio.Persistence.SettingsFileInfoViewModel GetSettingsFileInfoViewModel(Branelor.DataInterface.SettingsFileInfo info)
        {
            // Returns the SpikeExplorer subtype so the dialog's entries have IsSelectable, which
            // is based on spike data.
            return new SpikeExplorerSettingsFileInfoViewModel(info);
        }
    }
}
