namespace CommonInstruments.CommonSpikeDetector
{
    /// <summary>
    /// Which threshold crossings count as spikes: upward through the rising threshold (Positive),
    /// downward through the falling threshold (Negative), or both.
    /// </summary>
    public enum DetectionType
    {
        Both,
        Negative,
        Positive
    }
}
