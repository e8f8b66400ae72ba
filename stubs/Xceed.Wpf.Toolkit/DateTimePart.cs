// Stand-in for the missing Extended WPF Toolkit (Xceed): only the members this program calls.
namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// The part of a date and time a date-time input steps through.
    /// </summary>
    public enum DateTimePart
    {
        Second
    }
}
