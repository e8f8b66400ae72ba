using System;
using System.Diagnostics;

namespace FileInfoIO
{
    /// <summary>
    /// The options of one file-info query: which file or folder to report on, how much detail
    /// (Information 1 to 4) and the switches of the command-line form (-a, -e, -o, -h, -?).
    /// InfoOpener reads them, and the file-info windows fill them in by hand.
    /// </summary>
    public class FileInfoReaderOptions
    {
        /// <summary>
        /// Folder holding the recording files. InfoOpener.GetDataPath replaces it with the current
        /// directory unless the program runs under one of the two debugger hosts.
        /// </summary>
        public string DataPath { get; set; }

        /// <summary>
        /// Recording file name, with its extension (e.g. "rec.msrs").
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Extension to list with PrintAll (-e), e.g. ".msrs".
        /// </summary>
        public string FileExtension { get; set; }

        /// <summary>
        /// Requested output form (-o); null when not given.
        /// </summary>
        public string OutputType { get; set; }

        /// <summary>
        /// Level of detail, 1 (least) to 4 (all fields).
        /// </summary>
        public int Information { get; set; }

        /// <summary>
        /// Lists every recording below DataPath (-a).
        /// </summary>
        public bool PrintAll { get; set; }

        /// <summary>
        /// Reports on a whole folder instead of one file.
        /// </summary>
        public bool Directory { get; set; }

        /// <summary>
        /// -h: print the help text.
        /// </summary>
        public bool Help { get; set; }

        /// <summary>
        /// -?: print the help text.
        /// </summary>
        public bool Help2 { get; set; }

        /// <summary>
        /// Writes trace lines to the console.
        /// </summary>
        public bool Debug { get; set; }

        /// <summary>
        /// Name of the process the program runs in, e.g. "msvsmon" under the remote debugger.
        /// </summary>
        public string WhereProgramWasExecuted { get; }

        public FileInfoReaderOptions()
        {
            Information = 1;
            WhereProgramWasExecuted = GetProcessName();
        }

        private static string GetProcessName()
        {
            try
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    return process.ProcessName;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
