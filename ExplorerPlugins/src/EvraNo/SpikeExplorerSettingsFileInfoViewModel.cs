using Branelor.DataInterface;
using GalteLio.Persistence;

namespace ExplorerPlugins.EvraNo
{
    /// <summary>
    /// This view model class is the SpikeExplorer specialized implementation of the settings file info view model base class.
    /// </summary>
    public class SpikeExplorerSettingsFileInfoViewModel : SettingsFileInfoViewModel
    {
        /// <summary>
        /// Returns wether this info should be selectable or not.
        /// </summary>
        public bool IsSelectable
        {
            // An entry is selectable when its settings contain spike cutouts, spike timestamps or
            // both; settings with neither cannot be picked.
            get { return this.HasSpikeCutouts || this.HasSpikeTimestamps; }
        }

        /// <summary>
        /// Create a new instance of this view model.
        /// </summary>
        /// <param name="info">The settings file info.</param>
        public SpikeExplorerSettingsFileInfoViewModel(SettingsFileInfo info)
            : base(info)
        {
        }
    }
}
