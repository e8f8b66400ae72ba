/*
 * Holds a trace display's axis behaviour: online displays always auto-range the chart axis to fit
 * incoming data, and offline displays never do.
 */
using AlvaLio.DaqOverviewDisplay;
using SciChart.Charting.Visuals.Axes;

namespace AlvaLio.AnalogDisplay
{
    public class AnalogTraceDisplayViewModel : TraceDisplayViewModel
    {
        public bool IsOnlineDisplay { get; }

        public AutoRange AutoRange => IsOnlineDisplay ? AutoRange.Always : AutoRange.Never;

        public AnalogTraceDisplayViewModel(bool isOnlineDisplay)
        {
            IsOnlineDisplay = isOnlineDisplay;
        }
    }
}
