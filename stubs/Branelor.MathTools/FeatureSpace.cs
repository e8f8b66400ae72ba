// Stand-in for the missing Branelor.MathTools library: only the members this program calls.
using System;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.FeatureSpace
{
    /// <summary>
    /// A feature space built from data points (matrix rows) in which points are described by their
    /// coordinates along the most discriminant directions.
    /// </summary>
    public interface IFeatureSpace
    {
        void AddDataMatrix(Matrix<double> data);
        void CalcFeatureSpace();
        Matrix<double> GetMostDiscriminantSubspace(int dimension);
        Vector<double> GetMostDiscriminantSubspaceProjection(Vector<double> point, int dimension);
        void Reset();
    }

    /// <summary>
    /// Principal component feature space: the data points, centred on their mean, are decomposed by
    /// a singular value decomposition (MathNet); the most discriminant directions are the right
    /// singular vectors with the largest singular values (the directions of largest variance).
    /// </summary>
    public class SvdFeatureSpace : IFeatureSpace
    {
        private Matrix<double> data;
        private Vector<double> mean;
        private Matrix<double> basis;

        /// <summary>Appends the rows of the matrix as data points; all must have the same column count.</summary>
        public void AddDataMatrix(Matrix<double> dataMatrix)
        {
            if (dataMatrix == null)
                throw new ArgumentNullException(nameof(dataMatrix));
            if (data == null)
                data = dataMatrix.Clone();
            else if (data.ColumnCount != dataMatrix.ColumnCount)
                throw new ArgumentException("The data points must have " + data.ColumnCount + " features.");
            else
                data = data.Stack(dataMatrix);
            basis = null;
        }

        public void CalcFeatureSpace()
        {
            if (data == null || data.RowCount == 0)
                throw new InvalidOperationException("No data points to build the feature space from.");
            mean = data.ColumnSums() / data.RowCount;
            var centred = data.Clone();
            for (int i = 0; i < centred.RowCount; i++)
                centred.SetRow(i, centred.Row(i) - mean);
            var svd = centred.Svd(true);
            // VT holds the right singular vectors as rows, ordered by decreasing singular value.
            int count = Math.Min(svd.S.Count, data.ColumnCount);
            basis = svd.VT.SubMatrix(0, count, 0, data.ColumnCount).Transpose();
        }

        /// <summary>
        /// Coordinates of every data point (one row per point) along the first dimension directions;
        /// the dimension is limited to the number of directions there are.
        /// </summary>
        public Matrix<double> GetMostDiscriminantSubspace(int dimension)
        {
            var directions = Directions(dimension);
            var centred = data.Clone();
            for (int i = 0; i < centred.RowCount; i++)
                centred.SetRow(i, centred.Row(i) - mean);
            return centred * directions;
        }

        /// <summary>Coordinates of one point along the first dimension directions.</summary>
        public Vector<double> GetMostDiscriminantSubspaceProjection(Vector<double> point, int dimension)
        {
            if (point == null)
                throw new ArgumentNullException(nameof(point));
            var directions = Directions(dimension);
            if (point.Count != mean.Count)
                throw new ArgumentException("The point must have " + mean.Count + " features.");
            return directions.TransposeThisAndMultiply(point - mean);
        }

        public void Reset()
        {
            data = null;
            mean = null;
            basis = null;
        }

        private Matrix<double> Directions(int dimension)
        {
            if (basis == null)
                throw new InvalidOperationException("CalcFeatureSpace must run first.");
            int columns = Math.Max(1, Math.Min(dimension, basis.ColumnCount));
            return basis.SubMatrix(0, basis.RowCount, 0, columns);
        }
    }
}
