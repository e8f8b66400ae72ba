// Stand-in for the missing Branelor.Dispatcher library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.DataStream;
using Branelor.RawDataFileIO;

namespace Branelor.Dispatcher
{
    /// <summary>
    /// Plays a data file: Start sends the data of the chosen streams and entities in time slices of
    /// one second, all streams slice by slice, on a worker thread. When every slice is sent (or Stop
    /// was called) each stream gets EvtStreamFinished and the state becomes Finished. A new Start
    /// replaces a run still going; the replaced run sends nothing more.
    /// </summary>
    public class Dispatcher : DispatcherBase
    {
        private const long SliceLength = 1000000;

        private readonly object sync = new object();
        private Reader reader;
        private CancellationTokenSource cancellation;
        private int run;

        /// <summary>
        /// Magic the opened file must carry; empty accepts any file of the format.
        /// </summary>
        public string FileMagic { get; set; } = string.Empty;

        public FileHeader FileHeader
        {
            get { return reader?.FileHdr; }
        }

        /// <summary>
        /// The recordings of the opened file by recording ID (empty before FileOpen).
        /// </summary>
        public Dictionary<int, RecordingHeader> RecordingHeader
        {
            get { return reader?.RecordingHdr ?? new Dictionary<int, RecordingHeader>(); }
        }

        /// <summary>
        /// Opens a data file; throws when it cannot be read or carries another magic than FileMagic.
        /// </summary>
        public void FileOpen(string fileName)
        {
            var newReader = new Reader();
            newReader.FileOpen(fileName);
            if (!string.IsNullOrEmpty(FileMagic) && newReader.FileHdr.Magic != FileMagic)
            {
                newReader.FileClose();
                throw new InvalidDataException("File " + fileName + " is no " + FileMagic + " file");
            }

            lock (sync)
            {
                run++;
                cancellation?.Cancel();
                reader?.FileClose();
                reader = newReader;
            }
        }

        /// <summary>
        /// Starts sending the given streams (GUID and entity IDs; for analog streams the channel IDs)
        /// of one recording. With <paramref name="useTimeWindow"/> only the regions are sent (the
        /// whole recording when there are none); without it the whole recording.
        /// </summary>
        public void Start(int recordingID, List<(Guid, List<int>)> streams, List<RegionOfInterest> regions, bool useTimeWindow)
        {
            RecordingHeader header;
            CancellationToken token;
            int thisRun;
            lock (sync)
            {
                if (reader == null)
                {
                    throw new InvalidOperationException("No file is open");
                }
                if (!reader.RecordingHdr.TryGetValue(recordingID, out header))
                {
                    throw new ArgumentException("The file has no recording " + recordingID);
                }

                cancellation?.Cancel();
                cancellation = new CancellationTokenSource();
                token = cancellation.Token;
                thisRun = ++run;
            }

            var toPlay = (useTimeWindow && regions != null && regions.Count > 0)
                ? regions.Select(r => new RegionOfInterest { From = r.From, To = r.To }).OrderBy(r => r.From).ToList()
                : new List<RegionOfInterest> { new RegionOfInterest { From = header.TimeStamp, To = header.Duration } };
            var streamList = streams.Select(s => (s.Item1, s.Item2.Distinct().ToList())).ToList();

            SetState(enState.Running);
            Reader playReader = reader;
            Task.Run(() => Play(playReader, header, streamList, toPlay, token, thisRun));
        }

