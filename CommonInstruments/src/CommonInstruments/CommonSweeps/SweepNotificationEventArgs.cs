using System;
using BranelorSDK.Core.Instruments.Contracts;

namespace CommonInstruments.CommonSweeps
{
    /// <summary>
    /// Raised after a sweep was cut: how many sweeps the trigger has given so far, the instrument
    /// and the index of the trigger setup.
    /// </summary>
    public class SweepNotificationEventArgs : EventArgs
    {
        public SweepNotificationEventArgs(int sweepCount, InstrumentID instrumentID, int triggerIndex)
        {
            SweepCount = sweepCount;
            InstrumentID = instrumentID;
            TriggerIndex = triggerIndex;
        }

        public int SweepCount { get; }

        public InstrumentID InstrumentID { get; }

        public int TriggerIndex { get; }
    }
}
