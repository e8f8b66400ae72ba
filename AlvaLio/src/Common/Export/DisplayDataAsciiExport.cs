/*
 * Exports the data of several chart displays as tab-separated text files. Each public method fills
 * a StringBuilder with a format-specific header and then the data rows, and only then writes the
 * whole text to the file in one step. Numbers are formatted with the invariant culture, so the
 * decimal separator is always a point, whatever the machine's locale. The sweep, averaged-sweep
 * and cutout exports share AppendTraceData, which writes one row per time sample and one column
 * per trace.
 */
using CaldaNor;
using AlvaLio.ExplorerDisplay;
using AlvaLio.SweepExplorerDisplay.SweepRawDisplay;
using AlvaLio.SpikeExplorerDisplay.CutoutDisplay;
using AlvaLio.SweepsDisplay;
using AlvaLio.SpikeExplorerDisplay.TimestampDisplay;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace AlvaLio.Common.Export
{
    /// <summary>
    /// Static utility class as helper to export the data shown in the displays to the ascii (text) format.
    /// </summary>
    public static class DisplayDataAsciiExport
    {
        /// <summary>
        /// Writes one block per renderable series, and the series index is used as the unit id.
        /// Every block gets the same channel name, the display's DisplayName. The cast throws
        /// InvalidCastException if a series is not an XyDataSeries&lt;double, double&gt;.
        /// </summary>
        public static void WriteTimestampDataToAscii(string fileName, SpikeTsDisplayViewModel spikeTsVml)
        {
            var stringBuilder = new StringBuilder();

            AddAsciiTsFileHeader(stringBuilder);

            for (var i = 0; i < spikeTsVml.RenderableSeriesViewModels.Count; ++i)
            {
                var channelName = spikeTsVml.DisplayName;
                var unitId = i;

                AddTsChannelHeader(stringBuilder, channelName, unitId);

                var dataSeries = (XyDataSeries<double, double>)spikeTsVml.RenderableSeriesViewModels[i].DataSeries;
                // Duplicate timestamps are removed, and the first occurrence keeps its place in
                // the order. For example, X values 0.1, 0.1, 0.25 produce the two lines "0.1" and
                // "0.25".
                foreach(var ts in dataSeries.XValues.Distinct().ToList())
                {
                    stringBuilder.AppendLine(ts.ToString(CultureInfo.InvariantCulture));
                }
            }

            // StreamWriter creates the file or overwrites an existing one, and writes UTF-8 by
            // default, so the "µ" in the headers is kept.
            using (var sw = new StreamWriter(fileName))
            {
                sw.Write(stringBuilder.ToString());
            }
        }


        // File header only
        private static void AddAsciiTsFileHeader(StringBuilder b)
        {
            b.AppendLine("Multi Channel Analyzer Spike Timestamps");
            b.AppendLine("Version: 2");
        }
        // Channel header
        private static void AddTsChannelHeader(StringBuilder b, string channelName, int unitId)
        {
            b.AppendLine();
            b.AppendLine("Channel: " + channelName + "\t" + "Unit: " + unitId);
            b.AppendLine("Time [s]");
        }

        // File header only
        private static void AddAsciiCutoutFileHeader(StringBuilder b)
        {
            b.AppendLine("Multi Channel Analyzer Spike Cutouts");
            b.AppendLine("Version: 2");
        }

        public static void WriteTraceAsciiData(string fileName, ExplorerTraceDisplayViewModel explorerDataVm)
        {
            var stringBuilder = new StringBuilder();

            AddAsciiRawFileHeader(stringBuilder, explorerDataVm.DisplayName);

            foreach (var item in explorerDataVm.ElectrodeRawData.XValues.WithIndex())
            {
                var time = item.Value;
                // The Y value is read by the X value's index, so YValues must hold at least as
                // many entries as XValues.
                var val = explorerDataVm.ElectrodeRawData.YValues[item.Index];

                stringBuilder.AppendLine(time.ToString(CultureInfo.InvariantCulture) + "\t" + val.ToString(CultureInfo.InvariantCulture));
            }

            using (var sw = new StreamWriter(fileName))
            {
                sw.Write(stringBuilder.ToString());
            }
        }

        // File + channel header
        private static void AddAsciiRawFileHeader(StringBuilder b, string channelName)
        {
            b.AppendLine("Multi Channel Analyzer Raw Data");
            b.AppendLine("Version: 1");
            b.AppendLine();
            b.AppendLine("Channel: " + channelName);
            b.AppendLine("[s]" + "\t" + "[µV]");
        }



        /// <summary>
        /// Any other view model type matches no case and leaves the builder empty, so an empty file
        /// is written.
        /// </summary>
        public static void WriteSweepOrCutoutOrAverageDataToAscii(string fileName, TraceDisplayViewModelBase zoomDisplayVm)
        {
            var sb = new StringBuilder();

            switch (zoomDisplayVm)
            {
                case SweepTraceDisplayViewModel sweepTraceDisplayViewModel:
                    // Item1 is the shared time axis and Item2 holds one value list per sweep, so
                    // the header gets one numbered column per sweep.
                    var data = sweepTraceDisplayViewModel.GetAllTraces();
                    AddAsciiSweepFileHeader(sb, zoomDisplayVm.DisplayName, data.Item2.Count);
                    AppendTraceData(sb, data.Item1, data.Item2);
                    break;

                case SweepsTraceDisplayViewModel sweepsTraceDisplayViewModel:
                    var averagedSweepsTraces =
                        sweepsTraceDisplayViewModel.RenderableSeriesViewModels.Where(
                            b => b.SeriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.Mean);
                    // The averaged export is written only when exactly one Mean series exists.
                    // With none or several, nothing is appended and the file ends up empty.
                    if (averagedSweepsTraces.Count() == 1)
                    {
                        var averagedSweepCount = averagedSweepsTraces.First().AverageSampleCount;
                        var averagedData = sweepsTraceDisplayViewModel.GetAllTraces();
                        AddAsciiAveragedFileHeader(sb, zoomDisplayVm.DisplayName, averagedSweepCount, averagedData.Item2.Count);
                        AppendTraceData(sb, averagedData.Item1, averagedData.Item2);
                    }

                    break;

                case SpikeCutoutDisplayViewModel spikeCutoutDisplayViewModel:
                    AddAsciiCutoutFileHeader(sb);
                    var cutoutData = spikeCutoutDisplayViewModel.GetAllTraces();

                    // Item1 holds a channel/unit id for each trace, Item2 the shared time axis and
                    // Item3 the traces. Traces are grouped by id in ascending order. For example,
                    // ids [2, 0, 2] give group 0 with trace 1, then group 2 with traces 0 and 2,
                    // each group under its own header.
                    var distinctChannelUnitArrayIds = cutoutData.Item1.Distinct().ToList().OrderBy(p => p).ToList();
                    foreach (var channelUnitArrayId in distinctChannelUnitArrayIds)
                    {
                        var oneChannelUnitData = new List<List<double>>();
                        for (var index = 0; index < cutoutData.Item1.Count; index++)
                            if (cutoutData.Item1[index] == channelUnitArrayId)
                                oneChannelUnitData.Add(cutoutData.Item3[index]);

                        AddAsciiCutoutHeader(sb, zoomDisplayVm.DisplayName, channelUnitArrayId, oneChannelUnitData.Count);
                        AppendTraceData(sb, cutoutData.Item2, oneChannelUnitData);
                    }
                    break;
            }

            using (var sw = new StreamWriter(fileName))
            {
                sw.Write(sb.ToString());
            }
        }

        /// <summary>
        /// Writes one row per time sample: the time with five decimals, then the value of each
        /// trace at that index, rounded to an integer and separated by tabs, with no tab after the
        /// last value. For example, time 0.0001 with values 12.6 and -3.4 gives "0.00010\t13\t-3".
        /// Each trace needs at least time.Count values, or indexing throws
        /// ArgumentOutOfRangeException. If values is empty, each row is the time followed by a tab.
        /// </summary>
        private static void AppendTraceData(StringBuilder sb, List<double> time, List<List<double>> values)
        {
            foreach (var item in time.WithIndex())
            {
                sb.Append(item.Value.ToString("F5", CultureInfo.InvariantCulture));
                sb.Append("\t");
                foreach (var row in values.WithIndex())
                {
                    var value = row.Value[item.Index];
                    sb.Append(value.ToString("F0", CultureInfo.InvariantCulture));
                    if (!row.IsLast)
                    {
                        sb.Append("\t");
                    }
                }
                sb.AppendLine();
            }
        }

        /// <summary>
        /// File header
        /// </summary>
        private static void AddAsciiSweepFileHeader(StringBuilder b, string channelName, int length)
        {
            b.AppendLine("Multi Channel Analyzer Sweeps");
            b.AppendLine("Version: 1");
            b.AppendLine();
            b.AppendLine("Channel: " + channelName);
            b.AppendLine("Voltage unit: [µV]");
            b.Append("Time [s]");
            // Column titles are numbered from 1, so a length of 3 gives "Time [s]\t1\t2\t3".
            for (int sample = 0; sample < length; sample++)
                b.Append("\t" + (sample + 1));
            b.AppendLine();
        }
        private static void AddAsciiAveragedFileHeader(StringBuilder b, string channelName, int averagedSweepCount, int length)
        {
            b.AppendLine("Multi Channel Suite Averager");
            b.AppendLine("Version: 1");
            b.AppendLine();
            b.AppendLine("Channel: " + channelName);
            var averageCountText = $"Number of Averaged Signals: {averagedSweepCount}";
            b.AppendLine(averageCountText);
            b.AppendLine();
            // These column titles are fixed text and do not depend on how many traces
            // AppendTraceData writes.
            b.AppendLine("Time [s]\tMean [µV]\tMean+Std [µV]\tMean-Std [µV]");
        }
        // Channel header
        private static void AddAsciiCutoutHeader(StringBuilder b, string channelName, int unitId, int length)
        {
            b.AppendLine();
            b.AppendLine("Channel: " + channelName + "\t" + "Unit: " + unitId);
            b.AppendLine("Voltage unit: [µV]");
            b.Append("Time [s]");
            // The numbering restarts at 1 for each channel/unit group, and its length is the
            // number of traces in that group.
            for (int sample = 0; sample < length; sample++)
                b.Append("\t" + (sample + 1));
            b.AppendLine();
        }
    }
}
