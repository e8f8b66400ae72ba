using System.Windows.Controls;

namespace MellaNo.ZaltaNex
{
    /// <summary>
    /// Interaction logic for OfflineSweepsUI.xaml
    /// </summary>
    public partial class OfflineSweepsUI : UserControl
    {
        /// <summary>
        /// Element names in the markup are accessed directly by OfflineSweeps.LoadUI.
        /// </summary>
        public OfflineSweepsUI()
        {
            InitializeComponent();
        }
    }
}
