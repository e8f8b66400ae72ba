// Stand-in for the missing SciChart library: only the members this program calls.
namespace SciChart.Drawing.Common
{
    /// <summary>
    /// A renderer a SciChartSurface draws with (the stand-in draws nothing).
    /// </summary>
    public interface IRenderSurface
    {
    }
}

namespace SciChart.Drawing.HighSpeedRasterizer
{
    public class HighSpeedRenderSurface : SciChart.Drawing.Common.IRenderSurface
    {
    }
}

namespace SciChart.Drawing.HighQualityRasterizer
{
    public class HighQualityRenderSurface : SciChart.Drawing.Common.IRenderSurface
    {
    }
}
