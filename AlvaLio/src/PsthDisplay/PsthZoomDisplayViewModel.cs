using SciChart.Data.Model;
using Branelor.DataStream;
using Roi = GalteLio.Parameter.Roi;

namespace AlvaLio.PsthDisplay
{
    /// <summary>
    /// ViewModel class for the TraceDisplay (PSTH). Visualizes timestamp data.
    /// </summary>
    public class PsthZoomDisplayViewModel : MultiRowSpikeTsDisplayViewModel
    {
        // synch. for drawing
        readonly object lockDrawing;

        #region Constructor
        public PsthZoomDisplayViewModel()
            : base()
        {
            this.lockDrawing = new object();
        }
        #endregion


        public void SetHistoryDepth(int depth)
        {
            // Runs on every HistoryDepth set of the parent, even when the depth is unchanged.
            lock (lockDrawing)
            {
                this.HistoryDepth = depth;
            }
        }
    }
}
