// Stand-in for the missing Campden LiEvent library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace LiEvent
{
    /// <summary>
    /// The markers of one ABET session file. The stand-in's own plain text format, one entry a line,
    /// fields separated by tabs, times in microseconds:
    /// <code>
    /// Session    &lt;session identifier&gt;
    /// Duration   &lt;session duration&gt;
    /// Marker     &lt;name&gt;  &lt;start&gt;  &lt;duration&gt;
    /// </code>
    /// Lines starting with '#' and empty lines are skipped.
    /// </summary>
    public class Events
    {
        private readonly List<Marker> markers = new List<Marker>();

        /// <summary>
        /// Names the recording session this file belongs to; written back by SaveFile.
        /// </summary>
        public string SessionIdentifier { get; set; } = string.Empty;

        /// <summary>
        /// Duration of the session in the file's own time base; without a Duration line the end of
        /// the last marker.
        /// </summary>
        private long sessionDuration;

        /// <summary>
        /// Duration of the same session measured by the recording (start to stop trigger). When
        /// positive, the scaled marker times are stretched from the session duration to it.
        /// </summary>
        public long CorrectionDuration { get; set; }

        public static Events FromFile(string fileName)
        {
            var events = new Events();
            bool hasDuration = false;
            foreach (string line in File.ReadAllLines(fileName))
            {
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                string[] fields = line.Split('\t');
                switch (fields[0])
                {
                    case "Session":
                        events.SessionIdentifier = fields.Length > 1 ? fields[1] : string.Empty;
                        break;
                    case "Duration":
                        events.sessionDuration = long.Parse(fields[1], CultureInfo.InvariantCulture);
                        hasDuration = true;
                        break;
                    case "Marker":
                        if (fields.Length < 4)
                        {
                            throw new FormatException("Marker line needs name, start and duration: " + line);
                        }
                        events.markers.Add(new Marker(events, fields[1], long.Parse(fields[2], CultureInfo.InvariantCulture), long.Parse(fields[3], CultureInfo.InvariantCulture)));
                        break;
                    default:
                        throw new FormatException("Unknown ABET entry: " + fields[0]);
                }
            }

            if (!hasDuration)
            {
                events.sessionDuration = events.markers.Count == 0 ? 0 : events.markers.Max(m => m.StartTime + m.Duration);
            }

            return events;
        }

        /// <summary>
        /// Writes the session identifier, the session duration and all markers.
        /// </summary>
        public void SaveFile(string fileName)
        {
            var lines = new List<string>
            {
                "Session\t" + SessionIdentifier,
                "Duration\t" + sessionDuration.ToString(CultureInfo.InvariantCulture)
            };
            lines.AddRange(markers.Select(m => string.Format(CultureInfo.InvariantCulture, "Marker\t{0}\t{1}\t{2}", m.Name, m.StartTime, m.Duration)));
            File.WriteAllLines(fileName, lines);
        }

        /// <summary>
        /// The markers in file order.
        /// </summary>
        public List<Marker> GetMarkers()
        {
            return new List<Marker>(markers);
        }

        internal long Scale(long time)
        {
            if (CorrectionDuration <= 0 || sessionDuration <= 0)
            {
                return time;
            }

            return (long)Math.Round(time * (double)CorrectionDuration / sessionDuration);
        }
    }

    /// <summary>
    /// One event of an ABET session: its name, start and duration in microseconds.
    /// </summary>
    public class Marker
    {
        private readonly Events owner;

        internal Marker(Events owner, string name, long startTime, long duration)
        {
            this.owner = owner;
            Name = name;
            StartTime = startTime;
            Duration = duration;
        }

        public string Name { get; }

        public long StartTime { get; }

        public long Duration { get; }

        /// <summary>
        /// Start in the recording's time base (see Events.CorrectionDuration).
        /// </summary>
        public long StartTimeScaled => owner.Scale(StartTime);

        public long DurationScaled => owner.Scale(StartTime + Duration) - owner.Scale(StartTime);
    }
}
