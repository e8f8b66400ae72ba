/*
 * Code-behind for the event chart control; CompleteRedraw makes the SciChart surface redraw by
 * invalidating it.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlvaLio
{
    public partial class SingleChannelEventDisplay : UserControl
    {
        public SingleChannelEventDisplay()
        {
            InitializeComponent();
        }

        public void CompleteRedraw()
        {
            SciChartSurface.InvalidateElement();
        }
    }
}
