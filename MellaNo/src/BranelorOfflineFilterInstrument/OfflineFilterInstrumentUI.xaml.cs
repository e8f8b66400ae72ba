using System.Windows.Controls;

namespace MellaNo.BranelorOfflineFilterInstrument
{
    /// <summary>
    /// Window of the filter: the filter settings, the filtered electrodes and the display of the
    /// raw and filtered data.
    /// </summary>
    public partial class OfflineFilterInstrumentUI : UserControl
    {
        public OfflineFilterInstrumentUI()
        {
            InitializeComponent();
        }
    }
}
