using System.Collections.Generic;
using Branelor.DataStream;

namespace ExplorerPlugins.Common.ExplorationCache
{
    /// <summary>
    /// Returned segments may reach past from and to, so callers must trim them themselves.
    /// </summary>
    public interface ISegmentExplorationCache<T> : IExplorationCache where T : struct
    {
        /// <summary>
        /// Data will be returned as segments for the greatest range, that contains the range passed in.
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public Dictionary<int, List<DataSegment<T>>> GetSegments(IEnumerable<int> channels, long from, long to);
    }
}
