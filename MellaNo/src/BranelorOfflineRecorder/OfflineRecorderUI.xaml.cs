using System.Windows.Controls;

namespace MellaNo.BranelorOfflineRecorder
{
    /// <summary>
    /// Window of the recorder: its folder, state, current recording and last error.
    /// </summary>
    public partial class OfflineRecorderUI : UserControl
    {
        public OfflineRecorderUI()
        {
            InitializeComponent();
        }
    }
}
