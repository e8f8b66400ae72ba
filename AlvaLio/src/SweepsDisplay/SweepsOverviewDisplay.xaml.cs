/*
 * Code-behind for a WPF control that lays out one SciChart surface per channel in an ItemsControl
 * and passes mouse input on to its view model. Releasing the left button on a tagged surface
 * reports that channel display as selected. Each surface, once initialized, is handed to its own
 * trace view model. While a background image is set, two mouse-downs each record a point and ask
 * for an electrode channel name. The view model's clickPoint1, clickPoint2, ch1 and ch2 hold that
 * state between clicks. When both are set and valid, the centers of the two named channels'
 * surfaces are passed to ScaleBackgroundImage.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AlvaLio.Common;
using SciChart.Charting.Visuals;
using WpfTools;

namespace AlvaLio.SweepsDisplay
{
    public partial class SweepsOverviewDisplay : UserControl
    {
        public SweepsOverviewDisplay()
        {
            InitializeComponent();
        }

        private void PlotSurface_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The for loop runs at most once, because it always ends with break. It acts as an if
            // that also declares the surface, and it fires only for a SciChartSurface whose Tag
            // holds the DisplayIdent of its channel.
            for (var surface = sender as SciChartSurface; surface != null && surface.Tag != null; ) {
                ((SweepsOverviewDisplayViewModel)DataContext).OnEvtChannelDisplaySelected((DisplayIdent)surface.Tag);
                break;
            }
        }
        
        private void SciPlot_OnInitialized(object sender, EventArgs e)
        {
            // Same single-pass pattern: if the surface's DataContext is a trace view model, that
            // view model gets a reference to the surface it draws on.
            for (var surface = sender as SciChartSurface; surface != null; ) {
                var dataContext = surface.DataContext;
                var axis = dataContext as TraceDisplayViewModelBase;
                if (axis != null) {
                    axis.PlotSurface = surface;
                }

                break;
            }
        }

        private static Point GetPointOfChannel(string channel_name, ItemsControl ics, SweepsOverviewDisplayViewModel vm)
        {
            /* Find container and grid visual under channel view model */
            var frstChannelVM = vm.SweepsDisplayItems.First(model => model.DisplayName == channel_name);
            // The container is the ContentPresenter the ItemsControl generated for that item.
            // First would throw if no item matched, but both callers only reach this point after
            // the name was counted exactly once.
            var presenter = ics.ItemContainerGenerator.ContainerFromItem(frstChannelVM) as ContentPresenter;
            var surface = FindVisualChild<SciChartSurface>(presenter);
            // For example, a 200 by 100 surface gives the local point (100, 50), which is then
            // converted into ItemsControl coordinates, so both channels' points share one
            // coordinate space.
            return surface.TranslatePoint(new Point(surface.ActualWidth/2, surface.ActualHeight/2), ics); // Returns center point of grid
        }

        /// <summary>
        /// Searches depth first in pre-order: each direct child is tested before its own subtree is
        /// searched, so the first match in tree order wins. Returns null for a null root or when no
        /// match exists.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject depObj) where T: DependencyObject
        {
            if (depObj == null) {
                return default(T);
            }

            for (var child_no = 0; child_no < VisualTreeHelper.GetChildrenCount(depObj); child_no++) {
                var possible_child = VisualTreeHelper.GetChild(depObj, child_no);
                var child = possible_child as T;
                if (child != null) {
                    return child;
                }

                var child_of_child = FindVisualChild<T>(possible_child);
                if (child_of_child != null) {
                    return child_of_child;
                }
            }

            return default(T);
        }

        private void ItemsControl_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            object dataContext = this.DataContext;
            // Single-pass loop that acts only when the view model exists, an image source is set,
            // and the two points are not both taken. Once both are set, further clicks are ignored
            // until something else clears them.
            for (var vm = dataContext as SweepsOverviewDisplayViewModel; vm != null && vm.ImageSource != string.Empty 
                && !(vm.clickPoint1.HasValue && vm.clickPoint2.HasValue); ) {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // The first free slot is filled, point 1 before point 2. The position is read
                    // before the modal dialog opens, so it is where the user clicked.
                    if (!vm.clickPoint1.HasValue) {
                        var position = e.GetPosition(this.ItemsControl);
                        vm.clickPoint1 = new Point(position.X, position.Y);
                        var dialog = new ChannelNameDialog { Label = { Content = "Enter channel name of first electrode:" } };
                        bool? result = dialog.ShowDialog();
                        if (result == true) {
                            // Exactly one matching display is accepted. Zero or several matches
                            // clear both the point and the name, so the next click retries the
                            // same slot.
                            var num_of_found_channels = vm.SweepsDisplayItems.Count(b => b.DisplayName == dialog.ChannelNameTextBox.Text);
                            switch (num_of_found_channels) {
                                case 0:
                                    vm.clickPoint1 = null;
                                    vm.ch1 = string.Empty;
                                    StandardMessageBoxes.DisplayStandardErrorMessage("Channel name does not exit in the selected layout.\nTry again!");
                                    break;
                                case 1:
                                    vm.ch1 = dialog.ChannelNameTextBox.Text;
                                    // When the other electrode is already set, the two channels
                                    // must differ in both row and column. For example, row 0
                                    // column 1 with row 2 column 1 shares a column and is
                                    // rejected.
                                    if (vm.clickPoint2.HasValue) {
                                        var vm1 = vm.SweepsDisplayItems.Where(b => b.DisplayName == vm.ch1).First();
                                        var vm2 = vm.SweepsDisplayItems.Where(b => b.DisplayName == vm.ch2).First();
                                        if (vm1.DisplayIdent.DisplayRow == vm2.DisplayIdent.DisplayRow) {
                                            vm.clickPoint1 = null;
                                            vm.ch1 = string.Empty;
                                            StandardMessageBoxes.DisplayStandardErrorMessage("Select channels in different rows!");
                                            // This break leaves the switch, so the column check is
                                            // skipped once the row check has failed.
                                            break;
                                        }
                                        if (vm1.DisplayIdent.DisplayColumn == vm2.DisplayIdent.DisplayColumn) {
                                            vm.clickPoint1 = null;
                                            vm.ch1 = string.Empty;
                                            StandardMessageBoxes.DisplayStandardErrorMessage("Select channels in different columns!");
                                            break;
                                        }
                                    }
                                    break;
                                default:
                                    vm.clickPoint1 = null;
                                    vm.ch1 = string.Empty;
                                    StandardMessageBoxes.DisplayStandardErrorMessage("Channel name does exit multiple times in the selected layout.\nTry again!");
                                    break;
                            }
                        } else {
                            // Cancelling or closing the dialog clears the slot in the same way as
                            // a rejected name.
                            vm.clickPoint1 = null;
                            vm.ch1 = string.Empty;
                        }
                    }
                    else if(!vm.clickPoint2.HasValue) {
                        var position = e.GetPosition(this.ItemsControl);
                        vm.clickPoint2 = new Point(position.X, position.Y);
                        var dialog = new ChannelNameDialog { Label = { Content = "Enter channel name of second electrode:" } };
                        bool? result = dialog.ShowDialog();
                        if (result == true) {
                            var num_of_found_channels = vm.SweepsDisplayItems.Count(b => b.DisplayName == dialog.ChannelNameTextBox.Text);
                            switch (num_of_found_channels) {
                                case 0:
                                    vm.clickPoint2 = null;
                                    vm.ch2 = string.Empty;
                                    StandardMessageBoxes.DisplayStandardErrorMessage("Channel name does not exit in the selected layout.\nTry again!");
                                    break;
                                case 1:
                                    vm.ch2 = dialog.ChannelNameTextBox.Text;
                                    if (vm.clickPoint1.HasValue) {
                                        var vm1 = vm.SweepsDisplayItems.Where(b => b.DisplayName == vm.ch1).First();
                                        var vm2 = vm.SweepsDisplayItems.Where(b => b.DisplayName == vm.ch2).First();
                                        if (vm1.DisplayIdent.DisplayRow == vm2.DisplayIdent.DisplayRow) {
                                            vm.clickPoint2 = null;
                                            vm.ch2 = string.Empty;
                                            StandardMessageBoxes.DisplayStandardErrorMessage("Select channels in different rows!");
                                            break;
                                        }
                                        if (vm1.DisplayIdent.DisplayColumn == vm2.DisplayIdent.DisplayColumn) {
                                            vm.clickPoint2 = null;
                                            vm.ch2 = string.Empty;
                                            StandardMessageBoxes.DisplayStandardErrorMessage("Select channels in different columns!");
                                            break;
                                        }
                                    }
                                    break;
                                default:
                                    vm.clickPoint2 = null;
                                    vm.ch2 = string.Empty;
                                    StandardMessageBoxes.DisplayStandardErrorMessage("Channel name does exit multiple times in the selected layout.\nTry again!");
                                    break;
                            }
                        } else {
                            vm.clickPoint2 = null;
                            vm.ch2 = string.Empty;
                        }
                    }
                }

                // The recorded click positions only mark that a slot is filled. The points passed
                // on are the centers of the named channels' surfaces, computed fresh from the
                // current layout.
                if (vm.clickPoint1.HasValue && vm.clickPoint2.HasValue) {
                    var p1 = SweepsOverviewDisplay.GetPointOfChannel(vm.ch1, this.ItemsControl, vm);
                    var p2 = SweepsOverviewDisplay.GetPointOfChannel(vm.ch2, this.ItemsControl, vm);
                    vm.ScaleBackgroundImage(p1, p2);
                }

                // Ends the single pass, so the loop never repeats even when the state still meets
                // its condition.
                break;
            }
        }
    }
}
