/*
 * Names the explorer kinds: generic, raw data, spike and sweep.
 */
namespace ExplorerPlugins.Common.OpenFileDlg
{
    public enum EnExplorerType
    {
        Generic,
        RawDataExplorer,
        SpikeExplorer,
        SweepExplorer,
    }
}
