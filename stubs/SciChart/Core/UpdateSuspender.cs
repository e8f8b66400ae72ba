// Stand-in for the missing SciChart library: only the members this program calls.
using System;

namespace SciChart.Core.Framework
{
    /// <summary>
    /// Returned by SciChartSurface.SuspendUpdates: while it is not disposed the surface does not redraw.
    /// </summary>
    public interface IUpdateSuspender : IDisposable
    {
    }
}
