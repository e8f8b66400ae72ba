/*
 * Reads timestamp and segment events for one stream entity, addressed by its stream Guid and ID,
 * from a raw data file Reader. When the reader returns no data, the methods return a failed
 * ResultTuple with the message "Reached end of stream". SetReaderToStart calls SetReaderPosition
 * for the entity's stream and ID.
 */
using System.Collections.Generic;
using System.Linq;
using CaldaNor;
using Branelor.RawDataFileIO;
using Branelor.DataStream;

namespace ExplorerPlugins.EvraNo.Export
{
    internal class TimestampFileReader : ITimestampReader
    {
        private Reader reader;

        public TimestampFileReader(Reader aReader)
        {
            reader = aReader;
        }

        public void SetReaderToStart(StreamEntityID entity)
        {
            reader.SetReaderPosition(0, entity.Stream, entity.ID, 0);
        }

        public ResultTuple TryReadNextTimeStamps(StreamEntityID entity, out IEnumerable<long> timestamps)
        {
            DataTimeStamp data = reader.ReadNextTimeStamp(entity.Stream, entity.ID);
            if (data == null)
            {
                timestamps = null;
                return ResultTuple.CreateFailTuple("Reached end of stream");
            }

            // Only the Timestamp of each element is kept. The projection is lazy, so it runs when
            // the caller enumerates it.
            timestamps = data.TimeStamps.Select(aElem => aElem.Timestamp);

            return ResultTuple.CreateOkTuple();
        }

        public ResultTuple TryReadNextSegmentTimestamp(StreamEntityID entity, out long timestamp)
        {
            timestamp = 0;

            // Only the segment's TimeStamp is used and its sample data is discarded. The timestamp
            // stays 0 when nothing is read.
            DataSegment<int> data = reader.ReadNextSegment<int>(entity.Stream, entity.ID, sizeof(int));
            if (data == null)
            {
                return ResultTuple.CreateFailTuple("Reached end of stream");
            }

            timestamp = data.TimeStamp;

            return ResultTuple.CreateOkTuple();
        }
    }
}
