/*
 * Exports recorded electrode data around or between events, or the event lists themselves, into
 * tab-separated text files picked through a save dialog. For the data export, ExportToFile first
 * writes a header that creates or replaces the file. The method-specific writer then computes
 * sample-aligned segments, and WriteAroundEvent appends each one as rows of time and per-electrode
 * µV values, read in one-second chunks. Times are handled in microseconds and rounded to multiples
 * of the sample period. The event export turns each event list into a column of start;duration
 * pairs under a short header.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using ExplorerPlugins.Common.ExplorerEvents;
using AlvaLio.EventExplorerDisplay;
using BranelorSDK.Core.Streams;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using CaldaNor;
using Microsoft.Win32;

#endregion

namespace ExplorerPlugins.ValreMex
{
    public static class EventRelatedExport
    {
        #region private members

        /// <summary>
        /// Column separator for both export formats; Comment prefixes every header line of the data
        /// export.
        /// </summary>
        private static string Separator = "\t";

        private static string Comment = "#";

        #endregion

        /// <summary>
        /// Does nothing when the dialog is cancelled, because GetSaveFilepath then returns null.
        /// </summary>
        public static void Export(Reader reader,
            ExplorerExportEventArgs explorerExportEventArgs,
            SampledDataStreamSettings electrodeSettings,
            string pathToDataFiles)
        {
            // ask for save path
            var saveFilePath = GetSaveFilepath(pathToDataFiles);
            if (!string.IsNullOrEmpty(saveFilePath))
            {
                ExportToFile(reader, explorerExportEventArgs, electrodeSettings, saveFilePath);
            }
        }

        /// <summary>
        /// Writes the export of the chosen method into saveFilePath (replacing the file).
        /// </summary>
        internal static void ExportToFile(Reader reader,
            ExplorerExportEventArgs explorerExportEventArgs,
            SampledDataStreamSettings electrodeSettings,
            string saveFilePath)
        {
            {
                // The event-argument times are divided by 1000 into the microsecond values used
                // below, and WriteFileHeader divides again to print milliseconds. Example: PreTime
                // 100000000 gives 100000 µs and "Pre: 100 ms".
                var preTimeUs = explorerExportEventArgs.PreTime / 1000;
                var postTimeUs = explorerExportEventArgs.PostTime / 1000;
                var timeoutUs = explorerExportEventArgs.Timeout / 1000;
                var eventName1 = explorerExportEventArgs.ExportEventData1.EventDisplayName;
                // Only the paired method has a second event list, so the second name stays empty
                // otherwise.
                var eventName2 = explorerExportEventArgs.ExportMethod == EnExportMethod.BetweenPairedEvents
                    ? explorerExportEventArgs.ExportEventData2.EventDisplayName
                    : string.Empty;

                // write header
                WriteFileHeader(electrodeSettings,
                    preTimeUs,
                    postTimeUs,
                    timeoutUs,
                    eventName1,
                    eventName2,
                    explorerExportEventArgs.ExportMethod,
                    saveFilePath);

                // The header must be written first: it opens the file without append and so
                // replaces earlier content, while every segment writer appends. A method not
                // listed here gets the header only.
                switch (explorerExportEventArgs.ExportMethod)
                {
                    case EnExportMethod.AroundEvents:
                        {
                            var eventList = explorerExportEventArgs.ExportEventData1.EventList;
                            WriteAroundEvents(eventList, reader, electrodeSettings, preTimeUs, postTimeUs, saveFilePath);
                            break;
                        }

                    case EnExportMethod.BetweenEvents:
                        {
                            var eventList = explorerExportEventArgs.ExportEventData1.EventList;
                            WriteBetweenEvents(eventList, reader, electrodeSettings, preTimeUs, postTimeUs, saveFilePath);
                            break;
                        }

                    case EnExportMethod.BetweenPairedEvents:
                        {
                            var eventList1 = explorerExportEventArgs.ExportEventData1.EventList;
                            var eventList2 = explorerExportEventArgs.ExportEventData2.EventList;
                            WriteBetweenPairedEvents(eventList1, eventList2, reader, electrodeSettings,
                                preTimeUs, postTimeUs, timeoutUs, saveFilePath);
                            break;
                        }
                }
            }
        }

        #region private methods

        private static string GetSaveFilepath(string pathToDataFiles)
        {
            var saveFileDlg = new SaveFileDialog();
            saveFileDlg.DefaultExt = ".txt";
            saveFileDlg.Filter = "Raw Data Explorer ASCII Export (*.txt)|*.txt";
            saveFileDlg.InitialDirectory = pathToDataFiles;
            // Ask before replacing an existing file, since the export truncates it.
            saveFileDlg.OverwritePrompt = true;

            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as cancel.
            if (saveFileDlg.ShowDialog() == true)
            {
                return saveFileDlg.FileName;
            }
            return null;
        }

        private static void WriteFileHeader(
            SampledDataStreamSettings electrodeSettings,
            long preTimeUs,
            long postTimeUs,
            long timeoutUs,
            string eventName1,
            string eventName2,
            EnExportMethod exportMethod,
            string saveFilePath)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(Comment + "Multi Channel Analyzer Event related Export");
            stringBuilder.AppendLine(Comment + "Version: 1.0");

            string eventLine;
            if (exportMethod == EnExportMethod.BetweenPairedEvents)
            {
                eventLine = string.Format("{0}Event 1: {1}; Event 2: {2};", Comment, eventName1, eventName2);
            }
            else
            {
                eventLine = string.Format("{0}Event: {1};", Comment, eventName1);
            }

            // Times print as whole milliseconds by integer division, so 1500 µs shows as 1 ms.
            if (exportMethod == EnExportMethod.BetweenPairedEvents)
            {
                eventLine +=
                    string.Format(" Pre: {0} ms; Post: {1} ms; Timeout: {2} ms; Sample Rate: {3} Hz",
                        preTimeUs / 1000, postTimeUs / 1000, timeoutUs / 1000,
                        electrodeSettings.PhysicalUnitInfoHandler.SampleRate);
            }
            else
            {
                eventLine +=
                    string.Format(" Pre: {0} ms; Post: {1} ms; Sample Rate: {2} Hz",
                        preTimeUs / 1000, postTimeUs / 1000,
                        electrodeSettings.PhysicalUnitInfoHandler.SampleRate);
            }

            stringBuilder.AppendLine(eventLine);

            // Electrode columns follow this list's order; WriteAroundEvent builds the same list,
            // so names and values line up.
            var electrodes = GetArrayElectrodes(electrodeSettings);

            var eventHeaderLine = string.Empty;
            switch (exportMethod)
            {
                case EnExportMethod.AroundEvents:
                    eventHeaderLine =
                        string.Format("{0}Ev Start{1}Ev Dur{1}Time{1}", Comment, Separator);
                    break;
                case EnExportMethod.BetweenEvents:
                case EnExportMethod.BetweenPairedEvents:
                    eventHeaderLine =
                        string.Format("{0}Ev Start{1}Ev Stop{1}Time{1}", Comment, Separator);
                    break;
            }


            // Each name is followed by a separator, so the header row ends with a trailing tab
            // like the data rows.
            foreach (var electrodeId in electrodes)
            {
                var electrodeName = electrodeSettings.MeaLayout.GetElectrodeFromHardwareID(electrodeId).Name;
                eventHeaderLine += electrodeName + Separator;
            }
            stringBuilder.AppendLine(eventHeaderLine);

            var unitLine = string.Empty;
            switch (exportMethod)
            {
                case EnExportMethod.AroundEvents:
                    unitLine +=
                        string.Format("{0}[s]{1}[s]{1}[ms]{1}", Comment, Separator);
                    break;
                case EnExportMethod.BetweenEvents:
                case EnExportMethod.BetweenPairedEvents:
                    unitLine +=
                        string.Format("{0}[s]{1}[s]{1}[ms]{1}", Comment, Separator);
                    break;
            }

            foreach (var electrodeId in electrodes)
            {
                unitLine += "[µV]" + Separator;
            }
            stringBuilder.AppendLine(unitLine);

            // Opening without append creates or truncates the file.
            using (var streamWriter = new StreamWriter(saveFilePath))
            {
                streamWriter.Write(stringBuilder.ToString());
            }
        }

        private static void WriteAroundEvents(
            List<ExportEvent> eventList,
            Reader reader,
            SampledDataStreamSettings electrodeSettings,
            long preTime,
            long postTime,
            string saveFilePath)
        {
            // Sample period in whole microseconds, truncated: 20000 Hz gives 50, 30000 Hz gives
            // 33.
            var sampleDuration = (long)(1000000 / electrodeSettings.PhysicalUnitInfoHandler.SampleRate);

            foreach (var explorerEvent in eventList)
            {
                // A segment spans from preTime before the event start to postTime after its end,
                // clamped to the recording and rounded to the sample grid. Example: X1 = 1000030,
                // preTime = 1000, period 50 turns 999030 into 999050.
                var segmentStart = GetMultipleBasedValue(Math.Max(0, explorerEvent.X1 - preTime), sampleDuration);
                var segmentStop = GetMultipleBasedValue(Math.Min(reader.RecordingHdr[0].Duration, explorerEvent.X2 + postTime), sampleDuration);

                WriteAroundEvent(
                    reader,
                    electrodeSettings,
                    saveFilePath,
                    segmentStart,
                    segmentStop,
                    explorerEvent,
                    null);
            }
        }

        private static void WriteBetweenEvents(
            List<ExportEvent> eventList,
            Reader reader,
            SampledDataStreamSettings electrodeSettings,
            long preTime,
            long postTime,
            string saveFilePath)
        {
            // Sentinel events at 0 and at the recording end make the loop also cover the span
            // before the first and after the last event. So n events give n + 1 segments, and an
            // empty list gives one segment over the whole recording.
            var eventsWithBounds = new List<ExportEvent>();
            eventsWithBounds.Add(new ExportEvent(0, 0));
            eventsWithBounds.AddRange(eventList);
            eventsWithBounds.Add(new ExportEvent(reader.RecordingHdr[0].Duration, reader.RecordingHdr[0].Duration));

            var sampleDuration = (long)(1000000 / electrodeSettings.PhysicalUnitInfoHandler.SampleRate);

            for (var i = 0; i < eventsWithBounds.Count - 1; i++)
            {
                var explorerStartEvent = eventsWithBounds[i];
                var explorerEndEvent = eventsWithBounds[i + 1];

                // Each segment runs from one event's start minus preTime to the next event's end
                // plus postTime; the leading sentinel makes the first segment's Ev Start 0.
                var segmentStart = GetMultipleBasedValue(Math.Max(0, explorerStartEvent.X1 - preTime), sampleDuration);
                var segmentStop = GetMultipleBasedValue(Math.Min(reader.RecordingHdr[0].Duration, explorerEndEvent.X2 + postTime), sampleDuration);
                WriteAroundEvent(
                    reader,
                    electrodeSettings,
                    saveFilePath,
                    segmentStart,
                    segmentStop,
                    explorerStartEvent,
                    explorerEndEvent);
            }
        }

        private static void WriteBetweenPairedEvents(
            List<ExportEvent> eventList1,
            List<ExportEvent> eventList2,
            Reader reader,
            SampledDataStreamSettings electrodeSettings,
            long preTimeUs,
            long postTimeUs,
            long timeoutUs,
            string saveFilePath)
        {
            var sampleDuration = (long)(1000000 / electrodeSettings.PhysicalUnitInfoHandler.SampleRate);

            // Each start event pairs with the first end event, in eventList2's order, that starts
            // strictly after it and less than timeoutUs later. The break makes a start yield at
            // most one segment, while one end event may serve several starts.
            foreach (var startEvent in eventList1)
            {
                foreach (var endEvent in eventList2)
                {
                    // Example: start X1 = 1000000, timeout 500000 µs; an end at 1200000 matches,
                    // while ends at 1000000 or 1600000 do not.
                    if (endEvent.X1 - startEvent.X1 > 0 && endEvent.X1 - startEvent.X1 < timeoutUs)
                    {
                        var segmentStart = GetMultipleBasedValue(Math.Max(0, startEvent.X1 - preTimeUs), sampleDuration);
                        var segmentStop = GetMultipleBasedValue(Math.Min(reader.RecordingHdr[0].Duration, endEvent.X2 + postTimeUs), sampleDuration);
                        WriteAroundEvent(
                            reader,
                            electrodeSettings,
                            saveFilePath,
                            segmentStart,
                            segmentStop,
                            startEvent,
                            endEvent);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the selected channels lying on the array at SelectedArrayIndex, in the order
        /// GetSelectedChannelIDs yields them.
        /// </summary>
        private static List<int> GetArrayElectrodes(SampledDataStreamSettings electrodeSettings)
        {
            var electrodes = new List<int>();
            foreach (var hardwareId in electrodeSettings.ChannelStateMap.GetSelectedChannelIDs())
            {
                if (electrodeSettings.MeaLayout.GetArrayFromHardwareID(hardwareId) ==
                    electrodeSettings.SelectedArrayIndex)
                {
                    electrodes.Add(hardwareId);
                }
            }
            return electrodes;
        }

        /// <summary>
        /// Appends one segment. Each sample becomes a row with optional event columns, the time in
        /// ms relative to the rounded event start, and one µV value per electrode.
        /// </summary>
        private static void WriteAroundEvent(
            Reader reader,
            SampledDataStreamSettings electrodeSettings,
            string saveFilePath,
            long segmentStart,
            long segmentStop,
            ExportEvent startEvent,
            ExportEvent endEvent)
        {
            var sampleDuration = (long)(1000000 / electrodeSettings.PhysicalUnitInfoHandler.SampleRate);
            var conversionFactor = electrodeSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
            var analog = electrodeSettings.InfoStream as InfoStreamAnalog;
            var electrodes = GetArrayElectrodes(electrodeSettings);

            // Append mode keeps the header and earlier segments.
            using (var streamWriter = new StreamWriter(saveFilePath, true))
            {
                // Requests at most 1000000 µs at a time, and the last chunk is clipped to
                // segmentStop, so long segments are fetched in one-second pieces.
                for (var i = segmentStart; i < segmentStop; i += 1000000)
                {
                    var channelData = reader.GetChannelData<int>(
                        0,
                        electrodeSettings.StreamID.Guid,
                        electrodes,
                        i,
                        Math.Min(i + 1000000, segmentStop));

                    var lines = new List<string>();
                    var firstChannel = channelData.First();
                    // A chunk whose first channel came back empty writes no rows.
                    if (firstChannel.Value.Count != 0)
                    {
                        firstChannel = channelData.First();
                        // The row count comes from the first channel's first sample array; every
                        // electrode is then indexed with the same sampleIndex.
                        var numberOfSamples = firstChannel.Value.Values.First().Length * 1;
                        var sampleTime = i;

                        for (var sampleIndex = 0; sampleIndex < numberOfSamples; sampleIndex++)
                        {
                            var stringBuilder = new StringBuilder();

                            // True only for the first sample of the first chunk, since sampleTime
                            // starts at i and only the first i equals segmentStart. That row
                            // carries the event start plus either the end event's start or the
                            // event's own duration; other rows get two empty fields to keep
                            // columns aligned.
                            if (sampleTime == segmentStart)
                            {
                                stringBuilder.Append(GetDurationInMicroSeconds(startEvent.X1, sampleDuration));
                                stringBuilder.Append(Separator);

                                if (endEvent != null)
                                {
                                    stringBuilder.Append(GetDurationInMicroSeconds(endEvent.X1, sampleDuration));
                                    stringBuilder.Append(Separator);
                                }
                                else
                                {
                                    stringBuilder.Append(
                                        GetDurationInMicroSeconds((startEvent.X2 - startEvent.X1), sampleDuration));
                                    stringBuilder.Append(Separator);
                                }
                            }
                            else
                            {
                                stringBuilder.Append(Separator);
                                stringBuilder.Append(Separator);
                            }

                            // sampleTime only drives the first-row test; the time column is
                            // computed from i and sampleIndex.
                            sampleTime += sampleDuration;

                            // Time
                            stringBuilder.Append(GetTimeInMilliSeconds(i, sampleIndex, startEvent.X1, sampleDuration));
                            stringBuilder.Append(Separator);

                            foreach (var electrodeId in electrodes)
                            {
                                // Raw integer samples are scaled by each channel's own conversion
                                // factor (pV per step, as the displays take it) to µV and printed
                                // with three decimals.
                                var value = channelData[electrodeId].Values.First()[sampleIndex] * analog.Entities[electrodeId].ConversionFactor / 1000000.0;
                                stringBuilder.Append(string.Format("{0:0.000}", value));
                                stringBuilder.Append(Separator);
                            }
                            lines.Add(stringBuilder.ToString());
                        }

                        foreach (string line in lines)
                        {
                            streamWriter.WriteLine(line);
                        }
                    }
                }
                // A blank line separates consecutive segments in the file.
                streamWriter.WriteLine(string.Empty);
            }
        }

        /// <summary>
        /// Time in seconds
        /// </summary>
        private static string GetDurationInMicroSeconds(long time, long sampleDuration)
        {
            // Rounds to the sample grid, then scales by 10^-6 as a decimal so six places print
            // exactly. Example: 1000030 with period 50 gives "1.000050".
            return string.Format("{0:0.000000}", GetMultipleBasedValue(time, sampleDuration) * 0.000001m);
        }

        /// <summary>
        /// Time in milliseconds
        /// </summary>
        private static string GetTimeInMilliSeconds(long baseTime, int sampleIndex, long evtime, long sampleDuration)
        {
            // Example: chunk start 999050, sampleIndex 0, event start 1000030 rounded to 1000050:
            // (999050 - 1000050) × 0.001 prints "-1.000", so rows before the event get negative
            // times.
            return string.Format("{0:0.000}",
                (baseTime + sampleIndex * sampleDuration - GetMultipleBasedValue(evtime, sampleDuration)) * 0.001m);
        }

        /// <summary>
        /// Rounds to the nearest multiple, with halves going up for non-negative values. Example
        /// with multiple 50: value 75 gives (75 + 25) / 50 × 50 = 100, and 74 gives 50. Integer
        /// division truncates toward zero, so negative values round differently; multiple must be
        /// non-zero.
        /// </summary>
        private static long GetMultipleBasedValue(long value, long multiple)
        {
            return ((value + (multiple / 2)) / multiple) * multiple;
        }


        /// <summary>
        /// Does nothing when the dialog is cancelled. Otherwise each plot becomes one
        /// ExportEventData holding its name and its coordinates cast to long.
        /// </summary>
        public static void ExportEvents(string pathToDataFiles, List<EventPlotData> eventPlotItems)
        {
            var saveFilePath = GetSaveFilepath(pathToDataFiles);
            if (!string.IsNullOrEmpty(saveFilePath))
            {
                ExportEventsToFile(saveFilePath, eventPlotItems.Select(e => new ExportEventData(e.EventName,
                    e.EventCoordinatesList.Select(c => new ExportEvent((long)c.X1, (long)c.X2)).ToList())).ToList());
            }
        }

        /// <summary>
        /// Writes the event list of each plot (name and start/stop in µs) into saveFilePath.
        /// </summary>
        internal static void ExportEventsToFile(string saveFilePath, List<ExportEventData> eventPlotItems)
        {
            {
                var stringHeaderBundle = GenerateHeader(eventPlotItems);
                var stringEventBundle = new List<List<string>>();
                foreach (var eventPlotItem in eventPlotItems)
                {
                    var eventText = new List<string>();
                    foreach (var coordinates in eventPlotItem.EventList)
                    {
                        // Each event is written as start and duration (X2 - X1) joined by ';',
                        // e.g. X1 = 5000, X2 = 7000 gives "5000;2000".
                        eventText.Add(coordinates.X1 + ";" + (coordinates.X2 - coordinates.X1));
                    }
                    stringEventBundle.Add(eventText);
                }
                List<string> stringEventList = GenerateEventList(stringEventBundle);
                WriteEvents(saveFilePath, stringHeaderBundle, stringEventList);
            }
        }


        /// <summary>
        /// Turns the per-plot columns into rows; the row count is the longest list. A shorter
        /// column leaves an empty field but still adds a separator, e.g. [a0, a1] and [b0] give
        /// "a0\tb0\t" and "a1\t\t".
        /// </summary>
        private static List<string> GenerateEventList(List<List<string>> stringEventBundle)
        {
            List<string> stringEventList = new List<string>();
            int maxEventsCount = 0;
            foreach (List<string> events in stringEventBundle)
            {
                if (events.Count > maxEventsCount)
                {
                    maxEventsCount = events.Count;
                }
            }
            for (int i = 0; i < maxEventsCount; i++)
            {
                string eventText = string.Empty;
                foreach (List<string> events in stringEventBundle)
                {
                    if (events.Count > i)
                    {
                        eventText += events[i];
                    }
                    eventText += Separator;
                }
                stringEventList.Add(eventText);
            }
            return stringEventList;
        }


        private static void WriteEvents(string saveFilePath, List<string> stringHeaderList, List<string> stringEventList)

        {
            // FileMode.Create replaces an existing file, and UTF-8 covers the µ in the header.
            using (var streamWriter = new StreamWriter(new FileStream(saveFilePath, FileMode.Create), Encoding.UTF8))
            {
                foreach (string line in stringHeaderList)
                {
                    streamWriter.Write(line + Environment.NewLine);
                }
                foreach (string line in stringEventList)
                {
                    streamWriter.Write(line + Environment.NewLine);
                }
            }
        }


        /// <summary>
        /// headerList and stringBundle refer to the same list: three fixed lines, then one line of
        /// display names. The last name gets no separator, unlike the data rows.
        /// </summary>
        private static List<string> GenerateHeader(List<ExportEventData> eventPlotDatas)
        {
            var stringBundle = new List<string>();
            var headerList = stringBundle;

            var eventLines = "Multi Channel Analyzer Event Export";
            headerList.Add(eventLines);
            eventLines = "Version: 1.0";
            stringBundle.Add(eventLines);
            stringBundle.Add("Time Unit: µs");
            var line = string.Empty;
            foreach (var item in eventPlotDatas.WithIndex())
            {
                line += item.Value.EventDisplayName;
                if (!item.IsLast)
                {
                    line += Separator;
                }
            }
            stringBundle.Add(line);

            return stringBundle;
        }


        #endregion
    }
}
