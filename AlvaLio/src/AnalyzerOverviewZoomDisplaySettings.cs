using YAXLib;
using BranelorSDK.Utilities;
using AlvaLio.Common;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core;

namespace AlvaLio
{
    /// <summary>
    /// Portable xml properties storage for analyzer overview and zoom display.
    /// </summary>
    abstract public class AnalyzerOverviewZoomDisplaySettings : ViewSettings
    {
        #region Public definitions

        #region Settings
        /// <summary>
        /// The Voltage axis resolution.
        /// </summary>
        public VoltageResolutionInterval VoltageResolutionInterval { get; set; }
        #endregion
        #endregion

        #region virtual functions
        /// <summary>
        /// Sets the unset properties to default value.
        /// </summary>
        public virtual void SetDefaultValuesIfNull()
        {
            // Fills in only a missing value and keeps a loaded one, so defaults never overwrite
            // deserialized data.
            if (VoltageResolutionInterval == null)
                VoltageResolutionInterval = new VoltageResolutionInterval();
        }

        /// <summary>
        /// Sets the display settings using the given display settings.
        /// </summary>
        public virtual void SetSettingsFromGivenSettings(AnalyzerOverviewZoomDisplaySettings analyzerOverviewZoomDisplaySettings)
        {
            // Copies the reference, so both settings objects then share one interval instance; a
            // null in the source is copied through as null.
            VoltageResolutionInterval = analyzerOverviewZoomDisplaySettings.VoltageResolutionInterval;
        }
        #endregion
    }
}
