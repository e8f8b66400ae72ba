using CaldaNor;
using Branelor.DataInterface;

namespace ExplorerPlugins.EvraNo
{
    /// <summary>
    /// Holds the information to a settings file, which is detected by the open file dialog.
    /// It contains additional information wether the settings support usable data.
    /// </summary>
    public class SpikeExplorerSettingsFileInfo : SettingsFileInfo
    {
        /// <summary>
        /// Create a new instance of the information container.
        /// </summary>
        /// <param name="settingsFileExtension">The usual settings file extension.</param>
        /// <param name="spikeDataFileExtension">The usual data file extension.</param>
        public SpikeExplorerSettingsFileInfo(string settingsFileExtension, string spikeDataFileExtension)
            : base(settingsFileExtension, spikeDataFileExtension)
        {
        }
    }
}
