// Stand-in for the missing GalteLio library: only the members this program calls.
using System.Collections.Generic;

namespace GalteLio.Parameter
{
    /// <summary>
    /// One result of the spike analyzer: the values of <see cref="EnAllSpikeAnalyzerParameter"/> at a timestamp (µs).
    /// </summary>
    public class SpikeAnalyzerData
    {
        public long timestamp;

        /// <summary>Interspike interval (µs).</summary>
        public double isi;

        /// <summary>Firing frequency (Hz).</summary>
        public double frequency;

        /// <summary>Number of spikes.</summary>
        public double number;
    }

    /// <summary>
    /// The results of one analysis step for one timestamp stream (ID).
    /// </summary>
    public class SpikeAnalyzerEvent
    {
        public int ID { get; set; }

        public List<SpikeAnalyzerData> AnalyzerData { get; set; } = new List<SpikeAnalyzerData>();
    }

    /// <summary>
    /// One burst found on a channel (Hwid): start (µs), duration (µs), spikes, spike frequency (Hz) and the interval
    /// to the previous burst (µs; long.MinValue for the first burst).
    /// </summary>
    public class BurstAnalyzerData
    {
        public int Hwid { get; set; }

        public long Timestamp { get; set; }

        public long Duration { get; set; }

        public int SpikeCount { get; set; }

        public double SpikeFrequency { get; set; }

        public long InterBurstInterval { get; set; } = long.MinValue;
    }

    /// <summary>
    /// Burst statistics of a whole array (ID = array index); durations and intervals in µs.
    /// </summary>
    public class BurstAnalyzerAggregatedData
    {
        public int ID { get; set; }

        public long TotalSpikeCount { get; set; }

        public long TotalBurstCount { get; set; }

        public double MeanDuration { get; set; }

        public double MeanSpikesInBursts { get; set; }

        public double MeanSpikeRate { get; set; }

        public double MeanInterBurstInterval { get; set; }

        public double PercentageSpikesInBursts { get; set; }
    }

    /// <summary>
    /// The values of <see cref="EnPsthAnalyzerParameter"/> for one trigger event (Timestamp, µs) on one channel.
    /// </summary>
    public class PsthAnalyzerData
    {
        public long Timestamp { get; set; }

        public double NumberOfSpikes { get; set; }

        public double MeanSpikeFrequency { get; set; }

        public double RelativeTimestampOfFirstSpike { get; set; }
    }

    /// <summary>
    /// The parameter values of one analyzed sweep (or region of interest) of one channel (Hwid).
    /// </summary>
    public class SweepAnalyzerEvent
    {
        public int Hwid { get; set; }

        public long Timestamp { get; set; }

        public Dictionary<EnSweepAnalyzerParameter, double> ParameterValues { get; } = new Dictionary<EnSweepAnalyzerParameter, double>();
    }
}
