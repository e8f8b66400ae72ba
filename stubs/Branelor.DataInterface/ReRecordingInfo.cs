// Stand-in for the missing Branelor.DataInterface library: only the members this program calls.
using System;

namespace Branelor.DataInterface
{
    /// <summary>
    /// One step in the history of a recording that was explored and recorded again: which explorer
    /// read which original file over which time window. A recorder writes the list into the
    /// settings file of the new recording (DataFileInfo.ReRecordingInfos).
    /// </summary>
    public class ReRecordingInfo
    {
        public string ExplorerName { get; set; } = string.Empty;

        public string OriginalFileName { get; set; } = string.Empty;

        public string SoftwareVersion { get; set; } = string.Empty;

        public DateTime DateTimeRecorderStart { get; set; }

        public DateTime DateTimeRecorderStop { get; set; }

        /// <summary>
        /// Time of the first recorded sample in the original file, in microseconds.
        /// </summary>
        public long TimeOffsetFirstRecordedData { get; set; }

        /// <summary>
        /// Time of the last recorded sample in the original file, in microseconds.
        /// </summary>
        public long TimeOffsetLastRecordedData { get; set; }

        public long ExplorerStartTime { get; set; }

        public long ExplorerStopTime { get; set; }

        public long ExplorerTimeWindowStart { get; set; }

        public long ExplorerTimeWindowStop { get; set; }

        public bool IsExplorerTimeWindowUsed { get; set; }

        public ReRecordingInfo Copy()
        {
            return (ReRecordingInfo)MemberwiseClone();
        }
    }
}
