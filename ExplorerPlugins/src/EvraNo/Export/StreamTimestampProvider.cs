/*
 * Supplies timestamps for one stream from a shared ConcurrentQueue that background reader jobs,
 * submitted to an IJobQueue, fill. TryGetNext drains the queue and blocks on the running job when
 * the queue is empty. It starts a new job while the stream is not finished, and prefetches once
 * fewer than 1000 entries remain. Only one job is tracked at a time, and each new job is sized to
 * the space left below 2000 entries. A failed read result sets HasFailed and ErrorMessage;
 * subclasses choose the job type.
 */
using System;
using System.Collections.Concurrent;
using CaldaNor;
using BranelorSDK.Core.Streams;

namespace ExplorerPlugins.EvraNo.Export
{
    internal abstract class StreamTimestampProvider : IDisposable, ITimestampProvider
    {
        private bool disposed;
        private IJobQueue jobQueue;
        protected StreamEntityID id;
        protected ConcurrentQueue<long> timeStampQueue;
        /// <summary>
        /// The job in flight or last run; only CreateAndAddReaderJob replaces it, so every
        /// ReadResult check refers to the newest job.
        /// </summary>
        private ReaderJob currentJob = null;

        /// <summary>
        /// A job is started in advance only once the queue drops below queueMinSize, and it is
        /// offered queueMaxSize minus the current count as its capacity.
        /// </summary>
        private int queueMinSize = 1000;
        private int queueMaxSize = 2000;

        /// <summary>
        /// Lets subclasses set ResetReader on their first job only; they clear it right after
        /// creating that job.
        /// </summary>
        protected bool isFirstJob = true;

        protected StreamTimestampProvider(string name, IJobQueue jobQueue, StreamEntityID id)
        {
            Name = name;
            this.jobQueue = jobQueue;
            this.id = id;
            this.timeStampQueue = new ConcurrentQueue<long>();
        }

        protected abstract ReaderJob CreateReaderJob();

        public string Name { get; }

        /// <summary>
        /// A failed job is checked first, so the error ends the sequence even while entries are
        /// still queued.
        /// </summary>
        public bool TryGetNext(out TimestampInfo nextTimestamp)
        {
            if (this.currentJob?.ReadResult != null)
            {
                if (!this.currentJob.ReadResult.IsOK())
                {
                    this.HasFailed = true;
                    this.ErrorMessage = this.currentJob.ReadResult.Message;
                    nextTimestamp = null;
                    return false;
                }
            }

            bool hasNext = this.timeStampQueue.TryDequeue(out long timestamp);
            // Queue empty while a job is still running: block until it finishes, then take what it
            // enqueued.
            if (!hasNext && this.currentJob != null && !this.currentJob.IsFinished())
            {
                hasNext = this.WaitForReaderJob(out timestamp);
            }

            // Any current job has finished by here, so starting a new one never drops a running
            // read; an empty queue with the stream finished returns false.
            if (!hasNext && !this.jobQueue.IsFinished(this.id))
            {
                this.CreateAndAddReaderJob();
                hasNext = this.WaitForReaderJob(out timestamp);
            }

            // Prefetch after taking an entry so later calls rarely have to block.
            if (this.ShouldReadMore())
            {
                this.CreateAndAddReaderJob();
            }

            nextTimestamp = hasNext ? new TimestampInfo(timestamp) : null;
            return hasNext;
        }

        private bool WaitForReaderJob(out long timestamp)
        {
            // Waits with no timeout until the job signals completion.
            bool done = this.currentJob.WaitForFinish.WaitOne();
            if (!this.currentJob.ReadResult.IsOK())
            {
                this.HasFailed = true;
                this.ErrorMessage = this.currentJob.ReadResult.Message;
                timestamp = -1;
                return false;
            }
            // Can still be false when the job finished without enqueuing anything.
            return this.timeStampQueue.TryDequeue(out timestamp);
        }

        /// <summary>
        /// Both callers reach here only with no job or a finished one, so disposing the old job
        /// does not cut a running read short.
        /// </summary>
        private void CreateAndAddReaderJob()
        {
            // cleanup
            this.currentJob?.Dispose();
            this.currentJob = CreateReaderJob();
            this.jobQueue.AddJob(this.currentJob);
        }

        private bool ShouldReadMore()
        {
            if (this.currentJob?.ReadResult != null)
            {
                if (!this.currentJob.ReadResult.IsOK())
                {
                    this.HasFailed = true;
                    this.ErrorMessage = this.currentJob.ReadResult.Message;
                    return false;
                }
            }

            // queue is getting low => read more
            if (this.timeStampQueue.Count < this.queueMinSize)
            {
                // Example: 999 entries left, job finished, stream not finished gives true, and the
                // next job gets 2000 - 999 = 1001 slots. With no job yet this returns false;
                // TryGetNext's blocking path starts the first one.
                if (this.currentJob != null && this.currentJob.IsFinished())
                {
                    return !this.jobQueue.IsFinished(this.id);
                }
                return false;
            }
            return false;
        }

        protected int QueueSpaceLeft()
        {
            return this.queueMaxSize - this.timeStampQueue.Count;
        }

        /// <summary>
        /// Repeated calls do nothing; only the tracked job is disposed.
        /// </summary>
        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }
            this.disposed = true;
            this.currentJob?.Dispose();
        }

        /// <summary>
        /// TryGetNext builds each TimestampInfo with the default duration 0.
        /// </summary>
        public bool EventsHaveDuration => false;

        public bool HasFailed { get; private set; }

        /// <summary>
        /// True only when no more data will be read for this stream and every queued timestamp has
        /// been consumed.
        /// </summary>
        public bool IsFinished => this.jobQueue.IsFinished(this.id) && this.timeStampQueue.IsEmpty;

        public string ErrorMessage { get; private set; }
    }

    internal class TimestampStreamTimestampProvider : StreamTimestampProvider
    {
        public TimestampStreamTimestampProvider(string name, IJobQueue jobQueue, StreamEntityID id)
            : base(name, jobQueue, id)
        {
        }

        /// <summary>
        /// Fills the shared queue through a TimeStampStreamJob.
        /// </summary>
        protected override ReaderJob CreateReaderJob()
        {
            TimeStampStreamJob job = new TimeStampStreamJob(this.id, this.timeStampQueue, this.QueueSpaceLeft());
            job.ResetReader = this.isFirstJob;
            this.isFirstJob = false;
            return job;
        }

    }
    internal class CutoutStreamTimestampProvider : StreamTimestampProvider
    {
        public CutoutStreamTimestampProvider(string name, IJobQueue jobQueue, StreamEntityID id)
            : base(name, jobQueue, id)
        {
        }

        /// <summary>
        /// Fills the shared queue through a SegmentStreamJob.
        /// </summary>
        protected override ReaderJob CreateReaderJob()
        {
            var job = new SegmentStreamJob(this.id, this.timeStampQueue, this.QueueSpaceLeft());
            job.ResetReader = this.isFirstJob;
            this.isFirstJob = false;
            return job;
        }
    }
}
