/*
 * Holds the two export choices, column layout and event-duration mode; the default constructor
 * picks a single column with separate start and stop times.
 */
namespace ExplorerPlugins.EvraNo.Export
{
    public class ExportSettings
    {
        public enExportColumnLayout ExportColumnLayout { get; set; }
        public enExportEventDuration ExportDuration { get; set; }

        public ExportSettings()
        {
            this.ExportColumnLayout = enExportColumnLayout.SingleColumn;
            this.ExportDuration = enExportEventDuration.StartStop;
        }
        public ExportSettings(enExportColumnLayout layout, enExportEventDuration duration)
        {
            this.ExportColumnLayout = layout;
            this.ExportDuration = duration;

        }
    }
}
