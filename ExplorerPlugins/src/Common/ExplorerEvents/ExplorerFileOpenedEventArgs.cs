/*
 * Event arguments carrying the multichannel instrument of an opened file; the reference is fixed
 * at construction.
 */
using BranelorSDK.Core.Instruments.Contracts;

namespace ExplorerPlugins.Common.ExplorerEvents
{
    public class ExplorerFileOpenedEventArgs
    {
        public IMultichannelSuiteInstrument Instrument { get; }

        public ExplorerFileOpenedEventArgs(IMultichannelSuiteInstrument instrument)
        {
            Instrument = instrument;
        }
    }
}
