// Stand-in for the missing Extended WPF Toolkit (Xceed): only the members this program calls.
using System;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Arguments of <see cref="ButtonSpinner.Spin"/>.
    /// </summary>
    public class SpinEventArgs : EventArgs
    {
        public SpinEventArgs(SpinDirection direction)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; }
    }
}
