using System.Linq;

namespace ExplorerPlugins.EvraNo
{
    /// <summary>
    /// Dispacher Event Args for updating the Spike Data in the <see cref="Fw.TileForms.RawData.RawDataTile"/> View.
    /// </summary>
    public class DispatcherSpikeDataEventArgs
    {
        /// <summary>
        /// The Start Point
        /// </summary>
        public long From { get; }

        /// <summary>
        /// The End Point.
        /// </summary>
        public long To { get; }

        /// <summary>
        /// Creates a instance of spikeEventArgs
        /// </summary>
        public DispatcherSpikeDataEventArgs(long from, long to)
        {
            // No check that from is at most to; the values are stored exactly as given, for the
            // range to update.
            From = from;
            To = to;
        }
    }
}
