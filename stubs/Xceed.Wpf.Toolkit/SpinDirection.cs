// Stand-in for the missing Extended WPF Toolkit (Xceed): only the members this program calls.
namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Which button of a <see cref="ButtonSpinner"/> was pressed.
    /// </summary>
    public enum SpinDirection
    {
        Increase,
        Decrease
    }
}
