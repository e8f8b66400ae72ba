using System;

namespace ExplorerPlugins.Common.VideoSyncToTimeMapper
{
    /// <summary>
    /// Synchs video with TimeLine, so that when time changes in one, the other changes
    /// as well
    /// </summary>
    public class VideoSyncToTimeMapper
    {
        /// <summary>
        /// Must be ascending; lookups below step through neighbouring entries and compare
        /// intervals.
        /// </summary>
        private long[] syncTimeStamps; //sync time stamps when video looks at a frame
        private long experimentDuration;

        public long ExperimentDuration
        {
            get
            {
                return this.experimentDuration;
            }
            set
            {
                this.experimentDuration = value;
            }

        }

        /// <summary>
        /// Get the time of the last sync event in the recording
        /// </summary>
        public long LastSyncTimeStamp
        {
            get
            {
                if (syncTimeStamps == null || syncTimeStamps.Length == 0)
                {
                    // -1 means no sync signal has been set or it is empty.
                    return -1;
                }
                else
                {
                    return syncTimeStamps[syncTimeStamps.Length - 1];
                }
            }
        }

        public int SyncEventCount
        {
            get
            {
                if (syncTimeStamps == null)
                {
                    // -1 distinguishes "never set" from an empty array (0).
                    return -1;
                }
                return syncTimeStamps.Length;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public VideoSyncToTimeMapper()
        {
            this.experimentDuration = -1;
        }

        /// <summary>
        /// add the sync time stamps
        /// </summary>
        /// <param name="syncSignal"></param>
        public void SetSyncSignal(long[] syncSignal)
        {
            this.syncTimeStamps = syncSignal;
        }

        private int GetTCForTimeStampInMicroSecThroughSyncStamps(long ts, int lowIdx)
        {
            int idx = lowIdx;
            bool finished = false;

            do
            {
                long ti = syncTimeStamps[idx];

                if (ts < ti) // ts is before ti; so go back
                {
                    if (idx > 0)
                    {
                        --idx; //take the previous frame
                    }
                    else
                    {
                        finished = true; // already at the first timestamp
                    }
                }
                else
                {
                    // Reads idx + 1, so the index must stay below the last element when this is
                    // reached.
                    if (syncTimeStamps[idx + 1] <= ts) // ts is at or after ti+1; so go to ti+1
                    {
                        if (idx < (syncTimeStamps.Length - 1))
                        {
                            idx++; //take the next frame
                        }
                        else
                        {
                            finished = true; // already at the last timestamp
                        }
                    }
                    else
                    {
                        finished = true; // found the interval between two sync signals
                    }
                }
            }
            while (finished == false);

            // Each sync interval is split into quarters to give time codes; e.g. stamps 1000 and
            // 1400 give an offset of 100, so ts 1050 returns 2*idx+1, 1200 returns 2*idx+2 and
            // 1350 returns 2*idx+3.
            long frameOffset = (syncTimeStamps[idx + 1] - syncTimeStamps[idx]) / 4;
            int innerIdx = 2 * idx; // external index of the inner 2 time code of the current frame

            if (ts < (syncTimeStamps[idx] + frameOffset))
            {
                return innerIdx + 1;
            }
            else if (ts < (syncTimeStamps[idx + 1] - frameOffset))
            {
                return innerIdx + 2;
            }

            return innerIdx + 3;
        }

        /// <summary>
        /// Used to get the nearest frame in the video to the given timestamp
        /// </summary>
        /// <param name="ts">Time stamp in microseconds</param>
        public int GetNearestTCForTimeStampInMicroSec(long ts)
        {
            // Play back at beginning: The is some offset between MEASTIM and the synch: MEASTIM marks the start of the recording.
            // When a new recording is created the event timestamps are stripped of the offset.
            if (ts < 0)
            {
                return -1;
            }

            if ((syncTimeStamps != null) && (syncTimeStamps.Length > 0))
            {
                // Times before the first sync pulse map to time code 1.
                if (ts < syncTimeStamps[0]) // before the first video frame
                {
                    return 1; // return first frame
                }

                if (syncTimeStamps[syncTimeStamps.Length - 1] <= ts) // after or at the last signal
                {
                    int idx = syncTimeStamps.Length - 1; // start with the last frame
                    // With a single stamp there is no interval, so the offset is 0; otherwise the
                    // last interval's spacing is reused past the end.
                    long frameOffset = idx > 0 ? (syncTimeStamps[idx] - syncTimeStamps[idx - 1]) / 4 : 0;
                    int innerIdx = 2 * idx; // external index of the inner 2 time code of the current frame

                    if (ts < (syncTimeStamps[idx] + frameOffset))
                    {
                        return innerIdx + 1;
                    }

                    return innerIdx + 2;
                }

                // Initial guess assumes evenly spaced pulses over ExperimentDuration; e.g. 1000
                // stamps, duration 10000000 and ts 5000000 guess index 500. The search then walks
                // from there.
                int guessIdx = (int)Math.Round(syncTimeStamps.Length / (double)ExperimentDuration * ts, MidpointRounding.AwayFromZero);

                if (syncTimeStamps.Length <= guessIdx)
                {
                    // Clamped so the search can read idx + 1.
                    guessIdx = syncTimeStamps.Length - 2;
                }
                else if (guessIdx < 0)
                {
                    // An unknown experiment duration (-1) gives a negative guess; the search then
                    // starts at the first stamp.
                    guessIdx = 0;
                }

                return GetTCForTimeStampInMicroSecThroughSyncStamps(ts, guessIdx);
            }
            else
            {
                System.Diagnostics.Trace.TraceWarning(@"Campden Video: Sync timestamps not found");
                return -1;
            }
        }

        /// <summary>
        /// Return Timestamp for a given time code.
        /// </summary>
        /// <param name="timeCode">Time code for sync signal</param>
        public long GetTimeStampForTCinMicroSecs(int timeCode)
        {
            // Two time codes per sync interval, e.g. time code 7 maps to stamp index 3; codes
            // beyond the array return the last stamp.
            int idxTC = (int)Math.Floor((timeCode) / 2.0);

            if (idxTC < 0)
            {
                return 0;
            }

            if (syncTimeStamps == null || syncTimeStamps.Length == 0)
            {
                //Campden synchronizing video is not possible
                return 0;
            }
            else if (syncTimeStamps.Length - 1 <= idxTC)
            {
                //last frame
                return syncTimeStamps[syncTimeStamps.Length - 1];
            }
            else
            {
                return syncTimeStamps[idxTC];
            }
        }
    }
}
