using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.NeuroTools.Sorting
{
    using Branelor.MathTools.Clustering;
    using Branelor.MathTools.FeatureSpace;
    using Branelor.MathTools.MathNetHelpers;
    using MathNet.Numerics.Distributions;
    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Numerics.LinearAlgebra.Double;

    /// <summary>
    /// Groups the spike cutouts of one channel into units. It projects the waveforms into an SVD
    /// feature space, clusters them in the most discriminant subspace, and keeps the mean waveform
    /// of each unit as a template for later matching.
    /// </summary>
    public class ChannelSpikeSorter
    {
        private List<Spike> spikeCutouts;
        private Dictionary<int, List<Spike>> units;
        private Dictionary<int, double[]> unitTemplates;

        private int mostDiscriminantSubspaceDimension = 10; // default value for ChannelSpikeSorter instances

        public IFeatureSpace FeatureSpace { get; }

        public string ShortName { get; private set; }
        public int NumberOfSpikes => spikeCutouts.Count;
        public int NumberOfUnits => units.Count;

        public Dictionary<int, List<Spike>> Units => units;

        public ChannelSpikeSorter()
        {
            FeatureSpace = new SvdFeatureSpace();

            spikeCutouts = new List<Spike>();
            units = new Dictionary<int, List<Spike>>();
            unitTemplates = new Dictionary<int, double[]>();
        }

        public void AddSpike(Spike spike)
        {
            // Every cutout must have the same length, since the cutouts form the rows of one
            // matrix.
            if(spikeCutouts.Count > 0 && spike.Cutout.Length != spikeCutouts[0].Cutout.Length)
            {
                throw new ArgumentException("Added Spike is not compatible with contained spikes!!!");
            }

            spikeCutouts.Add(spike);
        }

        public void AddSpikes(List<Spike> spikes)
        {
            if(spikeCutouts.Count > 0)
            {
                // Only the first spike of the batch is checked against the stored length.
                if(spikes.Count > 0 && spikes[0].Cutout.Length != spikeCutouts[0].Cutout.Length)
                {
                    throw new ArgumentException("Added Spikes are not compatible with contained spikes!!!");
                }

                spikeCutouts.AddRange(spikes);
            }
            else
            {
                // The caller's list is adopted rather than copied, so later changes to either list
                // affect the other, and Reset clears the caller's list.
                spikeCutouts = spikes;
            }
        }

        /// <summary>
        /// Throws if no spikes are present, because row 0 sets the column count. Units and
        /// templates are added to and never cleared here, so a second call extends the existing
        /// units.
        /// </summary>
        public void Sort(int maximalNumberOfUnits)
        {
            var meanWaveformStatisticPerUnit =
                new Dictionary<int, MathNet.Numerics.Statistics.RunningStatistics[]>();

            // Matrix in which data points (spikes) are stored in rows while the columns represent features
            var dataMatrix = DenseMatrix.Build.Dense(
                                        spikeCutouts.Count, 
                                        spikeCutouts[0].Cutout.Length,
                                        (i,j) => spikeCutouts[i].Cutout[j]);

            FeatureSpace.AddDataMatrix(dataMatrix);
            FeatureSpace.CalcFeatureSpace();
            Matrix<double> featureMatrix = FeatureSpace.GetMostDiscriminantSubspace(mostDiscriminantSubspaceDimension);

            // Collect spikes of same cluster
            var clustering = ClusterCountOptimization.FindOptimalClustering(
                        maximalNumberOfUnits,
                        featureMatrix);
            // Assigns each spike row to its nearest cluster center. The feature matrix is
            // transposed here, which suggests Nearest expects points as columns.
            var unit_by_clusterID = clustering.Clusters.Nearest(featureMatrix.Transpose());
            

            for (int i = 0; i < unit_by_clusterID.Count; i++)
            {
                // The first spike of a cluster creates its unit; its first spike in this call also
                // creates the running statistics for each sample and its template storage.
                if (!units.ContainsKey(unit_by_clusterID[i]))
                {
                    units[unit_by_clusterID[i]] = new List<Spike>();
                }
                if (!meanWaveformStatisticPerUnit.ContainsKey(unit_by_clusterID[i]))
                {
                    meanWaveformStatisticPerUnit[unit_by_clusterID[i]] =
                        new MathNet.Numerics.Statistics.RunningStatistics[spikeCutouts[i].Cutout.Length];
                    for (int j = 0; j < meanWaveformStatisticPerUnit[unit_by_clusterID[i]].Length; j++)
                    {
                        meanWaveformStatisticPerUnit[unit_by_clusterID[i]][j] = 
                            new MathNet.Numerics.Statistics.RunningStatistics();
                    }
                    unitTemplates[unit_by_clusterID[i]] = new double[spikeCutouts[i].Cutout.Length];
                }

                units[unit_by_clusterID[i]].Add(spikeCutouts[i]);
                spikeCutouts[i].UnitID = unit_by_clusterID[i];

                for (int j = 0; j < spikeCutouts[i].Cutout.Length; j++)
                {
                    meanWaveformStatisticPerUnit[unit_by_clusterID[i]][j].Push(spikeCutouts[i].Cutout[j]);
                }
            }

            // Each template is the mean cutout of its unit, sample by sample.
            foreach (int unit in meanWaveformStatisticPerUnit.Keys)
            {
                for (int j = 0; j < unitTemplates[unit].Length; j++)
                {
                    unitTemplates[unit][j] = meanWaveformStatisticPerUnit[unit][j].Mean;
                }
            }
        }

        public double[] GetTemplateForUnit(int unit)
        {
            if(!unitTemplates.ContainsKey(unit))
            {
                throw new ArgumentOutOfRangeException(string.Format("Unit {0} is not known!", unit));
            }

            return unitTemplates[unit];
        }

        /// <summary>
        /// The dimension is clamped to the range 1 to mostDiscriminantSubspaceDimension. For
        /// example, a request of 0 gives 1, and a request of 15 gives 10.
        /// </summary>
        public double[][] GetFeatureCoordinates(int dimension)
        {
            // The ChannelSpikeSorter's default dimension of its MDS
            // is set to mostDiscriminantSubspaceDimension.
            // It makes no sense to get feature coordinates with higher dimension
            // than the MDS.
            int requestedDimension = dimension < 1 ? 1 : dimension;
            requestedDimension =
                mostDiscriminantSubspaceDimension < requestedDimension
                ? mostDiscriminantSubspaceDimension
                : requestedDimension;

            var coordinatesMatrix = FeatureSpace
                                        .GetMostDiscriminantSubspace(requestedDimension);

            return coordinatesMatrix.ToRowArrays();
        }

        /// <summary>
        /// Get feature coordinates for a single spike.
        /// </summary>
        /// <param name="spike">A timestamp, unit identity and a snippet (called cutout)
        /// of a raw signal sequence detected as a spike.</param>
        /// <param name="dimension">Dimensions of the feature coordinates.
        /// A reduction to the most interesting dimensions is accomplished by
        /// calculating the inner product of the given spike and basis vectors of
        /// the feature space.</param>
        /// <returns>The feature coordinates of the given spike.</returns>
        public double[] GetFeatureCoordinates(Spike spike, int dimension)
        {
            // The ChannelSpikeSorter's default dimension of its MDS
            // is set to mostDiscriminantSubspaceDimension.
            // It makes no sense to get feature coordinates with higher dimension
            // than the MDS.
            int requestedDimension = dimension < 1 ? 1 : dimension;
            requestedDimension =
                mostDiscriminantSubspaceDimension < requestedDimension
                ? mostDiscriminantSubspaceDimension
                : requestedDimension;

            Vector<double> spikeCutout =
                        spike.Cutout.Select(x => (double)x)
                                    .ToArray()
                                    .ToVector(columnVector: false);

            return FeatureSpace.GetMostDiscriminantSubspaceProjection(
                                                    spikeCutout,
                                                    requestedDimension).AsArray();
        }

        /// <summary>
        /// Estimate unit ID for a given spike by template matching.
        /// A spike is assigned to the unit whose template is closest to the
        /// spike's cutout.
        /// </summary>
        /// <param name="spike"></param>
        /// <returns>Matching unit ID (greater or equal with 0 by defintion)</returns>
        public int GetUnitByTemplateMatching(Spike spike)
        {
            // Stays -1 when there are no templates, that is, before Sort has been called, since no
            // unit ID is ever below 0.
            int iBestMatchingUnit = -1;
            double closestDistance = double.MaxValue;

            double[] spikeCutout = spike.Cutout.Select(x => (double)x).ToArray();

            foreach (KeyValuePair<int, double[]> unitIDtemplateTuple in unitTemplates)
            {
                // Select the template with the smallest euclidean distance
                // relative to spikeCutout
                double currentDistance = MathNet.Numerics.Distance.Euclidean(
                                                        spikeCutout,
                                                        unitIDtemplateTuple.Value);

                // A strict comparison means that on equal distances the first unit in dictionary
                // order wins.
                if (currentDistance < closestDistance)
                {
                    closestDistance = currentDistance;
                    iBestMatchingUnit = unitIDtemplateTuple.Key;
                }
            }

            return iBestMatchingUnit;
        }

        /// <summary>
        /// Estimate unit IDs for given spikes by template matching.
        /// A spike is assigned to the unit whose template is closest to the
        /// spike's cutout.
        /// </summary>
        /// <param name="spikes"></param>
        /// <returns>Matching unit ID (greater or equal with 0 by defintion)</returns>
        public List<int> GetUnitsByTemplateMatching(List<Spike> spikes)
        {
            return spikes.Select(GetUnitByTemplateMatching).ToList();
        }

        public void Reset()
        {
            spikeCutouts.Clear();
            units.Clear();
            unitTemplates.Clear();
            FeatureSpace.Reset();
        }
    }
}
