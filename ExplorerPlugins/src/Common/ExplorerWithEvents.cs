/*
 * Builds the event panel's contents from three sources: the recording's own event streams, an
 * optional .abet file, and the per-array smart event files. DisplayEventData replaces the
 * eventPlotInfos container and fills it in a fixed order. First AddTriggerRecording reads the
 * recording's streams and finds the start and stop trigger times, then readAbetFile adds .abet
 * rows scaled by that span, then AddPanlabSmartEventFileInfos adds smart file rows. Finally
 * SetEventPlotInfosToViewModel hands the container to the view model. Streams labelled as sync or
 * camera also pass their timestamps to videoSyncNavigator, and SendSyncVideoClose tells linked
 * plugins to stop video playback.
 */
using LiEvent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SmartBRANELORInterface;
using CaldaNor;
using CampdenDataHandling;
using System.Collections.ObjectModel;
using System.Diagnostics;
using static AlvaLio.EventExplorerDisplay.EventPlotInfos;
using Branelor.DataStream;
using EventPlotInfos = AlvaLio.EventExplorerDisplay.EventPlotInfos;
using BranelorSDK.Core.Streams;
using Branelor.RawDataFileIO;
using static BranelorSDK.Core.Ports.SyncPort;
using AlvaLio.EventExplorerDisplay;
using ExplorerPlugins.Common.Panlab;
using BranelorSDK.Core.Ports;

namespace ExplorerPlugins.Common
{
    /// <summary>
    /// Derived classes supply the selected stream settings and react to panel, button and array
    /// selection; the event loading itself is shared here.
    /// </summary>
    public abstract class ExplorerWithEvents : ExplorerBase
    {
        /// <summary>
        /// .abet event to plot info mapping information
        /// </summary>
        private EventPlotInfos eventPlotInfos;

        /// <summary>
        /// Video navigator object, which syncs time scale with video.
        /// </summary>
        protected VideoSyncToTimeMapper.VideoSyncToTimeMapper videoSyncNavigator;
        /// <summary>
        /// Receives the finished rows and the time range in SetEventPlotInfosToViewModel; its
        /// HasTriggerEvents flag is also raised when smart files load.
        /// </summary>
        protected ExplorerWithEventsViewModel explorerWithEventsViewModel;
        /// <summary>
        /// When true, entities with no events still get an empty row; when false,
        /// AddDataEventStream leaves them out.
        /// </summary>
        protected bool eventDisplayShowEmptyEventChannels;

        protected string currentAbetFile;
        /// <summary>
        /// Set from the valid video file names whenever AddPanlabSmartEventFileInfos gets files
        /// that have valid video files.
        /// </summary>
        protected List<string> currentVideoFiles;

        /// <summary>
        /// Set to the Copy() of the smart event files last passed to AddPanlabSmartEventFileInfos.
        /// </summary>
        public PanlabSmartEventFiles CurrentSmartEventFiles { get; set; }

        /// <summary>
        /// Decides whether DisplayEventData reads the .abet file and whether AddDataEventStream
        /// runs its label checks; it is true only when ThirdPartyVendor.IsCampden() holds.
        /// </summary>
        protected bool IncludeCampdenEvents
        {
            get
            {
                if (this.GlobalEnvironment.ThirdPartyVendor.IsCampden())
                    return true;

                return false;
            }
        }

        /// <summary>
        /// The returned settings decide which array's smart events load, through the layout and the
        /// selected array index, and supply the stream Guid that tags those rows.
        /// </summary>
        protected internal abstract StreamSettings GetSelectedSettings();
        public abstract void HandleEventPanelSelection(EventPanelSelectionEventArgs args, ObservableCollection<EventPlotData> eventPlotItems);
        public abstract void HandlePanelButtonClicked(int hwid, bool selected);
        public abstract ResultTuple HandleSelectedArrayChanged(bool b, int arrayIndex);
        public abstract void SendSyncVideoFilename();

