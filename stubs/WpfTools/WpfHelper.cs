// Stand-in for the missing WpfTools library: only the members this program calls.
using System.Windows;
using System.Windows.Media;

namespace WpfTools
{
    public static class WpfHelper
    {
        /// <summary>
        /// Searches the visual tree below parent depth first and returns the first element of
        /// type T, or null when there is none (or parent is null).
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    return found;

                T descendant = FindVisualChild<T>(child);
                if (descendant != null)
                    return descendant;
            }

            return null;
        }
    }
}
