using System.Windows.Controls;

namespace AlvaLio.DigitalOutGeneratorDisplay
{
  /// <summary>
  ///   Interaction logic for DigitalOutGeneratorDisplay.xaml
  /// </summary>
  public partial class DigitalOutGeneratorDisplay : UserControl
  {
    /// <summary>
    /// Code-behind only; all data comes through bindings.
    /// </summary>
    public DigitalOutGeneratorDisplay()
    {
      InitializeComponent();
    }
  }
}
