using System;
using System.Linq;
using YAXLib;
using BranelorSDK.Utilities;
using AlvaLio.Common;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core;
using System.Xml.Linq;

namespace AlvaLio
{
    /// <summary>
    /// Portable xml properties storage for DAQ phase display.
    /// </summary>
    public class DaqDisplaySettings : OverviewZoomDisplaySettings
    {
        #region Public definitions

        #region constructor
        /// <summary>
        /// Constructor of the settings class.
        /// </summary>
        public DaqDisplaySettings()
            : base()
        {
            // The version number is kept in the serialized XML.
            Version = 2;
        }
        #endregion

        #region Settings
        /// <summary>
        /// The aux display time axis resolution.
        /// </summary>
        public TimeResolutionInterval AuxDisplayTimeResolutionInterval { get; set; }

        /// <summary>
        /// The Aux display voltage axis resolution.
        /// </summary>
        public VoltageResolutionInterval AuxDisplayVoltageResolutionInterval { get; set; }

        /// <summary>
        /// Optogenetic channel voltage axis resolution.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public OptoStimCurrentChannelResolutionInterval OptoStimCurrentChannelResolutionInterval { get; set; }

        /// <summary>
        /// The Acceleration display acceleration axis resolution.
        /// The inertial time axis resolution for the acceleration signal.
        /// The Angular velocity display angular velocity axis resolution.
        /// The inertial time axis resolution for the angular velocity signal.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public AccelerationResolutionInterval AccDisplayAccelerationResolutionInterval { get; set; }

        /// <summary>
        /// Missing elements are ignored and left null, so XML saved before these properties existed
        /// still loads; SetDefaultValuesIfNull fills them in later.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public InertialTimeResolutionInterval AccDisplayInertialTimeResolutionInterval { get; set; }

        /// <summary>
        /// Missing elements are ignored and left null, like the other inertial settings.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public AngularVelocityResolutionInterval GyroDisplayAngularVelocityResolutionInterval { get; set; }

        /// <summary>
        /// Missing elements are ignored and left null.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public InertialTimeResolutionInterval GyroDisplayInertialTimeResolutionInterval { get; set; }
        #endregion
        #endregion

        #region virtual functions
        /// <summary>
        /// Sets the unset properties to default value.
        /// </summary>
        public override void SetDefaultValuesIfNull(int maxSecondsLimit, bool testMode)
        {
            // Base defaults are applied first, then the values only this class adds.
            base.SetDefaultValuesIfNull(maxSecondsLimit, testMode);
            // The aux time axis uses the same seconds limit and test mode as the base settings.
            if (AuxDisplayTimeResolutionInterval == null)
                AuxDisplayTimeResolutionInterval = new TimeResolutionInterval(maxSecondsLimit, testMode);

            // A missing aux voltage axis defaults to 100000 µV.
            if (AuxDisplayVoltageResolutionInterval == null)
                AuxDisplayVoltageResolutionInterval = new VoltageResolutionInterval(100000);

            // Each remaining null property gets its class's own default constructor.
            if (OptoStimCurrentChannelResolutionInterval == null)
                OptoStimCurrentChannelResolutionInterval = new OptoStimCurrentChannelResolutionInterval();

            if (GyroDisplayInertialTimeResolutionInterval == null)
                GyroDisplayInertialTimeResolutionInterval = new InertialTimeResolutionInterval();

            if (GyroDisplayAngularVelocityResolutionInterval == null)
                GyroDisplayAngularVelocityResolutionInterval = new AngularVelocityResolutionInterval();

            if (AccDisplayInertialTimeResolutionInterval == null)
                AccDisplayInertialTimeResolutionInterval = new InertialTimeResolutionInterval();

            if (AccDisplayAccelerationResolutionInterval == null)
                AccDisplayAccelerationResolutionInterval = new AccelerationResolutionInterval();
        }

        /// <summary>
        /// Gets a serialized string of these settings.
        /// </summary>
        /// <returns>Serialized string.</returns>
        public override string GetXmlString()
        {
            // The generic type argument fixes the root type that gets written, so derived data is
            // serialized as DaqDisplaySettings.
            return this.ToXmlString<DaqDisplaySettings>();
        }

        /// <summary>
        /// Try to deserialize the given string, and return with the settings class.
        /// </summary>
        /// <param name="xmlString">String of the serialized settings.</param>
        /// <param name="settings">Output settings class, if deserialization was successful.</param>
        /// <returns>Result object of the deserialization process.</returns>
        public static CaldaNor.ResultTuple FromXmlString(string xmlString, out DaqDisplaySettings settings)
        {
            // Warnings fail the load as well as errors; the result reports the outcome instead of
            // throwing.
            return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        /// <summary>
        /// Loads the settings from an xml string.
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public CaldaNor.ResultTuple LoadFromXmlString(string xmlString)
        {
            DaqDisplaySettings daqDisplaySettings;
            // The outer XML element is a wrapper; only its first child node is parsed as the
            // settings. Malformed XML throws from XElement.Parse before any result is returned.
            var resultTuple = FromXmlString(System.Xml.Linq.XElement.Parse(xmlString).FirstNode.ToString(), out daqDisplaySettings);
            // On failure this object is left unchanged.
            if(resultTuple.IsOK())
            {
                // Copies the loaded values into this instance, so objects already holding it see
                // the new settings.
                SetSettingsFromGivenSettings(daqDisplaySettings);
            }
            return resultTuple;
        }

        /// <summary>
        /// Sets the display settings using the given display settings.
        /// </summary>
        public override void SetSettingsFromGivenSettings(OverviewZoomDisplaySettings overviewZoomDisplaySettings)
        {
            // The base values are always copied; the DAQ-specific values are copied only when the
            // source really is a DaqDisplaySettings.
            base.SetSettingsFromGivenSettings(overviewZoomDisplaySettings);

            DaqDisplaySettings daqDisplaySettings = overviewZoomDisplaySettings as DaqDisplaySettings;

            if (daqDisplaySettings != null)
            {
                // References are copied as they are, and may be null. Call SetDefaultValuesIfNull
                // afterwards if every property needs a value.
                AuxDisplayTimeResolutionInterval = daqDisplaySettings.AuxDisplayTimeResolutionInterval;
                AuxDisplayVoltageResolutionInterval = daqDisplaySettings.AuxDisplayVoltageResolutionInterval;
                OptoStimCurrentChannelResolutionInterval = daqDisplaySettings.OptoStimCurrentChannelResolutionInterval;
                GyroDisplayInertialTimeResolutionInterval = daqDisplaySettings.GyroDisplayInertialTimeResolutionInterval;
                GyroDisplayAngularVelocityResolutionInterval = daqDisplaySettings.GyroDisplayAngularVelocityResolutionInterval;
                AccDisplayInertialTimeResolutionInterval = daqDisplaySettings.AccDisplayInertialTimeResolutionInterval;
                AccDisplayAccelerationResolutionInterval = daqDisplaySettings.AccDisplayAccelerationResolutionInterval;
            }
        }
        #endregion
    }
}
