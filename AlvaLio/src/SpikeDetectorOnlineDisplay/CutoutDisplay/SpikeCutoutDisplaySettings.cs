using BranelorSDK.Utilities;
using System.Xml;
using YAXLib;

namespace AlvaLio.SpikeDetectorOnlineDisplay.CutoutDisplay
{
    /// <summary>
    /// settings of the spike cutout display
    /// </summary>
    public class SpikeCutoutDisplaySettings : AnalyzerOverviewZoomDisplaySettings
    {

        #region Constructors

        /// <summary>
        /// Creates a new default instance of this class.
        /// </summary>
        public SpikeCutoutDisplaySettings()
        {
            // This is the settings format version written to XML by this class.
            Version = 1;
        }

        #endregion

        #region Properties

        /// <summary>
        /// number of overlays, one of <see cref="SpikeCutoutDisplayViewModel.AllowedOverlayNumberList"/>
        /// </summary>
        public int OverlayNumber { get; set; }

        #endregion

        /// <summary>
        /// The base class fills its own defaults first; an overlay number outside the allowed list,
        /// including the zero of a fresh instance unless the list contains zero, becomes the first
        /// allowed value.
        /// </summary>
        public override void SetDefaultValuesIfNull()
        {
            base.SetDefaultValuesIfNull();
            // AllowedOverlayNumberList must not be empty, or the fallback index 0 throws.
            if (!SpikeCutoutDisplayViewModel.AllowedOverlayNumberList.Exists(b => b == OverlayNumber))
            {
                OverlayNumber = SpikeCutoutDisplayViewModel.AllowedOverlayNumberList[0];
            }
        }

        /// <summary>
        /// Base fields are copied from any AnalyzerOverviewZoomDisplaySettings; OverlayNumber is
        /// copied only when the source is also a SpikeCutoutDisplaySettings, otherwise the current
        /// value is kept.
        /// </summary>
        public override void SetSettingsFromGivenSettings(AnalyzerOverviewZoomDisplaySettings analyzerOverviewZoomDisplaySettings)
        {
            base.SetSettingsFromGivenSettings(analyzerOverviewZoomDisplaySettings);

            if (analyzerOverviewZoomDisplaySettings is SpikeCutoutDisplaySettings spikeCutoutDisplaySettings)
            {
                OverlayNumber = spikeCutoutDisplaySettings.OverlayNumber;
            }
        }

        #region Methods

        /// <summary>
        /// Creates a new <see cref="SpikeCutoutDisplaySettings"/> object by parsing the specified <paramref name="xmlString"/>.
        /// </summary>
        /// <param name="xmlString">An Xml string containing <see cref="SpikeCutoutDisplaySettings"/> data.</param>
        /// <param name="settings">Instance of the deserialized SpikeCutoutDisplaySettings</param>
        /// <returns>A tuple containing a <see cref="SpikeCutoutDisplaySettings"/> object (null if the operation failed), a
        /// list containing possible warning messages and list containing possible error messages.</returns>
        public static CaldaNor.ResultTuple FromXmlString(string xmlString, out SpikeCutoutDisplaySettings settings)
        {
            // Unlike the parent settings, warnings throw here too, so a missing or unknown element
            // makes parsing fail.
            return BranelorSDK.Utilities.YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        /// <summary>
        /// Gets an Xml string containing the Xml representation of this object.
        /// </summary>
        /// <returns>An Xml string containing the Xml representation of this object.</returns>
        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }
        #endregion
    }
}
