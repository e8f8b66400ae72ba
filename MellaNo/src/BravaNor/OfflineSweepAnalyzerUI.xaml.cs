/*
 * Provides the WPF user control that LoadUI creates and binds to the analyzer's view models.
 */
using System.Windows;
using System.Windows.Controls;

namespace MellaNo.BravaNor
{
    /// <summary>
    /// Interaction logic for OfflineSweepAnalyzerUI.xaml
    /// </summary>
    public partial class OfflineSweepAnalyzerUI : UserControl
    {
        public OfflineSweepAnalyzerUI()
        {
            InitializeComponent();
        }
    }
}
