/*
 * Caches timestamps per channel ID from one timestamp stream of a data file, and builds
 * per-channel timestamp histograms on a worker thread. The constructor builds the
 * channel-to-entity map once. GetTimestamps reuses cached arrays while the requested range equals
 * the stored From and To, and replaces the whole cache otherwise. GetTsHistogramsAsync keeps the
 * first non-null histogram result, so later calls return it whatever bucket count or bounds they
 * pass. The histogram worker opens its own Reader on DataFile and reads all entities in turn until
 * each is exhausted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.DataStream;
using Branelor.MathTools.Statistics;
using Branelor.RawDataFileIO;

namespace ExplorerPlugins.Common.ExplorationCache
{
    public class TimestampExplorationCache : ExplorationCache, ITimestampExplorationCache
    {
        /// <summary>
        /// Timestamps for the range From to To, keyed by channel ID, filled one channel at a time
        /// while that range stays the same.
        /// </summary>
        Dictionary<int, TimeStamp[]> ts;
        /// <summary>
        /// Histogram result of the first non-null computation; it stays null until then and is not
        /// reset afterwards.
        /// </summary>
        private Dictionary<int, TimeStamp[]> tsPreview;

        public TimestampExplorationCache(Reader reader, string dataFile, Guid streamGuid, int recordingHeaderNumber = 0)
            : base(reader, dataFile, streamGuid, recordingHeaderNumber)
        {
            this.ts = new Dictionary<int, TimeStamp[]>();
            tsPreview = null;
            // Channels missing from this map are never read and make GetTimestamps throw.
            this.ChannelToEntityMap = GetChannelToEntityMap(reader, recordingHeaderNumber, streamGuid);
        }

        /// <summary>
        /// Keys each entity by the ID of its first source channel; ToDictionary throws if two
        /// entities share that ID.
        /// </summary>
        private static Dictionary<int, int> GetChannelToEntityMap(Reader reader, int recordingHeaderNumber,
            Guid streamGuid)
        {
            // With an empty stream GUID or no recording headers the map is empty, so GetTimestamps
            // throws for any non-empty channel list.
            if (streamGuid != Guid.Empty && reader.RecordingHdr.Count > 0)
            {
                return reader.RecordingHdr[recordingHeaderNumber].TimeStampStreams[streamGuid].Entities.GetItems()
                    .ToDictionary(i => i.Value.SourceChannels.First().Value.ID, v => v.Key);
            }

            return new();
        }

        /// <summary>
        /// Returns arrays for exactly the requested channels. A duplicate channel ID in the list
        /// makes result.Add throw.
        /// </summary>
        public Dictionary<int, TimeStamp[]> GetTimestamps(IEnumerable<int> channels, long @from, long to)
        {
            // Same range as the cache: only uncached channels are read, so asking for channels 1
            // and 2 after a call for channel 1 reads just channel 2.
            if (@from == From && to == To)
            {
                foreach (int channel in channels.Where(c => !ts.ContainsKey(c)))
                {
                    if (ChannelToEntityMap.ContainsKey(channel))
                    {
                        int tsEntityID = ChannelToEntityMap[channel];
                        ts[channel] = Reader.GetTimeStamps(RecordingHeaderNumber, StreamGuid, tsEntityID, @from, to);
                    }
                }
            }
            else
            {
                // Different range: every requested channel is read again and the old cache is
                // replaced, so channels cached for the previous range but not requested now are
                // lost.
                Dictionary<int, TimeStamp[]> freshTs = new();
                foreach (int channel in channels)
                {
                    if (ChannelToEntityMap.ContainsKey(channel))
                    {
                        int tsEntityID = ChannelToEntityMap[channel];
                        freshTs[channel] = Reader.GetTimeStamps(RecordingHeaderNumber, StreamGuid, tsEntityID, @from, to);
                    }
                }

                ts = freshTs;
                this.From = @from;
                this.To = to;
            }

            Dictionary<int, TimeStamp[]> result = new();
            foreach (int channel in channels)
            {
                // Channels without an entity were skipped by both branches and so are missing from
                // ts.
                if (!ts.ContainsKey(channel))
                {
                    throw new ChannelNotFoundException();
                }

                result.Add(channel, ts[channel]);
            }

            return result;
        }

        /// <summary>
        /// For huge datasets (several GB in size) getting histogram data for all channels easily exceeds the
        /// RAM capacity, so in case of an exception, we return null and don't care about it further on (no logging). 
        /// </summary>
        /// <param name="countBuckets"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="lowerBound">lower bound of timestamp histogram or null, meaning use recording start as lower bound</param>
        /// <param name="upperBound">upper bound of timestamp histogram or null, meaning use recording end as upper bound</param>
        /// <returns>Dictionary with channel IDs and number of values found in each histogram bucket, if evaluation was successful; 
        /// null if the needed amount of memory was too large</returns>
        public async Task<IReadOnlyDictionary<int, TimeStamp[]>> GetTsHistogramsAsync(int countBuckets,
            CancellationToken cancellationToken, long? lowerBound = null, long? upperBound = null)
        {
            // Bucket count and bounds only matter until a result is stored; after that they are
            // ignored.
            if (tsPreview == null)
            {
                try
                {
                    // Cancellation inside the worker yields null, which leaves tsPreview null so
                    // the next call computes again.
                    tsPreview = await TimestampExplorationCache.GetBucketSizesAsync(countBuckets, DataFile,
                        RecordingHeaderNumber, StreamGuid, ChannelToEntityMap,
                        cancellationToken, lowerBound: lowerBound, upperBound: upperBound);
                }
                catch (Exception)
                {
                    // Any failure, such as running out of memory, returns null without storing it,
                    // so a later call tries again.
                    return null;
                }
            }

            return tsPreview;
        }

        /// <summary>
        /// Heavy computation to extract timestamp histogram data - so let's do it async in a separate worker thread to
        /// have a fast and responsive UI for the UI thread.
        /// </summary>
        private static Task<Dictionary<int, TimeStamp[]>> GetBucketSizesAsync(int countBuckets, string dataFilePath,
            int recordingHeaderNumber, Guid streamGuid,
            Dictionary<int, int> channelToTimestampEntityMap, CancellationToken cancellationToken,
            long? lowerBound = null, long? upperBound = null)
        {
            // Runs on the thread pool with a Reader of its own, so the instance's Reader is not
            // used by this work.
            return Task.Run(() =>
            {
                Branelor.RawDataFileIO.Reader dataReader = new();
                dataReader.FileOpen(dataFilePath);
                Dictionary<int, TimeStamp[]> resultData = new();
                Dictionary<int, Histogram> histograms = new();
                try
                {
                    if (!lowerBound.HasValue)
                    {
                        lowerBound = -1;
                    }

                    if (!upperBound.HasValue)
                    {
                        // A missing upper bound defaults to the duration of the chosen recording
                        // header.
                        upperBound = dataReader.RecordingHdr[recordingHeaderNumber].Duration;
                    }

                    // in this HashSet we track for which channels we have not yet read all timestamps
                    HashSet<int> channelsWithNextData = new();
                    // Finished channels are gathered here and removed after each pass, because a
                    // HashSet cannot be changed while foreach is enumerating it.
                    HashSet<int> completedChannels = new();
                    foreach (KeyValuePair<int, int> x in channelToTimestampEntityMap)
                    {
                        // Every channel gets a histogram with the same bucket count and bounds.
                        histograms[x.Key] = new Histogram(countBuckets, lowerBound.Value, upperBound.Value);
                        channelsWithNextData.Add(x.Key);
                    }
                    dataReader.SetReaderPosition(recordingHeaderNumber, streamGuid);

                    // Each pass reads one segment for every unfinished channel. With channel A
                    // having two segments and B one, pass one reads A1 and B1 and ends B, and pass
                    // two reads A2 and ends A if it is marked Last.
                    while (channelsWithNextData.Count > 0)
                    {
                        // Cancellation is checked only between passes and closes the file, then
                        // returns null instead of throwing.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            dataReader.FileClose();
                            return null;
                        }
                        foreach (int channelID in channelsWithNextData)
                        {
                            int tsStreamEntityID = channelToTimestampEntityMap[channelID];
                            DataTimeStamp dataSegment = dataReader.ReadNextTimeStamp(streamGuid, tsStreamEntityID);
                            if (dataSegment != null)
                            {
                                // ReSharper disable once LambdaShouldNotCaptureContext
                                IEnumerable<long> timestamps = dataSegment.TimeStamps.Select(s => s.Timestamp);
                                histograms[channelID].AddData(timestamps);
                            }

                            // A null segment or one flagged Last ends that channel's reading.
                            if (dataSegment == null || dataSegment.Last)
                            {
                                completedChannels.Add(channelID);
                            }
                        }

                        if (0 < completedChannels.Count)
                        {
                            channelsWithNextData.ExceptWith(completedChannels);
                            completedChannels.Clear();
                        }
                    }

                    dataReader.FileClose();
                }
                catch
                {
                    // Closes the file on any error and rethrows, so GetTsHistogramsAsync catches
                    // it and returns null.
                    dataReader.FileClose();
                    throw;
                }
                
                foreach (var x in histograms)
                {
                    long[] bucketCounts = x.Value.GetBucketCounts();
                    // Each bucket count becomes a TimeStamp built from the count and 0, one per
                    // bucket, in the order GetBucketCounts returns them.
                    resultData[x.Key] = bucketCounts.Select(y => new TimeStamp(y, 0)).ToArray();
                }

                return resultData;
            });
        }
    }
}
