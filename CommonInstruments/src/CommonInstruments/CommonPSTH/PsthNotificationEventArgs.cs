using System;
using BranelorSDK.Core.Instruments.Contracts;

namespace CommonInstruments.CommonPSTH
{
    /// <summary>
    /// Tells how many trigger events of a trigger a PSTH instrument has analyzed.
    /// </summary>
    public class PsthNotificationEventArgs : EventArgs
    {
        public PsthNotificationEventArgs(int triggerCount, InstrumentID instrumentID, int triggerIndex)
        {
            TriggerCount = triggerCount;
            InstrumentID = instrumentID;
            TriggerIndex = triggerIndex;
        }

        public int TriggerCount { get; }

        public InstrumentID InstrumentID { get; }

        public int TriggerIndex { get; }
    }
}
