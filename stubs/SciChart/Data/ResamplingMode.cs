// Stand-in for the missing SciChart library: only the members this program calls.
namespace SciChart.Data.Numerics
{
    /// <summary>
    /// How a series thins its points before drawing (the stand-in draws nothing and only keeps the setting).
    /// </summary>
    public enum ResamplingMode
    {
        None,
        MinMax,
    }
}
