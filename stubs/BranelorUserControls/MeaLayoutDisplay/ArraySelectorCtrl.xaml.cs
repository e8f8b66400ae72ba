// Stand-in for the missing BranelorUserControls library: only the members this program calls.
using System.Windows.Controls;

namespace BranelorUserControls.MeaLayoutDisplay
{
    /// <summary>
    /// Shows the well buttons of the ArraySelectorViewModel in its DataContext.
    /// </summary>
    public partial class ArraySelectorCtrl : UserControl
    {
        public ArraySelectorCtrl()
        {
            InitializeComponent();
        }
    }
}
