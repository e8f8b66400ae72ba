using System.Windows.Controls;

namespace AlvaLio.AnalogDisplay
{
    /// <summary>
    /// Interaction logic for AnalogDisplay.xaml
    /// </summary>
    public partial class AnalogDisplay : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the control's content and bindings come from its
        /// DataContext.
        /// </summary>
        public AnalogDisplay()
        {
            InitializeComponent();
        }
    }
}
