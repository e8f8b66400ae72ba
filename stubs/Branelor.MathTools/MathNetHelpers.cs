// Stand-in for the missing Branelor.MathTools library: only the members this program calls.
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.MathNetHelpers
{
    public static class MathNetExtensions
    {
        /// <summary>
        /// The array as a MathNet vector (a copy). MathNet vectors have no row or column
        /// orientation, so columnVector only documents how the caller means it.
        /// </summary>
        public static Vector<double> ToVector(this double[] values, bool columnVector = true)
        {
            return Vector<double>.Build.DenseOfArray((double[])values.Clone());
        }
    }
}
