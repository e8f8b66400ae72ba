/*
 * Declares a cache of raw samples of type T: per-channel arrays keyed by a long for a range, and
 * asynchronous per-channel min/max subsampling that also takes a callback of the same result
 * shape.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AlvaLio.Common;

namespace ExplorerPlugins.Common.ExplorationCache
{
    public interface IRawDataExplorationCache<T> where T : struct
    {
        Dictionary<int, Dictionary<long, T[]>> GetData(IEnumerable<int> channels, long from,
            long to);

        Task<Dictionary<int, List<ResampleMinMaxPoint<int>>>> GetSubSampledDataOfAllChannelsAsync(int sampleRange, CancellationToken cancellationToken, System.Action<Dictionary<int, List<ResampleMinMaxPoint<int>>>> uiUpdateAction);
    }
}
