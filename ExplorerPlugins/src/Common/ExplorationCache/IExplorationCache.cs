using System;
using Branelor.MathTools;
using Branelor.RawDataFileIO;

namespace ExplorerPlugins.Common.ExplorationCache
{
    /// <summary>
    /// Describes a cache over a single stream of a recording and the window it currently holds.
    /// </summary>
    public interface IExplorationCache
    {
        long From { get; }
        long To { get; }
        int RecordingHeaderNumber { get; }
        Guid StreamGuid { get; }
        Reader Reader { get; }
        string DataFile { get; }


        /// <summary>
        /// Channel and hardware ID are equal in most cases, but hardware IDs might have gaps and the hardware ID is not
        /// necessarily what we need to read the data of that channel from the timestamp stream.
        /// </summary>
        /// <param name="channelID"></param>
        /// <returns></returns>
        public int? MapChannelIdToEntityId(int channelID);
    }
}