        /// <summary>
        /// Displays event data in an event panel.
        /// For Campden, the video events define the start and stop times of the recording.
        /// For Panlab, a SMART events directory is defined. The files in this directory are the event information.
        /// </summary>
        /// <param name="abetEventFile">Directory containing Campden video event file</param>
        /// <param name="smartEventFiles">SMART event files for certain arrays</param>
        protected (ResultTuple, bool) DisplayEventData(string abetEventFile, PanlabSmartEventFiles smartEventFiles)
        {
            // This stays OK unless the start and stop times are invalid while .abet events are
            // included; errors from parsing the smart files do not reach it.
            ResultTuple parseResult = ResultTuple.CreateOkTuple();

            // A new container on each call drops every row from the previous display, including
            // rows added earlier through AddPanlabSmartEventFileInfos.
            eventPlotInfos = new EventPlotInfos();

            // The recording's event streams and the .abet file are read only when the persistent
            // settings report trigger events.
            if (streamSettingsPersistent.HasTriggerEvents())
            {
                // -1 means the time was not found; AddTriggerRecording overwrites these values
                // only for the start and stop streams it identifies.
                long stopTimeInEventTicks = -1;
                long startTimeInTicks = -1;
                AddTriggerRecording(reader.RecordingHdr[0], ref startTimeInTicks, ref stopTimeInEventTicks, out bool startStopTimeValid);

                if (IncludeCampdenEvents == true)
                {
                    // The failure is recorded but loading continues, so events still show even
                    // though video sync cannot work.
                    if (startStopTimeValid == false)
                    {
                        parseResult = ResultTuple.CreateFailTuple(@"Campden Video: Could not determine start/stop times of the recording. Synchronizing video is not possible");
                    }
                    // A span of 0 tells readAbetFile to keep the raw marker times.
                    long stopStartDuration = 0;

                    // Both times must have been found. For example, a start of 2,000,000 and a
                    // stop of 62,000,000 give a span of 60,000,000, which also becomes the
                    // mapper's ExperimentDuration, used there to guess a sync index.
                    if (startTimeInTicks != -1 && stopTimeInEventTicks != -1)
                    {
                        stopStartDuration = stopTimeInEventTicks - startTimeInTicks;
                        videoSyncNavigator.ExperimentDuration = stopStartDuration;
                    }

                    // The header duration is passed so that markers ending at or after the
                    // recording's end are dropped.
                    readAbetFile(reader.RecordingHdr[0].Duration, abetEventFile, stopStartDuration);
                }

                // Only the rows of the first dictionary entry are named here. Rows whose
                // StreamGuid matches a trigger setting get a name built from the stream name, a
                // space and the source instrument instance.
                if (eventPlotInfos.EventPlotDataInfos.Count > 0)
                {
                    foreach (EventPlotData eventPlotData in eventPlotInfos.EventPlotDataInfos.First().Value)
                    {
                        foreach (var triggerSettings in streamSettingsPersistent.GetTriggerEventSettings())
                        {
                            if (triggerSettings.StreamID.Guid == eventPlotData.StreamGuid)
                            {
                                // Rows from AddDataEventStream start with an empty display name
                                // unless they come from a tag sideband stream, so only those rows
                                // take the built name.
                                if (eventPlotData.EventDisplayName == string.Empty)
                                {
                                    eventPlotData.EventDisplayName = string.Format("{0} {1}", triggerSettings.StreamID.Name,
                                        triggerSettings.StreamID.SourceInstrumentID.Instance);
                                }
                                // An empty event name falls back to the display name, whether it
                                // was just built or already set.
                                if (string.IsNullOrEmpty(eventPlotData.EventName))
                                {
                                    eventPlotData.EventName = eventPlotData.EventDisplayName;
                                }
                            }
                        }
                    }
                }
            }

            // This reports whether any array in the map has valid event files, not whether any
            // smart rows were actually parsed.
            bool hasEvents = false;

            // A null or empty map skips smart loading entirely, and hasEvents stays false.
            if(smartEventFiles != null && smartEventFiles.SmartEventFiles.Count > 0)
            {
                foreach (var kvp in smartEventFiles.SmartEventFiles)
                {
                    if (kvp.Value.HasValidEventFiles == true)
                    {
                        hasEvents = true;
                        break;
                    }
                }

                // Smart rows go into the container built above, so they appear alongside the
                // stream and .abet rows.
                if(hasEvents == true)
                {
                    AddPanlabSmartEventFileInfos(smartEventFiles);
                }
            }

            // This runs on every path, so the view model always receives this call's container,
            // even when it is empty.
            SetEventPlotInfosToViewModel();
            
            return (parseResult, hasEvents);
        }

