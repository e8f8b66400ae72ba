/*
 * Tests for reading a SMART report CSV through SmartEvents, with each report written into its own
 * random temp folder that is deleted afterwards. The first test checks trials, event names,
 * per-trial event lists and markers converted to milliseconds, then checks the header that the
 * first reading writes into the file and that a second reading reuses it. The second test checks
 * that a report lacking a needed column throws and leaves the file without a header.
 */
using System;
using System.IO;
using System.Linq;
using SmartBRANELORInterface;
using Xunit;

namespace Tests
{
    public class SmartReportTests
    {
        // Times in seconds, as SMART writes them; the start time going back starts a new trial.
        private const string Report =
            "Trial,Event,Start Time (s),Duration (s),Report Type\n" +
            "Trial 1,Zone A,0.5,1.25,Zones\n" +
            "Trial 1,Zone B,2,0.5,Zones\n" +
            "Trial 1,Zone A,3.5,1,Zones\n" +
            "\n" +
            "Trial 2,Zone B,0.25,2,Zones\n";

        /// <summary>
        /// The folder is created first and the file name is fixed, so each call overwrites the one
        /// report in that folder.
        /// </summary>
        private static string WriteReport(string folder, string content)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "report.csv");
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Attributes are reset first so a read-only file cannot stop the recursive delete.
        /// </summary>
        private static void DeleteFolder(string folder)
        {
            foreach (string file in Directory.GetFiles(folder))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SmartReportGivesTrialsEventsAndHeader()
        {
            // A random folder name keeps runs from sharing or clobbering one report.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string path = WriteReport(folder, Report);
            Guid guid = Guid.NewGuid();
            try
            {
                // The GUID and video path set here are the ones later found in the written header.
                var smartEvents = new SmartEvents { BRANELORGuid = guid, VideoFilePath = @"C:\videos\rat1.avi" };
                smartEvents.GetSmartEventsFromFile(path);

                // Trial and event numbers are 1-based in order of first appearance.
                Assert.Equal(2, smartEvents.GetNumberOfTrials());
                Assert.Equal("Trial 1", smartEvents.GetTrialName(1));
                Assert.Equal("Trial 2", smartEvents.GetTrialName(2));
                Assert.Equal("Zone A", smartEvents.GetEventName(1));
                Assert.Equal("Zone B", smartEvents.GetEventName(2));
                // Trial 1 has both zones and trial 2 only Zone B.
                Assert.Equal(new[] { 1, 2 }, smartEvents.GetEventsByTrial(1));
                Assert.Equal(new[] { 2 }, smartEvents.GetEventsByTrial(2));
                // Seconds become milliseconds.
                Assert.Equal(new[] { (500, 1250), (3500, 1000) },
                    smartEvents.GetEventMarkersByID(1, 1).Select(m => (m.StartTime, m.Duration)));
                // 0.25 s and 2 s become 250 and 2000 ms.
                Assert.Equal(new[] { (250, 2000) },
                    smartEvents.GetEventMarkersByID(2, 2).Select(m => (m.StartTime, m.Duration)));

                // The header written into the report on first reading.
                Header header = smartEvents.GetFileHeader(path, "#");
                Assert.Equal("1.0.0.0", header.FileVersion);
                Assert.Equal(guid, header.BRANELORGuid);
                Assert.Equal(@"C:\videos\rat1.avi", header.VideoFilePath);
                Assert.Equal("Zones", header.ReportType);
                // The count is of distinct event names, two here, not of the four event rows.
                Assert.Equal("2", header.NumberOfEvents);
                Assert.Equal("Zone A, Zone B", header.EventNamesList);
                Assert.Equal("2", header.NumberOfTrials);

                // Reading the report again uses its header and does not write a second one.
                var again = new SmartEvents { BRANELORGuid = Guid.NewGuid() };
                again.GetSmartEventsFromFile(path);
                Assert.Equal(2, again.GetNumberOfTrials());
                // Exactly one header line shows the header was written only once.
                Assert.Single(File.ReadAllLines(path), line => line.StartsWith("# File Version"));
            }
            finally
            {
                DeleteFolder(folder);
            }
        }

        [Fact]
        public void SmartReportWithoutAMappedColumnIsRejected()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The Duration column is left out.
            string path = WriteReport(folder, "Trial,Event,Start Time (s),Report Type\nTrial 1,Zone A,0.5,Zones\n");
            try
            {
                var smartEvents = new SmartEvents { BRANELORGuid = Guid.NewGuid() };

                // Assert.Throws matches the exact type, so this must be a plain Exception.
                var error = Assert.Throws<Exception>(() => smartEvents.GetSmartEventsFromFile(path));
                Assert.Equal("Missing needed columns in the Smart Report", error.Message);
                // No header is written, so the column check comes before any write to the file.
                Assert.DoesNotContain(File.ReadAllLines(path), line => line.StartsWith("#"));
            }
            finally
            {
                DeleteFolder(folder);
            }
        }
    }
}
