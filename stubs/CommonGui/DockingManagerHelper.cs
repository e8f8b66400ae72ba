// Stand-in for the missing CommonGui library: only the members this program calls.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Syncfusion.Windows.Tools.Controls;

namespace CommonGui
{
    /// <summary>
    /// Acts on the docking managers of a window.
    /// </summary>
    public static class DockingManagerHelper
    {
        /// <summary>
        /// Docks every window of the docking managers in the window of the tool bar, the hidden
        /// ones included, so that all instrument windows are shown again.
        /// </summary>
        public static void SetToolBarDockingManagerState(FrameworkElement toolBar)
        {
            Window window = toolBar == null ? null : Window.GetWindow(toolBar);
            if (window == null)
            {
                return;
            }
            foreach (DockingManager dockingManager in FindDockingManagers(window))
            {
                foreach (UIElement child in dockingManager.Children.ToList())
                {
                    DockingManager.SetState(child, DockState.Dock);
                }
            }
        }

        private static IEnumerable<DockingManager> FindDockingManagers(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is DockingManager dockingManager)
                {
                    yield return dockingManager;
                }
                else if (child is DependencyObject element)
                {
                    foreach (DockingManager nested in FindDockingManagers(element))
                    {
                        yield return nested;
                    }
                }
            }
        }
    }
}
