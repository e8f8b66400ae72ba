// Stand-in for the missing Campden data handling library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiEvent;

namespace CampdenDataHandling
{
    /// <summary>
    /// Finds the ABET file and video of a recording and lists the event names of an ABET file.
    /// </summary>
    public static class AbetFileHandling
    {
        private const string AbetExtension = "*.abet";

        /// <summary>
        /// The distinct marker names in the order they first appear.
        /// </summary>
        public static List<string> GetCampdenEventNames(Events events)
        {
            return events.GetMarkers().Select(m => m.Name).Distinct().ToList();
        }

        /// <summary>
        /// Looks in the ABET folder and then in the data folder for an ABET file whose session
        /// identifier names the recording (fileGuid). When found, sessionIdentifier and abetFilename
        /// are set, and videoFilename when the session's video exists (in its stored folder or in the
        /// video folder). selectAbetFile / selectVideoFile tell whether the user still has to choose
        /// the ABET file / the video.
        /// </summary>
        public static void CheckIfAbetFileIsFound(Guid fileGuid, string pathToDataFiles, string abetFileDirectory, string videoFileDirectory,
            ref CampdenSessionIdentifier sessionIdentifier, ref string abetFilename, ref string videoFilename, ref bool selectAbetFile, ref bool selectVideoFile)
        {
            bool found = false;
            foreach (string directory in new[] { abetFileDirectory, pathToDataFiles })
            {
                if (found || string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                {
                    continue;
                }

                foreach (string file in Directory.GetFiles(directory, AbetExtension))
                {
                    CampdenSessionIdentifier candidate;
                    try
                    {
                        candidate = new CampdenSessionIdentifier(Events.FromFile(file).SessionIdentifier);
                    }
                    catch (Exception ex) when (ex is IOException || ex is FormatException || ex is UnauthorizedAccessException)
                    {
                        continue;
                    }

                    if (candidate.IsValid && candidate.Guid == fileGuid)
                    {
                        candidate.AbetFilename = file;
                        sessionIdentifier = candidate;
                        abetFilename = file;
                        found = true;
                        break;
                    }
                }
            }

            if (found && !string.IsNullOrEmpty(sessionIdentifier.VideoFilename))
            {
                foreach (string directory in new[] { sessionIdentifier.PathToVideoFiles, videoFileDirectory })
                {
                    if (string.IsNullOrEmpty(directory))
                    {
                        continue;
                    }

                    string candidate = Path.Combine(directory, sessionIdentifier.VideoFilename);
                    if (File.Exists(candidate))
                    {
                        videoFilename = candidate;
                        break;
                    }
                }
            }

            selectAbetFile = string.IsNullOrEmpty(abetFilename);
            selectVideoFile = string.IsNullOrEmpty(videoFilename);
        }
    }
}
