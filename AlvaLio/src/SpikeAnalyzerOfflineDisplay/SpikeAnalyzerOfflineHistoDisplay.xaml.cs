using System.Windows.Controls;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
	/// <summary>
	/// Interaction logic for SpikeAnalyzerOfflineHistoDisplay.xaml
	/// </summary>
	public partial class SpikeAnalyzerOfflineHistoDisplay : UserControl
	{
		#region C'tor

		/// <summary>
		/// Initializes a new instance of the <see cref="SpikeAnalyzerOfflineHistoDisplay" /> class.
		/// </summary>
		public SpikeAnalyzerOfflineHistoDisplay()
		{
			// This loads the layout defined in XAML, with the overview above and the zoom chart
			// below in rows of equal height.
			InitializeComponent();
		}
		#endregion
	}
}
