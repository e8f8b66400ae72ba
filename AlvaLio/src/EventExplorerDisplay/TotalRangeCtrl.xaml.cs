/*
 * Forwards each cursor time reported by the panel to the view model in DataContext, dropping it
 * when DataContext is not a TotalRangeCtrlViewModel.
 */
using System.Windows.Controls;

namespace AlvaLio.EventExplorerDisplay
{
    /// <summary>
    /// Interaktionslogik für TotalRangeCtrl.xaml
    /// </summary>
    public partial class TotalRangeCtrl : UserControl
    {
        public TotalRangeCtrl()
        {
            InitializeComponent();
            // Subscribes after InitializeComponent, which assigns the named panel field.
            TotalRangeEventRenderPanel.EvtTotalEventCursorPositionChanged += OnTotalEventCursorPositionChanged;
        }

        private void OnTotalEventCursorPositionChanged(double obj)
        {
            (DataContext as TotalRangeCtrlViewModel)?.HandleTotalEventCursorPositionChanged(obj);
        }
    }
}
