/*
 * Per stream entity: reset to the start, then read the next timestamp batch or segment timestamp,
 * each returning a ResultTuple.
 */
using System.Collections.Generic;
using CaldaNor;

namespace ExplorerPlugins.EvraNo.Export
{
    internal interface ITimestampReader
    {
        void SetReaderToStart(StreamEntityID entity);
        ResultTuple TryReadNextTimeStamps(StreamEntityID entity, out IEnumerable<long> timestamps);
        ResultTuple TryReadNextSegmentTimestamp(StreamEntityID entity, out long timestamp);
    }
}
