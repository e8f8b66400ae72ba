using Branelor.DataStream;
using System.Windows;
using System.Windows.Controls;

namespace AlvaLio.DigitalInDisplay
{
    /// <summary>
    ///   Interaction logic for DigitalInDisplay.xaml
    ///   A user control able to display up to 16 digital input signals in one diagram.
    /// </summary>
    public partial class DigitalInputDisplay : UserControl
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalInputDisplay"/> class.
        /// </summary>
        public DigitalInputDisplay()
        {
            // Any chart behaviour comes from the view model, which reaches BitChart through
            // DigitalDisplayView.
            InitializeComponent();
        }


    }
}
