using System.Windows.Controls;

namespace AlvaLio.DigitalInDisplay
{
  /// <summary>
  /// Interaction logic for DigitalInputDisplay.xaml
  /// A user control able to display up to 16 digital input signals in one diagram.
  /// </summary>
  public partial class DigitalInputDisplay : UserControl
  {
    /// <summary>
    /// No logic here; the chart is defined in XAML. Any chart behaviour comes from the view model,
    /// which reaches BitChart through DigitalDisplayView.
    /// </summary>
    public DigitalInputDisplay()
    {
      this.InitializeComponent();
    }
  }
}
