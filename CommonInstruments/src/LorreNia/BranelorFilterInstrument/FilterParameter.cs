namespace LorreNia.BranelorFilterInstrument
{
    /// <summary>
    /// Kind of filter: high-pass above the lower cutoff, low-pass below the upper cutoff, band-pass
    /// between them, or band-stop (notch) between them.
    /// </summary>
    public enum EnFilterType
    {
        HighPass,
        LowPass,
        BandPass,
        BandStop
    }

    /// <summary>
    /// The filter of one array: Butterworth high-/low-/band-pass of the given order, or a notch of
    /// order / 2 sections; cutoffs in Hz. The filtered signal keeps every DownsamplingFactor-th sample.
    /// </summary>
    public class FilterParameter
    {
        public EnFilterType FilterType { get; set; } = EnFilterType.HighPass;

        public int Order { get; set; } = 2;

        public double LowerCutoffFrequency { get; set; } = 200;

        public double UpperCutoffFrequency { get; set; } = 3000;

        public int DownsamplingFactor { get; set; } = 1;

        public FilterParameter Copy()
        {
            return (FilterParameter)MemberwiseClone();
        }
    }
}
