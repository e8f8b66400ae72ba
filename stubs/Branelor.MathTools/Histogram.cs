// Stand-in for the missing Branelor.MathTools library: only the members this program calls.
using System;
using System.Collections.Generic;

namespace Branelor.MathTools.Statistics
{
    /// <summary>
    /// Counts values in BucketCount equal buckets between LowerBound and UpperBound. Bucket i covers
    /// [LowerBound + i * width, LowerBound + (i + 1) * width); the last bucket also takes UpperBound.
    /// Values outside the bounds are not counted.
    /// </summary>
    public class Histogram
    {
        public class Bucket
        {
            public double LowerBound { get; private set; }
            public double UpperBound { get; private set; }
            public long Count { get; internal set; }

            internal Bucket(double lowerBound, double upperBound)
            {
                LowerBound = lowerBound;
                UpperBound = upperBound;
            }
        }

        private readonly long lowerBound;
        private readonly long upperBound;
        private readonly Bucket[] buckets;

        /// <summary>Number of values counted in a bucket.</summary>
        public long DataCount { get; private set; }

        public int BucketCount
        {
            get { return buckets.Length; }
        }

        public Bucket this[int index]
        {
            get { return buckets[index]; }
        }

        public Histogram(int bucketCount, long lowerBound, long upperBound)
        {
            this.lowerBound = lowerBound;
            this.upperBound = upperBound;
            buckets = new Bucket[Math.Max(0, bucketCount)];
            double width = buckets.Length == 0 ? 0 : (upperBound - (double)lowerBound) / buckets.Length;
            for (int i = 0; i < buckets.Length; i++)
                buckets[i] = new Bucket(lowerBound + i * width, i == buckets.Length - 1 ? upperBound : lowerBound + (i + 1) * width);
        }

        public Histogram(IEnumerable<long> data, int bucketCount, long lowerBound, long upperBound)
            : this(bucketCount, lowerBound, upperBound)
        {
            AddData(data);
        }

        public void AddData(long value)
        {
            if (buckets.Length == 0 || upperBound <= lowerBound || value < lowerBound || value > upperBound)
                return;
            var index = (int)((decimal)(value - lowerBound) * buckets.Length / (upperBound - lowerBound));
            if (index >= buckets.Length)
                index = buckets.Length - 1;
            buckets[index].Count++;
            DataCount++;
        }

        public void AddData(IEnumerable<long> values)
        {
            if (values == null)
                return;
            foreach (var value in values)
                AddData(value);
        }

        public long[] GetBucketCounts()
        {
            var counts = new long[buckets.Length];
            for (int i = 0; i < buckets.Length; i++)
                counts[i] = buckets[i].Count;
            return counts;
        }
    }
}
