using System.Windows.Controls;

namespace AlvaLio.DigitalInDisplay
{
  /// <summary>
  /// Interaction logic for DigitalInputDisplay.xaml
  /// </summary>
  public partial class DigitalInputDisplay : UserControl
  {
    /// <summary>
    /// No logic here; the chart is defined in XAML.
    /// </summary>
    public DigitalInputDisplay()
    {
      this.InitializeComponent();
    }
  }
}
