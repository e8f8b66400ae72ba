// Stand-in for the missing Campden UI library: only the members this program calls.
using System;
using System.IO;
using CaldaNor;
using Microsoft.Win32;

namespace CampdenUI
{
    /// <summary>
    /// Asks the user for the ABET file and the video that belong to a recording.
    /// </summary>
    public static class CampdenFileSelector
    {
        /// <summary>
        /// Shows an open-file dialog for the ABET file (when selectAbetFile or forceSelection) and
        /// one for the video (when selectVideoFile or forceSelection). files holds the chosen ABET
        /// file and video (empty where none was asked for); cancelling a dialog fails.
        /// </summary>
        public static ResultTuple SelectCampdenFiles(string dataFileName, string fileName, string abetFileDirectory, string videoFileDirectory,
            bool selectAbetFile, bool selectVideoFile, bool forceSelection, out Tuple<string, string> files)
        {
            files = Tuple.Create(string.Empty, string.Empty);
            string abetFile = string.Empty;
            string videoFile = string.Empty;

            if (selectAbetFile || forceSelection)
            {
                abetFile = AskForFile("ABET file for " + fileName, "ABET Files (*.abet)|*.abet|All files (*.*)|*.*", abetFileDirectory ?? Path.GetDirectoryName(dataFileName));
                if (abetFile == null)
                {
                    return ResultTuple.CreateFailTuple("Selection of the ABET file canceled");
                }
            }

            if (selectVideoFile || forceSelection)
            {
                videoFile = AskForFile("Video for " + fileName, "Video Files (*.avi;*.mp4;*.wmv)|*.avi;*.mp4;*.wmv|All files (*.*)|*.*", videoFileDirectory ?? Path.GetDirectoryName(dataFileName));
                if (videoFile == null)
                {
                    return ResultTuple.CreateFailTuple("Selection of the video file canceled");
                }
            }

            files = Tuple.Create(abetFile, videoFile);
            return ResultTuple.CreateOkTuple();
        }

        private static string AskForFile(string title, string filter, string initialDirectory)
        {
            var dialog = new OpenFileDialog
            {
                Title = title,
                Filter = filter,
                CheckFileExists = true
            };
            if (!string.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory))
            {
                dialog.InitialDirectory = initialDirectory;
            }

            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
