// Stand-in for the missing Campden data handling library: only the members this program calls.
using System;
using System.IO;

namespace CampdenDataHandling
{
    /// <summary>
    /// Ties an ABET session file and its video to one recording (by the recording's file Guid). It is
    /// stored in the ABET file as a string "&lt;guid&gt;|&lt;video folder&gt;|&lt;video file name&gt;".
    /// </summary>
    public class CampdenSessionIdentifier
    {
        private const char Separator = '|';

        /// <summary>
        /// A session of the given recording; the video path is split into folder and file name.
        /// </summary>
        public CampdenSessionIdentifier(Guid guid, bool isValid, string abetFilename, string videoFilename)
        {
            Guid = guid;
            IsValid = isValid;
            AbetFilename = abetFilename ?? string.Empty;
            PathToVideoFiles = string.IsNullOrEmpty(videoFilename) ? string.Empty : Path.GetDirectoryName(videoFilename) ?? string.Empty;
            VideoFilename = string.IsNullOrEmpty(videoFilename) ? string.Empty : Path.GetFileName(videoFilename);
        }

        /// <summary>
        /// Parses a stored identifier; an empty or unreadable one gives an invalid identifier.
        /// </summary>
        public CampdenSessionIdentifier(string sessionIdentifier)
        {
            AbetFilename = string.Empty;
            PathToVideoFiles = string.Empty;
            VideoFilename = string.Empty;

            string[] parts = (sessionIdentifier ?? string.Empty).Split(Separator);
            if (Guid.TryParse(parts[0], out Guid guid) && guid != Guid.Empty)
            {
                Guid = guid;
                IsValid = true;
                PathToVideoFiles = parts.Length > 1 ? parts[1] : string.Empty;
                VideoFilename = parts.Length > 2 ? parts[2] : string.Empty;
            }
        }

        public Guid Guid { get; set; }

        public bool IsValid { get; }

        public string AbetFilename { get; set; }

        public string PathToVideoFiles { get; set; }

        public string VideoFilename { get; set; }

        /// <summary>
        /// The string stored in the ABET file; an invalid identifier gives an empty string, which
        /// frees the ABET file for another recording.
        /// </summary>
        public string GetSessionIdentifierString()
        {
            if (!IsValid)
            {
                return string.Empty;
            }

            return string.Join(Separator.ToString(), Guid.ToString(), PathToVideoFiles ?? string.Empty, VideoFilename ?? string.Empty);
        }
    }
}
