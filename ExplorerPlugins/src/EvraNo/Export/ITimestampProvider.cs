namespace ExplorerPlugins.EvraNo.Export
{
    /// <summary>
    /// Marshaling interface for WPF/.net
    /// </summary>
    internal interface ITimestampProvider
    {
        string Name { get; }
        /// <summary>
        /// True once the provider has no more work, whether it succeeded or failed.
        /// </summary>
        bool IsFinished { get; }
        /// <summary>
        /// When true, ErrorMessage holds the reason.
        /// </summary>
        bool HasFailed { get; }
        string ErrorMessage { get; }
        /// <summary>
        /// Decides whether start and stop or only a single time is exported per event.
        /// </summary>
        bool EventsHaveDuration { get; }

        /// <summary>
        /// C# concurrent enumerator idiom.
        /// </summary>
        /// <param name="nextTimestamp">If available, the next possible timestamp from this provider.</param>
        /// <returns>True, if timestamp is populated, false if there are no more timestamps available.</returns>
        bool TryGetNext(out TimestampInfo nextTimestamp);
    }
}
