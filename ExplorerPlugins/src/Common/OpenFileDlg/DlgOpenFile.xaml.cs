/*
 * Code-behind for the file-open window. On load it sorts the list by file name ascending and
 * groups entries by their FileDirectory. SortColumn is called from the view model's sort command
 * with a column tag, and it swaps the sort order and the arrow adorner on the clicked header.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Branelor.DataInterface;
using CaldaNor;
using GalteLio.Persistence;
using BranelorSDK.Core.Streams;
using BranelorWpfTools.UI;

namespace ExplorerPlugins.Common.OpenFileDlg
{
    public partial class DlgOpenFile : Window
    {

        private GridViewColumnHeader currentSortCol;
        private SortAdorner currentAdorner;

        public DlgOpenFile()
        {
            this.InitializeComponent();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// A double click closes the modal window with a true result.
        /// </summary>
        private void OnMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = true;
        }

        public void SortColumn(string columnTag)
        {
            // Only one sort is active at a time: the old adorner and sort descriptions are removed
            // before the new ones are added, while the grouping set in OnLoaded stays.
            if (currentSortCol != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(currentSortCol);
                layer.Remove(currentAdorner);
                this.FileInfoListView.Items.SortDescriptions.Clear();
            }

            // An unknown tag falls through to these defaults and sorts by file name ascending.
            GridViewColumnHeader column = this.FilenameHeader;
            string sortBy = "FileName";
            ListSortDirection dir = ListSortDirection.Ascending;

            switch (columnTag)
            {
                case "FilenameColumn":
                    column = this.FilenameHeader;
                    sortBy = "FileName";
                    dir = ListSortDirection.Ascending;
                    break;
                case "MeaNameColumn":
                    column = this.MeaNameHeader;
                    sortBy = "MeaName";
                    dir = ListSortDirection.Ascending;
                    break;
                case "StartTimeColumn":
                    column = this.StartTimeHeader;
                    sortBy = "Start";
                    dir = ListSortDirection.Descending;
                    break;
                case "DurationColumn":
                    column = this.DurationHeader;
                    sortBy = "Duration";
                    dir = ListSortDirection.Descending;
                    break;
            }

            // Clicking the active column again flips its direction. Example: the first click on
            // the start time column sorts descending. The second finds Descending already shown
            // and switches to Ascending. A third sees Ascending differ from the default, so it
            // goes back to Descending.
            if (currentSortCol != null && currentSortCol.Equals(column) && currentAdorner.Direction == dir)
            {
                if (dir == ListSortDirection.Ascending)
                    dir = ListSortDirection.Descending;
                else if (dir == ListSortDirection.Descending)
                    dir = ListSortDirection.Ascending;
            }

            currentSortCol = column;
            currentAdorner = new SortAdorner(currentSortCol, dir);
            AdornerLayer.GetAdornerLayer(currentSortCol).Add(currentAdorner);
            this.FileInfoListView.Items.SortDescriptions.Add(new SortDescription(sortBy, dir));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // This sets the same state SortColumn leaves behind, so the first click on the file
            // name header flips the list to descending.
            this.FileInfoListView.Items.SortDescriptions.Clear();
            currentSortCol = this.FilenameHeader;
            currentAdorner = new SortAdorner(currentSortCol, ListSortDirection.Ascending);
            AdornerLayer.GetAdornerLayer(currentSortCol).Add(currentAdorner);
            FileInfoListView.Items.SortDescriptions.Add(new SortDescription("FileName", ListSortDirection.Ascending));
            FileInfoListView.Items.GroupDescriptions.Add(new PropertyGroupDescription("FileDirectory"));
        }
    }
}
