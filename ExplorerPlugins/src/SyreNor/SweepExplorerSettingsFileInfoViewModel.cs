/*
 * Settings-file entry for the sweep dialog that is selectable when it has sweeps or averages.
 */
using Branelor.DataInterface;
using GalteLio.Persistence;

namespace ExplorerPlugins.SyreNor
{
	public class SweepExplorerSettingsFileInfoViewModel : SettingsFileInfoViewModel
	{
		public bool IsSelectable
		{
			get { return HasSweeps || HasAverages; }
		}

		public SweepExplorerSettingsFileInfoViewModel(SettingsFileInfo info) : base(info)
		{
		}
	}
}
