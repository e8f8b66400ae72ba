/*
 * Adds to the exploration cache per-channel timestamp arrays for a range and asynchronous
 * per-channel timestamp histograms over optional bounds.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Branelor.DataStream;

namespace ExplorerPlugins.Common.ExplorationCache
{
    public interface ITimestampExplorationCache : IExplorationCache
    {
        Dictionary<int, TimeStamp[]> GetTimestamps(IEnumerable<int> channels, long from, long to);
        public Task<IReadOnlyDictionary<int, TimeStamp[]>> GetTsHistogramsAsync(int countBuckets, CancellationToken cancellationToken, long? lowerBound = null, long? upperBound = null);
    }
}
