using System.Windows.Controls;

namespace MellaNo.BranelorOfflineSpikeSorter
{
    /// <summary>
    /// Window of the offline spike sorter: the incoming cutouts above, the sorted units and their
    /// clusters below.
    /// </summary>
    public partial class OfflineSpikeSorterUI : UserControl
    {
        public OfflineSpikeSorterUI()
        {
            InitializeComponent();
        }
    }
}
