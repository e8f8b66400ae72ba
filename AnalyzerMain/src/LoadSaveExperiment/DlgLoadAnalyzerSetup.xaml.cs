/*
 * Code-behind of a modal dialog that lists experiment setup files in a ListView and lets the user
 * accept one or sort the list by clicking column headers. Clicking OK or double-clicking a row
 * sets DialogResult to true, which closes the dialog. SortColumn takes a column tag and keeps the
 * sorted header and its SortAdorner arrow in two fields. On each call it replaces the ListView's
 * single SortDescription. The Loaded handler seeds those fields with an ascending FileName sort,
 * so SortColumn always has a previous arrow to remove.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls;
using BranelorWpfTools.UI;

namespace AnalyzerMain.LoadSaveExperiment {
    /// <summary>
    /// Interaction logic for DlgLoadAnalyzerSetup.xaml
    /// </summary>
    public partial class DlgLoadAnalyzerSetup : Window {
        /// <summary>
        /// Header that currently shows the sort arrow, or null before Loaded runs. It is paired
        /// with currentAdorner, whose Direction decides whether the next click on the same header
        /// toggles the order.
        /// </summary>
        private GridViewColumnHeader currentSortCol;
        private SortAdorner currentAdorner;

        public DlgLoadAnalyzerSetup() {
            InitializeComponent();
        }

        #region Private Methods
        private void BtnOK_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }
        private void FileInfoListView_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            DialogResult = true;
        }
        #endregion
        #region Sorting
        /// <summary> 
        /// Sorts the specified column.
        /// </summary>
        /// <param name="columnTag">The column.</param>
        public void SortColumn(string columnTag) {
            // Only one arrow and one sort key exist at a time, so both are cleared before the new
            // ones are added.
            if (currentSortCol != null) {
                // Remove arrow from previously sorted header
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(currentSortCol);
                layer.Remove(currentAdorner);
                FileInfoListView.Items.SortDescriptions.Clear();
            }

            // An unrecognized tag keeps the file-name header and the ascending order set here.
            GridViewColumnHeader newSortCol = FilenameHeader;
            string sortBy = "Filename";
            ListSortDirection newDir = ListSortDirection.Ascending;
            //Check in which column (if any) user clicked
            switch (columnTag) {
                case "FilenameColumn":
                    newSortCol = FilenameHeader;
                    sortBy = "FileName";
                    newDir = ListSortDirection.Ascending;
                    break;
                case "DescriptionColumn":
                    newSortCol = DescriptionHeader;
                    sortBy = "Description";
                    newDir = ListSortDirection.Ascending;
                    break;
                // Dates start in descending order, unlike the two text columns.
                case "DateColumn":
                    newSortCol = DateHeader;
                    sortBy = "FileDate";
                    newDir = ListSortDirection.Descending;
                    break;
            }
            //Toggle ListSortDirection if the same column header is clicked multiple times
            if (currentSortCol != null && currentSortCol.Equals(newSortCol) && currentAdorner.Direction == newDir) {
                if (newDir == ListSortDirection.Ascending)
                    newDir = ListSortDirection.Descending;
                else newDir = ListSortDirection.Ascending;
            }

            currentSortCol = newSortCol;

            currentAdorner = new SortAdorner(currentSortCol, newDir);
            AdornerLayer.GetAdornerLayer(currentSortCol).Add(currentAdorner);
            FileInfoListView.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));
        }

        private void DlgLoadAnalyzerSetup_Loaded(object sender, RoutedEventArgs e) {
            FileInfoListView.Items.SortDescriptions.Clear();
            currentSortCol = FilenameHeader;
            currentAdorner = new SortAdorner(currentSortCol, ListSortDirection.Ascending);
            AdornerLayer.GetAdornerLayer(currentSortCol).Add(currentAdorner);
            FileInfoListView.Items.SortDescriptions.Add(new SortDescription("FileName", ListSortDirection.Ascending));
        }
        #endregion
    }
}
