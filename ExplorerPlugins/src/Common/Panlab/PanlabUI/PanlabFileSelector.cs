/*
 * Shows the SMART event file selection dialog modally and reports OK only when it closes with a
 * true result. A cancel, or closing without a result, gives a fail status.
 */
using ExplorerPlugins.Common.OpenFileDlg;
using CaldaNor;

namespace ExplorerPlugins.Common.Panlab.PanlabUI
{
    public class PanlabFileSelector
    {
        public static ResultTuple SelectSmartEventFiles(PanlabSmartEventFiles eventFiles)
        {
            var selector = new DlgSelectSmartEventFiles(new DlgSelectSmartEventFilesViewModel(eventFiles));
            return selector.ShowDialog() == true ? ResultTuple.CreateOkTuple() : ResultTuple.CreateFailTuple("Selection of SMART event files canceled");
        }
    }
}
