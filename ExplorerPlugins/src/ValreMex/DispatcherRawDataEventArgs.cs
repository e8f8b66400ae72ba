/*
 * Carries a From/To range of long values, fixed at construction because both setters are private.
 */
namespace ExplorerPlugins.ValreMex
{
    public class DispatcherRawDataEventArgs
    {
        public DispatcherRawDataEventArgs(long from, long to)
        {
            From = from;
            To = to;
        }

        public long From { get; private set; }

        public long To { get; private set; }
    }
}
