// Stand-in for the missing Branelor.DataInterface library: only the members this program calls.
using System;
using System.Collections.Generic;

namespace Branelor.DataInterface
{
    /// <summary>
    /// What a settings file tells about the experiment that made the recording: its description
    /// and the instruments it contained, each with its instance number.
    /// </summary>
    public class ExperimentSettingsInfo
    {
        public string Description { get; set; } = string.Empty;

        public List<Tuple<string, int>> Instruments { get; } = new List<Tuple<string, int>>();

        /// <summary>
        /// The instrument names with their instance numbers, in the order of the file.
        /// </summary>
        public List<Tuple<string, int>> GetInstrumentNames()
        {
            return new List<Tuple<string, int>>(Instruments);
        }
    }

    /// <summary>
    /// Names one recording file on disk (folder and file name), as handed to the mcd file handler.
    /// </summary>
    public class ExperimentFileInfo
    {
        public string FileName { get; set; } = string.Empty;

        public string FileDirectory { get; set; } = string.Empty;
    }
}
