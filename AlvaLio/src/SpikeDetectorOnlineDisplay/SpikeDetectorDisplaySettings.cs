using System.Xml;
using System.Xml.Linq;
using BranelorSDK.Utilities;
using YAXLib;

namespace AlvaLio.SpikeDetectorOnlineDisplay
{
    /// <summary>
    /// Settings of <see cref="SpikeDetectorDisplay"/>
    /// </summary>
    public class SpikeDetectorDisplaySettings
    {
        #region Constructors

        /// <summary>
        /// Initializes an empty instance.
        /// Use <see cref="FromXmlString"/> to create and initilaize an instance based on an Xml string.
        /// </summary>
        public SpikeDetectorDisplaySettings()
        {
            // Both child settings are created here so that a fresh instance, or one whose XML
            // lacks either element, never holds null child settings.
            RawDataSpikeTsDisplaySetting = new SpikeTsDisplay.RawDataSpikeTsDisplaySetting();
            SpikeCutoutDisplaySettings = new CutoutDisplay.SpikeCutoutDisplaySettings();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Settings of the raw-data with detected spikes display
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public SpikeTsDisplay.RawDataSpikeTsDisplaySetting RawDataSpikeTsDisplaySetting { get; set; }

        /// <summary>
        /// Settings of the spike cutout display
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public CutoutDisplay.SpikeCutoutDisplaySettings SpikeCutoutDisplaySettings { get; set; }
        
        #endregion

        #region Methods

        /// <summary>
        /// Creates a new <see cref="SpikeDetectorDisplaySettings"/> object by parsing the specified <paramref name="xmlString"/>.
        /// </summary>
        /// <param name="xmlString">An Xml string containing <see cref="SpikeDetectorDisplaySettings"/> data.</param>
        /// <param name="settings">Deserialized SpikeDetectorDisplaySettings settings</param>
        /// <returns>A tuple containing a <see cref="SpikeDetectorDisplaySettings"/> object (null if the operation failed), a
        /// list containing possible warning messages and list containing possible error messages.</returns>
        /// <example>
        /// <code>
        /// CaldaNor.ResultTuple extractionResult = SpikeDetectorDisplaySettings.FromXmlString(someXmlString,
        ///                                                                             out SpikeDetectorDisplaySettings settings);
        /// if (extractionResult.HasSucceeded)
        /// {
        ///     // use settings...
        /// }
        /// </code>
        /// </example>
        public static CaldaNor.ResultTuple FromXmlString(string xmlString, out SpikeDetectorDisplaySettings settings)
        {
            // Only errors throw here; a missing child element is a warning, so the constructor's
            // default child settings stay in place and are reported in the result.
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
        }

        /// <summary>
        /// Parses the first child node of an Xml string as <see cref="SpikeDetectorDisplaySettings"/> data.
        /// </summary>
        /// <param name="xmlString">An Xml string whose first child node contains <see cref="SpikeDetectorDisplaySettings"/> data.</param>
        /// <returns>A <see cref="CaldaNor.ResultTuple"/> indicating whether the operation was successful.</returns>
        public CaldaNor.ResultTuple LoadFromXmlString(string xmlString)
        {
            // When parsing succeeds, the parsed child settings are copied onto this instance.
            SpikeDetectorDisplaySettings sfeSettings;
            // XElement.Parse throws on malformed XML rather than returning a failed result, and
            // FirstNode is null for an element with no children, which makes ToString throw.
            CaldaNor.ResultTuple result = FromXmlString(XElement.Parse(xmlString).FirstNode.ToString(), out sfeSettings);
            if (result.IsOK())
            {
                RawDataSpikeTsDisplaySetting = sfeSettings.RawDataSpikeTsDisplaySetting;
                SpikeCutoutDisplaySettings = sfeSettings.SpikeCutoutDisplaySettings;
            }
            return result;
        }

        #endregion
    }
}
