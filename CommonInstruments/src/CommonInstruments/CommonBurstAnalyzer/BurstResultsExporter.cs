/*
 * Turns BurstResults into tab separated text files in the directory of a base path, one group of
 * files for each enabled export config. Channel rows are limited to Electrodes, while well rows
 * are not filtered. WriteBursts writes one row per burst; AsciiFormat decides whether all active
 * parameters share one file or each gets its own. WriteAggregated writes one row per channel or
 * well with the active aggregated columns. The idHeader string also decides whether IDs are shown
 * as channel names, and every number is formatted with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AlvaLio.BurstAnalyzerDisplay;
using GalteLio.Parameter;

namespace CommonInstruments.CommonBurstAnalyzer
{
    /// <summary>
    /// Writes burst results as tab separated text files named after a base file name: the bursts
    /// of the selected channels and the network bursts (all parameters in one file, or one file per
    /// parameter), and the aggregated values per channel and per well (one file each). Only the
    /// enabled exports and parameters are written.
    /// </summary>
    public class BurstResultsExporter
    {
        /// <summary>
        /// Fixed column order for burst files; a config can only remove columns, never reorder
        /// them.
        /// </summary>
        private static readonly EnBurstAnalyzerParameter[] Parameters =
        {
            EnBurstAnalyzerParameter.Duration, EnBurstAnalyzerParameter.SpikeCount, EnBurstAnalyzerParameter.SpikeFrequency, EnBurstAnalyzerParameter.InterBurstInterval
        };

        public BurstExportConfig BurstExportConfig { get; set; } = new BurstExportConfig();

        public BurstExportConfig NetworkBurstExportConfig { get; set; } = new BurstExportConfig();

        public AggregatedBurstExportConfig AggregatedBurstExportConfig { get; set; } = new AggregatedBurstExportConfig();

        public AggregatedBurstExportConfig AggregatedNetworkBurstExportConfig { get; set; } = new AggregatedBurstExportConfig();

        /// <summary>
        /// Affects only the burst and network burst files; aggregated files are always one file
        /// each.
        /// </summary>
        public EnAsciiFormat AsciiFormat { get; set; } = EnAsciiFormat.AllInOneFile;

        /// <summary>
        /// Hardware IDs of the channels to write; null writes all.
        /// </summary>
        public List<int> Electrodes { get; set; }

        /// <summary>
        /// Name of a channel by hardware ID; null writes the ID.
        /// </summary>
        public Func<int, string> ChannelName { get; set; }

        /// <summary>
        /// Writes the files next to <paramref name="basePath"/> (its extension is dropped):
        /// base_Bursts.txt, base_Bursts_Duration.txt, ...; returns their paths.
        /// </summary>
        public List<string> Export(string basePath, BurstResults results)
        {
            // GetFullPath makes a bare file name resolve against the current directory, so the
            // directory is never empty here. For a base path "x.dat", FileName("S") yields
            // "x_S.txt" in that directory.
            string directory = Path.GetDirectoryName(Path.GetFullPath(basePath));
            string name = Path.GetFileNameWithoutExtension(basePath);
            string FileName(string suffix) => Path.Combine(directory, name + "_" + suffix + ".txt");
            var written = new List<string>();
            // Keeps the ascending order of results.Channels. IDs in Electrodes that have no
            // results are simply absent.
            List<int> channels = results.Channels.Where(id => Electrodes == null || Electrodes.Contains(id)).ToList();
            List<int> wells = results.Wells.ToList();

            if (BurstExportConfig.Enabled)
            {
                // AddRange, because the one-file-per-parameter format returns several paths.
                written.AddRange(WriteBursts(FileName(BurstAsciiExportConfig.BurstFileSuffix), "Channel", BurstExportConfig,
                    channels.SelectMany(results.GetChannelBurstData)));
            }
            if (NetworkBurstExportConfig.Enabled)
            {
                written.AddRange(WriteBursts(FileName(BurstAsciiExportConfig.NetworkBurstFileSuffix), "Well", NetworkBurstExportConfig,
                    wells.SelectMany(results.GetNetworkBurstData)));
            }
            if (AggregatedBurstExportConfig.Enabled)
            {
                written.Add(WriteAggregated(FileName(BurstAsciiExportConfig.BurstAggregatedFileSuffix), "Channel", AggregatedBurstExportConfig,
                    channels.Select(results.GetChannelAggregatedData)));
            }
            if (AggregatedNetworkBurstExportConfig.Enabled)
            {
                written.Add(WriteAggregated(FileName(BurstAsciiExportConfig.NetworkBurstAggregatedFileSuffix), "Well", AggregatedNetworkBurstExportConfig,
                    wells.Select(results.GetNetworkAggregatedData)));
            }
            return written;
        }

        private List<string> WriteBursts(string fileName, string idHeader, BurstExportConfig config, IEnumerable<BurstAnalyzerData> bursts)
        {
            List<EnBurstAnalyzerParameter> parameters = Parameters.Where(config.IsParameterActive).ToList();
            // Materialized once, since the rows are enumerated again for every file written.
            List<BurstAnalyzerData> rows = bursts.ToList();
            var files = new List<(string File, List<EnBurstAnalyzerParameter> Columns)>();
            if (AsciiFormat == EnAsciiFormat.AllInOneFile)
            {
                files.Add((fileName, parameters));
            }
            else
            {
                // A parameter description named "A B" turns "x_S.txt" into "x_S_AB.txt". With no
                // active parameters, this format writes no file at all, while AllInOneFile still
                // writes the ID (and timestamp) columns.
                files.AddRange(parameters.Select(p => (Path.ChangeExtension(fileName, null) + "_" + p.GetDescription().Name.Replace(" ", "") + ".txt", new List<EnBurstAnalyzerParameter> { p })));
            }
            foreach (var file in files)
            {
                var header = new List<string> { idHeader };
                // The timestamp column is optional per config and, when present, always precedes
                // the parameter columns.
                if (config.TimeStamp)
                {
                    header.Add("Timestamp [µs]");
                }
                header.AddRange(file.Columns.Select(p => p.GetDescription().ToString()));
                var lines = new List<string> { string.Join("\t", header) };
                foreach (BurstAnalyzerData row in rows)
                {
                    var cells = new List<string> { IdText(row.Hwid, idHeader) };
                    if (config.TimeStamp)
                    {
                        cells.Add(Text(row.Timestamp));
                    }
                    cells.AddRange(file.Columns.Select(p => ValueText(row, p)));
                    lines.Add(string.Join("\t", cells));
                }
                // An existing file of the same name is overwritten.
                File.WriteAllLines(file.File, lines);
            }
            return files.Select(f => f.File).ToList();
        }

        private string WriteAggregated(string fileName, string idHeader, AggregatedBurstExportConfig config, IEnumerable<BurstAnalyzerAggregatedData> rows)
        {
            // Each column pairs its config flag with a header and a value getter; inactive columns
            // are dropped and the listed order is kept.
            var columns = new List<(bool Active, string Header, Func<BurstAnalyzerAggregatedData, double> Value)>
            {
                (config.TotalBurstCount, "Total Burst Count", d => d.TotalBurstCount),
                (config.TotalSpikeCount, "Total Spike Count", d => d.TotalSpikeCount),
                (config.MeanBurstDuration, "Mean Burst Duration [µs]", d => d.MeanDuration),
                (config.MeanSpikesInBursts, "Mean Spikes In Bursts", d => d.MeanSpikesInBursts),
                (config.MeanSpikeRate, "Mean Spike Rate [Hz]", d => d.MeanSpikeRate),
                (config.PercentageSpikesInBurst, "Percentage Spikes In Bursts", d => d.PercentageSpikesInBursts),
                (config.MeanInterBurstInterval, "Mean Interburst Interval [µs]", d => d.MeanInterBurstInterval)
            }.Where(c => c.Active).ToList();
            var lines = new List<string> { string.Join("\t", new[] { idHeader }.Concat(columns.Select(c => c.Header))) };
            // Counts become doubles here and are formatted like the means.
            lines.AddRange(rows.Select(d => string.Join("\t", new[] { IdText(d.ID, idHeader) }.Concat(columns.Select(c => Text(c.Value(d)))))));
            File.WriteAllLines(fileName, lines);
            return fileName;
        }

        private string IdText(int id, string idHeader)
        {
            // Names are used only when the header is exactly "Channel"; well files always show the
            // array index as a number.
            return idHeader == "Channel" && ChannelName != null ? ChannelName(id) : id.ToString(CultureInfo.InvariantCulture);
        }

        private static string ValueText(BurstAnalyzerData row, EnBurstAnalyzerParameter parameter)
        {
            switch (parameter)
            {
                case EnBurstAnalyzerParameter.Duration:
                    return Text(row.Duration);
                case EnBurstAnalyzerParameter.SpikeCount:
                    return Text(row.SpikeCount);
                case EnBurstAnalyzerParameter.SpikeFrequency:
                    return Text(row.SpikeFrequency);
                // Reached for InterBurstInterval, the last entry of Parameters.
                default:
                    // The first burst has no interval before it.
                    return row.InterBurstInterval == long.MinValue ? string.Empty : Text(row.InterBurstInterval);
            }
        }

        private static string Text(double value)
        {
            // "G10" gives at most 10 significant digits with a dot separator, e.g. 1234.5678901234
            // becomes "1234.56789". Whole numbers with more digits switch to exponent form, e.g. a
            // timestamp of 12345678901 µs becomes "1.23456789E+10".
            return value.ToString("G10", CultureInfo.InvariantCulture);
        }
    }
}
