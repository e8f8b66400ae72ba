// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>
    /// A series of data points shown by a renderable series.
    /// </summary>
    public interface IDataSeries
    {
        int Count { get; }

        bool HasValues { get; }

        IList XValues { get; }

        IList YValues { get; }

        /// <summary>
        /// One entry per appended point (null where none was given).
        /// </summary>
        IList<IPointMetadata> Metadata { get; }

        IComparable XMin { get; }

        IComparable XMax { get; }

        IComparable YMin { get; }

        IComparable YMax { get; }

        /// <summary>
        /// When set, appending beyond this number of points drops the oldest ones; null keeps all points.
        /// </summary>
        int? FifoCapacity { get; set; }

        bool IsFifo { get; }

        /// <summary>
        /// Any object the caller wants to keep with the series.
        /// </summary>
        object Tag { get; set; }

        void Clear();

        /// <summary>
        /// Removes all points. The flag only concerns redrawing, which the stand-in does not do.
        /// </summary>
        void Clear(bool refreshScale);

        IDataSeries Clone();

        /// <summary>
        /// Asks the surface showing this series to redraw; with RangeMode.ZoomToFit its axes are first fitted to the data.
        /// </summary>
        void InvalidateParentSurface(RangeMode rangeMode, bool hasDataChanged);
    }

    /// <summary>
    /// A data series with X values of type TX and Y values of type TY.
    /// </summary>
    public interface IDataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        new IList<TX> XValues { get; }

        new IList<TY> YValues { get; }

        /// <summary>
        /// Appends one point; the first Y value is used.
        /// </summary>
        void Append(TX x, params TY[] yValues);

        /// <summary>
        /// Appends many points; the first Y sequence is used.
        /// </summary>
        void Append(IEnumerable<TX> x, params IEnumerable<TY>[] yValues);

        void RemoveAt(int index);

        void RemoveRange(int startIndex, int count);

        /// <summary>
        /// Removes all points. The flag only concerns redrawing, which the stand-in does not do.
        /// </summary>
        new void Clear(bool suspendUpdates);
    }

    /// <summary>
    /// An X/Y data series.
    /// </summary>
    public interface IXyDataSeries<TX, TY> : IDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        void Append(TX x, TY y);

        void Append(IEnumerable<TX> x, IEnumerable<TY> y);
    }

    /// <summary>
    /// Extra data attached to one data point.
    /// </summary>
    public interface IPointMetadata : INotifyPropertyChanged
    {
        bool IsSelected { get; set; }
    }

    /// <summary>
    /// How the parent surface adapts its axes when a data series invalidates it.
    /// </summary>
    public enum RangeMode
    {
        ZoomToFit,
    }

    /// <summary>
    /// What a data series asks of the surface that shows it (kept free of WPF types so data series load without WPF).
    /// </summary>
    internal interface ISeriesHost
    {
        void ZoomExtents();

        void InvalidateElement();
    }

    /// <summary>
    /// Lets a renderable series tell its data series which surface shows it.
    /// </summary>
    internal interface ISurfaceLink
    {
        ISeriesHost ParentSurface { get; set; }
    }
}
