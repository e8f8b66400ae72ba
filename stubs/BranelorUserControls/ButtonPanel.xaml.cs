// Stand-in for the missing BranelorUserControls library: only the members this program calls.
using System.Windows.Controls;

namespace BranelorUserControls
{
    /// <summary>
    /// Shows the buttons of the ButtonPanelViewModel in its DataContext.
    /// </summary>
    public partial class ButtonPanel : UserControl
    {
        public ButtonPanel()
        {
            InitializeComponent();
        }
    }
}