        /// <summary>
        /// Gets end time of recording based on event data.
        /// </summary>
        /// <returns>End time of recording based on event data.</returns>
        private long getMaxEventTimeFromEventPlotInfos()
        {
            // Returns -1 when there are no entries or no row has coordinates.
            long retTime = -1;
            if (eventPlotInfos.EventPlotDataInfos.Count > 0)
            {
                // Only the first dictionary entry is searched, so rows under other keys do not
                // extend the range.
                KeyValuePair<EventTrialInfo, List<EventPlotData>> kvPair = eventPlotInfos.EventPlotDataInfos.First();

                foreach (EventPlotData eventPlotData in kvPair.Value)
                {
                    if (eventPlotData.EventCoordinatesList.Count > 0)
                    {
                        // Each row contributes the X2 of its last coordinate, so coordinates are
                        // taken to be in time order; for example, rows ending at 5,000 and 8,000
                        // give 8,000.
                        retTime = Math.Max(retTime, (long)eventPlotData.EventCoordinatesList.Last().X2);
                    }
                }
            }

            return retTime;
        }

        /// <summary>
        /// Set the event plot info to the view model.
        /// </summary>
        public void SetEventPlotInfosToViewModel()
        {
            // The range runs from 0 to the larger of the header duration and the latest event end,
            // so events past the recording's end stay reachable. With no events, the -1 loses to
            // the duration.
            long maxTime = getMaxEventTimeFromEventPlotInfos();
            maxTime = Math.Max(reader.RecordingHdr[0].Duration, maxTime);
            explorerWithEventsViewModel.ExplorerEventsViewModel.SetEventPlotItems(eventPlotInfos);
            explorerWithEventsViewModel.ExplorerEventsViewModel.SetToMaxRange(0, maxTime);
        }

        public bool HasEventsToDisplay()
        {
            // True once DisplayEventData has created the container, even if it holds no rows.
            return eventPlotInfos == null ? false : true;
        }

        public void ClearEventPlotInfos(EnEventCategory cat)
        {
            // Needs DisplayEventData to have run first, since the container is created only there.
            eventPlotInfos.ClearEventCategory(cat);
        }

