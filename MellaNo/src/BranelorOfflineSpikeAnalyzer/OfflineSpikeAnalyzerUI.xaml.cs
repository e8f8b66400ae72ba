using System.Windows.Controls;

namespace MellaNo.BranelorOfflineSpikeAnalyzer
{
    /// <summary>
    /// Window of the spike analyzer: the bin time, and the spike, bin and histogram displays.
    /// </summary>
    public partial class OfflineSpikeAnalyzerUI : UserControl
    {
        public OfflineSpikeAnalyzerUI()
        {
            InitializeComponent();
        }
    }
}
