/*
 * Marks a wrapped settings file info selectable when the base reports electrode raw data, filter
 * data or cross-channel data, and not selectable otherwise.
 */
using GalteLio.Persistence;

namespace ExplorerPlugins.ValreMex
{
    public class RawDataExplorerSettingsFileInfoViewModel : SettingsFileInfoViewModel
    {
        public bool IsSelectable
        {
            get
            {
                return base.HasElectrodeRawData || base.HasFilterData || base.HasCrossChannelData;
            }
        }
        public RawDataExplorerSettingsFileInfoViewModel(Branelor.DataInterface.SettingsFileInfo info) : base(info)
        {
        }
    }
}
