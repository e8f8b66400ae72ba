using System.Collections.Generic;
using BranelorSDK.Core.Streams;

namespace CommonInstruments
{
    /// <summary>
    /// The input streams of an instrument and whether each has finished (its stop packet came).
    /// Streams that send no progress are not waited for.
    /// </summary>
    public class ProgressHandler
    {
        private class StreamState
        {
            public bool Finished;
            public bool DoesNotSendProgress;
        }

        private readonly Dictionary<StreamID, StreamState> streams = new Dictionary<StreamID, StreamState>();

        public void AddStream(StreamSettings streamSettings)
        {
            if (streamSettings != null)
            {
                streams[streamSettings.StreamID] = new StreamState { DoesNotSendProgress = streamSettings.DoesNotSendProgress };
            }
        }

        public void RemoveStream(StreamID streamID)
        {
            if (streamID != null)
            {
                streams.Remove(streamID);
            }
        }

        public void SetStreamFinished(StreamID streamID)
        {
            if (streamID != null && streams.TryGetValue(streamID, out StreamState state))
            {
                state.Finished = true;
            }
        }

        public void UpdateDoesNotSendProgress(StreamID streamID, bool doesNotSendProgress)
        {
            if (streamID != null && streams.TryGetValue(streamID, out StreamState state))
            {
                state.DoesNotSendProgress = doesNotSendProgress;
            }
        }

        /// <summary>
        /// True when the stream's stop packet came, or when the stream sends no progress (it is not
        /// waited for); false for a stream that is not followed.
        /// </summary>
        public bool IsStreamFinished(StreamID streamID)
        {
            return streamID != null && streams.TryGetValue(streamID, out StreamState state) && (state.Finished || state.DoesNotSendProgress);
        }
    }
}
