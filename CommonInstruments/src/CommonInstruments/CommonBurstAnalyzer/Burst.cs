/*
 * Holds one burst's start time, length, spike count and completion flag, derives its spike rate
 * from them, and round-trips these values as a single XML element whose attributes Write produces
 * and Read expects.
 */
using System.Xml;

namespace CommonInstruments.CommonBurstAnalyzer
{
    public class Burst
    {
        private const int writeVersion = 1;
        private const string name = "Burst";

        public long Timestamp { get; set; }

        public long Duration { get; set; }

        public int SpikeCount { get; set; }

        public bool Finished { get; set; }

        /// <summary>
        /// Counts intervals, not spikes: 5 spikes over a Duration of 2000 gives 4 / 0.002 = 2000; a
        /// zero Duration or no spikes yields 0, and a single spike also yields 0.
        /// </summary>
        public double SpikeFrequency
        {
            get
            {
                //Avoid divide by zero
                return (Duration != 0 && SpikeCount > 0) ? (SpikeCount - 1) / (Duration * 1e-6) : 0;
            }
        }

        public void Copy(Burst source)
        {
            Timestamp = source.Timestamp;
            Duration = source.Duration;
            SpikeCount = source.SpikeCount;
            Finished = source.Finished;
        }

        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteAttributeString("Timestamp", Timestamp.ToString());
            writer.WriteAttributeString("Duration", Duration.ToString());
            writer.WriteAttributeString("SpikeCount", SpikeCount.ToString());
            writer.WriteAttributeString("Finished", Finished.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Advances the reader one node before checking the name, so the reader must sit just
        /// before the Burst element; a missing attribute makes its Parse call throw, and any other
        /// element name ends in FieldAccessException.
        /// </summary>
        public void Read(XmlReader reader)
        {
            reader.Read();
            reader.IsStartElement();

            if (name == reader.Name)
            {
                int version = int.Parse(reader.GetAttribute("Version"));

                Timestamp = long.Parse(reader.GetAttribute("Timestamp"));
                Duration = long.Parse(reader.GetAttribute("Duration"));
                SpikeCount = int.Parse(reader.GetAttribute("SpikeCount"));
                Finished = bool.Parse(reader.GetAttribute("Finished"));

                return;
            }

            throw new System.FieldAccessException("Cannot read Burst from results file.");
        }
    }
}
