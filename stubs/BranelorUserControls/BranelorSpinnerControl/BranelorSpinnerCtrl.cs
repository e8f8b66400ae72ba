// Stand-in for the missing BranelorUserControls library: only the members this program calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace BranelorUserControls.BranelorSpinnerControl
{
    /// <summary>
    /// Busy spinner: a turning arc, shown while SpinnerState is not 0. SpinnerState is bound to the
    /// BranelorSpinnerState property of the DataContext unless a binding set in XAML replaces it.
    /// </summary>
    public class BranelorSpinnerCtrl : UserControl
    {
        public static readonly DependencyProperty SpinnerStateProperty = DependencyProperty.Register(
            nameof(SpinnerState), typeof(int), typeof(BranelorSpinnerCtrl), new PropertyMetadata(0, OnSpinnerStateChanged));

        private readonly RotateTransform rotation = new RotateTransform();

        public BranelorSpinnerCtrl()
        {
            var arc = new Path
            {
                Width = 40,
                Height = 40,
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 5,
                Data = Geometry.Parse("M 20,2 A 18,18 0 1 1 2,20"),
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = rotation,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Content = arc;
            Visibility = Visibility.Collapsed;
            SetBinding(SpinnerStateProperty, new Binding("BranelorSpinnerState"));
        }

        /// <summary>
        /// 0: hidden; any other value: shown and turning.
        /// </summary>
        public int SpinnerState
        {
            get => (int)GetValue(SpinnerStateProperty);
            set => SetValue(SpinnerStateProperty, value);
        }

        private static void OnSpinnerStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spinner = (BranelorSpinnerCtrl)d;
            if ((int)e.NewValue != 0)
            {
                spinner.Visibility = Visibility.Visible;
                var turn = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever };
                spinner.rotation.BeginAnimation(RotateTransform.AngleProperty, turn);
            }
            else
            {
                spinner.rotation.BeginAnimation(RotateTransform.AngleProperty, null);
                spinner.Visibility = Visibility.Collapsed;
            }
        }
    }
}
