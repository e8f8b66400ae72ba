// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SciChart.Charting.Visuals.Annotations
{
    /// <summary>
    /// An annotation placed on the chart in data coordinates (X1/Y1 to X2/Y2 on the axes XAxisId/YAxisId).
    /// Background, border and alignment come from Control. The stand-in draws nothing.
    /// </summary>
    public abstract class AnnotationBase : ContentControl
    {
        public static readonly DependencyProperty X1Property = DependencyProperty.Register(
            nameof(X1), typeof(IComparable), typeof(AnnotationBase), new PropertyMetadata(null));

        public static readonly DependencyProperty X2Property = DependencyProperty.Register(
            nameof(X2), typeof(IComparable), typeof(AnnotationBase), new PropertyMetadata(null));

        public static readonly DependencyProperty Y1Property = DependencyProperty.Register(
            nameof(Y1), typeof(IComparable), typeof(AnnotationBase), new PropertyMetadata(null));

        public static readonly DependencyProperty Y2Property = DependencyProperty.Register(
            nameof(Y2), typeof(IComparable), typeof(AnnotationBase), new PropertyMetadata(null));

        public static readonly DependencyProperty XAxisIdProperty = DependencyProperty.Register(
            nameof(XAxisId), typeof(string), typeof(AnnotationBase), new PropertyMetadata("DefaultAxisId"));

        public static readonly DependencyProperty YAxisIdProperty = DependencyProperty.Register(
            nameof(YAxisId), typeof(string), typeof(AnnotationBase), new PropertyMetadata("DefaultAxisId"));

        public static readonly DependencyProperty IsHiddenProperty = DependencyProperty.Register(
            nameof(IsHidden), typeof(bool), typeof(AnnotationBase), new PropertyMetadata(false, OnIsHiddenChanged));

        public IComparable X1
        {
            get => (IComparable)GetValue(X1Property);
            set => SetValue(X1Property, value);
        }

        public IComparable X2
        {
            get => (IComparable)GetValue(X2Property);
            set => SetValue(X2Property, value);
        }

        public IComparable Y1
        {
            get => (IComparable)GetValue(Y1Property);
            set => SetValue(Y1Property, value);
        }

        public IComparable Y2
        {
            get => (IComparable)GetValue(Y2Property);
            set => SetValue(Y2Property, value);
        }

        public string XAxisId
        {
            get => (string)GetValue(XAxisIdProperty);
            set => SetValue(XAxisIdProperty, value);
        }

        public string YAxisId
        {
            get => (string)GetValue(YAxisIdProperty);
            set => SetValue(YAxisIdProperty, value);
        }

        /// <summary>
        /// A hidden annotation is collapsed.
        /// </summary>
        public bool IsHidden
        {
            get => (bool)GetValue(IsHiddenProperty);
            set => SetValue(IsHiddenProperty, value);
        }

        private static void OnIsHiddenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AnnotationBase)d).Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    /// <summary>
    /// A rectangle from X1/Y1 to X2/Y2.
    /// </summary>
    public class BoxAnnotation : AnnotationBase
    {
    }

    /// <summary>
    /// A vertical line at X1.
    /// </summary>
    public class VerticalLineAnnotation : AnnotationBase
    {
    }

    /// <summary>
    /// The annotations of a surface.
    /// </summary>
    public class AnnotationCollection : ObservableCollection<AnnotationBase>
    {
    }
}
