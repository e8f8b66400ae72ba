// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>
    /// A heat map: a 2D array of Z values (rows by columns) whose column indices map to X and row indices to Y.
    /// </summary>
    public class Heatmap2DArrayDataSeries<TX, TY, TZ> : IDataSeries, ISurfaceLink
        where TX : IComparable
        where TY : IComparable
        where TZ : IComparable
    {
        private readonly Func<int, TX> xMapping;
        private readonly Func<int, TY> yMapping;
        private TZ[,] zValues;

        public Heatmap2DArrayDataSeries(TZ[,] array2D, Func<int, TX> xMapping, Func<int, TY> yMapping)
        {
            zValues = array2D ?? throw new ArgumentNullException(nameof(array2D));
            this.xMapping = xMapping ?? throw new ArgumentNullException(nameof(xMapping));
            this.yMapping = yMapping ?? throw new ArgumentNullException(nameof(yMapping));
        }

        /// <summary>
        /// Number of cells.
        /// </summary>
        public int Count => zValues.Length;

        public bool HasValues => zValues.Length > 0;

        /// <summary>
        /// X of each column (a copy).
        /// </summary>
        public IList XValues => ColumnX().ToList();

        /// <summary>
        /// Y of each row (a copy).
        /// </summary>
        public IList YValues => RowY().ToList();

        /// <summary>
        /// A heat map keeps no metadata: always empty.
        /// </summary>
        public IList<IPointMetadata> Metadata => new List<IPointMetadata>();

        public IComparable XMin => SeriesValues.Min(ColumnX());

        public IComparable XMax => SeriesValues.Max(ColumnX());

        public IComparable YMin => SeriesValues.Min(RowY());

        public IComparable YMax => SeriesValues.Max(RowY());

        /// <summary>
        /// A heat map has no FIFO: null, and setting a value is refused.
        /// </summary>
        public int? FifoCapacity
        {
            get => null;
            set
            {
                if (value.HasValue)
                {
                    throw new NotSupportedException("A heat map series has no FIFO capacity.");
                }
            }
        }

        public bool IsFifo => false;

        public object Tag { get; set; }

        ISeriesHost ISurfaceLink.ParentSurface { get; set; }

        public void Clear()
        {
            zValues = new TZ[0, 0];
        }

        public void Clear(bool refreshScale)
        {
            Clear();
        }

        public virtual IDataSeries Clone()
        {
            return new Heatmap2DArrayDataSeries<TX, TY, TZ>((TZ[,])zValues.Clone(), xMapping, yMapping);
        }

        public void InvalidateParentSurface(RangeMode rangeMode, bool hasDataChanged)
        {
            var surface = ((ISurfaceLink)this).ParentSurface;
            if (surface == null)
            {
                return;
            }

            if (rangeMode == RangeMode.ZoomToFit)
            {
                surface.ZoomExtents();
            }

            surface.InvalidateElement();
        }

        private IEnumerable<TX> ColumnX()
        {
            return Enumerable.Range(0, zValues.GetLength(1)).Select(xMapping);
        }

        private IEnumerable<TY> RowY()
        {
            return Enumerable.Range(0, zValues.GetLength(0)).Select(yMapping);
        }
    }
}

namespace SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries
{
    /// <summary>
    /// A heat map whose columns lie at xStart + column * xStep and rows at yStart + row * yStep.
    /// </summary>
    public class UniformHeatmapDataSeries<TX, TY, TZ> : Heatmap2DArrayDataSeries<TX, TY, TZ>
        where TX : IComparable
        where TY : IComparable
        where TZ : IComparable
    {
        public UniformHeatmapDataSeries(TZ[,] zValues, TX xStart, TX xStep, TY yStart, TY yStep)
            : base(zValues, Step(xStart, xStep), Step(yStart, yStep))
        {
        }

        private static Func<int, T> Step<T>(T start, T step)
        {
            double startValue = Convert.ToDouble(start, CultureInfo.InvariantCulture);
            double stepValue = Convert.ToDouble(step, CultureInfo.InvariantCulture);
            return index => (T)Convert.ChangeType(startValue + (index * stepValue), typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
