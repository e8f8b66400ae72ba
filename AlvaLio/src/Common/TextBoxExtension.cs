/*
 * Adds an attached boolean property for UI elements. When it is set to true, pressing Enter pushes
 * the element's TextBox.Text binding to its source right away instead of waiting for the binding's
 * own update trigger. Setting the property subscribes or unsubscribes a shared PreviewKeyDown
 * handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace AlvaLio.Common
{
    public static class TextBoxExtension
    {
        /// <summary>
        /// Defaults to false. TrackChanged runs only when the value actually changes, so setting
        /// true twice does not attach the handler twice.
        /// </summary>
        public static readonly DependencyProperty EnterUpdatesTextSourceProperty = DependencyProperty.RegisterAttached("EnterUpdatesTextSource", typeof(bool), typeof(TextBoxExtension),
                                    new PropertyMetadata(false, TrackChanged));

        public static bool GetEnterUpdatesTextSource(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnterUpdatesTextSourceProperty);
        }

        public static void SetEnterUpdatesTextSource(DependencyObject obj, bool value)
        {
            obj.SetValue(EnterUpdatesTextSourceProperty, value);
        }

        /// <summary>
        /// Subscribes on true and unsubscribes on false; objects that are not UIElements are
        /// ignored and get no key handling.
        /// </summary>
        private static void TrackChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var elem = sender as UIElement;
            if (null == elem)
            {
                return;
            }

            if (((bool)e.NewValue))
                elem.PreviewKeyDown += DoPreviewKeyDown;
            else
                elem.PreviewKeyDown -= DoPreviewKeyDown;
        }

        private static void DoPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Enter != e.Key)
            {
                return;
            }

            // The property is read again at key time, so the handler only acts while the flag is
            // true.
            var enterUpdatesTextSource = GetEnterUpdatesTextSource((DependencyObject)sender);
            if (!enterUpdatesTextSource)
            {
                return;
            }

            // Elements without a binding on TextBox.Text are left alone. The key event is not
            // marked handled, so Enter still reaches the element.
            var bindingExpression = BindingOperations.GetBindingExpression(sender as UIElement, TextBox.TextProperty);
            if (null == bindingExpression)
            {
                return;
            }

            bindingExpression.UpdateSource();
        }
    }
}
