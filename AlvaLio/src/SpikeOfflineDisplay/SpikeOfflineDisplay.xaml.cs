/*
 * Code-behind for the offline spike display control; the constructor only loads the content
 * defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using CaldaNor;

namespace AlvaLio.SpikeOfflineDisplay
{
    /// <summary>
    /// Interaktionslogik für SpikeOfflineDisplay.xaml
    /// </summary>
    public partial class SpikeOfflineDisplay : UserControl
    {
        public SpikeOfflineDisplay()
        {
            InitializeComponent();
        }
    }
}
