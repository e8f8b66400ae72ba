using System;
using System.Collections.Generic;
using Branelor.DataStream;

namespace ExplorerPlugins.Common.EventDisplay
{
    /// <summary>
    /// The events of one event stream of one recording, per entity ID, as read from a data file.
    /// </summary>
    public class EventBundle
    {
        public InfoStreamEvent EventStream { get; }

        public int RecordingID { get; }

        public Dictionary<int, List<DataEvent<int>>> Events { get; }

        public EventBundle(InfoStreamEvent eventStream, int recordingID, Dictionary<int, List<DataEvent<int>>> events)
        {
            EventStream = eventStream;
            RecordingID = recordingID;
            Events = events;
        }
    }

    /// <summary>
    /// Sent on the explorer's event port: every event bundle of the data file the explorer opened.
    /// </summary>
    public class EventBundlesFromFileEventArgs : EventArgs
    {
        /// <summary>
        /// The data file, without extension.
        /// </summary>
        public string EventFilename { get; }

        public Guid FileGuid { get; }

        public List<EventBundle> EventBundles { get; }

        public EventBundlesFromFileEventArgs(string eventFilename, Guid fileGuid, List<EventBundle> eventBundles)
        {
            EventFilename = eventFilename;
            FileGuid = fileGuid;
            EventBundles = eventBundles;
        }
    }
}
