using Branelor.NeuroTools;

namespace CommonInstruments.CommonBurstAnalyzer
{
    /// <summary>
    /// The parameters of the network burst detection of a well: how many channels must take part,
    /// how many must burst at once, and which spikes a network burst counts.
    /// </summary>
    public class NetworkBurstDetectorSettings
    {
        public int MinChannelsActive { get; set; } = 3;

        public int MinSimultaneousChannels { get; set; } = 2;

        public NetworkBurstDetectorAlgorithm.enSpikeCountMode SpikeCountMode { get; set; } = NetworkBurstDetectorAlgorithm.enSpikeCountMode.enOnlyInBursts;

        public void ApplyTo(NetworkBurstDetectorAlgorithm algorithm)
        {
            algorithm.MinChannelsActive = MinChannelsActive;
            algorithm.MinSimultaneousChannels = MinSimultaneousChannels;
            algorithm.SpikeCountMode = SpikeCountMode;
        }
    }
}
