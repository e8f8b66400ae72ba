/*
 * Plain data carriers for an export request raised as an event. ExportEvent holds a pair of 64-bit
 * values, and ExportEventData groups a list of them under a display name. ExplorerExportEventArgs
 * bundles an export method, pre and post times, a timeout and two such event sets.
 */
using System;
using System.Collections.Generic;
using ExplorerPlugins.ValreMex;

namespace ExplorerPlugins.Common.ExplorerEvents
{
    public class ExportEvent
    {
        public Int64 X1 { get; set; }
        public Int64 X2 { get; set; }

        public ExportEvent(Int64 x1, Int64 x2)
        {
            this.X1 = x1;
            this.X2 = x2;
        }
    }

    public class ExportEventData
    {
        public string EventDisplayName { get; set; }
        public List<ExportEvent> EventList { get; set; }

        public ExportEventData(string eventDisplayName, List<ExportEvent> eventList)
        {
            this.EventDisplayName = eventDisplayName;
            this.EventList = eventList;
        }
    }

    /// <summary>
    /// All values are stored as passed to the constructor, and every property stays settable
    /// afterwards. Neither event data set is checked for null.
    /// </summary>
    public class ExplorerExportEventArgs : EventArgs
    {
        public EnExportMethod ExportMethod { get; set; }

        public Int64 PreTime { get; set; }

        public Int64 PostTime { get; set; }

        public Int64 Timeout { get; set; }

        public ExportEventData ExportEventData1 { get; set; }

        public ExportEventData ExportEventData2 { get; set; }

        public ExplorerExportEventArgs(EnExportMethod exportMethod,Int64 preTime, Int64 postTime, Int64 tiemout, ExportEventData exportEventData1, ExportEventData exportEventData2)
        {
            this.ExportMethod = exportMethod;
            this.PreTime = preTime;
            this.PostTime = postTime;
            this.Timeout = tiemout;
            this.ExportEventData1 = exportEventData1;
            this.ExportEventData2 = exportEventData2;
        }
    }
}
