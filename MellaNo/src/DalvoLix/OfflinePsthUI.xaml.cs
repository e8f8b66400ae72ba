/*
 * WPF user control whose only logic is loading its XAML-defined layout.
 */
using System.Windows.Controls;

namespace MellaNo.DalvoLix
{
    public partial class OfflinePsthUI : UserControl
    {
        public OfflinePsthUI()
        {
            InitializeComponent();
        }
    }
}
