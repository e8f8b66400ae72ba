using Branelor.DataInterface;
using ExplorerPlugins.ValreMex;
using GalteLio.Persistence;

namespace ExplorerPlugins.Common.OpenFileDlg
{
    /// <summary>
    /// Open file dialog view model of the raw data explorer: lists the recordings with raw data
    /// streams.
    /// </summary>
    public class RawDataDlgOpenFileViewModel : DlgOpenFileViewModel
    {
        public RawDataDlgOpenFileViewModel()
        {
            // only required for the windows designer
        }

        public RawDataDlgOpenFileViewModel(string dataFilePath, string configFilePath, DlgOpenFile dlg, bool isCampden, bool isPanlab)
            : base(dataFilePath, configFilePath, dlg, EnExplorerType.RawDataExplorer, isCampden, isPanlab)
        {
        }

        /// <summary>
        /// Entries tell whether the recording has data the raw data explorer can show.
        /// </summary>
        protected override SettingsFileInfoViewModel GetSettingsFileInfoViewModel(SettingsFileInfo info)
        {
            return new RawDataExplorerSettingsFileInfoViewModel(info);
        }
    }
}
