using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    /// <summary>
    /// The computing of the cross-channel instrument: every output channel is a weighted sum of
    /// input channels, sample by sample (rounded to AD steps). The default set of output channels
    /// is the common average reference: each input channel minus the mean of all input channels,
    /// under the input channel's ID, label and display cell.
    /// </summary>
    public static class CrossChannelOperation
    {
        /// <summary>
        /// The common average reference of the channels: weight 1 - 1/N for the channel itself and
        /// -1/N for each of the others.
        /// </summary>
        public static List<CrossChannelDefinition> CommonAverageReference(IList<int> channels, Func<int, string> label, Func<int, Tuple<int, int>> slot)
        {
            var definitions = new List<CrossChannelDefinition>();
            double share = channels.Count == 0 ? 0 : 1.0 / channels.Count;
            foreach (int channel in channels)
            {
                Tuple<int, int> cell = slot(channel);
                definitions.Add(new CrossChannelDefinition
                {
                    ID = channel,
                    Label = label(channel),
                    Row = cell.Item1,
                    Column = cell.Item2,
                    Weights = channels.ToDictionary(c => c, c => c == channel ? 1 - share : -share)
                });
            }
            return definitions;
        }

        /// <summary>
        /// True when there are output channels and every input they use is among the channels.
        /// </summary>
        public static bool Fits(IEnumerable<CrossChannelDefinition> definitions, ICollection<int> channels)
        {
            var list = definitions?.ToList() ?? new List<CrossChannelDefinition>();
            return list.Count > 0 && list.All(d => d.Weights.Count > 0 && d.Weights.Keys.All(channels.Contains));
        }

        /// <summary>
        /// The output channels of a packet: one chunk per output channel whose inputs are all in the
        /// packet, as long as the shortest of them and starting at the first one's time.
        /// </summary>
        public static RawDataPacket<int> Apply(RawDataPacket<int> input, IEnumerable<CrossChannelDefinition> definitions)
        {
            var chunks = new Dictionary<int, DataChunk<int>>();
            foreach (CrossChannelDefinition definition in definitions)
            {
                if (definition.Weights.Count == 0 || !definition.Weights.Keys.All(input.Data.ContainsKey))
                {
                    continue;
                }
                List<DataChunk<int>> sources = definition.Weights.Keys.Select(id => input.Data[id]).ToList();
                int length = sources.Min(c => c.Data.Length);
                var samples = new int[length];
                for (int i = 0; i < length; i++)
                {
                    double sum = 0;
                    foreach (KeyValuePair<int, double> weight in definition.Weights)
                    {
                        sum += weight.Value * input.Data[weight.Key].Data[i];
                    }
                    samples[i] = (int)Math.Round(sum);
                }
                chunks[definition.ID] = new DataChunk<int>(definition.ID, sources[0].TimeStamp, sources.All(c => c.Last), samples);
            }
            return new RawDataPacket<int>(input.From, input.To, chunks);
        }
    }
}
