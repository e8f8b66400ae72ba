// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>
    /// Keeps the points of a series: X values, Y values and one metadata entry per point.
    /// </summary>
    public abstract class DataSeries<TX, TY> : IDataSeries<TX, TY>, ISurfaceLink
        where TX : IComparable
        where TY : IComparable
    {
        private protected readonly List<TX> xValues;
        private protected readonly List<TY> yValues;
        private protected readonly List<IPointMetadata> metadata;
        private int? fifoCapacity;

        private protected DataSeries(int capacity)
        {
            xValues = new List<TX>(capacity);
            yValues = new List<TY>(capacity);
            metadata = new List<IPointMetadata>(capacity);
        }

        public string SeriesName { get; set; }

        /// <summary>
        /// Whether points may be appended with X values out of order (kept for the renderer; the stand-in stores points as given).
        /// </summary>
        public bool AcceptsUnsortedData { get; set; }

        public object Tag { get; set; }

        public int Count => xValues.Count;

        public bool HasValues => xValues.Count > 0;

        public IList<TX> XValues => xValues;

        public IList<TY> YValues => yValues;

        IList IDataSeries.XValues => xValues;

        IList IDataSeries.YValues => yValues;

        public IList<IPointMetadata> Metadata => metadata;

        public IComparable XMin => SeriesValues.Min(xValues);

        public IComparable XMax => SeriesValues.Max(xValues);

        public IComparable YMin => SeriesValues.Min(yValues);

        public IComparable YMax => SeriesValues.Max(yValues);

        public int? FifoCapacity
        {
            get => fifoCapacity;
            set
            {
                if (value.HasValue && value.Value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "The FIFO capacity cannot be negative.");
                }

                fifoCapacity = value;
                TrimToCapacity();
            }
        }

        public bool IsFifo => fifoCapacity.HasValue;

        ISeriesHost ISurfaceLink.ParentSurface { get; set; }

        /// <summary>
        /// Neither Append overload checks X order, so this stub appends out-of-order X values even
        /// when AcceptsUnsortedData is false; SciChart instead throws an InvalidOperationException
        /// when unsorted data is appended to a series that does not accept it.
        /// </summary>
        public void Append(TX x, params TY[] yValues)
        {
            if (yValues == null || yValues.Length == 0)
            {
                throw new ArgumentException("At least one Y value is needed.", nameof(yValues));
            }

            AddPoint(x, yValues[0], null);
            TrimToCapacity();
        }

        public void Append(IEnumerable<TX> x, params IEnumerable<TY>[] yValues)
        {
            if (yValues == null || yValues.Length == 0)
            {
                throw new ArgumentException("At least one Y sequence is needed.", nameof(yValues));
            }

            AddPoints(x, yValues[0], null);
        }

        public void RemoveAt(int index)
        {
            xValues.RemoveAt(index);
            yValues.RemoveAt(index);
            if (index < metadata.Count)
            {
                metadata.RemoveAt(index);
            }
        }

        public void RemoveRange(int startIndex, int count)
        {
            xValues.RemoveRange(startIndex, count);
            yValues.RemoveRange(startIndex, count);
            if (startIndex < metadata.Count)
            {
                metadata.RemoveRange(startIndex, Math.Min(count, metadata.Count - startIndex));
            }
        }

        public virtual void Clear()
        {
            xValues.Clear();
            yValues.Clear();
            metadata.Clear();
        }

        public void Clear(bool refresh)
        {
            Clear();
        }

        public abstract IDataSeries Clone();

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

        private protected void AddPoint(TX x, TY y, IPointMetadata pointMetadata)
        {
            // Callers may add to XValues/YValues directly; the metadata list is padded so entry i
            // still belongs to point i.
            while (metadata.Count < xValues.Count)
            {
                metadata.Add(null);
            }

            xValues.Add(x);
            yValues.Add(y);
            metadata.Add(pointMetadata);
        }

        private protected void AddPoints(IEnumerable<TX> x, IEnumerable<TY> y, IEnumerable<IPointMetadata> pointMetadata)
        {
            if (x == null)
            {
                throw new ArgumentNullException(nameof(x));
            }

            if (y == null)
            {
                throw new ArgumentNullException(nameof(y));
            }

            var xList = x.ToList();
            var yList = y.ToList();
            if (xList.Count != yList.Count)
            {
                throw new ArgumentException("X and Y must have the same number of values.");
            }

            var metadataList = pointMetadata?.ToList();
            if (metadataList != null && metadataList.Count != xList.Count)
            {
                throw new ArgumentException("Metadata must have one entry per point.");
            }

            for (int i = 0; i < xList.Count; i++)
            {
                AddPoint(xList[i], yList[i], metadataList?[i]);
            }

            TrimToCapacity();
        }

        private protected void CopyTo(DataSeries<TX, TY> target)
        {
            target.xValues.AddRange(xValues);
            target.yValues.AddRange(yValues);
            target.metadata.AddRange(metadata);
            target.fifoCapacity = fifoCapacity;
            target.SeriesName = SeriesName;
            target.AcceptsUnsortedData = AcceptsUnsortedData;
            target.Tag = Tag;
        }

        /// <summary>
        /// Called after the oldest points were dropped because the FIFO capacity was reached.
        /// </summary>
        private protected virtual void OnOldestDropped(int count)
        {
        }

        private void TrimToCapacity()
        {
            if (!fifoCapacity.HasValue)
            {
                return;
            }

            int excess = xValues.Count - fifoCapacity.Value;
            if (excess <= 0)
            {
                return;
            }

            RemoveRange(0, excess);
            OnOldestDropped(excess);
        }
    }

    /// <summary>
    /// Minimum and maximum of a list of values; NaN values are skipped, an empty list gives NaN (or the default value).
    /// </summary>
    internal static class SeriesValues
    {
        public static IComparable Min<T>(IEnumerable<T> values) where T : IComparable
        {
            return Extreme(values, -1);
        }

        public static IComparable Max<T>(IEnumerable<T> values) where T : IComparable
        {
            return Extreme(values, 1);
        }

        public static IComparable Empty<T>()
        {
            if (typeof(T) == typeof(double))
            {
                return double.NaN;
            }

            if (typeof(T) == typeof(float))
            {
                return float.NaN;
            }

            return default(T) as IComparable;
        }

        private static IComparable Extreme<T>(IEnumerable<T> values, int sign) where T : IComparable
        {
            bool found = false;
            T best = default(T);
            foreach (var value in values)
            {
                if (value == null || IsNaN(value))
                {
                    continue;
                }

                if (!found || value.CompareTo(best) * sign > 0)
                {
                    best = value;
                    found = true;
                }
            }

            return found ? best : Empty<T>();
        }

        private static bool IsNaN(object value)
        {
            return (value is double d && double.IsNaN(d)) || (value is float f && float.IsNaN(f));
        }
    }
}
