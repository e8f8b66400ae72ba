using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using AlvaLio.SweepsDisplay;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Instruments.TriggerHandling;
using BranelorSDK.Utilities;
using CaldaNor;
using YAXLib;

namespace CommonInstruments.CommonSweeps
{
    /// <summary>
    /// How the sweeps are averaged: the kind of average and the number of sweeps of a moving one.
    /// </summary>
    public class AverageSettings
    {
        public AverageType AverageType { get; set; } = AverageType.Linear;

        public int NumberOfAverageWindows { get; set; } = 10;
    }

    /// <summary>
    /// Settings of the sweeps instrument: the averaging, one trigger setup per trigger group (array
    /// or headstage; the index in the list is the group ID) and the settings of the two displays.
    /// </summary>
    public class SweepsSettings : InstrumentSettings
    {
        public AverageSettings AverageSettings { get; set; } = new AverageSettings();

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public List<TriggerSetup> TriggerSetups { get; set; } = new List<TriggerSetup> { new TriggerSetup() };

        public SweepsDisplaySettings SweepsDisplaySettings { get; set; } = new SweepsDisplaySettings();

        public SweepsDisplaySettings AverageDisplaySettings { get; set; } = new SweepsDisplaySettings();

        /// <summary>
        /// A trigger waiting for an event entity the trigger stream does not have takes its first one.
        /// </summary>
        public void SetEventEntities(InfoStreamEvent events)
        {
            List<int> entityIDs = events?.Entities.Select(e => e.ID).ToList() ?? new List<int>();
            if (entityIDs.Count == 0)
            {
                return;
            }
            foreach (TriggerSetup setup in TriggerSetups.Where(s => !entityIDs.Contains(s.TriggerConfig1.EventEntityIDStart)))
            {
                setup.TriggerConfig1.EventEntityIDStart = entityIDs[0];
            }
        }

        public static ResultTuple FromXmlString(string xmlString, out SweepsSettings settings)
        {
            ResultTuple result = YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
            if (settings != null && (settings.TriggerSetups == null || settings.TriggerSetups.Count == 0))
            {
                settings.TriggerSetups = new List<TriggerSetup> { new TriggerSetup() };
            }
            return result;
        }
    }
}
