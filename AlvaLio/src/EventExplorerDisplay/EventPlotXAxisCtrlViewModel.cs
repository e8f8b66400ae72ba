/*
 * Empty view model for the x-axis control; it adds nothing to ViewModelBase.
 */
using WpfTools.MVVM;

namespace AlvaLio.EventExplorerDisplay
{
    public class EventPlotXAxisCtrlViewModel : ViewModelBase
    {
        public EventPlotXAxisCtrlViewModel() { }
    }
}
