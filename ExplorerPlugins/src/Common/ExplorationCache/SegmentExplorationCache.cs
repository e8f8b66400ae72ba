/*
 * Reads and caches data segments from one segment stream of a recording, per channel and per time
 * window, and turns them into per-channel timestamp arrays or bucketed timestamp counts.
 * GetSegments and GetTimestamps use the shared Reader from the base class, and they move its
 * per-entity read positions. GetTsHistogramsAsync instead opens its own Reader on the data file
 * inside a background task. It keeps its first completed result in tsPreview and returns that
 * result on later calls, whatever arguments those calls pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Branelor.MathTools.Statistics;
using CaldaNor;

namespace ExplorerPlugins.Common.ExplorationCache
{
    /// <summary>
    /// An exploration cache that works with segment streams.
    /// </summary>
    /// <typeparam name="T">The data type of the stream.</typeparam>
    public class SegmentExplorationCache<T> : ExplorationCache, ISegmentExplorationCache<T>, ITimestampExplorationCache where T : struct
    {
        /// <summary>
        /// Maps a channel id to the segments read for the window currently held in From and To; a
        /// window change replaces the whole dictionary.
        /// </summary>
        private Dictionary<int, List<DataSegment<T>>> segments;
        /// <summary>
        /// Byte size of T, passed to every ReadNextSegment call.
        /// </summary>
        private readonly int typeSize;

        public SegmentExplorationCache(Reader reader, string dataFile, Guid streamGuid, int recordingHeaderNumber = 0)
            : base(reader, dataFile, streamGuid, recordingHeaderNumber)
        {
            this.segments = new Dictionary<int, List<DataSegment<T>>>();
            // Starts with no histogram result, so the first GetTsHistogramsAsync call computes
            // one.
            this.tsPreview = null;

            // Keys are the ID of each entity's first source channel and values are the entity
            // keys; ToDictionary throws if two entities share that ID. The map is empty for an
            // empty stream guid or a file without recording headers.
            this.ChannelToEntityMap = streamGuid != Guid.Empty && Reader.RecordingHdr.Count > 0
                                          ? Reader.RecordingHdr[recordingHeaderNumber].SegmentStreams[streamGuid].Entities.GetItems().ToDictionary(x => x.Value.SourceChannels.First().Value.ID, x => x.Key)
                                          : new Dictionary<int, int>();

            this.typeSize = TypeHelper.SizeOf(typeof(T));
        }

        public Dictionary<int, List<DataSegment<T>>> GetSegments(IEnumerable<int> channels, long from, long to)
        {
            // A different window discards every cached channel; the same window only adds channels
            // not yet cached.
            if (from != this.From || to != this.To)
            {
                var newChannelData = new Dictionary<int, List<DataSegment<T>>>();

                var needFirstIndex = new HashSet<int>();
                var canGetNext = new HashSet<int>();
                foreach (var id in channels)
                {
                    newChannelData[id] = new List<DataSegment<T>>();

                    // A channel that is unmapped, or whose reader cannot be positioned at from,
                    // keeps an empty list and is never read.
                    if (this.ChannelToEntityMap.ContainsKey(id)
                        && this.Reader.SetReaderPosition(this.RecordingHeaderNumber, this.StreamGuid, this.ChannelToEntityMap[id], from))
                    {
                        needFirstIndex.Add(id);
                    }
                }

                // Each pass reads one segment from every active channel in turn. A channel drops
                // out on a null segment, on a segment past to (which is not stored), or after
                // storing a segment marked Last. Example with to = 100 and timestamps 40, 90, 120:
                // the channel stores 40 and 90, then stops at 120. A timestamp equal to to is
                // kept.
                while (needFirstIndex.Count > 0)
                {
                    foreach (var ch in needFirstIndex)
                    {
                        var entityId = this.ChannelToEntityMap[ch];
                        var segment = this.Reader.ReadNextSegment<T>(this.StreamGuid, entityId, typeSize);

                        if (segment != null)
                        {
                            if (to < segment.TimeStamp)
                            {
                                canGetNext.Add(ch);
                            }
                            else
                            {
                                newChannelData[ch].Add(segment);

                                if (segment.Last)
                                {
                                    canGetNext.Add(ch);
                                }
                            }
                        }
                        else
                        {
                            canGetNext.Add(ch);
                        }
                    }

                    // Finished channels are removed after the pass, because changing
                    // needFirstIndex while the foreach enumerates it would throw.
                    if (0 < canGetNext.Count)
                    {
                        needFirstIndex.ExceptWith(canGetNext);
                        canGetNext.Clear();
                    }
                }

                // The window bounds are recorded only after all reading finishes, so an exception
                // leaves the earlier cache and window in place.
                this.segments = newChannelData;
                this.From = from;
                this.To = to;
            }
            else
            {
                // Here the channel must be in ChannelToEntityMap, or the indexer throws
                // KeyNotFoundException; lists already cached for this window are reused without
                // rereading.
                foreach (var id in channels.Where(ch => !this.segments.ContainsKey(ch)))
                {
                    var entityId = this.ChannelToEntityMap[id];
                    this.segments[id] = new List<DataSegment<T>>();

                    if (!this.Reader.SetReaderPosition(this.RecordingHeaderNumber, this.StreamGuid, this.ChannelToEntityMap[id], from))
                    {
                        continue;
                    }

                    // This uses the same stop rules as the multi-channel loop, but it reads one
                    // channel to the end before moving to the next.
                    while (true)
                    {
                        var segment = this.Reader.ReadNextSegment<T>(this.StreamGuid, entityId, typeSize);

                        if (segment == null || to < segment.TimeStamp)
                        {
                            break;
                        }

                        this.segments[id].Add(segment);

                        if (segment.Last)
                        {
                            break;
                        }
                    }
                }
            }

            // The returned lists are the same instances held in the cache, so changing them
            // changes later results for the same window.
            var result = new Dictionary<int, List<DataSegment<T>>>();
            foreach (var channel in channels)
            {
                if (!this.segments.ContainsKey(channel))
                {
                    // Raised when a requested channel has no entry in the cache once loading is
                    // done.
                    throw new ChannelNotFoundException();
                }

                result.Add(channel, this.segments[channel]);
            }

            return result;
        }

        /// <summary>
        /// Result of the first completed GetTsHistogramsAsync call; null until then.
        /// </summary>
        private Dictionary<int, Branelor.DataStream.TimeStamp[]> tsPreview;
        /// <summary>
        /// Makes one TimeStamp per segment from its TimeStamp and Tag, in read order, without any
        /// bucketing.
        /// </summary>
        private static Dictionary<int, Branelor.DataStream.TimeStamp[]> CalculateTsHistograms(Dictionary<int, List<DataSegment<T>>> segments)
        {
            var rv = new Dictionary<int, Branelor.DataStream.TimeStamp[]>();
            foreach (var seg in segments)
            {
                rv[seg.Key] = seg.Value.Select(dseg => new Branelor.DataStream.TimeStamp(dseg.TimeStamp, dseg.Tag)).ToArray();
            }
            return rv;
        }

        /// <summary>
        /// This goes through GetSegments, so it also updates the segment cache and the stored
        /// window.
        /// </summary>
        public Dictionary<int, TimeStamp[]> GetTimestamps(IEnumerable<int> channels, long from, long to)
        {
            var segments = GetSegments(channels, from, to);

            return SegmentExplorationCache<T>.CalculateTsHistograms(segments);
        }

        /// <summary>
        /// Gets the tshistograms asynchronoulsy.
        /// </summary>
        /// <param name="countBuckets"> The count buckets.</param>
        /// <param name="cancellationToken">The cancellationToken.</param>
        /// <param name="lowerBound">The lowerBound of the histograms. 
        /// If null, -1 is used</param>
        /// <param name="upperBound">The upperBound of the histograms.
        /// If null, it gets pulled directly from the file</param>
        /// <returns>
        /// Returns a task of the data dictionaries indexed by entity id.
        /// </returns>
        public async Task<IReadOnlyDictionary<int, TimeStamp[]>> GetTsHistogramsAsync(int countBuckets,
                                                                                      CancellationToken cancellationToken,
                                                                                      long? lowerBound,
                                                                                      long? upperBound)
        {
            // A cancelled run returns null, so tsPreview stays null and the next call computes
            // again. There is no locking, so concurrent first calls can each start a computation.
            if (tsPreview == null)
                tsPreview = await GetTsHistograms(countBuckets, DataFile, RecordingHeaderNumber, 
                                                  StreamGuid, ChannelToEntityMap, cancellationToken,
                                                  lowerBound, upperBound);
            return tsPreview;
        }

        /// <summary>
        /// Generates the tshistograms asynchronoulsy.
        /// </summary>
        /// <param name="countBuckets">The count buckets.</param>
        /// <param name="dataFilePath">The data file path.</param>
        /// <param name="lowerBound">The lowerBound of the histograms. 
        /// The default is -1</param>
        /// <param name="upperBound">The upperBound of the histograms.
        /// The default will get pulled directly from the file</param>
        /// <param name="recordingHeaderNumber">The recording header number.</param>
        /// <param name="channelToEntityMap">The channel to entity map.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// Returns a task of the data dictionaries indexed by entity id.
        /// </returns>
        private static Task<Dictionary<int, TimeStamp[]>> GetTsHistograms(int countBuckets,
            string dataFilePath,
            int recordingHeaderNumber,
            Guid streamGuid,
            Dictionary<int, int> channelToEntityMap,
            CancellationToken cancellationToken,
            long? lowerBound = null,
            long? upperBound = null)
        {
            // A separate Reader inside Task.Run keeps this scan from moving the shared Reader's
            // positions.
            return Task.Run(() =>
            {
                var tempReader = new Reader();
                // Recomputed here because this static method cannot see the instance field.
                var typeSize = TypeHelper.SizeOf(typeof(T));

                tempReader.FileOpen(dataFilePath);
                var result = new Dictionary<int, TimeStamp[]>();
                var histograms = new Dictionary<int, Histogram>();
                try
                {

                    // The defaults are a lower bound of -1 and an upper bound equal to the
                    // recording header's Duration.
                    if (!lowerBound.HasValue)
                        lowerBound = -1;
                    if (!upperBound.HasValue)
                        upperBound = tempReader.RecordingHdr[recordingHeaderNumber].Duration;

                    var channels = new HashSet<int>();
                    var needData = new HashSet<int>();

                    // Make a new histogram for every entity
                    foreach (var entity in channelToEntityMap)
                    {
                        // Histograms are keyed by channel id, not entity id, and all of them share
                        // the same bucket count and bounds.
                        histograms[entity.Key] = new Histogram(countBuckets,
                                                               lowerBound.Value, upperBound.Value);

                        channels.Add(entity.Key);
                    }

                    // Positions the reader for the whole stream, with no entity or start time, so
                    // the scan covers every segment.
                    tempReader.SetReaderPosition(recordingHeaderNumber, streamGuid);

                    // This uses the same round-robin as GetSegments but with no time cutoff: each
                    // channel is read until a null or Last segment. Each segment adds only its
                    // timestamp to the histogram.
                    while (channels.Count > 0)
                    {
                        // Cancellation is checked once per pass; the file is closed and null is
                        // returned instead of a partial result.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            tempReader.FileClose();
                            return null;
                        }

                        foreach (var ch in channels)
                        {
                            var entityId = channelToEntityMap[ch];
                            var segment = tempReader.ReadNextSegment<T>(streamGuid, entityId, typeSize);
                            if (segment != null)
                            {
                                histograms[ch].AddData(segment.TimeStamp);
                            }
                            if (segment == null || segment.Last)
                            {
                                needData.Add(ch);
                            }

                        }

                        if (0 < needData.Count)
                        {
                            channels.ExceptWith(needData);
                            needData.Clear();
                        }
                    }
                }
                catch
                {
                    // Closes the file before rethrowing, and throw; keeps the original stack
                    // trace.
                    tempReader.FileClose();
                    throw;
                }

                tempReader.FileClose();

                // Each bucket count is stored in a TimeStamp's time field with tag 0, so a
                // 10-bucket histogram becomes a 10-element array.
                foreach (var entry in histograms)
                {
                    var counts = entry.Value.GetBucketCounts();
                    result[entry.Key] = counts.Select(c => new TimeStamp(c, 0)).ToArray();
                }

                return result;
            });

        }
    }
}
