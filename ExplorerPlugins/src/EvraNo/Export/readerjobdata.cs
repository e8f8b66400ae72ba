/*
 * Reads timestamps for stream entities on a background data queue. Callers enqueue ReaderJobs, and
 * the queue's handler moves timestamps from the reader into each job's concurrent queue. This
 * continues until the job's target count is reached or the entity runs out of data. The handler
 * then sets the job's result and signals WaitForFinish. Entities that ran out are remembered for
 * IsFinished until a job with ResetReader rewinds them, and disposing breaks the queue.
 */
using CaldaNor;

namespace ExplorerPlugins.EvraNo.Export
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;

	internal class FileReaderJobQueue : IDisposable, IJobQueue
	{
		private ITimestampReader reader;
		private Branelor.DataStream.DataQueue<ReaderJob> jobQueue;
		private bool disposed;
		/// <summary>
		/// Entities whose reader reported no more data; an entry is removed when a job for that
		/// entity asks for a reset.
		/// </summary>
		private HashSet<StreamEntityID> finishedEntities;

		public FileReaderJobQueue(ITimestampReader timestampReader)
		{
			this.reader = timestampReader;
			this.finishedEntities = new HashSet<StreamEntityID>();
			this.jobQueue = new Branelor.DataStream.DataQueue<ReaderJob>("Branelor.DataQueue");
			jobQueue.EvtData += this.HandleSegmentReadJob;
			jobQueue.Start();
		}

		public void AddJob(ReaderJob job)
        {
			this.jobQueue.Add(job);
		}

		private void HandleSegmentReadJob(object sender, ReaderJob job)
		{
			try
			{
				// The reset runs before reading, so the entity is no longer marked finished and
				// this job starts from the entity's beginning.
				if (job.ResetReader)
				{
					this.finishedEntities.Remove(job.EntityID);
					this.reader.SetReaderToStart(job.EntityID);
				}

				if(job is TimeStampStreamJob streamJob)
                {
					this.HandleTimestampStreamJob(job);
				}
				else if(job is SegmentStreamJob segmentStreamJob)
                {
					this.HandleSegmentStreamJob(job);
				}


				// OK is set even when the reader ran out before numToRead timestamps; the job's
				// queue then holds fewer entries, and IsFinished reports the entity.
				job.ReadResult = ResultTuple.CreateOkTuple();
				job.WaitForFinish.Set();
			}
			catch (System.ObjectDisposedException)
			{
				//Do nothing -> jobQueue was disposed after exporting was finished
			}
			catch (Exception ex)
			{
				// Other failures are reported through ReadResult and still signal, so a thread
				// waiting on WaitForFinish is released.
				job.ReadResult = ResultTuple.CreateFailTuple("Error while reading timestamps: " + ex.Message);
				job.WaitForFinish.Set();
			}
		}

        private void HandleTimestampStreamJob(ReaderJob job)
        {
            while (!job.IsFinished())
            {
                // A non-OK read marks the entity finished and ends the job early.
                if (!this.reader.TryReadNextTimeStamps(job.EntityID, out var timestamps).IsOK())
                {
                    this.finishedEntities.Add(job.EntityID);
                    return;
                }
                // Each batch is sorted ascending before queuing, and a null batch adds nothing.
                // The count is checked only between batches, so a job can overshoot: with a target
                // of 10, batches of 8 and 8 give 16.
                var orderedTimestamps = timestamps?.OrderBy(t => t) ?? Enumerable.Empty<long>();
                foreach (var timestamp in orderedTimestamps)
                {
                    job.AddTimestamp(timestamp);
                }
            }
        }

		private void HandleSegmentStreamJob(ReaderJob job)
		{
			while(!job.IsFinished())
			{
				// Reads one timestamp per step, so this loop stops exactly at numToRead unless the
				// reader runs out first.
				if(!this.reader.TryReadNextSegmentTimestamp(job.EntityID, out var timestamp).IsOK())
                {
					this.finishedEntities.Add(job.EntityID);
					return;
                }
				job.AddTimestamp(timestamp);
            }
		}

		public bool IsFinished(StreamEntityID id)
		{
			return this.finishedEntities.Contains(id);
		}

		public void Dispose()
        {
			if(!this.disposed)
            {
				this.disposed = true;
				this.jobQueue.Break();
            }
        }
	}

	internal abstract class ReaderJob : IDisposable
	{
		public StreamEntityID EntityID { get; }

		private readonly ConcurrentQueue<long> timestampQueue;

		/// <summary>
		/// Counts timestamps added through AddTimestamp; IsFinished compares it with numToRead.
		/// </summary>
		private int numTimestampsRead;

		private readonly int numToRead;

		public ManualResetEvent WaitForFinish { get; }

		/// <summary>
		/// When true, the handler rewinds the entity's reader before this job reads.
		/// </summary>
		public bool ResetReader{ get; set; }

		public ResultTuple ReadResult { get; set; }

		private bool disposed;

		protected ReaderJob(StreamEntityID entityID, ConcurrentQueue<long> timestampQueue, int numToRead)
		{
			this.EntityID = entityID;
			this.ResetReader = false;
			this.WaitForFinish = new ManualResetEvent(false);
			this.timestampQueue = timestampQueue;
			this.numToRead = numToRead;
		}

		public void AddTimestamp(long timestamp)
        {
			this.timestampQueue.Enqueue(timestamp);
			this.numTimestampsRead++;
        }
		/// <summary>
		/// A numToRead of zero or less makes the job count as finished before anything is read.
		/// </summary>
		public bool IsFinished() => this.numTimestampsRead >= this.numToRead ;

		public void Dispose()
        {
			if(!this.disposed)
            {
				this.disposed = true;
				this.WaitForFinish?.Dispose();
			}
			
        }
	}

	internal class TimeStampStreamJob : ReaderJob
    {
		public TimeStampStreamJob(StreamEntityID entityID, ConcurrentQueue<long> timestampQueue, int numToRead) 
			: base(entityID, timestampQueue, numToRead)
		{
		}
    }

	internal class SegmentStreamJob : ReaderJob
    {
		public SegmentStreamJob(StreamEntityID entityID, ConcurrentQueue<long> timestampQueue, int numToRead)
			: base(entityID, timestampQueue, numToRead)
		{
		}
	}
}
