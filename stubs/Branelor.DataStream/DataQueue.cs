// Stand-in for the missing Branelor.DataStream library: only the members this program calls.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Branelor.DataStream
{
    /// <summary>
    /// First-in first-out queue served by its own thread: every added item is handed to EvtData,
    /// in order, once Start was called. Break stops the thread; items not yet handed out are dropped.
    /// </summary>
    public class DataQueue<T>
    {
        private readonly string name;
        private readonly BlockingCollection<T> items = new BlockingCollection<T>(new ConcurrentQueue<T>());
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private Thread thread;

        public event EventHandler<T> EvtData;

        public DataQueue(string name)
        {
            this.name = name;
        }

        public void Add(T item)
        {
            items.Add(item);
        }

        public void Start()
        {
            if (thread != null)
                return;
            thread = new Thread(Run) { IsBackground = true, Name = name };
            thread.Start();
        }

        public void Break()
        {
            cancel.Cancel();
        }

        private void Run()
        {
            try
            {
                foreach (var item in items.GetConsumingEnumerable(cancel.Token))
                    EvtData?.Invoke(this, item);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
