/*
 * Bundles the settings of the timestamp display and the cutout display into one object that YAXLib
 * reads from and writes to XML. Both parts start as fresh default instances. Loading from a string
 * replaces them only when deserialization produced an object, and the outcome is reported through
 * a ResultTuple.
 */
using BranelorSDK.Utilities;
using YAXLib;
using CaldaNor;
using System.Xml.Linq;
using AlvaLio.SpikeOfflineDisplay.TimestampDisplay;
using AlvaLio.SpikeOfflineDisplay.CutoutDisplay;

namespace AlvaLio.SpikeOfflineDisplay
{
    public class SpikeOfflineDisplaySettings
    {

        /// <summary>
        /// A missing element is raised as a warning, not an error, so under the ThrowErrorsOnly
        /// policy used below it does not throw.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public SpikeTsDisplaySettings SpikeTsDisplaySettings { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public SpikeCutoutDisplaySettings SpikeCutoutDisplaySettings { get; set; }

        public SpikeOfflineDisplaySettings() 
        {
            SpikeTsDisplaySettings = new SpikeTsDisplaySettings();
            SpikeCutoutDisplaySettings = new SpikeCutoutDisplaySettings();
        }

        public static ResultTuple FromXmlString(string xmlString, out SpikeOfflineDisplaySettings settings)
        {
            // ThrowErrorsOnly makes YAXLib throw for errors, while warnings are left to the
            // returned result.
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
        }

        public ResultTuple LoadFromXmlString(string xmlString)
        {
            SpikeOfflineDisplaySettings loadedSettings = null;
            // Parses the outer element and deserializes only its first child node; the loaded
            // result is applied to this instance and the result tuple is returned.
            ResultTuple result = FromXmlString(XElement.Parse(xmlString).FirstNode.ToString(), out loadedSettings);
            // When loading yields no object, the current settings stay unchanged and only the
            // returned result reports the outcome.
            if (loadedSettings != null)
            {
                SpikeTsDisplaySettings = loadedSettings.SpikeTsDisplaySettings;
                SpikeCutoutDisplaySettings = loadedSettings.SpikeCutoutDisplaySettings;
            }
            return result;
        }
    }
}
