using AlvaLio.Common;
using SciChart.Charting.Visuals;
using SciChart.Core.Framework;
using System.Windows;
using System.Windows.Threading;
using WpfTools.MVVM;
using Branelor.MeaConfigurations;

namespace AlvaLio.BurstAnalyzerDisplay
{
    /// <summary>
    /// Defines the ascii output format.
    /// </summary>
    public enum EnAsciiFormat
    {
        /// <summary>
        /// All parameters are written into one ascii file.
        /// </summary>
        AllInOneFile,
        /// <summary>
        /// Each parameter is written in its own file.
        /// </summary>
        OneFilePerParameter
    }
}
