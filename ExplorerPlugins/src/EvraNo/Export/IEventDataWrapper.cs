using System.Collections.Generic;

namespace ExplorerPlugins.EvraNo.Export
{
    /// <summary>
    /// Marshaling interface for WPF/.net
    /// </summary>
    internal interface IEventDataWrapper
    {
        /// <summary>
        /// Name of the event series in the export.
        /// </summary>
        string Name { get; }
        bool HiddenByUser { get; }
        /// <summary>
        /// Events with start and end, so events with duration can be written.
        /// </summary>
        List<TimeRange> Events { get; }
    }
}
