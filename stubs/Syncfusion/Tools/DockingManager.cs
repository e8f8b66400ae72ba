// Stand-in for the missing Syncfusion library: only the members this program calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    /// <summary>
    /// Where a docked window is shown.
    /// </summary>
    public enum DockState
    {
        Dock,
        Float,
        AutoHidden,
        Document,
        Hidden
    }

    /// <summary>
    /// Shows its children as tabs, each titled with its Header attached property. A child whose
    /// State is Hidden gets no visible tab; the other states all show as a tab.
    /// </summary>
    public class DockingManager : TabControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.RegisterAttached("Header", typeof(object), typeof(DockingManager), new PropertyMetadata(null, OnChildPropertyChanged));

        public static readonly DependencyProperty StateProperty =
            DependencyProperty.RegisterAttached("State", typeof(DockState), typeof(DockingManager), new PropertyMetadata(DockState.Dock, OnChildPropertyChanged));

        private readonly Dictionary<UIElement, TabItem> tabs = new Dictionary<UIElement, TabItem>();

        public DockingManager()
        {
            Children.CollectionChanged += Children_CollectionChanged;
        }

        public ObservableCollection<UIElement> Children { get; } = new ObservableCollection<UIElement>();

        public static void SetHeader(DependencyObject element, object value)
        {
            element.SetValue(HeaderProperty, value);
        }

        public static object GetHeader(DependencyObject element)
        {
            return element.GetValue(HeaderProperty);
        }

        public static void SetState(DependencyObject element, DockState value)
        {
            element.SetValue(StateProperty, value);
        }

        public static DockState GetState(DependencyObject element)
        {
            return (DockState)element.GetValue(StateProperty);
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Tabs of removed children let go of them first, so a child can be shown again later.
            foreach (UIElement child in new List<UIElement>(tabs.Keys))
            {
                if (!Children.Contains(child))
                {
                    TabItem tab = tabs[child];
                    tab.Content = null;
                    Items.Remove(tab);
                    tabs.Remove(child);
                }
            }
            foreach (UIElement child in Children)
            {
                if (!tabs.ContainsKey(child))
                {
                    var tab = new TabItem { Content = child };
                    tabs.Add(child, tab);
                    Items.Add(tab);
                    UpdateTab(child, tab);
                    SelectedItem = tab;
                }
            }
        }

        private static void OnChildPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement child && LogicalTreeHelper.GetParent(child) is TabItem tab)
            {
                UpdateTab(child, tab);
            }
        }

        private static void UpdateTab(UIElement child, TabItem tab)
        {
            tab.Header = GetHeader(child);
            tab.Visibility = GetState(child) == DockState.Hidden ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
