// Stand-in for the missing Branelor.RawDataFileIO library: only the members this program calls.
using System;
using System.IO;
using System.Text;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// The stand-in's own binary data file format (.msrd). Everything is little-endian as
    /// BinaryWriter writes it; strings are BinaryWriter strings (7-bit length, UTF-8); GUIDs are
    /// their 16 bytes; times are µs as int64; samples are int32 AD values.
    /// <code>
    /// file header : string Magic ("MULTI_CHANNEL_SUITE"), int32 FormatVersion (1), Guid FileGuid,
    ///               int64 Date (DateTime.ToBinary), string ProgramName, string ProgramVersion,
    ///               string MeaID, string MeaName, string MeaSerialNumber
    /// records     : byte Kind, int32 Length, Length bytes of payload, until the end of the file
    ///   1 RecordingStart : int32 RecordingID, int64 StartTime, string Streams (XML: &lt;Streams&gt; with
    ///                      one &lt;InfoStream&gt; element per stream, as in the settings file)
    ///   7 RecordingEnd   : int32 RecordingID, int64 Duration
    ///   data records start with int32 RecordingID, Guid Stream, int32 Entity, then:
    ///   2 Analog     : int64 TimeStamp of the first sample, int32 N, N x int32 samples
    ///   3 Segment    : int32 SegmentID, int64 TimeStamp, int32 Tag, int32 Sources,
    ///                  per source: int32 ChannelID, int32 N, N x int32 samples
    ///   4 Average    : int32 SegmentID, int64 From, int64 To, int32 Samples (averaged segments),
    ///                  int32 N, N x int32 mean, N x int32 standard deviation
    ///   5 TimeStamps : int32 ID, int64 From, int64 To, int32 N, N x (int64 TimeStamp, int32 Tag)
    ///   6 Event      : int32 EventID, int64 TimeStamp, int32 Duration
    /// </code>
    /// The data of one entity comes in time order. Which block is the last of an entity is not
    /// stored; the reader knows it from its index.
    /// </summary>
    internal static class DataFileFormat
    {
        public const string Magic = "MULTI_CHANNEL_SUITE";
        public const int FormatVersion = 1;

        public const byte RecordingStart = 1;
        public const byte Analog = 2;
        public const byte Segment = 3;
        public const byte Average = 4;
        public const byte TimeStamps = 5;
        public const byte Event = 6;
        public const byte RecordingEnd = 7;

        public static void WriteHeader(BinaryWriter writer, FileHeader header)
        {
            writer.Write(Magic);
            writer.Write(FormatVersion);
            writer.Write(header.Guid.ToByteArray());
            writer.Write(header.Date.ToBinary());
            writer.Write(header.ProgramName ?? string.Empty);
            writer.Write(header.ProgramVersion ?? string.Empty);
            writer.Write(header.MeaLayout ?? string.Empty);
            writer.Write(header.MeaName ?? string.Empty);
            writer.Write(header.MeaSN ?? string.Empty);
        }

        public static FileHeader ReadHeader(BinaryReader reader)
        {
            var header = new FileHeader { Magic = reader.ReadString() };
            if (header.Magic != Magic)
            {
                throw new InvalidDataException("Not a data file of this program (magic '" + header.Magic + "')");
            }

            int version = reader.ReadInt32();
            if (version != FormatVersion)
            {
                throw new InvalidDataException("Unknown data file version " + version);
            }

            header.Guid = new Guid(reader.ReadBytes(16));
            header.Date = DateTime.FromBinary(reader.ReadInt64());
            header.ProgramName = reader.ReadString();
            header.ProgramVersion = reader.ReadString();
            header.MeaLayout = reader.ReadString();
            header.MeaName = reader.ReadString();
            header.MeaSN = reader.ReadString();
            return header;
        }

        /// <summary>
        /// Writes one record: kind, payload length and the payload <paramref name="fill"/> writes.
        /// </summary>
        public static void WriteRecord(BinaryWriter writer, byte kind, Action<BinaryWriter> fill)
        {
            using (var payload = new MemoryStream())
            {
                using (var payloadWriter = new BinaryWriter(payload, Encoding.UTF8, true))
                {
                    fill(payloadWriter);
                }
                writer.Write(kind);
                writer.Write((int)payload.Length);
                payload.WriteTo(writer.BaseStream);
            }
        }

        public static void WriteDataPrefix(BinaryWriter writer, int recordingID, Guid stream, int entity)
        {
            writer.Write(recordingID);
            writer.Write(stream.ToByteArray());
            writer.Write(entity);
        }

        public static void WriteSamples(BinaryWriter writer, int[] samples)
        {
            samples = samples ?? new int[0];
            writer.Write(samples.Length);
            foreach (int sample in samples)
            {
                writer.Write(sample);
            }
        }

        public static int[] ReadSamples(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            var samples = new int[count];
            for (int i = 0; i < count; i++)
            {
                samples[i] = reader.ReadInt32();
            }
            return samples;
        }

        /// <summary>
        /// Stored AD values as the sample type the caller asks for.
        /// </summary>
        public static T[] Convert<T>(int[] samples)
        {
            if (typeof(T) == typeof(int))
            {
                return (T[])(object)samples;
            }

            var converted = new T[samples.Length];
            for (int i = 0; i < samples.Length; i++)
            {
                converted[i] = (T)System.Convert.ChangeType(samples[i], typeof(T));
            }
            return converted;
        }

        public static T Convert<T>(int value)
        {
            return typeof(T) == typeof(int) ? (T)(object)value : (T)System.Convert.ChangeType(value, typeof(T));
        }
    }
}
