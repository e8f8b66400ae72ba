using Branelor.DataStream;
using Branelor.RawDataFileIO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExplorerPlugins.Common.ExplorationCache {
    /// <summary>
    /// An AveragerExplorationCache derives from the base ExplorationCache and is meant
    /// for averager segment streams. Three kinds of averager streams are known:
    ///     1.	Segments with ExtendModes = (SampleTimerTick, RTimerEdgeOrLevelTrigger)
    ///     2.	Segments with ExtendModes = (RTimerEdgeOrLevelTrigger, RTimerEdgeOrLevelTrigger)
    ///     3.	Segments with ExtendModes = (VolatileMemSegment, VolatileMemSegment)
    /// We will call these:
    ///     1.	Sample timer averager streams that represent averaged sampling voltages as
    ///         function of sample tick
    /// 	2.	Real-time timer averager streams that represent averaged event-type voltages
    /// 		as function of inter-event interval, i.e. a time-histogram of events without correction
    /// 		for the number of counts
    /// 	3.	Output averager streams that represent voltages in stimulation voltage memory
    /// </summary>
    internal class AveragerExplorationCache<T> : ExplorationCache {
        public AveragerExplorationCache(Reader rfReader, string configurationName, Guid streamGuid, int recordingNo = 0)
            : base(rfReader, configurationName, streamGuid, recordingNo) {
            // The map is built here, after the base constructor, so it reflects the recording and
            // stream chosen for this cache.
            ChannelToEntityMap = GetChannelToEntityMap(rfReader, recordingNo, streamGuid);
        }

        /// <summary>
        /// This reads a dictionary mapping channel ids to data entity ids in the raw file
        /// </summary>
        private static Dictionary<int, int> GetChannelToEntityMap(Reader rfReader, int recordingNo, Guid streamGuid) {
            // An empty stream guid or a file with no recordings yields an empty map rather than an
            // exception; recordingNo must still be a valid index when recordings exist.
            if (streamGuid != Guid.Empty && rfReader.RecordingHdr.Count > 0)
                return rfReader.RecordingHdr[recordingNo].SegmentStreams[streamGuid].Entities.GetItems().ToDictionary(
                    item => item.Value.SourceChannels.First().Value.ID,
                    item => item.Key);
            return new Dictionary<int, int>();
        }
    }
}
