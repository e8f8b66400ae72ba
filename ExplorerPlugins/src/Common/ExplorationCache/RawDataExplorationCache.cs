/*
 * Caches raw channel data for one tick window and builds a min/max preview of every channel in the
 * stream. GetData reloads everything when the window changes, and otherwise fetches only the
 * channels it has not yet cached. The preview opens a separate Reader on the data file on a worker
 * thread. It reads the active channels chunk by chunk in turn, folds each sample into a
 * per-channel Bucket, and emits one min/max point each time a bucket closes. A completed preview
 * is kept in dataPreview and reused by later calls.
 */
using System.Threading;
using System.Threading.Tasks;
using Branelor.RawDataFileIO;

namespace ExplorerPlugins.Common.ExplorationCache
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Branelor.DataStream;
    using AlvaLio.Common;

    /// <summary>
    /// Tracks the extremes of samples whose tick lies in [CurrentStartTick, CurrentStartTick +
    /// TickRange]; the first sample added after a Reset sets the start.
    /// </summary>
    internal sealed class Bucket
    {
        public int Minimum;
        public int Maximum;
        public long CurrentStartTick;
        public int CurrentBucketCount;
        public long CurrentToTick;
        public long TickRange;
        public bool Empty => (CurrentBucketCount > 0) ? false : true;

        public Bucket()
        {
            Reset();
            TickRange = 0;
            CurrentToTick = long.MinValue;
        }

        /// <summary>
        /// Clears the count and extremes but keeps TickRange, so one bucket is reused for
        /// consecutive windows of the same width.
        /// </summary>
        public void Reset()
        {
            CurrentBucketCount = 0;
            Minimum = int.MaxValue;
            CurrentStartTick = long.MinValue;
            Maximum = int.MinValue;
        }

        /// <summary>
        /// Returns false and leaves the state unchanged when the tick falls outside the window;
        /// both bounds are inclusive, so with start 1000 and TickRange 100, ticks 1000 to 1100 are
        /// accepted and 1101 is rejected.
        /// </summary>
        public bool Add(long tick, int value)
        {
            if (Empty)
            {
                CurrentStartTick = tick;
                Minimum = value;
                Maximum = value;
                CurrentBucketCount++;
                return true;
            }

            if (tick < CurrentStartTick || CurrentStartTick + TickRange < tick)
            {
                return false;
            }

            // The first sample sets both extremes, so Minimum <= Maximum holds and a value can
            // move at most one of them.
            if (value < Minimum)
            {
                Minimum = value;
            }
            else if (value > Maximum)
            {
                Maximum = value;
            }

            CurrentBucketCount++;

            return true;
        }
    }

    public class RawDataExplorationCache<T> : ExplorationCache, IRawDataExplorationCache<T>
        where T : struct
    {
        /// <summary>
        /// Channel ID mapped to what Reader.GetChannelData returned for the window [From, To].
        /// </summary>
        private Dictionary<int, Dictionary<long, T[]>> data;
        /// <summary>
        /// Null until a preview run completes.
        /// </summary>
        private Dictionary<int, ResampleMinMaxPoint<int>[]> dataPreview;

        public RawDataExplorationCache(Reader reader, string dataFile, Guid streamGuid, int recordingHeaderNumber = 0) 
            : base(reader, dataFile ,streamGuid, recordingHeaderNumber)
        {
            this.data = new Dictionary<int, Dictionary<long, T[]>>();
            this.dataPreview = null;

            // Built eagerly, so the constructor throws when the file has no recording header.
            ChannelToEntityMap = GetChannelToEntityMapping(reader, recordingHeaderNumber, streamGuid);
        }

        private static Dictionary<int, int> GetChannelToEntityMapping(Reader reader, int recordingHeaderNumber, Guid streamGuid)
        {
            if (reader.RecordingHdr.Count == 0)
            {
                throw new InvalidOperationException("File does not contain a recording header");
            }

            // Keys are the entities' ID values and values are their stream keys; duplicate IDs
            // make ToDictionary throw.
            return reader.RecordingHdr[recordingHeaderNumber].AnalogStreams[streamGuid].Entities.GetItems().ToDictionary(kvp => kvp.Value.ID, kvp => kvp.Key);
        }

        public Dictionary<int, Dictionary<long, T[]>> GetData(IEnumerable<int> channels, long @from, long to)
        {
            // A change to either bound drops every cached channel and loads only the channels
            // requested now.
            if (from != this.From || to != this.To)
            {
                this.data = Reader.GetChannelData<T>(RecordingHeaderNumber, StreamGuid, channels, from, to);
                this.From = from;
                this.To = to;
            }
            else
            {
                // With the same window, channels already cached are not reread; only the absent
                // ones are fetched and merged in.
                IEnumerable<int> missing = channels.Where(channel => !data.ContainsKey(channel));
                if (missing.Any())
                {
                    foreach (var kvp in Reader.GetChannelData<T>(RecordingHeaderNumber, StreamGuid, missing, from,to))
                    {
                        data[kvp.Key] = kvp.Value;
                    }
                }
            }

            // Returns the cache dictionary itself, so later calls can change what the caller
            // holds.
            return this.data;
        }

        private static Task<Dictionary<int, ResampleMinMaxPoint<int>[]>>
            GetSubsampledDataOfAllChannelsAsync(int sampleCount, string dataFilePath, int recordingHeaderNumber, Guid streamGuid, Dictionary<int,int> channelToEntityMap, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                // Uses its own Reader rather than the instance's, so the preview's read position
                // is independent.
                Reader reader = new Reader();
                reader.FileOpen(dataFilePath);
                try
                {

                    long duration = reader.RecordingHdr[recordingHeaderNumber].Duration;

                    StreamItems<InfoChannel> channels = reader.RecordingHdr[recordingHeaderNumber].AnalogStreams[streamGuid].Entities;

                    // Ended channels are collected separately and removed after each pass, because
                    // the set cannot change while it is being enumerated.
                    HashSet<int> activeIDs = new HashSet<int>();
                    HashSet<int> endedIDs = new HashSet<int>();

                    Dictionary<int, long> lastTimeStamps = new Dictionary<int, long>();

                    Dictionary<int, Bucket> buckets = new Dictionary<int, Bucket>();

                    Dictionary<int, List<ResampleMinMaxPoint<int>>> subsampledData = new Dictionary<int, List<ResampleMinMaxPoint<int>>>();
                    Dictionary<int, ResampleMinMaxPoint<int>[]> subsampledDataResult = new Dictionary<int, ResampleMinMaxPoint<int>[]>();

                    foreach (var channelPair in channelToEntityMap)
                    {
                        Bucket bucket = new Bucket
                        {
                            TickRange = duration / sampleCount
                        };
                        buckets[channelPair.Key] = bucket;

                        activeIDs.Add(channelPair.Key);
                        lastTimeStamps[channelPair.Key] = long.MinValue;
                        subsampledData[channelPair.Key] = new List<ResampleMinMaxPoint<int>>();
                        subsampledDataResult[channelPair.Key] = new ResampleMinMaxPoint<int>[0];
                    }

                    reader.SetReaderPosition(recordingHeaderNumber, streamGuid);
                    while (true)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            // A cancelled run yields null, which the caller stores, so the next
                            // request starts over.
                            return null;
                        }

                        foreach (var ID in activeIDs)
                        {
                            var channel = channels.GetItem(channelToEntityMap[ID]);

                            var chunk = reader.ReadNextAnalog<int>(streamGuid, channelToEntityMap[ID], 4);

                            // A null chunk means the channel has no more data.
                            if (chunk == null)
                            {
                                endedIDs.Add(ID);
                                continue;
                            }

                            // A chunk that does not start where the previous one ended marks a
                            // gap. The open bucket is closed so that no point spans the gap.
                            // Because lastTimeStamps starts at long.MinValue, the first chunk
                            // always enters here while its bucket is still empty.
                            if (lastTimeStamps[ID] != chunk.TimeStamp)
                            {
                                Bucket b = buckets[ID];
                                if (!b.Empty)
                                {
                                    subsampledData[ID].Add(new ResampleMinMaxPoint<int>(b.CurrentStartTick,
                                        b.Minimum, b.Maximum));
                                    b.Reset();
                                }

                                if (subsampledData[ID].Count > 0)
                                {
                                    subsampledDataResult[ID] = subsampledDataResult[ID]
                                        .Concat(subsampledData[ID].ToArray()).ToArray();
                                    subsampledData[ID].Clear();
                                }
                            }

                            for (int i = 0; i < chunk.Data.Length; i++)
                            {
                                // The sample time is the chunk start plus its index times the
                                // channel tick: start 5000, tick 100, i = 3 gives 5300.
                                long currentTimeStamp = chunk.TimeStamp + (i * channel.Tick);
                                // A rejected sample closes the bucket as one point at its start
                                // tick, then opens a new bucket with that sample.
                                if (!buckets[ID].Add(currentTimeStamp, chunk.Data[i]))
                                {
                                    Bucket b = buckets[ID];
                                    subsampledData[ID].Add(new ResampleMinMaxPoint<int>(b.CurrentStartTick,
                                        b.Minimum, b.Maximum));
                                    b.Reset();
                                    b.Add(currentTimeStamp, chunk.Data[i]);
                                }
                            }

                            // Expected start of a contiguous next chunk: 10 samples at tick 100
                            // from 5000 give 6000.
                            lastTimeStamps[ID] = chunk.TimeStamp + (chunk.Data.Length * channel.Tick);

                            // The final chunk flushes the partly filled bucket so the tail of the
                            // channel is not lost.
                            if (chunk.Last)
                            {
                                Bucket b = buckets[ID];
                                if (!b.Empty)
                                {
                                    subsampledData[ID].Add(new ResampleMinMaxPoint<int>(b.CurrentStartTick,
                                        b.Minimum, b.Maximum));
                                    b.Reset();
                                }

                                if (subsampledData[ID].Count > 0)
                                {
                                    subsampledDataResult[ID] = subsampledDataResult[ID]
                                        .Concat(subsampledData[ID].ToArray()).ToArray();
                                    subsampledData[ID].Clear();
                                }
                                endedIDs.Add(ID);
                            }
                        }

                        if (endedIDs.Count > 0)
                        {
                            activeIDs.ExceptWith(endedIDs);
                            endedIDs.Clear();
                        }

                        // Stops once every channel has ended; an empty channel map ends on the
                        // first pass and returns an empty result.
                        if (activeIDs.Count <= 0)
                        {
                            break;
                        }
                    }
                    return subsampledDataResult;
                }
                finally
                {
                    // Closes the file on success, on cancellation and on exceptions.
                    reader.FileClose();
                }
            });
        }

        public async Task<Dictionary<int, List<ResampleMinMaxPoint<int>>>> GetSubSampledDataOfAllChannelsAsync(int sampleRange, CancellationToken cancellationToken, Action<Dictionary<int, List<ResampleMinMaxPoint<int>>>> uiUpdateAction)
        {
            // The preview is built once and reused; a cancelled run stores null, so the next call
            // starts over. The whole preview is handed to uiUpdateAction at once.
            if (dataPreview == null)
            {
                // ConfigureAwait(false) means the code after this await, including uiUpdateAction,
                // can run on a thread-pool thread rather than the caller's context.
                dataPreview = await GetSubsampledDataOfAllChannelsAsync(sampleRange, DataFile, RecordingHeaderNumber, StreamGuid, ChannelToEntityMap, cancellationToken).ConfigureAwait(false);
            }

            // Each call copies the cached arrays into new lists, so changing the returned lists
            // leaves dataPreview intact; after cancellation the result is null and uiUpdateAction
            // is skipped.
            Dictionary<int, List<ResampleMinMaxPoint<int>>> preview = dataPreview?.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToList());
            if (preview != null)
            {
                uiUpdateAction?.Invoke(preview);
            }

            return preview;
        }
    }
}
