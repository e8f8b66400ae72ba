/*
 * Holds a pair of long values, From and To, fixed once the object is constructed.
 */
namespace ExplorerPlugins.SyreNor {
    public class DispatcherSweepDataEventArgs
    {
        public long From { get; }
        public long To { get; }

        public DispatcherSweepDataEventArgs(long from, long to)
        {
            From = from;
            To = to;
        }
    }
}
