// Stand-in for the missing Branelor.DataInterface library: only the members this program calls.
using System;
using System.Collections.Generic;
using Branelor.DeviceTools;

namespace Branelor.DataInterface
{
    /// <summary>
    /// What the recorder wrote about a recording as a whole: its GUID, when it ran, when data came
    /// in, the device, the layout kind and the history of re-recordings. Times of data are in
    /// microseconds from the start of the recording.
    /// </summary>
    public class DataFileInfo
    {
        public Guid FileGuid { get; set; }

        public DateTime DateTimeRecorderStart { get; set; }

        public DateTime DateTimeRecorderStop { get; set; }

        public DateTime DateTimeFirstRecordedData { get; set; }

        public DateTime DateTimeLastRecordedData { get; set; }

        public long TimeOffsetFirstRecordedData { get; set; }

        public long TimeOffsetLastRecordedData { get; set; }

        public DeviceID DeviceID { get; set; }

        public string SoftwareVersion { get; set; } = string.Empty;

        public string DataSource { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string CultureName { get; set; } = string.Empty;

        /// <summary>
        /// Wells of a multiwell plate (6, 9, 24, ...); 0 for a single MEA.
        /// </summary>
        public int MultiwellType { get; set; }

        /// <summary>
        /// Number of multi-linear (wireless) headstages; 0 when the layout is not multi-linear.
        /// </summary>
        public int MultiLinearType { get; set; }

        public bool W2100MultiWell { get; set; }

        /// <summary>
        /// True when all arrays are in one data file; false when each array has its own
        /// (base name + "_" + array name + extension).
        /// </summary>
        public bool AllInOneFile { get; set; } = true;

        public Guid StartTriggerStreamGuid { get; set; }

        public Guid StopTriggerStreamGuid { get; set; }

        public List<ReRecordingInfo> ReRecordingInfos { get; set; } = new List<ReRecordingInfo>();

        public bool IsMultiLinearLayout()
        {
            return MultiLinearType > 0;
        }
    }
}
