// Stand-in for the missing Extended WPF Toolkit (Xceed): only the members this program calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Shows its content next to an up and a down button; each press raises <see cref="Spin"/> with
    /// <see cref="SpinDirection.Increase"/> (up) or <see cref="SpinDirection.Decrease"/> (down).
    /// </summary>
    public class ButtonSpinner : ContentControl
    {
        private ButtonBase increaseButton;
        private ButtonBase decreaseButton;

        static ButtonSpinner()
        {
            TemplateProperty.OverrideMetadata(typeof(ButtonSpinner), new FrameworkPropertyMetadata(SpinnerTemplate.Create()));
        }

        public event EventHandler<SpinEventArgs> Spin;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (increaseButton != null)
            {
                increaseButton.Click -= OnIncreaseClick;
            }
            if (decreaseButton != null)
            {
                decreaseButton.Click -= OnDecreaseClick;
            }

            increaseButton = GetTemplateChild(SpinnerTemplate.IncreaseButtonName) as ButtonBase;
            decreaseButton = GetTemplateChild(SpinnerTemplate.DecreaseButtonName) as ButtonBase;

            if (increaseButton != null)
            {
                increaseButton.Click += OnIncreaseClick;
            }
            if (decreaseButton != null)
            {
                decreaseButton.Click += OnDecreaseClick;
            }
        }

        protected virtual void OnSpin(SpinEventArgs e)
        {
            Spin?.Invoke(this, e);
        }

        private void OnIncreaseClick(object sender, RoutedEventArgs e)
        {
            OnSpin(new SpinEventArgs(SpinDirection.Increase));
        }

        private void OnDecreaseClick(object sender, RoutedEventArgs e)
        {
            OnSpin(new SpinEventArgs(SpinDirection.Decrease));
        }
    }
}
