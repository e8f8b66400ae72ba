/*
 * Code-behind for the export dialog. It hands the multiwell panel's own view model to the dialog
 * view model, refreshes the layout at construction and again when DataContext changes, and reports
 * true to the caller when OK is pressed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using BranelorUserControls;

namespace AlvaLio.BurstAnalyzerDisplay
{
    public partial class BurstAsciiExportDialog : Window
    {
        public BurstAsciiExportDialog()
        {
            InitializeComponent();
            var vm = DataContext as BurstAsciiExportDialogViewModel;
            if ( vm != null )
            {
                // Replaces the MultiwellLayoutViewModel created in the view model constructor with
                // the panel's own one, so the commands redraw the panel that is actually shown. A
                // null panel context makes RefreshLayout skip its work.
                vm.MultiwellLayout = (MultiwellLayoutViewModel)MultiwellLayoutPanel.DataContext;
                vm.RefreshLayout();
            }
        }

        private void OnDataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if ( DataContext is BurstAsciiExportDialogViewModel vm )
            {
                vm.MultiwellLayout = (MultiwellLayoutViewModel)MultiwellLayoutPanel.DataContext;
                vm.RefreshLayout();
            }
        }

        private void OnBtnOkClick( object sender, RoutedEventArgs e )
        {
            // For a window opened with ShowDialog, this value becomes the return of that call.
            this.DialogResult = true;
            this.Close();
        }
    }

    internal partial class ExportModeToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Conversion back is refused, so a binding can only use this converter one way.
        /// </summary>
        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
