namespace CommonInstruments.CommonSweeps
{
    /// <summary>
    /// How the sweeps of a channel are averaged.
    /// </summary>
    public enum AverageType
    {
        /// <summary>
        /// No averages are made.
        /// </summary>
        None,

        /// <summary>
        /// Every sweep since the start of the run.
        /// </summary>
        Linear,

        /// <summary>
        /// The last N sweeps (N = number of average windows).
        /// </summary>
        Moving
    }
}
