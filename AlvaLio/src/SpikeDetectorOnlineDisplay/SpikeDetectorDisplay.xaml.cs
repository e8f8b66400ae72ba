using System.Windows;
using System.Windows.Controls;
using AlvaLio.SpikeDetectorOnlineDisplay.SpikeTsDisplay;

namespace AlvaLio.SpikeDetectorOnlineDisplay
{
    /// <summary>
    /// A display which consists of the cutout display and plotting the raw data with the detected spikes
    /// </summary>
    public partial class SpikeDetectorDisplay
    {
        #region Constructors

        /// <summary>
        /// Constructor of SpikeDetectorDisplay.
        /// </summary>
        public SpikeDetectorDisplay()
        {
            // Loads the XAML, which creates the SpikeTsDisplay and SpikeCutoutDisplay children
            // that the view properties return; before this call both properties return null.
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the displayed raw data with the detected spikes
        /// </summary>
        public RawDataSpikeTsDisplay RawDataSpikeTsDisplayView => SpikeTsDisplay;

        /// <summary>
        /// Returns the displayed cutouts of the detected spikes
        /// </summary>
        public CutoutDisplay.SpikeCutoutDisplay SpikeCutoutDisplayView => SpikeCutoutDisplay;

        #endregion
    }
}
