/*
 * Axis position event arguments that also record which display raised them; both position values
 * go to the base class unchanged.
 */
using AlvaLio.ExplorerDisplay;

namespace AlvaLio.SweepExplorerDisplay
{
    public class ExtendedAxisPositionEventArgs : AxisPositionEventArgs
    {
        public ExtendedAxisPositionEventArgs(SweepNavigateEventArgs.EnDisplay display, long l, long r) : base(l, r)
        {
            this.Display = display;
        }

        public SweepNavigateEventArgs.EnDisplay Display { get; }
           
    }
}
