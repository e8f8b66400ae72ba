using System;

namespace CommonInstruments.CommonRecorder
{
    /// <summary>
    /// A recorder started (a recording file is open) or stopped recording.
    /// </summary>
    public class RecorderIsRecordingEventArgs : EventArgs
    {
        public RecorderIsRecordingEventArgs(bool isRecording)
        {
            IsRecording = isRecording;
        }

        public bool IsRecording { get; }
    }
}
