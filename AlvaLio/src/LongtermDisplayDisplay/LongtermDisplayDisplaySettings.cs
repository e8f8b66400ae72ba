/*
 * Holds the persisted settings of the long-term display: the overview time resolution and the
 * overview and zoom voltage resolutions. It reads and writes them as XML through YaxSerialization.
 * The constructor and SetDefaultValuesIfNull make sure no resolution stays null.
 */
using System.ComponentModel;
using CaldaNor;
using AlvaLio.Common;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Utilities;
using YAXLib;

namespace AlvaLio.LongtermDisplayDisplay
{
    public class LongtermDisplayDisplaySettings : ViewSettings
    {
        public LongtermDisplayDisplaySettings() : base()
        {
            Version = 2;
            SetDefaultValuesIfNull();
        }
        
        public LongTermTimeResolutionInterval OverviewTimeResolution { get; set; }
        public VoltageResolutionInterval OverviewVoltageResolution { get; set; }

        /// <summary>
        /// If this element is absent from the XML, it is skipped without error and stays null, so
        /// SetDefaultValuesIfNull must run after loading.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public VoltageResolutionInterval ZoomVoltageResolution { get; set; }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

        /// <summary>
        /// Warnings and errors are both raised under this policy, and the parsed object is returned
        /// through settings.
        /// </summary>
        public static ResultTuple FromXmlString(string xmlString, out LongtermDisplayDisplaySettings settings)
        {
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        /// <summary>
        /// Each null resolution is replaced by a default-constructed interval, and existing ones
        /// are kept. The view model calls this at the start of Initialize.
        /// </summary>
        public void SetDefaultValuesIfNull()
        {            
            if (OverviewTimeResolution == null)
                OverviewTimeResolution = new LongTermTimeResolutionInterval();

            if (OverviewVoltageResolution == null)
                OverviewVoltageResolution = new VoltageResolutionInterval();

            if (ZoomVoltageResolution == null)
                ZoomVoltageResolution = new VoltageResolutionInterval();
            
        }
    }
}
