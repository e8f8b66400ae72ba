/*
 * Writes timestamp events from several ITimestampProviders as tab-separated text under a
 * #-prefixed header. The factory picks one of four exporters from the column layout and the
 * duration setting. Each exporter supplies a header row and produces rows through GetNextLine,
 * while the base class runs the write loop. Grouped layouts give each provider its own column and
 * pull one event from each provider per row. Single-column layouts merge all providers into one
 * time-ordered list with the event name beside each timestamp. Export stops at the first empty row
 * or as soon as any provider reports failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Branelor.DataStream;
using CaldaNor;
using System.Threading.Tasks;

namespace ExplorerPlugins.EvraNo.Export
{
    internal static class TimeStampExporterFactory
    {
        /// <summary>
        /// Layout and duration values outside the handled cases throw ArgumentOutOfRangeException
        /// naming the offending setting.
        /// </summary>
        public static BaseTimeStampExporter Create(ExportSettings settings, List<ITimestampProvider> timestampProviders)
        {
            switch (settings.ExportColumnLayout)
            {
                case enExportColumnLayout.SingleColumn:
                    switch (settings.ExportDuration)
                    {
                        case enExportEventDuration.StartStop:
                            return new TimeStampExporterSingleColumn(timestampProviders);

                        case enExportEventDuration.Duration:
                            return new TimeStampExporterSingleColumnWithDuration(timestampProviders);

                        default:
                            throw new ArgumentOutOfRangeException(nameof(settings.ExportDuration), settings.ExportDuration, null);
                        }

                case enExportColumnLayout.GroupedByEvent:
                    switch (settings.ExportDuration)
                    {
                        case enExportEventDuration.StartStop:
                            return new TimeStampExporterGroupedByColumnStartStop(timestampProviders);
                        case enExportEventDuration.Duration:
                            return new TimeStampExporterGroupedByColumnWithDuration(timestampProviders);
                        default:
                            throw new ArgumentOutOfRangeException(nameof(settings.ExportDuration), settings.ExportDuration, null);
                    }

                default:
                    throw new ArgumentOutOfRangeException(nameof(settings.ExportColumnLayout), settings.ExportColumnLayout, null);
            }
        }
    }

    internal abstract class BaseTimeStampExporter
    {
        private static int Version = 1;
        protected static string separator = "\t";
        private static string Comment = "#";

        /// <summary>
        /// Shared with subclasses, which read providers by index. The list order fixes the column
        /// order in grouped layouts and the provider index kept with each queued event in
        /// single-column layouts.
        /// </summary>
        protected List<ITimestampProvider> timestampProviders;
        protected abstract string GetNextLine();
        protected abstract string GetHeaderLine();

        protected BaseTimeStampExporter(List<ITimestampProvider> aProviders)
        {
            timestampProviders = aProviders;
        }

        /// <summary>
        /// Writes the header, then rows until GetNextLine returns null or empty. The failure check
        /// runs after each GetNextLine and before the write, so the row produced during a failure
        /// is dropped and the result carries the failing providers' messages. Rows written before
        /// the failure stay in the writer.
        /// </summary>
        public ResultTuple Export(TextWriter writer)
        {
            writer.WriteLine(FormatHeader());

            while (true)
            {
                string nextLine = GetNextLine();
                if (this.timestampProviders.Any((p) => p.HasFailed))
                {
                    return ResultTuple.CreateFailTuple(this.FormatError());
                }

                if (string.IsNullOrEmpty(nextLine))
                {
                    break;
                }
                writer.WriteLine(nextLine);
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Runs the same loop as Export but awaits each write. GetNextLine itself still runs
        /// synchronously.
        /// </summary>
        public async Task<ResultTuple> ExportAsync(TextWriter writer)
        {
            await writer.WriteLineAsync(this.FormatHeader());

            while (true)
            {
                string nextLine = GetNextLine();
                if (this.timestampProviders.Any((p) => p.HasFailed))
                {
                    return ResultTuple.CreateFailTuple(this.FormatError());
                }

                if (string.IsNullOrEmpty(nextLine))
                {
                    break;
                }
                await writer.WriteLineAsync(nextLine);
            }
            return ResultTuple.CreateOkTuple();
        }

        private string FormatError()
        {
            List<ITimestampProvider> affectedProviders = this.timestampProviders.Where((p) => p.HasFailed).ToList();
            string errorMsg = "Error during export: ";
            foreach (ITimestampProvider provider in affectedProviders)
            {
                // Each failed provider adds a new line with its name and error message, so two
                // failures give the prefix followed by two lines.
                errorMsg += $"{Environment.NewLine}Provider " + provider.Name + ": " + provider.ErrorMessage;
            }
            return errorMsg;
        }

        private string FormatHeader()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Comment + "Multi Channel Analyzer Event Export");
            sb.AppendLine(Comment + "Version: " + Version);
            sb.AppendLine(Comment + "Time Unit: µs");
            // The column header row is appended without a trailing newline because the caller's
            // WriteLine ends it.
            string header = GetHeaderLine();
            sb.Append(header);

            return sb.ToString();
        }

        /// <summary>
        /// Writes the raw long value; no unit conversion is applied here.
        /// </summary>
        protected string FormatTimestamp(long timestamp)
        {
            return timestamp.ToString();
        }

        protected string FormatDuration(long duration)
        {
            return duration.ToString();
        }
    }

    internal class TimeStampExporterGroupedByColumnStartStop : BaseTimeStampExporter
    {
        public TimeStampExporterGroupedByColumnStartStop(List<ITimestampProvider> providers)
            : base(providers)
        { }

        /// <summary>
        /// Produces one row holding the next event of every provider still running. Finished
        /// providers leave an empty cell but keep their separator. Example: if A gives 5 and 7 and
        /// B gives 6, the rows are 5&lt;tab&gt;6 and 7&lt;tab&gt;, then an empty string once both
        /// are finished, which ends the export. Durations are ignored in this layout.
        /// </summary>
        protected override string GetNextLine()
        {
            if (this.timestampProviders.All((p) => p.IsFinished))
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();

            foreach (ForeachHelper.Item<ITimestampProvider> item in this.timestampProviders.WithIndex())
            {
                ITimestampProvider provider = item.Value;
                // IsFinished is checked first so a finished provider is not asked again. A false
                // TryGetNext likewise leaves the cell empty.
                if (!provider.IsFinished && provider.TryGetNext(out TimestampInfo nextTimestamp))
                {
                    sb.Append(FormatTimestamp(nextTimestamp.Timestamp));
                }
                if (!item.IsLast)
                {
                    sb.Append(separator);
                }
            }

            return sb.ToString();
        }

        protected override string GetHeaderLine()
        {
            string headerString = string.Empty;
            foreach (ForeachHelper.Item<ITimestampProvider> item in this.timestampProviders.WithIndex())
            {
                headerString += item.Value.Name;
                if (!item.IsLast)
                {
                    headerString += separator;
                }
            }

            return headerString;
        }
    }

    internal class TimeStampExporterSingleColumn : BaseTimeStampExporter
    {
        protected class TimestampInfoWithIndex : TimestampInfo
        {
            public int ProviderIndex { get; }

            public TimestampInfoWithIndex(TimestampInfo originalInfo, int providerIndex)
                : base(originalInfo.Timestamp, originalInfo.Duration)
            {
                this.ProviderIndex = providerIndex;
            }
        }

        /// <summary>
        /// Orders by Timestamp only, so the order among events with equal timestamps is left to the
        /// heap.
        /// </summary>
        private class TimeStampComparer : IComparer<TimestampInfoWithIndex>
        {
            public int Compare(TimestampInfoWithIndex x, TimestampInfoWithIndex y)
            {
                return x.Timestamp.CompareTo(y.Timestamp);
            }
        }

        /// <summary>
        /// Holds at most one pending event per provider. A provider's next event is inserted only
        /// after its previous one is removed, which keeps the merged output in time order as long
        /// as each provider yields ascending timestamps.
        /// </summary>
        private C5.IPriorityQueue<TimestampInfoWithIndex> priorityQueue;

        /// <summary>
        /// Primes the heap with each provider's first event. Providers with no events are left out
        /// from the start.
        /// </summary>
        public TimeStampExporterSingleColumn(List<ITimestampProvider> providers)
            : base(providers)
        {
            priorityQueue = new C5.IntervalHeap<TimestampInfoWithIndex>(new TimeStampComparer());
            for (int i = 0; i < providers.Count; i++)
            {
                InsertNextFromProvider(i);
            }
        }

        private void InsertNextFromProvider(int index)
        {
            if (timestampProviders[index].TryGetNext(out TimestampInfo item))
            {
                priorityQueue.Add(new TimestampInfoWithIndex(item, index));
            }
        }

        private TimestampInfoWithIndex GetAndRemoveMin()
        {
            return priorityQueue.DeleteMin();
        }

        /// <summary>
        /// Takes the earliest pending event, formats it, then refills from the same provider.
        /// Example: if A gives 10 and 30 and B gives 20, the rows are 10 A, 20 B and 30 A, and the
        /// empty heap then returns an empty string.
        /// </summary>
        protected override string GetNextLine()
        {
            string result = string.Empty;
            if (priorityQueue.Count > 0)
            {
                TimestampInfoWithIndex next = GetAndRemoveMin();
                result = FormatTimestampLine(next);

                InsertNextFromProvider(next.ProviderIndex);
            }

            return result;
        }

        protected virtual string FormatTimestampLine(TimestampInfoWithIndex timestamp)
        {
            return $"{FormatTimestamp(timestamp.Timestamp)}{separator}{this.timestampProviders[timestamp.ProviderIndex].Name}";
        }

        protected override string GetHeaderLine()
        {
            return string.Empty + "Timestamp" + separator + "Event Name";
        }
    }

    internal class TimeStampExporterGroupedByColumnWithDuration : BaseTimeStampExporter
    {
        public TimeStampExporterGroupedByColumnWithDuration(List<ITimestampProvider> providers)
            : base(providers)
        { }

        /// <summary>
        /// Works like the start-stop grouped layout, but a provider whose EventsHaveDuration is
        /// true takes two columns, timestamp and duration. Example: if A gives 5 lasting 3 and B,
        /// without durations, gives 6, the row is 5&lt;tab&gt;3&lt;tab&gt;6 under the header
        /// A&lt;tab&gt;A Duration&lt;tab&gt;B.
        /// </summary>
        protected override string GetNextLine()
        {
            if (timestampProviders.All((p) => p.IsFinished))
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            foreach (ForeachHelper.Item<ITimestampProvider> item in timestampProviders.WithIndex())
            {
                ITimestampProvider provider = item.Value;

                string timestampString = string.Empty;
                string durationString = string.Empty;
                if (!provider.IsFinished && provider.TryGetNext(out TimestampInfo nextTimestamp))
                {

                    timestampString = FormatTimestamp(nextTimestamp.Timestamp);
                    if (provider.EventsHaveDuration)
                    {
                        durationString = FormatDuration(nextTimestamp.Duration);
                    }
                }
                sb.Append(timestampString);

                // The duration separator is written even after this provider has finished, so its
                // two cells stay aligned with the header.
                if (provider.EventsHaveDuration)
                {
                    sb.Append(separator);
                    sb.Append(durationString);
                }

                if (!item.IsLast)
                {
                    sb.Append(separator);
                }
            }

            return sb.ToString();
        }

        protected override string GetHeaderLine()
        {
            string headerString = string.Empty;
            foreach (ForeachHelper.Item<ITimestampProvider> item in this.timestampProviders.WithIndex())
            {
                headerString += $"{item.Value.Name}";
                if (item.Value.EventsHaveDuration)
                {
                    headerString += $"{separator}{item.Value.Name} Duration";
                }
                if (!item.IsLast)
                {
                    headerString += separator;
                }
            }

            return headerString;
        }
    }

    /// <summary>
    /// Reuses the single-column merge and adds a third column with each event's duration. The
    /// duration is written on every row, whether or not the provider's EventsHaveDuration is set.
    /// </summary>
    internal class TimeStampExporterSingleColumnWithDuration : TimeStampExporterSingleColumn
    {
        public TimeStampExporterSingleColumnWithDuration(List<ITimestampProvider> providers)
            : base(providers)
        { }

        protected override string FormatTimestampLine(TimestampInfoWithIndex timestamp)
        {
            return $"{FormatTimestamp(timestamp.Timestamp)}{separator}{timestampProviders[timestamp.ProviderIndex].Name}{separator}{FormatDuration(timestamp.Duration)}";
        }

        protected override string GetHeaderLine()
        {
            return string.Empty + "Timestamp" + separator + "Event Name" + separator + "Duration";
        }
    }
}