        /// <summary>
        /// Load SMART event files into event panel.
        /// </summary>
        /// <param name="smartEventFiles">directory and files mapping.</param>
        public void AddPanlabSmartEventFileInfos(PanlabSmartEventFiles smartEventFiles)
        {
            PanlabSmartEventFiles curEventFiles = smartEventFiles.Copy();

            CurrentSmartEventFiles = curEventFiles;

            // Video names are read from the passed object, not from the copy stored above.
            if (smartEventFiles.HasValidVideoFiles() == true)
            {
                ExplorerWithEvents explorer = this;

                explorer.currentVideoFiles = smartEventFiles.GetValidVideoFilenames();
            }

            string arrayName;

            // The array name picks the smart map entry. A multi-linear layout takes the serial
            // number at the selected array index. A multi-instance device of the named types takes
            // the first electrode array's name. Every other case asks the layout for the name of
            // the selected index.
            if (GetSelectedSettings().MeaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
            {
                MultiWellSettings multiWellTransformSettings = GetSelectedSettings().MeaLayout.MultiWellInfo;
                List<string> serialNumbers = multiWellTransformSettings.MultiLinearLayoutInfo.GetSerialNumbers();
                // The selected index must fall within the serial number list, otherwise the
                // indexer throws.
                arrayName = serialNumbers[GetSelectedSettings().SelectedArrayIndex];
            }
            else if (streamSettingsPersistent.RecorderDataFileSettings.DeviceID != null)
            {
                if (streamSettingsPersistent.RecorderDataFileSettings.DeviceID.IsMe2100OrMea2100LpMultiInstance())
                {
                    arrayName = GetSelectedSettings().MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].ArrayName;
                }
                else
                {
                    arrayName = GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(GetSelectedSettings().SelectedArrayIndex);
                }
            }
            else
            {
                arrayName = GetSelectedSettings().MeaLayout.GetArrayNameFromArrayIndex(GetSelectedSettings().SelectedArrayIndex);
            }

            // A name missing from the map only writes a trace warning; no rows are added and the
            // view model is not touched here.
            if (smartEventFiles.SmartEventFiles.Count > 0)
            {
                if (smartEventFiles.SmartEventFiles.ContainsKey(arrayName))
                {
                    ResultTuple parseResultTuple = setPanlabSmartEvents(smartEventFiles, arrayName);

                    // On success the group headers are turned on. HasTriggerEvents is only raised
                    // here, never cleared, and it is raised when the array has at least one file
                    // entry.
                    if (parseResultTuple.IsOK())
                    {
                        explorerWithEventsViewModel.ExplorerEventsViewModel.ShowGroupHeader(true);

                        if (explorerWithEventsViewModel.HasTriggerEvents == false)
                        {
                            explorerWithEventsViewModel.HasTriggerEvents = (smartEventFiles.SmartEventFiles[arrayName].FileInfos.Count > 0);
                        }
                    }
                }
                else
                {
                    System.Diagnostics.Trace.TraceWarning($"Could not find headstage in Panlab SMART events: {arrayName}; " +
                        $"number of headstages: {smartEventFiles.SmartEventFiles.Count}");
                }
            }
        }

        /// <summary>
        /// Reads .abet (Campden) files with event information and fills eventDateInfos for displaying event data in EventControl.
        /// </summary>
        /// <param name="recordingDuration">Recording duration.</param>
        /// <param name="abetEventFile">Abet file containing event data.</param>
        /// <param name="stopStartTimeInUS">time interval between start and stop in micro seconds</param>
        private void readAbetFile(long recordingDuration, string abetEventFile, long stopStartTimeInUS)
        {
            // A null or empty path leaves the .abet category without rows.
            if (string.IsNullOrEmpty(abetEventFile))
                return;

            LiEvent.Events events = LiEvent.Events.FromFile(abetEventFile);

            // Only a positive span is handed to the events object as its correction duration.
            // Below, a span of exactly 0 selects the raw marker times, and any other value,
            // including a negative one, selects the scaled times.
            if (stopStartTimeInUS > 0)
            {
                events.CorrectionDuration = stopStartTimeInUS;
            }

            List<string> eventNames = CampdenDataHandling.AbetFileHandling.GetCampdenEventNames(events);

            // Row ids continue from the container's current EventCount, one new id per event name.
            var internalEvCnt = eventPlotInfos.EventCount;
            foreach (string eventName in eventNames)
            {
                List<EventCoordinate> eventTimes = new List<EventCoordinate>();

                // All markers are scanned once for each name, so the cost grows with the number of
                // names times the number of markers.
                foreach (LiEvent.Marker marker in events.GetMarkers())
                {
                    if (marker.Name == eventName)
                    {
                        long markerStartTimeUS;
                        long markerDurationUS;

                        if (stopStartTimeInUS == 0)
                        {
                            markerStartTimeUS = marker.StartTime;
                            markerDurationUS = marker.Duration;
                        }
                        else
                        {
                            markerStartTimeUS = marker.StartTimeScaled;
                            markerDurationUS = marker.DurationScaled;
                        }

                        EventCoordinate eventCoordinate = new EventCoordinate(markerStartTimeUS, markerStartTimeUS + markerDurationUS);
                        // A marker is kept only when the duration is known and the marker ends
                        // strictly before it. For example, with a duration of 10,000,000, a marker
                        // starting at 9,500,000 and lasting 600,000 ends at 10,100,000 and is
                        // dropped. A duration of -1 drops every marker.
                        if (recordingDuration != -1 && markerStartTimeUS + markerDurationUS < recordingDuration)
                        {
                            eventTimes.Add(eventCoordinate);
                        }
                    }
                }

                // A row is added for each name even if all of its markers were dropped, and it is
                // grouped as Campden with an empty stream Guid.
                EventPlotData evtPlotData = new EventPlotData(internalEvCnt, eventName, eventTimes, Guid.Empty);
                evtPlotData.EventGroupName = @"Campden";
                internalEvCnt++;

                eventPlotInfos.Add(EnEventCategory.CampdenEvents, evtPlotData);
            }
        }

