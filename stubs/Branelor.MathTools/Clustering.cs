// Stand-in for the missing Branelor.MathTools library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Clustering
{
    /// <summary>
    /// Cluster centres (one column per cluster); cluster IDs are the column indices, the largest
    /// cluster of the data it was found on first.
    /// </summary>
    public class ClusterSet
    {
        public Matrix<double> Centers { get; private set; }

        public ClusterSet(Matrix<double> centers)
        {
            Centers = centers;
        }

        /// <summary>ID of the nearest centre (Euclidean) for each point; points are the columns.</summary>
        public List<int> Nearest(Matrix<double> points)
        {
            var result = new List<int>(points.ColumnCount);
            for (int j = 0; j < points.ColumnCount; j++)
                result.Add(NearestCenter(Centers, points.Column(j)));
            return result;
        }

        internal static int NearestCenter(Matrix<double> centers, Vector<double> point)
        {
            int best = 0;
            double bestDistance = double.MaxValue;
            for (int c = 0; c < centers.ColumnCount; c++)
            {
                double d = Distance.SSD(centers.Column(c), point);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = c;
                }
            }
            return best;
        }
    }

    public class ClusteringResult
    {
        public ClusterSet Clusters { get; private set; }

        internal ClusteringResult(ClusterSet clusters)
        {
            Clusters = clusters;
        }
    }

    /// <summary>
    /// Finds the number of clusters: k-means for 1 to maxClusters clusters, and the count with the
    /// best Bayesian information criterion (spherical Gaussian clusters) wins.
    /// </summary>
    public static class ClusterCountOptimization
    {
        private const int Restarts = 5;
        private const int MaxIterations = 100;

        /// <summary>Data points are the rows of data.</summary>
        public static ClusteringResult FindOptimalClustering(int maxClusters, Matrix<double> data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (data.RowCount == 0)
                throw new ArgumentException("No data points to cluster.", nameof(data));

            var points = Enumerable.Range(0, data.RowCount).Select(i => data.Row(i)).ToList();
            int upper = Math.Max(1, Math.Min(maxClusters, points.Count));

            Matrix<double> bestCenters = null;
            double bestScore = double.NegativeInfinity;
            for (int k = 1; k <= upper; k++)
            {
                var centers = KMeans(points, k);
                double score = Bic(points, centers);
                if (bestCenters == null || score > bestScore)
                {
                    bestScore = score;
                    bestCenters = centers;
                }
            }
            return new ClusteringResult(new ClusterSet(OrderBySize(points, bestCenters)));
        }

        // Lloyd's algorithm from k-means++ starts (fixed seed, so results repeat); best of several starts.
        private static Matrix<double> KMeans(List<Vector<double>> points, int k)
        {
            var random = new Random(k);
            Matrix<double> best = null;
            double bestCost = double.MaxValue;
            for (int r = 0; r < Restarts; r++)
            {
                var centers = InitialCenters(points, k, random);
                for (int iteration = 0; iteration < MaxIterations; iteration++)
                {
                    var assignment = points.Select(p => ClusterSet.NearestCenter(centers, p)).ToArray();
                    var next = centers.Clone();
                    for (int c = 0; c < k; c++)
                    {
                        var members = points.Where((p, i) => assignment[i] == c).ToList();
                        if (members.Count > 0)
                            next.SetColumn(c, members.Aggregate((a, b) => a + b) / members.Count);
                    }
                    bool moved = !next.Equals(centers);
                    centers = next;
                    if (!moved)
                        break;
                }
                double cost = Cost(points, centers);
                if (cost < bestCost)
                {
                    bestCost = cost;
                    best = centers;
                }
            }
            return best;
        }

        private static Matrix<double> InitialCenters(List<Vector<double>> points, int k, Random random)
        {
            var centers = Matrix<double>.Build.Dense(points[0].Count, k);
            centers.SetColumn(0, points[random.Next(points.Count)]);
            for (int c = 1; c < k; c++)
            {
                var chosen = centers.SubMatrix(0, centers.RowCount, 0, c);
                var weights = points.Select(p => Distance.SSD(chosen.Column(ClusterSet.NearestCenter(chosen, p)), p)).ToArray();
                double total = weights.Sum();
                int pick = 0;
                if (total > 0)
                {
                    double target = random.NextDouble() * total;
                    while (pick < weights.Length - 1 && target >= weights[pick])
                    {
                        target -= weights[pick];
                        pick++;
                    }
                }
                else
                {
                    pick = random.Next(points.Count);
                }
                centers.SetColumn(c, points[pick]);
            }
            return centers;
        }

        private static double Cost(List<Vector<double>> points, Matrix<double> centers)
        {
            return points.Sum(p => Distance.SSD(centers.Column(ClusterSet.NearestCenter(centers, p)), p));
        }

        // BIC of a k-means result under identical spherical Gaussians (higher is better).
        private static double Bic(List<Vector<double>> points, Matrix<double> centers)
        {
            int n = points.Count;
            int k = centers.ColumnCount;
            int d = points[0].Count;
            if (n <= k)
                return k == 1 ? 0 : double.NegativeInfinity;
            // Floored so that clusters of identical points still get a finite likelihood.
            double variance = Math.Max(Cost(points, centers) / (d * (double)(n - k)), 1e-12);

            var sizes = new int[k];
            foreach (var p in points)
                sizes[ClusterSet.NearestCenter(centers, p)]++;

            double logLikelihood = 0;
            foreach (int size in sizes.Where(s => s > 0))
            {
                logLikelihood += size * Math.Log(size) - size * Math.Log(n)
                    - size * d / 2.0 * Math.Log(2 * Math.PI * variance)
                    - d * (size - 1) / 2.0;
            }
            double parameters = (k - 1) + d * k + 1;
            return logLikelihood - parameters / 2.0 * Math.Log(n);
        }

        private static Matrix<double> OrderBySize(List<Vector<double>> points, Matrix<double> centers)
        {
            var sizes = new int[centers.ColumnCount];
            foreach (var p in points)
                sizes[ClusterSet.NearestCenter(centers, p)]++;
            var order = Enumerable.Range(0, centers.ColumnCount).OrderByDescending(c => sizes[c]).ThenBy(c => c).ToArray();
            var sorted = Matrix<double>.Build.Dense(centers.RowCount, centers.ColumnCount);
            for (int c = 0; c < order.Length; c++)
                sorted.SetColumn(c, centers.Column(order[c]));
            return sorted;
        }
    }
}
