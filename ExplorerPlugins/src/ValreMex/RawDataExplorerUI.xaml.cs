using System.Windows.Controls;
using AlvaLio.EventExplorerDisplay;

namespace ExplorerPlugins.ValreMex
{
    /// <summary>
    /// The raw data explorer's view: file and stream selection, the electrode layout, the event
    /// panel and the data displays. RawDataExplorer sets the displays' data contexts after creating it.
    /// </summary>
    public partial class RawDataExplorerUI : UserControl
    {
        private RawDataExplorerViewModel ViewModel => DataContext as RawDataExplorerViewModel;

        public RawDataExplorerUI()
        {
            InitializeComponent();
            EventsExplorer.EvtTotalEventCursorPositionChanged += EventsExplorer_EvtTotalEventCursorPositionChanged;
        }

        /// <summary>
        /// The events panel's cursor (µs) moves the data displays there.
        /// </summary>
        private void EventsExplorer_EvtTotalEventCursorPositionChanged(double positionInMicroSec)
        {
            ViewModel?.ExplorerDataDisplayVm.SetXRange(positionInMicroSec, true);
        }

        /// <summary>
        /// A clicked event moves the data displays to its start.
        /// </summary>
        private void EventsExplorer_EvtEventSelection(EventElementSelectionEventArgs args)
        {
            if (args.EventCoordinate != null)
            {
                ViewModel?.ExplorerDataDisplayVm.SetXRange(args.EventCoordinate.X1, true);
            }
        }

        private void EventsExplorer_EvtEventPanelSelection(EventPanelSelectionEventArgs args)
        {
            ViewModel?.HandleEventPanelSelection(args);
        }
    }
}
