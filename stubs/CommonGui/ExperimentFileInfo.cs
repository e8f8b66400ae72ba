// Stand-in for the missing CommonGui library: only the members this program calls.
using System;
using System.Windows.Media.Imaging;

namespace CommonGui
{
    /// <summary>
    /// One experiment setup file as the load dialog lists it.
    /// </summary>
    public class ExperimentFileInfo
    {
        public string FileName { get; set; }

        public string FileDirectory { get; set; }

        public string Description { get; set; }

        public string OriginalFileName { get; set; }

        public DateTime FileDate { get; set; }

        /// <summary>
        /// Picture of the diagram saved with the setup; null if there is none.
        /// </summary>
        public BitmapImage SetupBitmapImage { get; set; }
    }
}
