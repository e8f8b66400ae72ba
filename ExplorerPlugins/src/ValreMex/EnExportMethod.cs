namespace ExplorerPlugins.ValreMex
{
    /// <remarks>Warning! The order of the elements in this enum cannot be changed!</remarks>
    public enum EnExportMethod
    {
        /// <summary>
        /// The stored numeric values depend on this order, so add new members only at the end.
        /// </summary>
        AroundEvents,
        BetweenEvents,
        BetweenPairedEvents,
        EventTimestamps,
    }
}
