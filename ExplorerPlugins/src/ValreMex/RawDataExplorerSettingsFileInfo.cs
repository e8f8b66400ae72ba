/*
 * Forwards both file extensions unchanged to the base constructor and adds no members of its own.
 */
namespace ExplorerPlugins.ValreMex
{
    public class RawDataExplorerSettingsFileInfo : Branelor.DataInterface.SettingsFileInfo
    {
        public RawDataExplorerSettingsFileInfo(string settingsFileExtension, string rawDataFileExtension) : base(settingsFileExtension, rawDataFileExtension)
        {
        }
    }
}