        /// <summary>
        /// Sets Panlab SMART events from event files.
        /// </summary>
        /// <param name="eventFiles">Event files describing the directory mapping to Panlab Smart output files.</param>
        /// <param name="arrayName">Name of the array whose event files are read.</param>
        private ResultTuple setPanlabSmartEvents(PanlabSmartEventFiles eventFiles, string arrayName)
        {
            // Starts as a failure and turns OK once at least one event row is added, so files that
            // yield no events still report failure.
            ResultTuple parseResult = ResultTuple.CreateFailTuple(@"No valid SMART events found");

            if (eventFiles.SmartEventFiles[arrayName].HasValidEventFiles == true)
            {
                SmartBRANELORInterface.SmartEvents smartEvents = new SmartBRANELORInterface.SmartEvents();
                // The Guid is parsed back from the string form of the selected stream's Guid.
                smartEvents.BRANELORGuid = Guid.Parse(GetSelectedSettings().StreamID.Guid.ToString());
                smartEvents.VideoFilePath = eventFiles.VideoFilePath;

                // An exception from any file replaces the result with its message; rows added
                // before the exception stay in the container.
                try
                {
                    var internalEvCnt = eventPlotInfos.EventCount;
                    // Each valid file is loaded into the same SmartEvents object before its header
                    // and trials are read from it.
                    foreach (PanlabSmartEventFileInfo panlabSmartEventFileInfo in eventFiles.SmartEventFiles[arrayName].FileInfos)
                    {
                        if (panlabSmartEventFileInfo.IsValid)
                        {
                            string filename = Path.Combine(panlabSmartEventFileInfo.FilePath, panlabSmartEventFileInfo.Filename);
                            smartEvents.GetSmartEventsFromFile(filename);

                            Header eventFileHeader = smartEvents.GetFileHeader(filename, "#");
                            int numTrials = smartEvents.GetNumberOfTrials();

                            // Trial ids run from 1 up to the trial count. A file marked AllTrials
                            // takes every trial, otherwise only the trial matching its TrialID.
                            for (int trialID = 1; trialID <= numTrials; trialID++)
                            {
                                if ((panlabSmartEventFileInfo.AllTrials == true) || (trialID == panlabSmartEventFileInfo.TrialID))
                                {
                                    string trialName = smartEvents.GetTrialName(trialID);
                                    List<int> eventIDs = smartEvents.GetEventsByTrial(trialID);

                                    for (int i = 0; i < eventIDs.Count; i++)
                                    {
                                        int eventID = eventIDs[i];
                                        string eventName = smartEvents.GetEventName(eventID);

                                        List<EventCoordinate> eventIntervals = new List<EventCoordinate>();

                                        foreach (SmartBRANELORInterface.Marker marker in smartEvents.GetEventMarkersByID(trialID, eventID))
                                        {
                                            // Start and duration are each multiplied by 1000 in
                                            // long arithmetic; for example, a start of 250 and a
                                            // duration of 40 give the interval 250,000 to 290,000.
                                            EventCoordinate evCoord = new EventCoordinate(marker.StartTime * 1000L, (marker.StartTime * 1000L) + (marker.Duration * 1000L));
                                            eventIntervals.Add(evCoord);
                                        }

                                        EventPlotData evtPlotData = new EventPlotData(internalEvCnt, eventName, eventIntervals, this.GetSelectedSettings().StreamID.Guid);

                                        // Without a header, the row keeps its default group name.
                                        if (eventFileHeader != null)
                                        {
                                            evtPlotData.EventGroupName = eventFileHeader.ReportType;
                                        }
                                        internalEvCnt++;
                                        // Smart rows are added under an EventTrialInfo holding the
                                        // category, trial id and trial name, instead of a bare
                                        // category like the other rows.
                                        EventTrialInfo eventTrialInfos = new EventTrialInfo(EnEventCategory.PanlabSmartEvents, trialID, trialName);
                                        eventPlotInfos.Add(eventTrialInfos, evtPlotData);
                                        parseResult = ResultTuple.CreateOkTuple();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    parseResult = ResultTuple.CreateFailTuple(ex.Message);
                }
                finally
                {
                    // Dispose runs whether parsing finishes or throws.
                    smartEvents.Dispose();
                }
            }

            return parseResult;
        }

        /// <summary>
        /// When opening a recording with a campden or a panlab video, find the Start time and Stop time of the recording
        /// ie: the timestamps of the start trigger and stop trigger 
        /// </summary>
        /// <param name="recHdr">The recording header object created from the recording file</param>
        /// <param name="startTime">the timestamp of the start trigger to be determined in this function</param>
        /// <param name="stopTime"> the timestamp of the stop trigger to be determined in this function</param>
        protected void AddTriggerRecording(RecordingHeader recHdr, ref long startTime, ref long stopTime, out bool startStopTimeValid)
        {
            // A list is taken so that the Any checks below can search it for the configured start
            // and stop Guids.
            var eventGuids = recHdr.EventStreams.ToList();
            foreach (var strEvent in eventGuids)
            {
                var info = strEvent.Value;
                if (info == null) continue;

                // Only the listed event subtypes are read and shown; streams of other subtypes are
                // skipped before any reading.
                if (!(strEvent.Value.DataSubType == enEventSubType.Custom ||
                    strEvent.Value.DataSubType == enEventSubType.Cascade ||
                    strEvent.Value.DataSubType == enEventSubType.MEA21Pin ||
                    strEvent.Value.DataSubType == enEventSubType.Tag ||
                    strEvent.Value.DataSubType == enEventSubType.TagMultipleChannel ||
                    strEvent.Value.DataSubType == enEventSubType.VPlexOpticalLink))
                    continue;

                long eventTime = -1;

                // A stream counts as a trigger when its Guid equals the configured start or stop
                // Guid; trigger streams report their first event time through AddEventStream.
                bool isTrigger = strEvent.Key == streamSettingsPersistent.RecorderDataFileSettings.StartTriggerStreamGuid ||
                    strEvent.Key == streamSettingsPersistent.RecorderDataFileSettings.StopTriggerStreamGuid;

                bool isStgSideband = false;

                // The stream counts as sideband when its settings entry carries tag or
                // multi-channel tag event info, which later gives its rows the entity label as
                // display name.
                foreach (var stream in streamSettingsPersistent.AllSettings)
                {
                    if (strEvent.Key == stream.StreamID.Guid)
                    {
                        var tagStreamInfo = stream.InfoStream as InfoStreamEvent;
                        if (tagStreamInfo != null &&
                            (tagStreamInfo.DataSubType == enEventSubType.Tag || tagStreamInfo.DataSubType == enEventSubType.TagMultipleChannel))
                        {
                            isStgSideband = true;
                        }
                        break;
                    }
                }

                // These do not change between iterations: they tell whether the configured start
                // or stop Guid exists among the recording's event streams at all.
                bool isStartEvent = eventGuids.Any(b => b.Key == streamSettingsPersistent.RecorderDataFileSettings.StartTriggerStreamGuid);
                bool isStopEvent = eventGuids.Any(b => b.Key == streamSettingsPersistent.RecorderDataFileSettings.StopTriggerStreamGuid);

                // When the configured start stream is absent, a stream whose label contains Start
                // acts as the start trigger instead; Stop is handled the same way below.
                if ((isStartEvent == false) && (((InfoStreamBase)strEvent.Value).Label.Contains("Start") == true))
                {
                    isTrigger = true;
                    startTime = eventTime;
                }
                if ((isStopEvent == false) && (((InfoStreamBase)strEvent.Value).Label.Contains("Stop") == true))
                {
                    isTrigger = true;
                    stopTime = eventTime;
                }

                // When isTrigger is true, eventTime ends as the first timestamp of the last entity
                // that had events; otherwise it stays -1.
                AddEventStream(recHdr.RecordingID, strEvent.Value, isTrigger, ref eventTime, isStgSideband);

                // The label fallback is checked before the configured Guid. A trigger stream with
                // no events sets the time to -1.
                if ((isStartEvent == false) && (((InfoStreamBase)strEvent.Value).Label.Contains("Start") == true))
                {
                    startTime = eventTime;
                }
                else if (strEvent.Key == streamSettingsPersistent.RecorderDataFileSettings.StartTriggerStreamGuid)
                {
                    startTime = eventTime;
                }

                if ((isStopEvent == false) && (((InfoStreamBase)strEvent.Value).Label.Contains("Stop") == true))
                {
                    stopTime = eventTime;
                }
                else
                {
                    if (strEvent.Key == streamSettingsPersistent.RecorderDataFileSettings.StopTriggerStreamGuid)
                    {
                        stopTime = eventTime;
                    }
                }
            }

            // Identical start and stop Guids make the span invalid whatever times were found.
            // Otherwise the stop must be strictly later than the start, so a start and stop of
            // 1,000 each is invalid, and both still at -1 is invalid too.
            if (streamSettingsPersistent.RecorderDataFileSettings.StartTriggerStreamGuid == streamSettingsPersistent.RecorderDataFileSettings.StopTriggerStreamGuid)
            {
                startStopTimeValid = false;
            }
            else
            {
                if (stopTime <= startTime)
                {
                    startStopTimeValid = false;
                }
                else
                {
                    startStopTimeValid = true;
                }
            }
        }
        /// <summary>
        /// Adds all entities of an event stream to the event plot infos.
        /// </summary>
        protected void AddEventStream(int recordingID, InfoStreamEvent infoStreamEvent, bool getEventTime, ref long eventTime, bool isStgSideband)
        {
            // Every entity id of the stream is passed on, and each entity becomes its own row.
            var infos = infoStreamEvent.Entities.GetIDs();

            AddDataEventStream(recordingID, infos, infoStreamEvent, getEventTime, ref eventTime, isStgSideband);
        }

        protected void AddDataEventStream(int recordingID, List<int> entityList, InfoStreamEvent infoStreamEvent, bool getEventTime, ref long eventTime, bool isStgSideband)
        {
            // The reader is positioned on this stream before the per-entity GetEvents calls.
            reader.SetReaderPosition(recordingID, ((InfoStreamBase)infoStreamEvent).Stream);

            foreach (int entityId in entityList)
            {
                List<EventCoordinate> eventTimes = new List<EventCoordinate>();
                var events = reader.GetEvents<int>(recordingID, ((InfoStreamBase)infoStreamEvent).Stream, entityId);

                if (events.Count > 0)
                {
                    // Each entity with events overwrites eventTime, so the caller receives the
                    // first timestamp of the last such entity.
                    if (getEventTime == true)
                    {
                        eventTime = events[0].TimeStamp;
                    }
                    foreach (var dataEvent in events)
                    {
                        EventCoordinate eventCoordinate = new EventCoordinate(dataEvent.TimeStamp, dataEvent.TimeStamp + dataEvent.Duration);
                        eventTimes.Add(eventCoordinate);
                    }

                    // A label containing SYNC or CAMERA, in any letter case, replaces the video
                    // mapper's sync timestamps with this entity's event times; with several such
                    // entities, the last one wins.
                    if (((InfoStreamBase)infoStreamEvent).Label.ToUpper().Contains(@"SYNC") || ((InfoStreamBase)infoStreamEvent).Label.ToUpper().Contains(@"CAMERA"))
                    {
                        long[] syncEvents = new long[events.Count];
                        for (int i = 0; i < events.Count; i++)
                        {
                            syncEvents[i] = events[i].TimeStamp;
                        }


                        videoSyncNavigator.SetSyncSignal(syncEvents);
                    }
                }

                // The row id comes from the current EventCount, the row name and group both come
                // from the stream label, and the user name comes from the entity label.
                EventPlotData eventDateInfo = new EventPlotData(eventPlotInfos.EventCount, ((InfoStreamBase)infoStreamEvent).Label, eventTimes, ((InfoStreamBase)infoStreamEvent).Stream)
                {
                    EventDisplayName = string.Empty,
                    EventUserName = infoStreamEvent.Entities.GetItem(entityId).Label,
                    EventGroupName = ((InfoStreamBase)infoStreamEvent).Label
                };

                if (isStgSideband == true)
                {
                    eventDateInfo.EventDisplayName = infoStreamEvent.Entities.GetItem(entityId).Label;
                }

                // Every branch below sets IsVisible to true, so the label checks do not change
                // visibility.
                if (GlobalEnvironment.ThirdPartyVendor.IsCampden())
                {
                    if (((InfoStreamBase)infoStreamEvent).Label.Split(new[] { ';' }).Length == 3)
                    {
                        if (((InfoStreamBase)infoStreamEvent).Label.ToUpper().Contains(@"SYNC")
                            || ((InfoStreamBase)infoStreamEvent).Label.ToUpper().Contains(@"CAMERA")
                            || ((InfoStreamBase)infoStreamEvent).Label.ToUpper().Contains(@"START")
                            || ((InfoStreamBase)infoStreamEvent).Label.ToUpper().Contains(@"STOP")
                            || ((InfoStreamBase)infoStreamEvent).Label.Contains(@"(1)")
                            || ((InfoStreamBase)infoStreamEvent).Label.Contains(@"(2)")
                            || ((InfoStreamBase)infoStreamEvent).Label.Contains(@"(3)"))
                        {
                            eventDateInfo.IsVisible = true;
                        }
                        else
                        {
                            eventDateInfo.IsVisible = true;
                        }
                    }
                    else if (((InfoStreamBase)infoStreamEvent).Label.Contains(@"(1)")
                            || ((InfoStreamBase)infoStreamEvent).Label.Contains(@"(2)")
                            || ((InfoStreamBase)infoStreamEvent).Label.Contains(@"(3)"))
                    {
                        eventDateInfo.IsVisible = true;
                    }
                    else
                    {
                        eventDateInfo.IsVisible = true;
                    }
                }
                else
                {
                    eventDateInfo.IsVisible = true;
                }

                // Rows with no coordinates are added only when empty channels are to be shown.
                if (eventDisplayShowEmptyEventChannels || eventDateInfo.EventCoordinatesList.Count > 0)
                {
                    eventPlotInfos.Add(EnEventCategory.DefaultEvents, eventDateInfo);
                }
            }
        }

        /// <summary>
        /// Informs plugins to close video 
        /// </summary>
        public void SendSyncVideoClose()
        {
            // The message goes out through the sync out port with the StopPlaying action, no file
            // name, and the message name Sync Video.
            SyncPort syncPort = this.SyncPorts.GetSyncOutPort();
            SyncMessageEventArgs eventArgsOut = new SyncMessageEventArgs(syncPort, EnSyncMessageAction.StopPlaying)
            {
                Filename= null,
                MessageName = @"Sync Video"
            };
            syncPort.OnEvtOutPortMessage(eventArgsOut);
        }
    }
}
