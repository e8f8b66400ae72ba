using System;
using System.Linq;

namespace Branelor.NeuroTools
{
    using System.Collections.Generic;

    /// <summary>
    /// Class that represents a statistical sample.
    /// The sample statistics are computed online, so that there is no need to store all sample values.
    /// </summary>
    internal class Statistic
    {
        private object syncLock = new object();
        /// <summary>
        /// Gets the sample mean value.
        /// </summary>
        public double Mean
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the unbiased sample variance.
        /// Formula is V = 1/(n-1) * SUM(xi - mean)^2
        /// </summary>
        public double Variance
        {
            get
            {
                // With fewer than two samples, or if rounding from Remove has driven mk negative,
                // the result is NaN rather than a meaningless variance.
                if (Count > 1
                    && mk >= 0)
                {
                    return mk / (Count - 1);
                }
                else
                {
                    return double.NaN;
                }
            }
        }

        /// <summary>
        /// Gets the unbiased sample standard deviation.
        /// </summary>
        public double StdDev
        {
            get => Math.Sqrt(Variance);
        }

        /// <summary>
        /// Gets the unbiased sample coefficient of variation.
        /// Formula is CV = StdDev / Mean
        /// </summary>
        public double CV
        {
            get => StdDev / Mean;
        }

        /// <summary>
        /// Gets the unbiased sample standard error of the mean.
        /// Formula is SEM = StdDev / sqrt(n)
        /// </summary>
        public double SEM
        {
            get => StdDev / Math.Sqrt(Count);
        }

        /// <summary>
        /// Gets the sample size.
        /// </summary>
        public int Count
        {
            get;
            private set;
        }

        /// <summary>
        /// Determines the sum of the squared differences between sample values and sample mean.
        /// Formula is mk = SUM(xk - meank)^2
        /// </summary>
        private double mk;

        /// <summary>
        /// Initializes a new instance of the Statistic class.
        /// </summary>
        public Statistic()
        {
            Count = 0;
            Mean = 0;
        }

        /// <summary>
        /// Initializes a new instance of the Statistic class with an existing sample of values.
        /// </summary>
        /// <param name="mean">The mean value of the sample.</param>
        /// <param name="stdDev">The standard deviation of the sample.</param>
        /// <param name="count">The size of the sample</param>
        public Statistic(double mean, double stdDev, int count)
        {
            Count = count;
            Mean = mean;

            if (count > 1)
            {
                // mk = stdDev2 * (Count-1) = stdDev * stdDev * (Count-1);
                mk = stdDev * stdDev * (count - 1);
            }
            else
            {
                mk = 0;
            }
        }

        /// <summary>
        /// Computes the sample statistics online when adding a new value to the sample, 
        /// without processing the sample values previously added or knowing the future values. 
        /// </summary>
        /// <param name="value">The value to be added to the sample.</param>
        public void Add(double value)
        {
            lock (syncLock)
            {
                double deltaValue = value - Mean; // x - meank-1
                Count++;
                Mean = Mean + (deltaValue / Count); // meank = meank-1 + (x-meank-1)/k
                mk = mk + deltaValue * (value - Mean); // mk = mk-1 + (x-meank-1)(x-meank)
            }
        }

        /// <summary>
        /// Computes the sample statistics online when removing a value from the sample, 
        /// without processing the sample values previously added or knowing the future values. 
        /// <param name="value">The value to be removed from the sample.</param>
        /// </summary>
        public void Remove(double value)
        {
            lock (syncLock)
            {
                // Reverses Add. The caller must pass a value that was actually added, because
                // nothing here checks membership.
                Count--;
                if (Count == 0)
                {
                    // To avoid dividing by zero
                    Mean = 0.0;
                    mk = 0.0;
                    return;
                }

                double deltaValue = value - Mean; // - (x - meank)
                Mean = Mean - (deltaValue / Count); // meank = meank + (x-meank)/k
                mk = mk - deltaValue * (value - Mean); // mk = mk - (x-meank-1)(x-meank)
            }
        }

        /// <summary>
        /// Computes the sample statistics online when replacing a sample value with a new value, 
        /// without processing all the sample values or knowing the future values. 
        /// </summary>
        /// <param name="oldValue">The original sample value to be replaced.</param>
        /// <param name="newValue">The value that replaces the original sample value.</param>
        public void Update(double oldValue, double newValue)
        {
            // Count stays the same, so the mean shifts by (new - old)/n. For example, with values
            // {1, 3}, replacing 3 by 5 moves the mean from 2 to 3 and mk from 2 to 8.
            lock (syncLock)
            {
                double deltaValue = newValue - oldValue;
                double deltaOldValue = oldValue - Mean;
                Mean = Mean + (deltaValue / Count);
                double deltaNewValue = newValue - Mean;
                mk = mk + deltaValue * (deltaOldValue + deltaNewValue);
            }
        }

        /// <summary>
        /// Computes the sample statistics from sample values.
        /// </summary>
        /// <param name="values">The sample values.</param>
        public void Set(List<double> values)
        {
            // Two-pass exact computation from a full sample. Unlike the other mutators, it does
            // not take syncLock.
            mk = 0.0;
            Count = values.Count;
            if (Count > 0)
            {
                Mean = values.Average();
                foreach (double value in values)
                {
                    mk = mk + ((value - Mean) * (value - Mean));
                }
            }
            else
            {
                Mean = 0.0;
            }
        }

        /// <summary>
        /// Resets the sample to its initial state.
        /// </summary>
        public void Reset()
        {
            lock (syncLock)
            {
                Count = 0;
                Mean = 0.0;
                mk = 0.0;
            }
        }
    }
}
