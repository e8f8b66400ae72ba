// Stand-in for the missing Branelor.DataStream library: only the members this program calls.
using System;

namespace Branelor.DataStream
{
    /// <summary>
    /// Keeps the last Size chunks of one channel; a new chunk overwrites the oldest once the buffer
    /// is full. Tick is the sample interval (µs) used to address samples by timestamp.
    /// </summary>
    public class RingBuffer<T>
    {
        public class NewDataEventArgs : EventArgs
        {
            /// <summary>Timestamp of the last sample written.</summary>
            public long To { get; private set; }

            public NewDataEventArgs(long to)
            {
                To = to;
            }
        }

        private DataChunk<T>[] chunks = new DataChunk<T>[1];
        private int next;
        private int count;
        private readonly object sync = new object();

        public event EventHandler<NewDataEventArgs> EvtNewData;

        public long Tick { get; set; }

        /// <summary>
        /// Number of chunks kept; setting it empties the buffer.
        /// </summary>
        public int Size
        {
            get { return chunks.Length; }
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException(nameof(value), "A ring buffer holds at least one chunk.");
                lock (sync)
                {
                    chunks = new DataChunk<T>[value];
                    next = 0;
                    count = 0;
                }
            }
        }

        public void Reset()
        {
            lock (sync)
            {
                Array.Clear(chunks, 0, chunks.Length);
                next = 0;
                count = 0;
            }
        }

        public void Write(DataChunk<T> chunk)
        {
            if (chunk == null)
                throw new ArgumentNullException(nameof(chunk));
            lock (sync)
            {
                chunks[next] = chunk;
                next = (next + 1) % chunks.Length;
                if (count < chunks.Length)
                    count++;
            }
            long to = chunk.TimeStamp + Math.Max(0, chunk.Data.Length - 1) * Tick;
            EvtNewData?.Invoke(this, new NewDataEventArgs(to));
        }

        /// <summary>The newest chunk, or null when the buffer is empty.</summary>
        public DataChunk<T> GetCurrentChunk()
        {
            return GetChunk(0);
        }

        /// <summary>The chunk before the newest one, or null.</summary>
        public DataChunk<T> GetPreviousChunk()
        {
            return GetChunk(1);
        }

        /// <summary>
        /// The samples with timestamps from (inclusive) to to (exclusive), taken from the buffered
        /// chunks. Throws IndexOutOfRangeException when a sample of the range is not buffered.
        /// </summary>
        public T[] Read(long from, long to)
        {
            if (Tick <= 0)
                throw new InvalidOperationException("Tick must be set before reading by timestamp.");
            if (to <= from)
                return new T[0];

            var result = new T[(int)((to - from + Tick - 1) / Tick)];
            lock (sync)
            {
                for (int i = 0; i < result.Length; i++)
                {
                    long ts = from + i * Tick;
                    bool found = false;
                    for (int back = 0; back < count && !found; back++)
                    {
                        var chunk = chunks[(next - 1 - back + 2 * chunks.Length) % chunks.Length];
                        long offset = ts - chunk.TimeStamp;
                        if (offset >= 0 && offset < chunk.Data.Length * Tick)
                        {
                            result[i] = chunk.Data[offset / Tick];
                            found = true;
                        }
                    }
                    if (!found)
                        throw new IndexOutOfRangeException(string.Format("Sample at {0} is not in the buffer.", ts));
                }
            }
            return result;
        }

        private DataChunk<T> GetChunk(int back)
        {
            lock (sync)
            {
                if (back >= count)
                    return null;
                return chunks[(next - 1 - back + 2 * chunks.Length) % chunks.Length];
            }
        }
    }
}
