/*
 * Detects spikes on one data channel and cuts out their waveforms. Raw chunks enter through
 * AddRawData, which first gathers baseline statistics over one or more measure windows and can
 * derive thresholds from them, then writes the chunk to a ring buffer. The buffer's new-data
 * handler runs threshold-crossing or slope detection on the newest chunk, queues the hit
 * timestamps and cuts waveforms once enough samples follow them, then raises events for timestamps
 * and cutouts. Settings are given in timestamp and physical units and are converted to sample
 * counts through Tick and to raw values through ConversionFactor. Detection and settings changes
 * share settingsLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.NeuroTools
{
    using Branelor.DataStream;

    public class SpikeDetectorAlgorithm
    {
        /// <summary>
        /// Threshold compares each pair of neighbouring samples with the raw thresholds; Slope
        /// looks for a fast rise followed by a return, measured across a window of samples.
        /// </summary>
        public enum enDetectionType
        {
            Threshold, Slope
        }

        public enum enSlopeDetectionType
        {
            SlopeAmplitude, SlopeStdDev
        }

        public int ID { get; set; }

        private long tick = 0;
        /// <summary>
        /// Timestamp units per sample. Setting it recomputes every sample count from the stored
        /// times, so times may be set before or after Tick; integer division truncates, e.g.
        /// PreTrigger 1000 with Tick 300 gives 3 samples.
        /// </summary>
        public long Tick
        {
            get => tick;
            set
            {
                lock (settingsLock)
                {
                    tick = value;
                    buffer.Tick = value;

                    if (tick > 0)
                    {
                        minSlopeRiseSamples = (int)(MinSlopeRiseTime / Tick);
                        maxSlopeRiseSamples = (int)(MaxSlopeRiseTime / Tick);
                        preTriggerInSamples = (int)(PreTrigger / Tick);
                        postTriggerInSamples = (int)(PostTrigger / Tick);
                    }
                }
            }
        }

        private long conversionFactor = 0;
        /// <summary>
        /// Physical units per raw unit. Raw thresholds are the stored threshold values divided by
        /// it and truncated toward zero, e.g. 1000 / 300 gives 3; while it is 0 the raw thresholds
        /// keep their last values.
        /// </summary>
        public long ConversionFactor
        {
            get => conversionFactor;
            set
            {
                lock (settingsLock)
                {
                    conversionFactor = value;

                    if (conversionFactor > 0)
                    {
                        thresholdUpwards = (int)(risingThresholdValue / ConversionFactor);
                        thresholdDownwards = (int)(fallingThresholdValue / ConversionFactor);
                    }
                }
            }
        }

        private bool risingThreshold = false;
        public bool RisingThreshold
        {
            get => risingThreshold;
            set { lock (settingsLock) { risingThreshold = value; } }
        }

        private bool fallingThreshold = false;
        public bool FallingThreshold
        {
            get => fallingThreshold;
            set { lock (settingsLock) { fallingThreshold = value; } }
        }

        private decimal risingStdDevFactor = 5;
        public decimal RisingStdDevFactor
        {
            get => risingStdDevFactor;
            set { lock (settingsLock) { risingStdDevFactor = value; } }
        }

        private decimal fallingStdDevFactor = -5;
        public decimal FallingStdDevFactor
        {
            get => fallingStdDevFactor;
            set { lock (settingsLock) { fallingStdDevFactor = value; } }
        }

        /// <summary>
        /// Read on every detection call and turned into a whole number of samples there, so a
        /// change applies from the next chunk on.
        /// </summary>
        private long deadTime = 0;
        public long DeadTime
        {
            get => deadTime;
            set
            {
                lock (settingsLock)
                {
                    deadTime = value;
                }
            }
        }

        /// <summary>
        /// Stored in physical units; the raw copy used by CrossingThreshold is refreshed only while
        /// ConversionFactor is positive.
        /// </summary>
        private long risingThresholdValue = 0;
        public long RisingThresholdValue
        {
            get => risingThresholdValue;
            set
            {
                lock (settingsLock)
                {
                    risingThresholdValue = value;

                    if (ConversionFactor > 0)
                    {
                        thresholdUpwards = (int)(risingThresholdValue / ConversionFactor);
                    }
                }
            }
        }

        private long fallingThresholdValue = 0;
        public long FallingThresholdValue
        {
            get => fallingThresholdValue;
            set
            {
                lock (settingsLock)
                {
                    fallingThresholdValue = value;

                    if (ConversionFactor > 0)
                    {
                        thresholdDownwards = (int)(fallingThresholdValue / ConversionFactor);
                    }
                }
            }
        }

        private long preTrigger = 0;
        public long PreTrigger
        {
            get => preTrigger;
            set
            {
                lock (settingsLock)
                {
                    preTrigger = value;
                    if (Tick > 0)
                    {
                        preTriggerInSamples = (int)(PreTrigger / Tick);
                    }
                }
            }
        }

        private long postTrigger = 0;
        public long PostTrigger
        {
            get => postTrigger;
            set
            {
                lock (settingsLock)
                {
                    postTrigger = value;
                    if (Tick > 0)
                    {
                        postTriggerInSamples = (int)(PostTrigger / Tick);
                    }
                }
            }
        }

        /// <summary>
        /// Together with MaxSlopeRiseTime this sets the slope window in samples; CrossingSlope
        /// finds nothing unless the maximum is larger than the minimum.
        /// </summary>
        private long minSlopeRiseTime = 0;
        public long MinSlopeRiseTime
        {
            get => minSlopeRiseTime;
            set
            {
                lock (settingsLock)
                {
                    minSlopeRiseTime = value;
                    if (Tick > 0)
                    {
                        minSlopeRiseSamples = (int)(MinSlopeRiseTime / Tick);
                    }
                }
            }
        }

        private long maxSlopeRiseTime = 0;
        public long MaxSlopeRiseTime
        {
            get => maxSlopeRiseTime;
            set
            {
                lock (settingsLock)
                {
                    maxSlopeRiseTime = value;
                    if (Tick > 0)
                    {
                        maxSlopeRiseSamples = (int)(MaxSlopeRiseTime / Tick);
                    }
                }
            }
        }

        private enSlopeDetectionType slopeDetection = enSlopeDetectionType.SlopeAmplitude;
        public enSlopeDetectionType SlopeDetection
        {
            get => slopeDetection;
            set { lock (settingsLock) { slopeDetection = value; } }
        }

        private enDetectionType detectionType = enDetectionType.Threshold;
        public enDetectionType DetectionType
        {
            get => detectionType;
            set { lock (settingsLock) { detectionType = value; } }
        }

        private long minSlopeAmplitude = 0;
        public long MinSlopeAmplitude
        {
            get => minSlopeAmplitude;
            set { lock (settingsLock) { minSlopeAmplitude = value; } }
        }

        private decimal minSlopeStdDev = 0;
        public decimal MinSlopeStdDev
        {
            get => minSlopeStdDev;
            set { lock (settingsLock) { minSlopeStdDev = value; } }
        }

        /// <summary>
        /// Length of each baseline window in timestamp units, counted from firstTimeStamp.
        /// </summary>
        private long measureTime = 0;
        public long MeasureTime
        {
            get => measureTime;
            set { lock (settingsLock) { measureTime = value; } }
        }

        /// <summary>
        /// Guards the settings and the detection state, so a settings change never lands in the
        /// middle of one chunk's detection.
        /// </summary>
        private object settingsLock = new object();

        public event EventHandler<SpikeTimeStampsEventArgs> EvtSpikeTimeStamps;
        public event EventHandler<SpikeEventArgs> EvtSpikes;
        public event EventHandler<SpikeThresholdsEventArgs> EvtThresholdsEstimated;

        /// <summary>
        /// First timestamp at which a new spike may be accepted, set to the last hit plus DeadTime;
        /// -1 means no dead time is pending.
        /// </summary>
        private long nextDetectionTimeStamp = -1;

        private Statistic channelDataStatistic = new Statistic();

        /// <summary>
        /// Detected timestamps whose cutout could not yet be read because too few samples after
        /// them have arrived.
        /// </summary>
        private List<long> unprocessedTimeStamps = new List<long>();

        /// <summary>
        /// Buffer holding the acquired continuous signal data
        /// </summary>
        private RingBuffer<int> buffer;

        private double channelDataBaselineMean = 0;
        /// <summary>
        /// Starts at the largest double so the first window with a valid standard deviation always
        /// becomes the baseline.
        /// </summary>
        private double channelDataBaselineStdDev = double.MaxValue;

        /// <summary>
        /// Raw-unit thresholds compared directly with the buffered samples.
        /// </summary>
        private int thresholdUpwards;
        private int thresholdDownwards;
        private int minSlopeRiseSamples = 0;
        private int maxSlopeRiseSamples = 0;
        private int preTriggerInSamples;
        private int postTriggerInSamples;

        /// <summary>
        /// Parameter to determine the first packet of the measurement
        /// </summary>
        private bool firstPacket = true;

        /// <summary>
        /// Parameter for saving the first timestamp
        /// </summary>
        private long firstTimeStamp = -1;

        /// <summary>
        /// Number of measure windows to examine; the quietest one, by standard deviation, becomes
        /// the baseline. Values below 1 are stored as 1.
        /// </summary>
        private int baselineRepetitions = 1;
        public int BaselineRepetitions
        {
            get => baselineRepetitions;
            set
            {
                lock (settingsLock)
                {
                    baselineRepetitions = value >= 1 ? value : 1;
                }
            }
        }

        /// <summary>
        /// estimateThresholds decides whether thresholds are set when the last window ends;
        /// currentFrom is the timestamp of the chunk most recently passed to AddRawData;
        /// repetitionsForThresholdEstimation counts windows still to run.
        /// </summary>
        private bool estimateThresholds = true;
        private long currentFrom = -1;
        private int repetitionsForThresholdEstimation = 1;

        public SpikeDetectorAlgorithm(int chID)
        {
            ID = chID;

            buffer = new RingBuffer<int>();
            buffer.Size = 10;
            // Detection runs in the handler subscribed here, not in AddRawData itself.
            buffer.EvtNewData += OnBufferEvtNewData;
        }

        /// <summary>
        /// Returns to the state of a fresh measurement: empty buffer and queue, no dead time, no
        /// baseline, and thresholds estimated again after the next measure windows.
        /// </summary>
        public void Reset()
        {
            lock (settingsLock)
            {
                buffer.Reset();
                nextDetectionTimeStamp = -1;
                channelDataStatistic.Reset();
                unprocessedTimeStamps.Clear();

                firstPacket = true;
                firstTimeStamp = -1;
                estimateThresholds = true;

                channelDataBaselineMean = 0;
                channelDataBaselineStdDev = double.MaxValue;
            }
        }

        /// <summary>
        /// Makes the next AddRawData call restart the measure window at its own timestamp and
        /// reload the repetition count, without touching the buffer or the baseline.
        /// </summary>
        public void ResetFirstPacket()
        {
            lock (settingsLock)
            {
                firstPacket = true;
                firstTimeStamp = -1;
            }
        }

        /// <summary>
        /// Drops buffered data and pending timestamps but keeps the window start; with one
        /// repetition left and no baseline spread, the next window end adopts its statistics
        /// straight away and sets thresholds if estimation is still enabled.
        /// </summary>
        public void ResetBuffer()
        {
            lock (settingsLock)
            {
                buffer.Reset();
                nextDetectionTimeStamp = -1;
                unprocessedTimeStamps.Clear();
                channelDataStatistic.Reset();

                // Reset parameters needed for threshold estimation
                repetitionsForThresholdEstimation = 1;
                channelDataBaselineStdDev = double.MaxValue;
            }
        }

        /// <summary>
        /// Detection, queuing and cutting happen under the lock so settings cannot change in
        /// between; the events are raised after the lock is released.
        /// </summary>
        private void OnBufferEvtNewData(object sender, RingBuffer<int>.NewDataEventArgs e)
        {
            List<long> spikeTimeStamps;
            List<Spike> spikeCutouts;

            lock (settingsLock)
            {
                spikeTimeStamps = DetectSpikes();
                unprocessedTimeStamps.AddRange(spikeTimeStamps);
                spikeCutouts = ExtractCutouts();
            }

            // From is the timestamp of the latest chunk handed to AddRawData and To is one sample
            // past the end reported by the buffer.
            EvtSpikeTimeStamps?.Invoke(this, new SpikeTimeStampsEventArgs(ID, spikeTimeStamps, currentFrom, e.To + Tick));
            EvtSpikes?.Invoke(this, new SpikeEventArgs(ID, spikeCutouts));

            // DetectSlope reads this flag, so it is cleared only after the first chunk has been
            // searched.
            if (firstPacket)
            {
                firstPacket = false;
            }
        }

        /// <summary>
        /// Sorts each chunk into the baseline phase by its timestamp, then always writes it to the
        /// buffer, which leads to detection.
        /// </summary>
        public void AddRawData(DataChunk<int> dataChunk)
        {
            currentFrom = dataChunk.TimeStamp;

            // The first chunk of a measurement opens the first measure window.
            if (firstPacket && firstTimeStamp == -1)
            {
                firstTimeStamp = dataChunk.TimeStamp;
                repetitionsForThresholdEstimation = BaselineRepetitions;
            }

            // While inside the window every sample goes into the running statistics.
            if (IsCollectingStatistics(dataChunk.TimeStamp))
            {
                foreach (int dataSample in dataChunk.Data)
                {
                    channelDataStatistic.Add(dataSample);
                }
            }
            else if (repetitionsForThresholdEstimation > 1)
            {
                // The chunk that closes a window ends it: the window's statistics compete for the
                // baseline and a new window opens at this chunk, whose own samples are not
                // counted. E.g. with three repetitions, the first two window ends take this branch
                // and the third takes the next.
                UpdateStatistics();

                repetitionsForThresholdEstimation--;
                firstTimeStamp = currentFrom;
                channelDataStatistic.Reset();
            }
            else if (estimateThresholds)
            {
                // After the last window the baseline sets thresholds once; later chunks skip all
                // branches until estimation is started again.
                UpdateStatistics();
                SetThresholds(true, true);
                estimateThresholds = false;
            }

            // Written last so the new thresholds already apply when this chunk is searched.
            buffer.Write(dataChunk);
        }

        /// <summary>
        /// A chunk belongs to the window when its start lies before firstTimeStamp + MeasureTime.
        /// </summary>
        private bool IsCollectingStatistics(long timeStamp)
        {
            return timeStamp < (firstTimeStamp + MeasureTime);
        }

        /// <summary>
        /// Opens a new baseline run that starts just after the newest buffered chunk; without a
        /// buffered chunk the next AddRawData call starts it as on a first packet.
        /// </summary>
        public void StartEstimatingThresholds()
        {
            var chunk = buffer.GetCurrentChunk();
            if (chunk != null)
            {
                firstTimeStamp = chunk.TimeStamp + chunk.Data.Length * Tick;
            }
            else
            {
                firstTimeStamp = -1;
                firstPacket = true;
            }

            channelDataStatistic.Reset();

            // Reset channel noise estimation
            channelDataBaselineStdDev = double.MaxValue;

            // Decide whether thresholds ought to be estimated after measure time is over
            estimateThresholds = true;
            repetitionsForThresholdEstimation = BaselineRepetitions;
        }

        /// <summary>
        /// Keeps the quietest window as baseline. A window with fewer than two samples has a NaN
        /// spread, which never compares lower, so it is ignored.
        /// </summary>
        private void UpdateStatistics()
        {
            if (channelDataStatistic.StdDev < channelDataBaselineStdDev)
            {
                channelDataBaselineMean = channelDataStatistic.Mean;
                channelDataBaselineStdDev = channelDataStatistic.StdDev;
            }
        }

        /// <summary>
        /// Each enabled direction gets mean plus its factor times the baseline spread, in raw
        /// units, scaled to physical units; assigning the property converts it back to the raw
        /// threshold.
        /// </summary>
        private void SetThresholds(bool calculateRisingThresholds, bool calculateFallingThresholds)
        {
            lock (settingsLock)
            {
                if (calculateRisingThresholds && RisingThreshold)
                {
                    // E.g. mean 2, spread 10, factor 5 and ConversionFactor 3: 52 raw becomes 156,
                    // and the setter stores 156 / 3 = 52 in thresholdUpwards. With factor -5 the
                    // falling side gives -48, then -144.
                    RisingThresholdValue =
                        (long)(channelDataBaselineMean + ((double)RisingStdDevFactor) * channelDataBaselineStdDev)
                        * ConversionFactor;
                }

                if (calculateFallingThresholds && FallingThreshold)
                {
                    FallingThresholdValue =
                        (long)(channelDataBaselineMean + ((double)FallingStdDevFactor) * channelDataBaselineStdDev)
                        * ConversionFactor;
                }
            }

            // Raised even when neither direction is enabled, with the values currently stored.
            EvtThresholdsEstimated?.Invoke(this, new SpikeThresholdsEventArgs(ID, RisingThresholdValue, FallingThresholdValue));
        }

        /// <summary>
        /// Searches the newest chunk, starting after any dead time carried over from the previous
        /// chunk, and turns the hit positions into timestamps.
        /// </summary>
        private List<long> DetectSpikes()
        {
            int minSlopeRiseAmplitudeInRaw = 0;
            var timeStampList = new List<long>();

            var chunk = buffer.GetCurrentChunk();

            // Nothing to do when no chunk is buffered or the dead time reaches past the chunk's
            // end.
            if (chunk == null ||
                    (nextDetectionTimeStamp >= (chunk.TimeStamp + chunk.Data.Length * Tick))
               )
            {
                return timeStampList;
            }

            // E.g. Tick 50 and DeadTime 200 give a window of 4 samples; with the chunk at 1000 and
            // nextDetectionTimeStamp 1150, deltaT is 150 and the search starts at sample 3.
            int deadWindow = (int)(DeadTime / Tick);
            long deltaT = nextDetectionTimeStamp - chunk.TimeStamp;

            int firstPosition = deltaT <= 0 ? 0 : (int)(deltaT / Tick);

            if (DetectionType == enDetectionType.Threshold)
            {
                if (!RisingThreshold && !FallingThreshold)
                {
                    return timeStampList;
                }
            }
            else if (DetectionType == enDetectionType.Slope)
            {
                if (SlopeDetection == enSlopeDetectionType.SlopeAmplitude)
                {
                    if (ConversionFactor > 0)
                    {
                        // Converts the physical minimum rise to raw units; while ConversionFactor
                        // is 0 it stays 0.
                        minSlopeRiseAmplitudeInRaw = (int)(MinSlopeAmplitude / ConversionFactor);
                    }
                }
                else if (SlopeDetection == enSlopeDetectionType.SlopeStdDev)
                {
                    // The rise amplitude is a multiple of the baseline standard deviation; while no
                    // baseline is estimated yet it stays out of reach.
                    minSlopeRiseAmplitudeInRaw = (int)Math.Min(int.MaxValue, Math.Round(((double)MinSlopeStdDev) * channelDataBaselineStdDev));
                }
            }


            List<int> spikePositions;
            if (DetectionType == enDetectionType.Threshold)
            {
                // The last sample of the previous chunk lets a crossing right at the chunk
                // boundary be found.
                var lastChunk = buffer.GetPreviousChunk();
                int? lastMeasuredValue = null;
                if (lastChunk != null)
                {
                    lastMeasuredValue = lastChunk.Data[lastChunk.Data.Length - 1];
                }

                spikePositions = DetectThresholdExceedance(chunk.Data, deadWindow, firstPosition, lastMeasuredValue);
            }
            else if (DetectionType == enDetectionType.Slope)
            {
                spikePositions = DetectSlope(minSlopeRiseAmplitudeInRaw, deadWindow, firstPosition);
            }
            else
            {
                spikePositions = new List<int>();
            }

            foreach (int position in spikePositions)
            {
                long timeStamp = chunk.TimeStamp + position * Tick;
                timeStampList.Add(timeStamp);

                // Only the last hit of this chunk matters for the next chunk, because hits come in
                // increasing order.
                nextDetectionTimeStamp = timeStamp + DeadTime;
            }

            return timeStampList;
        }

        /// <summary>
        /// Returns the sample indices where the signal crosses an enabled threshold between i-1 and
        /// i. After a hit, the next index checked is hit + deadWindow, as when the dead time
        /// carries over into the next chunk (nextDetectionTimeStamp).
        /// </summary>
        private List<int> DetectThresholdExceedance(
                int[] data,
                int deadWindow,
                int firstPosition,
                int? lastMeasuredValue)
        {
            var discoveredSpikePositions = new List<int>();

            // A window of at least one sample keeps the loop moving forward after a hit.
            if (deadWindow == 0)
            {
                deadWindow++;
            }

            // Sample 0 has no neighbour in this chunk, so it is checked against the previous
            // chunk's last sample if there is one; otherwise the loop starts at 1 so data[i - 1]
            // stays valid.
            if (firstPosition == 0)
            {
                if (lastMeasuredValue.HasValue)
                {
                    if (CrossingThreshold(lastMeasuredValue.Value, data[0]))
                    {
                        discoveredSpikePositions.Add(0);
                        firstPosition = deadWindow;
                    }
                    else
                    {
                        firstPosition = 1;
                    }
                }
                else
                {
                    firstPosition = 1;
                }
            }

            for (int i = firstPosition; i < data.Length; i++)
            {
                if (CrossingThreshold(data[i - 1], data[i]))
                {
                    discoveredSpikePositions.Add(i);
                    // With the loop's own increment the next index checked is the hit plus
                    // deadWindow, e.g. a hit at 5 with deadWindow 4 resumes at 9.
                    i += deadWindow - 1;
                }
            }

            return discoveredSpikePositions;
        }

        private List<int> DetectSlope(
                int slopeAmplitudeThreshold,
                int deadWindow,
                int firstPosition)
        {
            var discoveredSpikePositions = new List<int>();

            if (deadWindow == 0)
            {
                deadWindow++;
            }

            // The first chunk has no previous chunk to look back into, so positions closer to its
            // start than the slope window are skipped.
            if (firstPosition == 0 && firstPacket)
            {
                // Naturally, the data stream begins at past times but we don't know for sure
                // whether the current sensor measurement point was exceeded.
                // Hence, we need to go back maxSlopeRiseSamples for the first analysis in order
                // not to miss considerably early exceedings.
                firstPosition = maxSlopeRiseSamples;
            }

            // Hits skip ahead by deadWindow samples just as in threshold detection.
            for (int i = firstPosition; i < buffer.GetCurrentChunk().Data.Length; i++)
            {
                if (CrossingSlope(i, slopeAmplitudeThreshold))
                {
                    discoveredSpikePositions.Add(i);
                    i += deadWindow - 1;
                }
            }

            return discoveredSpikePositions;
        }

        /// <summary>
        /// Tests sample i for a fast rise and return: valueBegin lies maxSlopeRiseSamples back,
        /// valueEnd lies minSlopeRiseSamples after valueBegin.
        /// </summary>
        private bool CrossingSlope(int i, int slopeAmplitudeThreshold)
        {
            // An empty or inverted window would put valueEnd at or before valueBegin.
            if(maxSlopeRiseSamples <= minSlopeRiseSamples)
            {
                return false;
            }

            int valueBegin;
            DataChunk<int> currentChunk = buffer.GetCurrentChunk();
            if (currentChunk == null)
            {
                return false;
            }
            DataChunk<int> previousChunk = buffer.GetPreviousChunk();

            // Offset from end of previous chunk
            if (i - maxSlopeRiseSamples >= 0)
            {
                valueBegin = currentChunk.Data[i - maxSlopeRiseSamples];
            }
            else
            {
                if(previousChunk == null)
                {
                    return false;
                }
                // A negative offset is counted back from the end of the previous chunk, e.g. i 4
                // with a window of 10 reads its sample at length - 6.
                valueBegin = previousChunk.Data[i - maxSlopeRiseSamples + previousChunk.Data.Length];
            }

            int valueEnd;
            if (i - (maxSlopeRiseSamples - minSlopeRiseSamples) >= 0)
            {
                // The same offset rule as valueBegin, applied to the later sample.
                valueEnd = currentChunk.Data[i - (maxSlopeRiseSamples - minSlopeRiseSamples)];
            }
            else
            {
                if (previousChunk == null)
                {
                    return false;
                }
                valueEnd = previousChunk.Data[i - (maxSlopeRiseSamples - minSlopeRiseSamples) + previousChunk.Data.Length];
            }

            // True when the signal rose by more than the threshold within the short span and
            // sample i has come back below valueBegin plus the threshold, e.g. begin 0, end 80,
            // threshold 50 and current 30.
            if (currentChunk.Data[i] < valueBegin + slopeAmplitudeThreshold
                    && (valueEnd - valueBegin) > slopeAmplitudeThreshold)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A crossing counts only when the older sample is on or at the threshold and the newer one
        /// is strictly beyond it, so a signal sitting above the threshold does not trigger again.
        /// </summary>
        private bool CrossingThreshold(int oldValue, int currentValue)
        {
            if (RisingThreshold
                && oldValue <= thresholdUpwards && thresholdUpwards < currentValue)
            {
                return true;
            }
            else if (FallingThreshold
                && oldValue >= thresholdDownwards && thresholdDownwards > currentValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cuts a waveform for each queued timestamp whose window from PreTrigger before it to
        /// PostTrigger plus one sample after it ends inside the newest chunk; other timestamps stay
        /// queued for later chunks.
        /// </summary>
        private List<Spike> ExtractCutouts()
        {
            var spikes = new List<Spike>();
            DataChunk<int> currentChunk = buffer.GetCurrentChunk();
            // Loops over a copy because matching timestamps are removed from the list during the
            // loop.
            foreach (long unprocessedTimeStamp in unprocessedTimeStamps.ToList())
            {
                // Picked spike waveform needs to be completely contained in current buffer
                if (unprocessedTimeStamp + (PostTrigger + Tick) < currentChunk.TimeStamp + currentChunk.Data.Length * Tick
                    && unprocessedTimeStamp - PreTrigger > 0)
                {
                    try
                    {

                        // The read range runs from PreTrigger before the hit to one sample past
                        // PostTrigger after it.
                        int[] cutout = buffer.Read(
                                        unprocessedTimeStamp - PreTrigger,
                                        unprocessedTimeStamp + PostTrigger + Tick);

                        if(cutout != null)
                        {
                            var spike = new Spike();
                            spike.Cutout = cutout;
                            spike.Timestamp = unprocessedTimeStamp;
                            spike.PreInterval = PreTrigger;
                            spike.PostInterval = PostTrigger;
                            spike.UnitID = 0;

                            spikes.Add(spike);
                        }

                    }
                    catch (IndexOutOfRangeException)
                    {
                        // Data might be not available
                    }

                    // Removed whether or not the read succeeded, so each timestamp is tried only
                    // once.
                    unprocessedTimeStamps.Remove(unprocessedTimeStamp);
                }
            }

            return spikes;
        }

        /// <summary>
        /// Hit timestamps of one searched chunk plus the range that was searched.
        /// </summary>
        public class SpikeTimeStampsEventArgs : EventArgs
        {
            public SpikeTimeStampsEventArgs(int id, List<long> timeStamps, long from, long to)
            {
                ID = id;
                TimeStamps = timeStamps;
                From = from;
                To = to;
            }

            public int ID
            {
                get;
                private set;
            }

            public List<long> TimeStamps
            {
                get;
                private set;
            }

            public long From
            {
                get;
                private set;
            }

            public long To
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Cutouts finished during one chunk; their UnitID is always 0 here.
        /// </summary>
        public class SpikeEventArgs : EventArgs
        {
            public SpikeEventArgs(int id, List<Spike> spikes)
            {
                ID = id;
                Spikes = spikes;
            }

            public int ID
            {
                get;
                private set;
            }

            public List<Spike> Spikes
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Thresholds in physical units after an estimation.
        /// </summary>
        public class SpikeThresholdsEventArgs : EventArgs
        {
            public SpikeThresholdsEventArgs(int id, long risingThreshold, long fallingThreshold)
            {
                ID = id;
                RisingThreshold = risingThreshold;
                FallingThreshold = fallingThreshold;
            }

            public int ID
            {
                get;
                set;
            }

            public long RisingThreshold
            {
                get;
                set;
            }

            public long FallingThreshold
            {
                get;
                set;
            }
        }

        /// <summary>
        /// When disabled, the window after the last repetition sets no thresholds; earlier windows
        /// still update the baseline.
        /// </summary>
        public void SetThresholdEstimationEnabled(bool enabled)
        {
            estimateThresholds = enabled;
        }
    }
}
