// Stand-in for the missing Branelor.DataInterface library: only the members this program calls.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CaldaNor;

namespace Branelor.DataInterface
{
    /// <summary>
    /// Opens the settings files (.msrs) of the recordings in a data folder. File names may be given
    /// with or without the extension, absolute or relative to the data folder.
    /// </summary>
    public class SettingsFileHandler
    {
        /// <summary>
        /// Extension of the settings file (without dot).
        /// </summary>
        public static string SettingsExtension
        {
            get { return "msrs"; }
        }

        public SettingsFileHandler(string pathToDataFiles, string pathToConfigFiles)
        {
            PathToDataFiles = pathToDataFiles ?? string.Empty;
            PathToConfigFiles = pathToConfigFiles ?? string.Empty;
        }

        internal string PathToDataFiles { get; }

        internal string PathToConfigFiles { get; }

        /// <summary>
        /// Reads a settings file. With <paramref name="checkDataFiles"/> the call also fails when a
        /// data file the settings name is missing. A missing settings file fails with a message that
        /// starts with "Could not find".
        /// </summary>
        public ResultTuple OpenSettingsFile(string fileName, out StreamSettingsPersistent settings, bool checkDataFiles, out ExperimentSettingsInfo experimentSettingsInfo)
        {
            settings = null;
            experimentSettingsInfo = null;

            string path = GetSettingsFilePath(fileName);
            if (!File.Exists(path))
            {
                return ResultTuple.CreateFailTuple("Could not find settings file " + path);
            }

            try
            {
                StreamSettingsPersistent read = SettingsXml.FromDocument(XDocument.Load(path), out ExperimentSettingsInfo experiment);
                read.SettingsFilePath = path;
                read.ExperimentSettingsInfo = experiment;

                if (checkDataFiles)
                {
                    string missing = read.GetDataFilePaths().FirstOrDefault(f => !File.Exists(f));
                    if (missing != null)
                    {
                        return ResultTuple.CreateFailTuple("Could not find data file " + missing);
                    }
                }

                settings = read;
                experimentSettingsInfo = experiment;
                return ResultTuple.CreateOkTuple();
            }
            catch (Exception e)
            {
                return ResultTuple.CreateFailTuple(e.Message);
            }
        }

        /// <summary>
        /// The name of the file a recording was first recorded as: the original file of its first
        /// re-recording step, or its own name. <paramref name="originalFileName"/> stays as it is when
        /// the settings cannot be read.
        /// </summary>
        public ResultTuple GetOriginalFileName(string fileName, ref string originalFileName)
        {
            ResultTuple result = OpenSettingsFile(fileName, out StreamSettingsPersistent settings, false, out _);
            if (!result.IsOK())
            {
                return result;
            }

            ReRecordingInfo first = settings.RecorderDataFileSettings.ReRecordingInfos.FirstOrDefault(r => !string.IsNullOrEmpty(r.OriginalFileName));
            originalFileName = first != null ? first.OriginalFileName : Path.GetFileNameWithoutExtension(settings.SettingsFilePath);
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Writes the settings file of a recording (the writer of the data file calls this when it
        /// closes the file).
        /// </summary>
        internal static void WriteSettingsFile(string path, StreamSettingsPersistent settings, ExperimentSettingsInfo experiment)
        {
            SettingsXml.ToDocument(settings, experiment).Save(path);
            settings.SettingsFilePath = path;
            settings.ExperimentSettingsInfo = experiment;
        }

        /// <summary>
        /// Full path of a settings file: relative names count from the data folder, and the
        /// extension is added when missing.
        /// </summary>
        private string GetSettingsFilePath(string fileName)
        {
            string path = Path.IsPathRooted(fileName ?? string.Empty) ? fileName : Path.Combine(PathToDataFiles, fileName ?? string.Empty);
            if (!path.EndsWith("." + SettingsExtension, StringComparison.OrdinalIgnoreCase))
            {
                path += "." + SettingsExtension;
            }
            return Path.GetFullPath(path);
        }
    }
}
