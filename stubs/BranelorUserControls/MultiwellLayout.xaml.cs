// Stand-in for the missing BranelorUserControls library: only the members this program calls.
using System.Windows.Controls;

namespace BranelorUserControls
{
    /// <summary>
    /// Electrode buttons of one array. The control starts with a view model of its own, which a
    /// DataContext set from outside replaces.
    /// </summary>
    public partial class MultiwellLayout : UserControl
    {
        public MultiwellLayout()
        {
            InitializeComponent();
            DataContext = new MultiwellLayoutViewModel();
        }
    }
}
