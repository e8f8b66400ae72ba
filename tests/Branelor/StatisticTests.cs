/*
 * Checks the running statistic against direct calculation over the same values. Adding, removing
 * and replacing single values must give the same count, mean and sample variance as a fresh
 * calculation. Set over a whole list must agree with the running result. An empty statistic
 * reports a NaN variance.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.NeuroTools;
using Xunit;

namespace Tests
{
    public class StatisticTests
    {
        private static double SampleVariance(IEnumerable<double> values)
        {
            var list = values.ToList();
            double mean = list.Average();
            // Divides by n − 1 to give the sample variance, so it needs at least two values.
            return list.Sum(v => (v - mean) * (v - mean)) / (list.Count - 1);
        }

        [Fact]
        public void OnlineUpdatesMatchTheStatisticsOfTheSample()
        {
            var values = new List<double> { 4, -2, 7.5, 1, 3, 10, -6 };
            var statistic = new Statistic();
            foreach (var value in values)
                statistic.Add(value);

            Assert.Equal(values.Count, statistic.Count);
            // The third argument compares to 10 decimal places, which allows for rounding in the
            // step-by-step update.
            Assert.Equal(values.Average(), statistic.Mean, 10);
            Assert.Equal(SampleVariance(values), statistic.Variance, 10);

            // Remove 10, then replace 7.5 by 0.5.
            statistic.Remove(10);
            statistic.Update(7.5, 0.5);
            var rest = new List<double> { 4, -2, 0.5, 1, 3, -6 };
            Assert.Equal(rest.Average(), statistic.Mean, 10);
            Assert.Equal(SampleVariance(rest), statistic.Variance, 10);

            var set = new Statistic();
            set.Set(rest);
            Assert.Equal(statistic.StdDev, set.StdDev, 10);

            Assert.True(double.IsNaN(new Statistic().Variance));
        }
    }
}
