/*
 * Holds the values the recorder window shows, and each setter raises a change notification after
 * storing the new value. State has no field or setter of its own: it is derived from isRecording,
 * so only the IsRecording setter brings its shown text up to date.
 */
using WpfTools.MVVM;

namespace MellaNo.BranelorOfflineRecorder
{
    /// <summary>
    /// What the recorder window shows: the folder, whether it records, the file and the last error.
    /// </summary>
    public class OfflineRecorderViewModel : ViewModelBase
    {
        /// <summary>
        /// The strings start empty rather than null, so bound text shows blank until a value is
        /// set.
        /// </summary>
        private string userDefinedInstrumentName = string.Empty;
        private string recorderDataPath = string.Empty;
        private bool isRecording;
        private string currentFile = string.Empty;
        private string lastError = string.Empty;

        public string UserDefinedInstrumentName
        {
            get { return userDefinedInstrumentName; }
            set
            {
                userDefinedInstrumentName = value;
                OnChanged();
            }
        }

        public string RecorderDataPath
        {
            get { return recorderDataPath; }
            set
            {
                recorderDataPath = value;
                OnChanged();
            }
        }

        public bool IsRecording
        {
            get { return isRecording; }
            set
            {
                isRecording = value;
                OnChanged();
                // Without this second notification a binding to State would keep showing the old
                // text, since nothing else announces that it changed.
                OnChanged(nameof(State));
            }
        }

        public string State
        {
            // Setting IsRecording to true shows "Recording"; setting it to false shows "Not
            // recording".
            get { return isRecording ? "Recording" : "Not recording"; }
        }

        /// <summary>
        /// Path and name without extension of the recording being written or written last.
        /// </summary>
        public string CurrentFile
        {
            get { return currentFile; }
            set
            {
                currentFile = value;
                OnChanged();
            }
        }

        public string LastError
        {
            get { return lastError; }
            set
            {
                lastError = value;
                OnChanged();
            }
        }
    }
}
