// Stand-in for the missing GalteLio persistence library: only the members this program calls.
using System;
using System.Linq;
using Branelor.DataInterface;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.Streams;
using WpfTools.MVVM;

namespace GalteLio.Persistence
{
    /// <summary>
    /// One recording in the open-file dialogs: the columns they show (file name, MEA name, multiwell
    /// type, duration, start, size), the folder they group by, and which kinds of data it holds. The
    /// MEA layout and the selected array are those of the recording's settings file info.
    /// </summary>
    public class SettingsFileInfoViewModel : ViewModelBase
    {
        public SettingsFileInfoViewModel(SettingsFileInfo settingsFileInfo)
        {
            SettingsFileInfo = settingsFileInfo ?? throw new ArgumentNullException(nameof(settingsFileInfo));
        }

        public SettingsFileInfo SettingsFileInfo { get; }

        /// <summary>
        /// Name of the recording without folder and extension.
        /// </summary>
        public string FileName => SettingsFileInfo.FileName;

        public string FileDirectory => SettingsFileInfo.PathToDataFiles;

        public string MeaName => SettingsFileInfo.MeaName;

        public int MultiwellType => SettingsFileInfo.MultiwellType;

        public string Duration => SettingsFileInfo.Duration;

        public DateTime Start => SettingsFileInfo.TimeRecorderStart;

        public string FileSize => SettingsFileInfo.FileSizeString;

        public MeaLayout MeaLayout
        {
            get => SettingsFileInfo.MeaLayout;
            set
            {
                SettingsFileInfo.MeaLayout = value;
                OnChanged();
            }
        }

        public int SelectedArrayIndex
        {
            get => SettingsFileInfo.SelectedArrayIndex;
            set
            {
                SettingsFileInfo.SelectedArrayIndex = value;
                OnChanged();
            }
        }

        public bool HasElectrodeRawData => SettingsFileInfo.HasElectrodeRawData;

        public bool HasFilterData => SettingsFileInfo.HasFilterData;

        public bool HasCrossChannelData => SettingsFileInfo.HasCrossChannelData;

        public bool HasSpikeCutouts => SettingsFileInfo.HasSpikeCutouts;

        public bool HasSpikeTimestamps => SettingsFileInfo.HasSpikeTimestamps;

        public bool HasSweeps => SettingsFileInfo.HasSweeps;

        /// <summary>
        /// Whether the recording holds a stream of sweep averages (read from its stream IDs).
        /// </summary>
        public bool HasAverages => SettingsFileInfo.StreamIDs?.Any(id => id.StreamType == EnStreamType.MC_RawDataAverager) == true;
    }
}
