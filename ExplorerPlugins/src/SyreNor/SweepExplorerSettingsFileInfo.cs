/*
 * Sweep-specific settings file descriptor that only forwards both file extensions to the base
 * class.
 */
using Branelor.DataInterface;

namespace ExplorerPlugins.SyreNor
{
	public class SweepExplorerSettingsFileInfo : SettingsFileInfo
	{
		public SweepExplorerSettingsFileInfo(string settingsFileExtension, string rawDataFileExtension) : base(settingsFileExtension, rawDataFileExtension)
		{
		}
	}
}
