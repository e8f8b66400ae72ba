using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;

namespace CommonInstruments.CommonSweeps
{
    /// <summary>
    /// Averages the sweeps of one channel sample by sample: the mean and the (population) standard
    /// deviation, over every sweep added since the last reset (linear) or over the last N sweeps
    /// (moving). A sample is averaged over the sweeps that are long enough to have it.
    /// </summary>
    public class Averager
    {
        private readonly Queue<Tuple<long, int[]>> window = new Queue<Tuple<long, int[]>>();
        private double[] sums = new double[0];
        private double[] sumsOfSquares = new double[0];
        private int[] counts = new int[0];
        private long firstTimestamp;
        private long lastTimestamp;

        public Averager(AverageType averageType, int numberOfAverageWindows)
        {
            AverageType = averageType;
            NumberOfAverageWindows = Math.Max(1, numberOfAverageWindows);
        }

        public AverageType AverageType { get; }

        /// <summary>
        /// Number of sweeps a moving average is made of.
        /// </summary>
        public int NumberOfAverageWindows { get; }

        /// <summary>
        /// Number of sweeps in the current average.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Adds a sweep (triggered at <paramref name="timestamp"/>, µs) and gives the average with it:
        /// From and To are the trigger times of the oldest and the newest sweep in it, Samples the
        /// number of sweeps. Null when the averager makes no averages (AverageType.None).
        /// </summary>
        public DataAverage<int> Add(int segmentID, long timestamp, int[] sweep)
        {
            if (sweep == null)
            {
                throw new ArgumentNullException(nameof(sweep));
            }
            if (AverageType == AverageType.None)
            {
                return null;
            }

            if (Count == 0)
            {
                firstTimestamp = timestamp;
            }
            Accumulate(sweep, 1);
            lastTimestamp = timestamp;
            Count++;

            if (AverageType == AverageType.Moving)
            {
                window.Enqueue(Tuple.Create(timestamp, sweep));
                if (window.Count > NumberOfAverageWindows)
                {
                    Accumulate(window.Dequeue().Item2, -1);
                    Count--;
                }
                firstTimestamp = window.Peek().Item1;
            }

            return GetAverage(segmentID);
        }

        /// <summary>
        /// Forgets all sweeps.
        /// </summary>
        public void Reset()
        {
            window.Clear();
            sums = new double[0];
            sumsOfSquares = new double[0];
            counts = new int[0];
            Count = 0;
        }

        private DataAverage<int> GetAverage(int segmentID)
        {
            int length = counts.Count(c => c > 0) == 0 ? 0 : Array.FindLastIndex(counts, c => c > 0) + 1;
            var mean = new int[length];
            var stdDev = new int[length];
            for (int i = 0; i < length; i++)
            {
                double m = sums[i] / counts[i];
                double variance = Math.Max(0, sumsOfSquares[i] / counts[i] - m * m);
                mean[i] = (int)Math.Round(m);
                stdDev[i] = (int)Math.Round(Math.Sqrt(variance));
            }
            return new DataAverage<int>(segmentID, firstTimestamp, lastTimestamp, false, mean, stdDev, Count);
        }

        private void Accumulate(int[] sweep, int sign)
        {
            if (sweep.Length > sums.Length)
            {
                Array.Resize(ref sums, sweep.Length);
                Array.Resize(ref sumsOfSquares, sweep.Length);
                Array.Resize(ref counts, sweep.Length);
            }
            for (int i = 0; i < sweep.Length; i++)
            {
                sums[i] += sign * (double)sweep[i];
                sumsOfSquares[i] += sign * (double)sweep[i] * sweep[i];
                counts[i] += sign;
            }
        }
    }
}
