using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GalteLio.Parameter;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    /// <summary>
    /// Writes the bins of the spike analyzer as a tab separated text file: a header line, then per
    /// channel (ascending hardware ID) one line per bin with its start time, spike count and rate.
    /// </summary>
    public class SpikeBinResultsExporter
    {
        public const string Header = "Channel\tBin Start [µs]\tSpike Count\tRate [Hz]";

        public void Export(string fileName, IDictionary<int, List<SpikeAnalyzerData>> binsByChannel)
        {
            var lines = new List<string> { Header };
            foreach (var channel in binsByChannel.OrderBy(c => c.Key))
            {
                string id = channel.Key.ToString(CultureInfo.InvariantCulture);
                lines.AddRange(channel.Value.Select(bin => string.Join("\t", id,
                    bin.timestamp.ToString(CultureInfo.InvariantCulture),
                    bin.number.ToString("G10", CultureInfo.InvariantCulture),
                    bin.frequency.ToString("G10", CultureInfo.InvariantCulture))));
            }
            File.WriteAllLines(fileName, lines);
        }
    }
}
