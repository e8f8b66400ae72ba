// Stand-in for the missing GalteLio instrument management library: only the members this program calls.
namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// What the shell and the instrument control use of an explorer (a data source that reads a
    /// recording): whether a file is open, exploring the set interval, the data paths, and the name
    /// of the recording the open file was first recorded as.
    /// </summary>
    public interface IOfflineExplorer
    {
        bool IsFileOpen { get; }

        bool ReaderIsNull();

        void ExploreDataInterval();

        void SetDataPath(OfflineEplorerDataPaths dataPaths, OfflineExplorerOptions options);

        string GetOriginalFileName();
    }

    /// <summary>
    /// The folders an explorer reads from and exports to.
    /// </summary>
    public class OfflineEplorerDataPaths
    {
        public OfflineEplorerDataPaths(string rawDataFilePath, string campdenAbetDataPath, string campdenVideoDataPath,
            string panlabSmartEventsPath, string panlabVideoPath, string recorderDataPath)
        {
            RawDataFilePath = rawDataFilePath;
            CampdenAbetDataPath = campdenAbetDataPath;
            CampdenVideoDataPath = campdenVideoDataPath;
            PanlabSmartEventsPath = panlabSmartEventsPath;
            PanlabVideoPath = panlabVideoPath;
            RecorderDataPath = recorderDataPath;
        }

        /// <summary>
        /// Folder of the recordings the explorer opens.
        /// </summary>
        public string RawDataFilePath { get; }

        public string CampdenAbetDataPath { get; }

        public string CampdenVideoDataPath { get; }

        public string PanlabSmartEventsPath { get; }

        public string PanlabVideoPath { get; }

        /// <summary>
        /// Folder the recorder writes to; the explorers export there by default.
        /// </summary>
        public string RecorderDataPath { get; }
    }

    /// <summary>
    /// Program options an explorer follows.
    /// </summary>
    public class OfflineExplorerOptions
    {
        public OfflineExplorerOptions(bool isPanlabEnabled)
        {
            IsPanlabEnabled = isPanlabEnabled;
        }

        /// <summary>
        /// Whether Panlab SMART event files are offered when a recording is opened.
        /// </summary>
        public bool IsPanlabEnabled { get; }
    }

    /// <summary>
    /// A recorder instrument: the instrument control switches it on for an analysis run and passes
    /// on the folder it records into.
    /// </summary>
    public interface IRecorderInstrument
    {
        void EnableRecorder(bool enable);

        void RecorderDataFilePathChanged(string recorderDataFilePath);
    }
}
