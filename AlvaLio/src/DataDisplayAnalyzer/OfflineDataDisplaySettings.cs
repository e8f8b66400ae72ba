using YAXLib;
using BranelorSDK.Utilities;
using CaldaNor;

namespace AlvaLio.DataDisplayAnalyzer
{
    /// <summary>
    /// Settings for the offline view, serialized to and from XML with YAXLib.
    /// </summary>
    public class OfflineDataDisplaySettings:AnalyzerOverviewZoomDisplaySettings
    {
        public OfflineDataDisplaySettings()
        {
            // Version is written into the XML, so stored settings carry the schema level they were
            // saved with.
            Version = 1;
        }

        /// <summary>
        ///     Creates a new instance of <see cref="OfflineDataDisplaySettings" /> from the given xml string.
        /// </summary>
        /// <param name="xmlString">An xml string used to construct the OfflineDataDisplaySettings object.</param>
        /// <param name="settings">
        ///     If successful, holds a new instance of type <see cref="OfflineDataDisplaySettings" />;
        ///     otherwise null.
        /// </param>
        /// <returns>A result tuple, indicating the success of the operation.</returns>
        public static ResultTuple FromXmlString(string xmlString,
            out OfflineDataDisplaySettings settings)
        {
            // On failure settings is null and the result tuple reports the error.
            return YaxSerialization.FromXmlString(xmlString, out settings);
        }

        /// <summary>
        ///     Serializes the <see cref="OfflineDataDisplaySettings" />.
        /// </summary>
        /// <returns>An xml string containing the serialized OfflineDataDisplaySettings.</returns>
        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }
    }
}
