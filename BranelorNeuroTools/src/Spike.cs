namespace Branelor.NeuroTools
{
    /// <summary>
    /// One detected spike: its timestamp, the waveform cut out around it (raw samples) and the
    /// unit it was sorted into.
    /// </summary>
    public class Spike
    {
        public long Timestamp { get; set; }

        public int[] Cutout { get; set; }

        /// <summary>
        /// Time of the cutout before the timestamp, in timestamp units.
        /// </summary>
        public long PreInterval { get; set; }

        /// <summary>
        /// Time of the cutout after the timestamp, in timestamp units.
        /// </summary>
        public long PostInterval { get; set; }

        public int UnitID { get; set; }

        /// <summary>
        /// Takes over all values of the other spike, with a copy of its cutout.
        /// </summary>
        public void Copy(Spike other)
        {
            Timestamp = other.Timestamp;
            Cutout = other.Cutout == null ? null : (int[])other.Cutout.Clone();
            PreInterval = other.PreInterval;
            PostInterval = other.PostInterval;
            UnitID = other.UnitID;
        }
    }
}
