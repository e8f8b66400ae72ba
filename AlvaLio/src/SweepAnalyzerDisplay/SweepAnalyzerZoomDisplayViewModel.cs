/*
 * Holds a zoom display's pre-trigger value, which SetPreTrigger stores in a private field.
 */
namespace AlvaLio.SweepAnalyzerDisplay
{
    public class SweepAnalyzerZoomDisplayViewModel : SweepAnalyzerTraceDisplayViewModel
    {
        private double preTrigger;

        public void SetPreTrigger(double pre)
        {
            this.preTrigger = pre;
        }
    }
}
