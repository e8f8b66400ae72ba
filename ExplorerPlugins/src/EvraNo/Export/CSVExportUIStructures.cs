/*
 * Choices for column layout and for how event duration is exported.
 */
namespace ExplorerPlugins.EvraNo.Export
{
    public enum enExportColumnLayout
    {
        SingleColumn,
        GroupedByEvent
    }
    
    public enum enExportEventDuration
    {
        StartStop,
        Duration
    }
}
