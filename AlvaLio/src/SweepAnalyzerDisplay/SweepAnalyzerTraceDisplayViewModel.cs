/*
 * Extends the sweep trace view model with a list of regions of interest and tells the view whether
 * the first and second ROI markers are hidden.
 */
using System.Collections.Generic;
using AlvaLio.SweepsDisplay;
using GalteLio.Parameter;

namespace AlvaLio.SweepAnalyzerDisplay
{
    public class SweepAnalyzerTraceDisplayViewModel : SweepsTraceDisplayViewModel
    {
        private List<Roi> rois;
        public List<Roi> Rois
        {
            get => rois;
            set
            {
                rois = value;
                OnChanged(nameof(Rois));
                // Both flags derive from the list, so they are announced whenever it is replaced.
                OnChanged(nameof(IsRoi1Hidden));
                OnChanged(nameof(IsRoi2Hidden));
            }
        }

        /// <summary>
        /// Placeholder cells without a DisplayIdent hide both markers whatever the count.
        /// </summary>
        public bool IsRoi1Hidden => rois.Count <= 0 || DisplayIdent == null;
        public bool IsRoi2Hidden => rois.Count <= 1 || DisplayIdent == null;

        public SweepAnalyzerTraceDisplayViewModel()
        {
            SetDefaultRoi();
        }

        public void SetDefaultRoi()
        {
            // Sets the field directly, so no change notification is raised.
            rois = new List<Roi> { new Roi(0, 10) };
        }
    }
}
