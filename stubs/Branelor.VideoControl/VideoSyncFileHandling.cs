// Stand-in for the missing Branelor.VideoControl library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using CaldaNor;

namespace Branelor.VideoControl.Sync
{
    /// <summary>
    /// Header of a video sync file: the GUID of the recording the videos belong to.
    /// </summary>
    public class VideoSyncFileHeader
    {
        public Guid FileGuid { get; set; }
    }

    /// <summary>
    /// Content of a video sync file (.msrv): the recording GUID and the video files recorded with it.
    /// </summary>
    public class VideoSyncFile
    {
        public VideoSyncFileHeader Header { get; set; }

        public List<string> VideoFileNames { get; set; } = new List<string>();
    }

    /// <summary>
    /// Reads video sync files. The stand-in format is plain XML:
    /// &lt;VideoSync&gt;&lt;Header FileGuid="..."/&gt;&lt;VideoFile&gt;name.mp4&lt;/VideoFile&gt;...&lt;/VideoSync&gt;
    /// </summary>
    public static class VideoSyncFileHandling
    {
        public static ResultTuple Read(string fileName, out VideoSyncFile videoSyncFile)
        {
            videoSyncFile = null;
            if (!File.Exists(fileName))
            {
                return ResultTuple.CreateFailTuple("Could not find video sync file " + fileName);
            }

            try
            {
                XElement root = XDocument.Load(fileName).Root;
                if (root == null || root.Name.LocalName != "VideoSync")
                {
                    return ResultTuple.CreateFailTuple("Not a video sync file: " + fileName);
                }

                XElement header = root.Element("Header");
                if (header == null || header.Attribute("FileGuid") == null)
                {
                    return ResultTuple.CreateFailTuple("Video sync file has no header: " + fileName);
                }

                var file = new VideoSyncFile
                {
                    Header = new VideoSyncFileHeader { FileGuid = Guid.Parse(header.Attribute("FileGuid").Value) }
                };
                foreach (XElement video in root.Elements("VideoFile"))
                {
                    file.VideoFileNames.Add(video.Value);
                }

                videoSyncFile = file;
                return ResultTuple.CreateOkTuple();
            }
            catch (Exception e)
            {
                return ResultTuple.CreateFailTuple(e.Message);
            }
        }
    }
}
