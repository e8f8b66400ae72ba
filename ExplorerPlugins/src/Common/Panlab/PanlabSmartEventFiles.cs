using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ExplorerPlugins.Common.Panlab
{
    /// <summary>
    /// One SMART report file chosen for a headstage, and which of its trials are shown.
    /// </summary>
    public class PanlabSmartEventFileInfo
    {
        public string Filename { get; set; } = string.Empty;

        public string FilePath { get; set; } = string.Empty;

        /// <summary>
        /// The trial shown when AllTrials is false; trials count from 1.
        /// </summary>
        public int TrialID { get; set; }

        public bool AllTrials { get; set; }

        /// <summary>
        /// Set when the file was checked as a SMART report of the expected type.
        /// </summary>
        public bool IsValid { get; set; }

        internal PanlabSmartEventFileInfo Copy()
        {
            return (PanlabSmartEventFileInfo)MemberwiseClone();
        }
    }

    /// <summary>
    /// The SMART report files and the video of one headstage (or array).
    /// </summary>
    public class PanlabSmartEventFile
    {
        public List<PanlabSmartEventFileInfo> FileInfos { get; set; } = new List<PanlabSmartEventFileInfo>();

        /// <summary>
        /// Video of this headstage, relative to PanlabSmartEventFiles.VideoFilePath (or absolute).
        /// </summary>
        public string VideoFilename { get; set; } = string.Empty;

        public bool HasValidEventFiles => FileInfos.Any(f => f.IsValid);

        internal PanlabSmartEventFile Copy()
        {
            return new PanlabSmartEventFile
            {
                FileInfos = FileInfos.Select(f => f.Copy()).ToList(),
                VideoFilename = VideoFilename
            };
        }
    }

    /// <summary>
    /// The Panlab SMART event files of a recording, per headstage serial number (or array name),
    /// with the folders of the report files and videos.
    /// </summary>
    public class PanlabSmartEventFiles
    {
        public Dictionary<string, PanlabSmartEventFile> SmartEventFiles { get; set; } = new Dictionary<string, PanlabSmartEventFile>();

        public string VideoFilePath { get; set; } = string.Empty;

        public string EventDataFilePath { get; set; } = string.Empty;

        /// <summary>
        /// File Guid of the recording the selection belongs to.
        /// </summary>
        public Guid DataFileGuid { get; set; }

        public bool HasValidEventFiles(string headstage)
        {
            return !string.IsNullOrEmpty(headstage) && SmartEventFiles.TryGetValue(headstage, out PanlabSmartEventFile file) && file.HasValidEventFiles;
        }

        public bool HasValidVideoFiles()
        {
            return GetValidVideoFilenames().Count > 0;
        }

        /// <summary>
        /// Full paths of the headstages' videos that exist, in headstage order.
        /// </summary>
        public List<string> GetValidVideoFilenames()
        {
            var videos = new List<string>();
            foreach (PanlabSmartEventFile file in SmartEventFiles.Values)
            {
                if (string.IsNullOrEmpty(file.VideoFilename))
                {
                    continue;
                }

                string path = Path.Combine(VideoFilePath ?? string.Empty, file.VideoFilename);
                if (File.Exists(path) && !videos.Contains(path))
                {
                    videos.Add(path);
                }
            }

            return videos;
        }

        public PanlabSmartEventFiles Copy()
        {
            return new PanlabSmartEventFiles
            {
                SmartEventFiles = SmartEventFiles.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Copy()),
                VideoFilePath = VideoFilePath,
                EventDataFilePath = EventDataFilePath,
                DataFileGuid = DataFileGuid
            };
        }
    }
}
