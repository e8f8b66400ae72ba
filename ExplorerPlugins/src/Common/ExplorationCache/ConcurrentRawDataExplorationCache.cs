using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using AlvaLio.Common;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace ExplorerPlugins.Common.ExplorationCache
{
    /// <summary>
    /// This exploration cache leverages the multithreading capabilities as well
    /// as mechanisms of the plugger framework to create a preview of an recording that is delivered well
    /// performing to the UI. To exploit the multithreading the entire loading and sample data transfer process
    /// is based on dataflow primitives. It follows the principles of the other exploration cache implementations 
    /// that a subsample range can be passed. this range is temporal and spans [session-start, session end] hereby.
    /// The aim is to take advantage of the dataflow primitves by mapping them on the general loading process. The 
    /// plugger framework is used in the exploration panel to provide observers that are supposed to be updated at
    /// certain rates. 
    /// Applying this changes to the exploration concept will allow to:
    /// - have intermediate updates performed while the entire recording is loaded
    /// - loading the sampled data for multiple channels in parallel without much database access
    /// - decoupling the loading of the actual archive data and the processing
    /// - performing local computations to avoid the UI thread doing heavy processing
    /// - precompute chart sized data structure to decrease the amount of data thats needs to be transfered between 
    /// method's boundaries
    /// - exploit cores to do minimal and maximal calculations on intervals to increase visual impressions. 
    /// </summary>
    public class ConcurrentRawDataExplorationCache<T> : ExplorationCache, IRawDataExplorationCache<T>
        where T : struct
    {

        private Dictionary<int, Dictionary<long, T[]>> data;

        private Dictionary<int, List<ResampleMinMaxPoint<int>>> observerDataPreview;

        private readonly SemaphoreSlim previewLoadLock = new SemaphoreSlim(1, 1);

        private bool previewComplete;

        private class PreviewObserver : IObserver<Dictionary<int, List<ResampleMinMaxPoint<int>>>>
        {

            private ConcurrentRawDataExplorationCache<T> explorationCache;

            private Action<Dictionary<int, List<ResampleMinMaxPoint<int>>>> uiUpdateAction;

            public PreviewObserver(ConcurrentRawDataExplorationCache<T> explorationCache,
             Action<Dictionary<int, List<ResampleMinMaxPoint<int>>>> uiUpdateAction)
            {
                this.explorationCache = explorationCache;
                this.uiUpdateAction = uiUpdateAction;
            }
            /// <summary>
            /// Called for every merged result of the sync block; the points are appended per
            /// channel to the cache's preview so the full preview builds up while partial results
            /// go to the UI.
            /// </summary>
            public void OnNext(Dictionary<int, List<ResampleMinMaxPoint<int>>> data)
            {
                foreach (var d in data)
                {
                    if (!explorationCache.observerDataPreview.ContainsKey(d.Key))
                    {
                        explorationCache.observerDataPreview[d.Key] = new List<ResampleMinMaxPoint<int>>();
                    }

                    // Points are appended in arrival order, which matches tick order because each
                    // channel block processes its chunks sequentially.
                    explorationCache.observerDataPreview[d.Key].AddRange(d.Value);
                }
                uiUpdateAction(data);
            }

            public void OnError(Exception error)
            {
                
            }

            public void OnCompleted()
            {
                
            }
        }

        public ConcurrentRawDataExplorationCache(Reader reader, string dataFile, Guid streamGuid,
            int recordingHeaderNumber = 0) : base(reader, dataFile, streamGuid, recordingHeaderNumber)
        {
            this.data = new Dictionary<int, Dictionary<long, T[]>>();
            observerDataPreview = null;
            ChannelToEntityMap =
                ConstructChannelToEntityMap(reader, recordingHeaderNumber, streamGuid);
        }

        /// <summary>
        /// Constructs a mapping from analog channel ids (channels within mcd file start with a index of 1, within the measurement server 0.)
        /// and the corresponding interal index within the entity dictionary.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="recordingHeaderNumber"></param>
        /// <param name="streamGuid"></param>
        /// <returns></returns>
        private static Dictionary<int, int> ConstructChannelToEntityMap(Reader reader, int recordingHeaderNumber,
            Guid streamGuid)
        {
            // Index 0 must exist for the default recordingHeaderNumber; without any header no
            // stream can be looked up.
            if (reader.RecordingHdr.Count == 0)
            {
                throw new InvalidOperationException("File does not contain a recording header. Data cannot be loaded.");
            }

            // Maps each entity's channel ID to its key in the entity collection; duplicate IDs
            // would make ToDictionary throw.
            return reader.RecordingHdr[recordingHeaderNumber].AnalogStreams[streamGuid].Entities.GetItems()
                .ToDictionary(x => (x.Value as InfoBase).ID, x => x.Key);
        }

        public Dictionary<int, Dictionary<long, T[]>> GetData(IEnumerable<int> channels, long from, long to)
        {
            // The cache holds one time range only; a different range drops all channels loaded
            // before.
            if (From != from || To != to)
            {
                //a new time range replaces all loaded data
                this.data = Reader.GetChannelData<T>(RecordingHeaderNumber, StreamGuid, channels, from, to);
                this.From = from;
                this.To = to;
            }
            else
            {
                //same time range, only load the channels that are missing
                var tmp = channels.Where(x => !this.data.ContainsKey(x));

                if (tmp.Any())
                {
                    foreach (var channelData in Reader.GetChannelData<T>(RecordingHeaderNumber, StreamGuid, tmp, from, to))
                    {
                        this.data[channelData.Key] = channelData.Value;
                    }
                }
            }

            var result = new Dictionary<int, Dictionary<long, T[]>>();
            // An empty cache yields an empty result instead of throwing for every requested
            // channel.
            if (data.Count > 0)
            {
                foreach (var channel in channels)
                {
                    if (!data.ContainsKey(channel))
                    {
                        // A requested channel that the reader did not return is reported instead
                        // of being skipped silently.
                        throw new ChannelNotFoundException();
                    }
                    result.Add(channel, data[channel]);
                }
            }
            return result;
        }

        /// <summary>
        /// Applies bucketing to an incoming data chunk and performs the min-max subsampling.
        /// The bucket keeps its state between the chunks of one channel.
        /// </summary>
        /// <param name="bucket"></param>
        /// <param name="channelId"></param>
        /// <param name="chunk"></param>
        /// <returns></returns>
        private static Tuple<int, List<ResampleMinMaxPoint<int>>> ProcessChunk(Bucket bucket, int channelId,
            Tuple<DataChunk<int>, long> chunk)
        {
            List<ResampleMinMaxPoint<int>> previews = new List<ResampleMinMaxPoint<int>>();

            //a chunk that does not continue the previous one closes the current bucket
            if (bucket.CurrentToTick != long.MinValue && bucket.CurrentToTick != chunk.Item1.TimeStamp &&
                !bucket.Empty)
            {
                previews.Add(new ResampleMinMaxPoint<int>(bucket.CurrentStartTick, bucket.Minimum,
                    bucket.Maximum));
                bucket.Reset();
            }

            for (int i = 0; i < chunk.Item1.Data.Length; i++)
            {
                // The tick of sample i is the chunk start plus i sample intervals, e.g. start
                // 1000, interval 50, i = 3 gives 1150.
                long tick = ((chunk.Item1.TimeStamp)) +
                            (i)*(chunk.Item2);
                // Add returning false means the tick falls outside the current bucket's tick
                // range; the full bucket is emitted, reset, and the sample is added again so it
                // starts the next bucket and is not lost.
                if (!bucket.Add(tick, chunk.Item1.Data[i]))
                {
                    previews.Add(new ResampleMinMaxPoint<int>(bucket.CurrentStartTick, bucket.Minimum,
                        bucket.Maximum));
                    bucket.Reset();
                    bucket.Add(tick, chunk.Item1.Data[i]);
                }

            }

            // The last chunk flushes the partly filled bucket, otherwise the tail of the channel
            // would never reach the preview.
            if (chunk.Item1.Last && !bucket.Empty)
            {
                previews.Add(new ResampleMinMaxPoint<int>(bucket.CurrentStartTick, bucket.Minimum,
                    bucket.Maximum));
                bucket.Reset();
            }

            // Records where this chunk ends so the next chunk can be checked for continuity, e.g.
            // start 1000, 4 samples, interval 50 gives 1200.
            bucket.CurrentToTick = chunk.Item1.TimeStamp + chunk.Item1.Data.Length * chunk.Item2;

            return new Tuple<int, List<ResampleMinMaxPoint<int>>>(channelId, previews);
        }

        private static TransformBlock<Tuple<int, List<ResampleMinMaxPoint<int>>>[],  Dictionary<int, List<ResampleMinMaxPoint<int>>>> CreateSyncBlock(CancellationToken cancellationToken)
        {
            //this blocks synchronizes the incoming dictionaries and returns one single dictionary
            Func<Tuple<int, List<ResampleMinMaxPoint<int>>>[], Dictionary<int, List<ResampleMinMaxPoint<int>>>>
                transFunction = (input => {
                    // Merges a batch of per-channel results into one dictionary; several results
                    // for one channel are concatenated in batch order, and channels with no points
                    // get no entry.
                    Dictionary<int, List<ResampleMinMaxPoint<int>>> res = new Dictionary<int, List<ResampleMinMaxPoint<int>>>();
                    foreach (var inputItem in input)
                    {
                        for (int j = 0; j < inputItem.Item2.Count; j++)
                        {
                            if (!res.ContainsKey(inputItem.Item1))
                            {
                                res[inputItem.Item1] = new List<ResampleMinMaxPoint<int>>();
                            }
                            res[inputItem.Item1].Add(inputItem.Item2[j]);
                        }
                    }
                    return res;
                });

            return new TransformBlock<Tuple<int, List<ResampleMinMaxPoint<int>>>[],
                Dictionary<int, List<ResampleMinMaxPoint<int>>>>
             (transFunction,
                new ExecutionDataflowBlockOptions()
                {
                    CancellationToken = cancellationToken
                }
                    );
        }

        /// <summary>
        /// Reads the analog data of all channels chunkwise and passes the chunks to
        /// channel specific dataflow blocks; their results are batched in groups of 100
        /// and handed to the sync block.
        /// </summary>
        /// <param name="sampleRange"></param>
        private static void ChunkedLoadIntoDataflow(int sampleRange,
            string dataFile,
            int recordingHeaderNumber,
            Guid streamGuid,
            Dictionary<int, int> channelToEntityMap,
            CancellationToken cancellationToken,
            TransformBlock<Tuple<int, List<ResampleMinMaxPoint<int>>>[], Dictionary<int, List<ResampleMinMaxPoint<int>>>>
                syncBlock)
        {

            // A separate reader is opened here so this background load does not share read
            // position with the cache's own reader.
            Reader reader = new Reader();
            
            reader.FileOpen(dataFile);
            try
            {
            
                // Duration is read as an end tick, so the span is end minus start; a negative result
                // falls back to using Duration as the span itself.
                long duration = reader.RecordingHdr[recordingHeaderNumber].Duration -
                           reader.RecordingHdr[recordingHeaderNumber].TimeStamp;
                if (duration < 0)
                {
                    duration = reader.RecordingHdr[recordingHeaderNumber].Duration;
                }
                const int bucketCount = 100;

                var analogData = reader.RecordingHdr[recordingHeaderNumber].AnalogStreams[streamGuid]
                    .Entities;

                HashSet<int> channelUnfinishedNumbers = new HashSet<int>();
                HashSet<int> channelFinishedNumbers = new HashSet<int>();
            
                var transformBlockChunkersPerChannel = new 
                    Dictionary<int, TransformBlock<Tuple<DataChunk<int>, long>, Tuple<int, List<ResampleMinMaxPoint<int>>>>>();
                // Batches of 100 channel results are handed to the sync block at a time, so the UI
                // receives updates in groups rather than per chunk.
                var processBlock = new BatchBlock<Tuple<int, List<ResampleMinMaxPoint<int>>>>(bucketCount,
                    new GroupingDataflowBlockOptions() {CancellationToken = cancellationToken});
                processBlock.LinkTo(syncBlock);
            
                // The sync block completes only after the batch block completes, which lets the final
                // partial batch be flushed first.
                processBlock.Completion.ContinueWith((task) => syncBlock.Complete(), cancellationToken);

                //the batching block is completed once all channel blocks are completed
                Action<Task> channelCompletedAction = (task) =>
                {
                    try
                    {
                        // Every channel block's completion triggers this, but the batch block
                        // completes only once all channel blocks have completed; completing it more
                        // than once has no further effect.
                        Task.WhenAll(transformBlockChunkersPerChannel.Values.Select(x => x.Completion))
                            .ContinueWith((t) => processBlock.Complete());
                    }
                    catch (AggregateException)
                    {
                    }
                    catch (OperationCanceledException)
                    {
                    }
                };

                //Create channel specific dataflow blocks
                //apply bucketing to the incoming data and simultaneously perform subsampling
                foreach (var channel in channelToEntityMap)
                {
                    // Each channel owns its own bucket, captured by its block's delegate; the bucket
                    // is shared state across chunks, so chunks of one channel must be processed in
                    // order, one at a time.
                    Bucket bucket = new Bucket() {TickRange = duration / sampleRange, CurrentToTick = long.MinValue};
                    int channelId = channel.Key;

                    Func<Tuple<DataChunk<int>, long>, Tuple<int, List<ResampleMinMaxPoint<int>>>> funcProcessBlock =
                        (chunk) => ProcessChunk(bucket, channelId, chunk);

                    var channelTransformBlockChunker =
                        new TransformBlock<Tuple<DataChunk<int>, long>,
                                Tuple<int, List<ResampleMinMaxPoint<int>>>>(funcProcessBlock,
                            new ExecutionDataflowBlockOptions()
                            {
                                CancellationToken = cancellationToken,
                                SingleProducerConstrained = true
                            });

                    DataflowBlock.LinkTo(channelTransformBlockChunker, processBlock);
                    channelTransformBlockChunker.Completion.ContinueWith(channelCompletedAction, cancellationToken);
                    transformBlockChunkersPerChannel[channel.Key] = channelTransformBlockChunker;
                    channelUnfinishedNumbers.Add(channel.Key);
                
                }

                // Reading proceeds round robin over the unfinished channels so that all channels
                // advance through the recording together.
                reader.SetReaderPosition(recordingHeaderNumber, streamGuid);
                try
                {
                    do
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        foreach (var channelId in channelUnfinishedNumbers)
                        {
                            var rawChannel = analogData.GetItem(channelToEntityMap[channelId]);
                            DataChunk<int> dataChunk =
                                reader.ReadNextAnalog<int>(streamGuid, channelToEntityMap[channelId], 4);
                            if (dataChunk != null)
                            {
                                DataflowBlock.SendAsync(transformBlockChunkersPerChannel[channelId], new Tuple<DataChunk<int>, long>(dataChunk,
                                    rawChannel.Tick));
                                // A chunk marked Last ends its channel; its block is completed after
                                // the chunk was sent so the chunk is still processed.
                                if (dataChunk.Last)
                                {
                                    transformBlockChunkersPerChannel[channelId].Complete();
                                    channelFinishedNumbers.Add(channelId);
                                }
                            }
                            else
                            {
                                //begin shutdown chain 
                                //this channel is finished on complete.
                                channelFinishedNumbers.Add(channelId);
                                transformBlockChunkersPerChannel[channelId].Complete();
                            }
                        }

                        // Finished channels are removed after the loop because a HashSet cannot be
                        // modified while it is being enumerated.
                        if (channelFinishedNumbers.Count > 0)
                        {
                            channelUnfinishedNumbers.ExceptWith(channelFinishedNumbers);
                            channelFinishedNumbers.Clear();
                        }
                    } while (channelUnfinishedNumbers.Count > 0);
                }
                catch (OperationCanceledException)
                {
                    //ok to catch here since it is already managed..
                }

                try
                {
                    // Waits until the sync block has passed all merged results on, so the method
                    // returns only after the preview is complete or cancelled.
                    syncBlock.Completion.Wait();
                }
                catch(AggregateException)
                {
                    // nothting to do since cancellation wants to kill everything
                }
            }
            finally
            {
                reader.FileClose();
            }
        }

        /// <summary>
        /// This method loads the sampled data for all channels of a recording. 
        /// The range that is created is specified by the sample range and therefore does not 
        /// depend on the actual size that is displayed in the chart as sampled data rather than plot on on the X dimensions.
        /// The subsampling is performed by taking the min-max point over intervals of constant amout of ticks. This approach allows 
        /// to decouple to accuracy from the visual impression. Since, it respects the outliers in the values, it can sometimes happen 
        /// that the visual impression is not as wished (not reflecting the foregone blanking in a preview chart).
        /// </summary>
        /// <param name="sampleRange"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="uiUpdateAction"></param>
        /// <returns></returns>
        public async Task<Dictionary<int, List<ResampleMinMaxPoint<int>>>> GetSubSampledDataOfAllChannelsAsync(
            int sampleRange, CancellationToken cancellationToken, Action<Dictionary<int, List<ResampleMinMaxPoint<int>>>> uiUpdateAction)
        {
            //setup dataflow for preview chart loading
            //this differs from the whole loading process as a chunkwise loading of the data
            //causes problems for sampling the data. (see patterns in the plot)
            //the dataflow coordinated for the entire recording session are also simpler
            await previewLoadLock.WaitAsync();
            try
            {
                if (!previewComplete)
                {
                    // Calls are serialized so a second call waits for the running load; the
                    // preview is built once per cache unless a load did not finish.
                    observerDataPreview = new Dictionary<int, List<ResampleMinMaxPoint<int>>>();

                    var syncBlock = CreateSyncBlock(cancellationToken);

                    //create subscription for ui updates
                    var obs = syncBlock.AsObservable();
                    IDisposable subscription = obs.Subscribe(new PreviewObserver(this, uiUpdateAction));
                    try
                    {
                        await Task.Factory.StartNew(() =>
                            ChunkedLoadIntoDataflow(sampleRange, DataFile, RecordingHeaderNumber, StreamGuid,
                                ChannelToEntityMap,
                                cancellationToken, syncBlock), cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    finally
                    {
                        // The subscription ends once loading has finished or been cancelled, so no further
                        // UI updates arrive.
                        subscription.Dispose();
                    }
                    previewComplete = !cancellationToken.IsCancellationRequested;
                }
            }
            finally
            {
                previewLoadLock.Release();
            }

            // A cancelled load returns null, as its preview would be incomplete.
            return cancellationToken.IsCancellationRequested || !previewComplete ? null : observerDataPreview;
        }

    }
}
