// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Windows;

namespace SciChart.Core.Utility.Mouse
{
    /// <summary>
    /// A mouse event as a chart modifier receives it: the point relative to the chart and the wheel delta.
    /// </summary>
    public class ModifierMouseArgs : EventArgs
    {
        public ModifierMouseArgs(Point mousePoint, int delta)
        {
            MousePoint = mousePoint;
            Delta = delta;
        }

        public Point MousePoint { get; set; }

        public int Delta { get; set; }
    }
}
