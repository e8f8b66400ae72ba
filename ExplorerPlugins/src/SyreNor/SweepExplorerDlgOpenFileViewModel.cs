/*
 * Adapts the shared open-file dialog view model to sweep data: the full constructor fixes the
 * explorer type to SweepExplorer, and settings entries get the sweep-specific view model.
 */
using ExplorerPlugins.Common.OpenFileDlg;
using GalteLio.Persistence;
using Branelor.DataInterface;

namespace ExplorerPlugins.SyreNor
{
	public class SweepExplorerDlgOpenFileViewModel : DlgOpenFileViewModel
	{
		public SweepExplorerDlgOpenFileViewModel()
		{
		}

		public SweepExplorerDlgOpenFileViewModel(string dataFilePath, string configFilePath, DlgOpenFile dlg, bool isCampden, bool isPanlab)
			: base(dataFilePath, configFilePath, dlg, EnExplorerType.SweepExplorer, isCampden, isPanlab)
		{
		}

		protected override SettingsFileInfoViewModel GetSettingsFileInfoViewModel(SettingsFileInfo info)
		{
			// Each info is wrapped anew, so its selectability depends on its sweep and average
			// flags.
			return new SweepExplorerSettingsFileInfoViewModel(info);
		}
	}
}
