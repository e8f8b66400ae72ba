/*
 * View model with no members of its own beyond what ViewModelBase supplies.
 */
using WpfTools.MVVM;

namespace ExplorerPlugins.FileInfoDialog
{
    public class DlgFileInfoViewModel : ViewModelBase
    {
        public DlgFileInfoViewModel()
        {
        }
    }
}
