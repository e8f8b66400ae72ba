// Stand-in for the missing Branelor.RawDataFileIO library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using CaldaNor;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// What the file-info tool shows of an mcd recording: which kinds of data it holds, channel
    /// counts, sample rates and times.
    /// </summary>
    public class McdFileInfo
    {
        private readonly List<InfoStreamAnalog> electrodeStreams = new List<InfoStreamAnalog>();
        private readonly List<InfoStreamAnalog> analogStreams = new List<InfoStreamAnalog>();
        private readonly List<InfoStreamAnalog> digitalStreams = new List<InfoStreamAnalog>();
        private readonly List<InfoStreamAnalog> filterStreams = new List<InfoStreamAnalog>();
        private readonly List<InfoStreamAnalog> crossChannelStreams = new List<InfoStreamAnalog>();
        private readonly List<InfoStreamSegment> spikeStreams = new List<InfoStreamSegment>();
        private DateTime startTime;
        private DateTime stopTime;

        public bool HasTriggerEvents { get; private set; }

        public bool IsTriggeredFile { get; private set; }

        public string SpikeCutoutToolTip { get; private set; } = string.Empty;

        public string SpikeTimestampToolTip { get; private set; } = string.Empty;

        public int TotalElectrodeChannels { get; private set; }

        public int SelectedElectrodeChannels { get; private set; }

        public double ElectrodeSampleRate { get; private set; }

        public int TotalAnalogChannels { get; private set; }

        public int SelectedAnalogChannels { get; private set; }

        public double AnalogSampleRate { get; private set; }

        public int TotalDigitalChannels { get; private set; }

        public int SelectedDigitalChannels { get; private set; }

        public double DigitalSampleRate { get; private set; }

        public string SwVersion { get; private set; } = string.Empty;

        public string DataSource { get; private set; } = string.Empty;

        public string MeaName { get; private set; } = string.Empty;

        public bool HasElectrodeRawData() => electrodeStreams.Count > 0;

        public bool HasAnalogRawData() => analogStreams.Count > 0;

        public bool HasDigitalRawData() => digitalStreams.Count > 0;

        public bool HasFilterData() => filterStreams.Count > 0;

        public bool HasCrossChannelData() => crossChannelStreams.Count > 0;

        public bool HasSpikeCutoutData() => spikeStreams.Count > 0;

        public DateTime GetStartTime() => startTime;

        public DateTime GetStopTime() => stopTime;

        /// <summary>
        /// Takes everything from the headers of an opened data file. Analog streams of subtype
        /// Signal are electrode data, SignalWide analog inputs and Digital digital inputs; analog
        /// streams derived from another stream are filter output (cross-channel output when their
        /// label says so). With <paramref name="loadList"/> false the channel counts stay 0.
        /// </summary>
        internal void Fill(Reader reader, bool loadList)
        {
            SwVersion = reader.FileHdr.ProgramVersion;
            DataSource = reader.FileHdr.ProgramName;
            MeaName = reader.FileHdr.MeaName;

            RecordingHeader first = reader.RecordingHdr.Values.OrderBy(r => r.RecordingID).FirstOrDefault();
            startTime = reader.FileHdr.Date.AddTicks((first?.TimeStamp ?? 0) * 10);
            stopTime = reader.FileHdr.Date.AddTicks(reader.RecordingHdr.Values.Select(r => r.Duration).DefaultIfEmpty(0).Max() * 10);

            foreach (RecordingHeader recording in reader.RecordingHdr.Values)
            {
                foreach (InfoStreamAnalog analog in recording.AnalogStreams.Values)
                {
                    if (analog.SourceStream != Guid.Empty)
                    {
                        bool crossChannel = (analog.Label ?? string.Empty).IndexOf("cross", StringComparison.OrdinalIgnoreCase) >= 0;
                        (crossChannel ? crossChannelStreams : filterStreams).Add(analog);
                    }
                    else if (analog.DataSubType == enAnalogSubType.Signal)
                    {
                        electrodeStreams.Add(analog);
                    }
                    else if (analog.DataSubType == enAnalogSubType.SignalWide)
                    {
                        analogStreams.Add(analog);
                    }
                    else if (analog.DataSubType == enAnalogSubType.Digital)
                    {
                        digitalStreams.Add(analog);
                    }
                }

                foreach (InfoStreamSegment segment in recording.SegmentStreams.Values)
                {
                    if (segment.DataSubType == enSegmentSubType.Spike)
                    {
                        spikeStreams.Add(segment);
                    }
                    else
                    {
                        IsTriggeredFile = true;
                    }
                }

                HasTriggerEvents |= recording.EventStreams.Count > 0;
            }

            SpikeCutoutToolTip = string.Join(Environment.NewLine, spikeStreams.Select(s => s.Label));
            SpikeTimestampToolTip = SpikeCutoutToolTip;

            ElectrodeSampleRate = SampleRate(electrodeStreams);
            AnalogSampleRate = SampleRate(analogStreams);
            DigitalSampleRate = SampleRate(digitalStreams);
            if (loadList)
            {
                TotalElectrodeChannels = SelectedElectrodeChannels = electrodeStreams.Sum(s => s.Entities.Count);
                TotalAnalogChannels = SelectedAnalogChannels = analogStreams.Sum(s => s.Entities.Count);
                TotalDigitalChannels = SelectedDigitalChannels = digitalStreams.Sum(s => s.Entities.Count);
            }
        }

        private static double SampleRate(List<InfoStreamAnalog> streams)
        {
            InfoChannel channel = streams.SelectMany(s => s.Entities).FirstOrDefault(c => c.Tick > 0);
            return channel == null ? 0 : 1000000.0 / channel.Tick;
        }
    }

    /// <summary>
    /// Opens mcd recordings for the file-info tool. The stand-in reads them as data files of its own
    /// format (see DataFileFormat), whatever their extension.
    /// </summary>
    public class McdFileHandler
    {
        public McdFileHandler(string pathToConfigFiles)
        {
            PathToConfigFiles = pathToConfigFiles ?? string.Empty;
        }

        internal string PathToConfigFiles { get; }

        /// <summary>
        /// Reads the headers of the file fileInfo names (folder and name) into <paramref name="mcdFileInfo"/>;
        /// with <paramref name="loadList"/> the channel lists are counted as well.
        /// </summary>
        public ResultTuple OpenMcdFile(ExperimentFileInfo fileInfo, bool loadList, out McdFileInfo mcdFileInfo)
        {
            mcdFileInfo = null;
            string path = Path.Combine(fileInfo.FileDirectory ?? string.Empty, fileInfo.FileName ?? string.Empty);
            if (!File.Exists(path))
            {
                return ResultTuple.CreateFailTuple("Could not find mcd file " + path);
            }

            var reader = new Reader();
            try
            {
                reader.FileOpen(path);
                var info = new McdFileInfo();
                info.Fill(reader, loadList);
                mcdFileInfo = info;
                return ResultTuple.CreateOkTuple();
            }
            catch (Exception e)
            {
                return ResultTuple.CreateFailTuple(e.Message);
            }
            finally
            {
                reader.FileClose();
            }
        }
    }
}
