using System;

namespace CommonInstruments.CommonRecorder
{
    /// <summary>
    /// A recorder could not record or stopped recording because of an error.
    /// </summary>
    public class RecorderErrorEventArgs : EventArgs
    {
        public RecorderErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
