// Stand-in for the missing BranelorWpfFolderBrowser library: only the members this program calls.
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace BranelorWpfFolderBrowser
{
    /// <summary>
    /// Lets the user choose a folder, starting at InitialDirectory; FileName is the chosen folder.
    /// </summary>
    public class WPFFolderBrowserDialog
    {
        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// The chosen folder's full path (empty until a folder was chosen).
        /// </summary>
        public string FileName { get; private set; } = string.Empty;

        /// <summary>
        /// Shows the dialog over the owner window: true when a folder was chosen, false when the
        /// user cancelled.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            using (var dialog = new Forms.FolderBrowserDialog())
            {
                dialog.Description = Title ?? string.Empty;
                dialog.ShowNewFolderButton = true;
                if (!string.IsNullOrEmpty(InitialDirectory) && Directory.Exists(InitialDirectory))
                    dialog.SelectedPath = InitialDirectory;

                Forms.DialogResult result = owner == null
                    ? dialog.ShowDialog()
                    : dialog.ShowDialog(new OwnerHandle(new WindowInteropHelper(owner).Handle));
                if (result != Forms.DialogResult.OK)
                    return false;

                FileName = dialog.SelectedPath;
                return true;
            }
        }

        private class OwnerHandle : Forms.IWin32Window
        {
            public OwnerHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
