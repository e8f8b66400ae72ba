namespace WelraTra.Plots.Axes
{
    /// <summary>
    /// Direction in which an axis runs.
    /// </summary>
    public enum AxisOrientation
    {
        Horizontal,
        Vertical
    }
}
