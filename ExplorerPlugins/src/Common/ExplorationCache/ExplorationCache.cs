/*
 * Holds what identifies one analog stream in an opened data file (reader, file path, stream Guid
 * and recording header index), together with the tick window currently loaded. It resolves channel
 * IDs to entity IDs through a map that subclasses fill in. Only subclasses can move the window
 * bounds.
 */
using Branelor.RawDataFileIO;

namespace ExplorerPlugins.Common.ExplorationCache
{
    using System;
	using System.Collections.Generic;
    using AlvaLio.Common;

    public abstract class ExplorationCache : IExplorationCache
    {
	    private long from;
	    private long to;
	    private readonly int recodingHeaderNumber;
	    private readonly Guid streamGuid;
	    private readonly Reader reader;
		private readonly string dataFile;

        public long From
        {
	        get => from;
	        protected set => from = value;
        }

        public long To
        {
	        get => to;
	        protected set => to = value;
        }

        public int RecordingHeaderNumber => recodingHeaderNumber;

        public Guid StreamGuid => streamGuid;

        public Reader Reader => reader;

        public string DataFile => dataFile;

        /// <summary>
        /// Keyed by channel ID, with the entity key as the value; it stays null until a subclass
        /// assigns it, and lookups need it set.
        /// </summary>
        protected Dictionary<int, int> ChannelToEntityMap;

        public int? MapChannelIdToEntityId(int channelID)
        {
            // Returns null for an unknown channel ID instead of throwing.
            return (ChannelToEntityMap.ContainsKey(channelID)) ? ChannelToEntityMap[channelID] : (int?) null;
        }

        public ExplorationCache(Reader reader, string dataFile, Guid streamGuid, int recordingHeaderNumber)
        {
            this.reader = reader;
            this.dataFile = dataFile;
            this.streamGuid = streamGuid;
            this.recodingHeaderNumber = recordingHeaderNumber;
        }
    }
}
