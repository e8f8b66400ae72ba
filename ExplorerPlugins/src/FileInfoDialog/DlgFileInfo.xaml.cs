/*
 * Code-behind for a WPF window; its constructor calls InitializeComponent to build the controls
 * declared in the matching XAML.
 */
#region using

using System.Windows;
using System.Windows.Controls;
using ExplorerPlugins.Common.ExplorerEvents;
using BranelorSDK.Utilities;

#endregion

namespace ExplorerPlugins.FileInfoDialog
{
    /// <summary>
    /// Interaction logic for DlgFileInfo.xaml
    /// </summary>
    public partial class DlgFileInfo : Window
    {
        public DlgFileInfo()
        {
            this.InitializeComponent();
        }
    }
}