        /// <summary>
        /// Stops the run; the streams and the state still report the end.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                cancellation?.Cancel();
            }
        }

        private bool IsCurrent(int thisRun)
        {
            lock (sync)
            {
                return run == thisRun;
            }
        }

        private void Play(Reader source, RecordingHeader header, List<(Guid, List<int>)> streams, List<RegionOfInterest> regions, CancellationToken token, int thisRun)
        {
            try
            {
                for (int r = 0; r < regions.Count; r++)
                {
                    RegionOfInterest region = regions[r];
                    for (long from = region.From, to; from <= region.To; from = to)
                    {
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }

                        // The slice that reaches To takes it in, so the last slice holds the last
                        // samples (an end time To gives no empty slice after them) and marks them Last.
                        to = from + SliceLength >= region.To ? region.To + 1 : from + SliceLength;
                        bool finalSlice = r == regions.Count - 1 && to > region.To;
                        foreach ((Guid stream, List<int> entities) in streams)
                        {
                            if (!IsCurrent(thisRun))
                            {
                                return;
                            }
                            SendSlice(source, header, stream, entities, from, to, finalSlice);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A file that cannot be read further ends the run like its end would.
            }

            if (!IsCurrent(thisRun))
            {
                return;
            }

            foreach ((Guid stream, List<int> _) in streams)
            {
                OnStreamFinished(stream);
            }
            SetState(enState.Finished);
        }

        private void SendSlice(Reader source, RecordingHeader header, Guid stream, List<int> entities, long from, long to, bool finalSlice)
        {
            int recordingID = header.RecordingID;
            if (header.AnalogStreams.ContainsKey(stream))
            {
                SendRawData(source.GetChannelData<int>(recordingID, stream, entities, from, to), stream, from, to, finalSlice);
            }
            else if (header.SegmentStreams.ContainsKey(stream))
            {
                if (header.HoldsAverages(stream))
                {
                    var averages = Collect(entities, e => source.ReadAverageRange(recordingID, stream, e, from, to));
                    if (averages.Count > 0)
                    {
                        OnAverages(stream, from, to, averages);
                    }
                }
                else
                {
                    var segments = Collect(entities, e => source.ReadSegmentRange(recordingID, stream, e, from, to));
                    if (segments.Count > 0)
                    {
                        OnSegments(stream, from, to, segments);
                    }
                }
            }
            else if (header.TimeStampStreams.ContainsKey(stream))
            {
                var timeStamps = new Dictionary<int, DataTimeStamp>();
                foreach (int entity in entities)
                {
                    DataTimeStamp block = source.ReadTimeStampRange(recordingID, stream, entity, from, to);
                    if (block != null)
                    {
                        timeStamps[entity] = block;
                    }
                }
                if (timeStamps.Count > 0)
                {
                    OnTimestamps(stream, from, to, timeStamps);
                }
            }
            else if (header.EventStreams.ContainsKey(stream))
            {
                var events = Collect(entities, e => source.ReadEventRange(recordingID, stream, e, from, to));
                if (events.Count > 0)
                {
                    OnDataEvents(stream, from, to, events);
                }
            }
        }

        /// <summary>
        /// One packet per run of samples: the first packet holds the first gap-free run of every
        /// channel, the next one the second run, and so on.
        /// </summary>
        private void SendRawData(Dictionary<int, Dictionary<long, int[]>> channelData, Guid stream, long from, long to, bool finalSlice)
        {
            int packets = channelData.Values.Select(r => r.Count).DefaultIfEmpty(0).Max();
            for (int p = 0; p < packets; p++)
            {
                var chunks = new Dictionary<int, DataChunk<int>>();
                foreach (KeyValuePair<int, Dictionary<long, int[]>> channel in channelData)
                {
                    List<KeyValuePair<long, int[]>> runs = channel.Value.OrderBy(x => x.Key).ToList();
                    if (p < runs.Count)
                    {
                        bool last = finalSlice && p == runs.Count - 1;
                        chunks[channel.Key] = new DataChunk<int>(channel.Key, runs[p].Key, last, runs[p].Value);
                    }
                }
                OnRawData(stream, new RawDataPacket<int>(from, to, chunks));
            }
        }

        private static Dictionary<int, List<T>> Collect<T>(List<int> entities, Func<int, List<T>> read)
        {
            var result = new Dictionary<int, List<T>>();
            foreach (int entity in entities)
            {
                List<T> items = read(entity);
                if (items.Count > 0)
                {
                    result[entity] = items;
                }
            }
            return result;
        }
    }
}
