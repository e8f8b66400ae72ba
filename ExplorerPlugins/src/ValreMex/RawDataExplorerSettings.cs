using AlvaLio.ExplorerDisplay;
using BranelorSDK.Utilities;

namespace ExplorerPlugins.ValreMex
{
    /// <summary>
    /// The configuration class for all components used in this application. It is the persistent class for the application configuration,for saving it into and loading it from a xml file.
    /// </summary>
    public class RawDataExplorerSettings : ExplorerSettingsWithEvents
    {
        /// <summary>
        /// Gets and sets the ExplorerDataDisplaySettings property value.
        /// </summary>
        public AlvaLio.ExplorerDisplay.ExplorerDataDisplaySettings ExplorerDataDisplaySettings { get; set; }
        /// <summary>
        /// Constructs a new RawDataExplorerSettings instance.
        /// </summary>
        public RawDataExplorerSettings()
        {
            // Creates the display settings up front so a fresh instance never holds null there.
            this.ExplorerDataDisplaySettings = new ExplorerDataDisplaySettings();
        }
        /// <summary>
        /// Returns XML string that represents settings in the xml format and contains elements comments.
        /// </summary>
        /// <returns></returns>
        public override string GetXmlString()
        {
            // Serialises the whole instance with YaxSerialization, so public properties added here
            // also end up in the saved XML.
            return YaxSerialization.ToXmlString(this);
        }
    }
}
