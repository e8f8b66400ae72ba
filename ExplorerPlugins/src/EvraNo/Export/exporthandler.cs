/*
 * Builds timestamp providers from spike channels, waveform channels or event displays, and runs
 * the export through an exporter created from the settings. Stream-based providers read through a
 * job queue, while event providers wrap in-memory sequences. ExportFiles writes to the given
 * writer and turns any exception into a failed ResultTuple. Afterwards it disposes every
 * StreamTimestampProvider in the list, so a provider list serves one export only.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CaldaNor;

namespace ExplorerPlugins.EvraNo.Export
{
    internal static class ExportHandler
    {
		public static async Task<ResultTuple> ExportFiles(System.IO.TextWriter writer, ExportSettings settings, List<ITimestampProvider> timestampProviders)
		{
			try
			{
				var timeStampExporter = TimeStampExporterFactory.Create(settings, timestampProviders);
				var asciiTimeStampExportResult = await timeStampExporter.ExportAsync(writer);

				return asciiTimeStampExportResult;
			}
			catch (System.Exception ex)
			{
				// The exception text is carried in the fail result, so callers only need to
				// inspect the returned tuple.
				return ResultTuple.CreateFailTuple("Error during export: " + ex.Message);
			}
			finally
			{
				// Runs after success and failure alike; only stream-backed providers are disposed,
				// while enumerable ones are left untouched.
				foreach(var provider in timestampProviders)
				{
					if(provider is StreamTimestampProvider streamProvider)
					{
						streamProvider.Dispose();
					}
				}
			}
		}

        public static List<ITimestampProvider> GetTimeStampProvidersForSpikeStreams(IJobQueue jobQueue, IStreamSettings streamSettings)
        {
            // Local factory passed to the shared channel walk; these channels get timestamp-stream
            // providers.
            StreamTimestampProvider CreateProvider(string name, IJobQueue queue, StreamEntityID id)
            {
                return new TimestampStreamTimestampProvider(name, queue, id);
            }
            return CreateProvidersForSpikeStreams(jobQueue, streamSettings, CreateProvider);
        }
        public static List<ITimestampProvider> GetTimeStampProvidersForWaveformStreams(IJobQueue jobQueue, IStreamSettings streamSettings)
        {
            // Same channel walk as for spike streams, but each channel gets a cutout-based
            // provider instead.
            StreamTimestampProvider CreateProvider(string name, IJobQueue queue, StreamEntityID id)
            {
                return new CutoutStreamTimestampProvider(name, queue, id);
            }
            return CreateProvidersForSpikeStreams(jobQueue, streamSettings, CreateProvider);
        }

        private delegate StreamTimestampProvider DelegateCreateProvider(string name, IJobQueue queue, StreamEntityID id);

        private static List<ITimestampProvider> CreateProvidersForSpikeStreams(IJobQueue jobQueue, IStreamSettings streamSettings,
            DelegateCreateProvider createProvider)
        {
            var timestampProviders = new List<ITimestampProvider>();

            // A null settings object yields an empty list rather than an exception.
            if (streamSettings != null)
            {
                var selectedChannelIDs = streamSettings.GetSelectedChannelIDsForSelectedArray();
                foreach (int hardwareID in selectedChannelIDs)
                {
                    string channelName = streamSettings.GetNameForElectrodeHardwareID(hardwareID);
                    // The provider name is "Spike El. " plus the electrode name, e.g. "Spike El.
                    // 12" for an electrode named 12.
                    string userName = $"Spike El. {channelName}";
                    int entityID = streamSettings.GetEntityIDForHardwareID(hardwareID);
                    var streamEntityID = new StreamEntityID(streamSettings.GetStreamGuid(), entityID);

					var provider = createProvider.Invoke(userName, jobQueue, streamEntityID);
                    timestampProviders.Add(provider);
                }
            }
            return timestampProviders;
        }


        public static List<ITimestampProvider> GetTimeStampProvidersgForEventDisplays(IEnumerable<IEventDataWrapper> eventData, ExportSettings settings)
        {
            List<ITimestampProvider> timestampProviders = new List<ITimestampProvider>();

            // Hidden displays are skipped, and the rest are ordered by name, which fixes the order
            // of the returned providers.
            foreach (var ed in eventData.Where(e => !e.HiddenByUser).OrderBy(e => e.Name))
            {
                List<TimeRange> toExport = ed.Events;
				// A single range whose From differs from To makes the whole display use the
				// duration setting; otherwise only start times are exported under the display
				// name.
				if(toExport.Any(e => e.From != e.To))
                {
					List<ITimestampProvider> timestampProvdersForExportDuration = CreateTimestampProvidersWhichMatchDurationType(ed.Name, toExport, settings);
                    timestampProviders.AddRange(timestampProvdersForExportDuration);
                }
                else
                {
					var eventTimestamps = toExport.Select(e => e.From);
                    var provider = new EnumerableTimestampProvider(ed.Name, eventTimestamps);
                    timestampProviders.Add(provider);
                }
            }
            return timestampProviders;
        }

        private static List<ITimestampProvider> CreateTimestampProvidersWhichMatchDurationType(string channelName, List<TimeRange> toExport, ExportSettings settings)
        {
            var providers = new List<ITimestampProvider>();

			// Start times, paired by position with the durations below through Zip.
			var idx = toExport.Select(e => e.From);

            switch (settings.ExportDuration)
            {
                case enExportEventDuration.Duration:
                    {
						// The duration is To minus From; e.g. the range 100 to 250 gives
						// TimestampInfo(100, 150).
						var duration = toExport.Select(e => e.To - e.From);
                        var timestampsWithDurations = idx.Zip(duration, (x, y) => new TimestampInfo(x, y));
                        var provider = new EnumerableTimestampProvider(channelName, timestampsWithDurations);
                        providers.Add(provider);
                    }
                    break;
                // Yields two providers named "<name> Start" and "<name> Stop", so start and stop
                // times are listed separately.
                case enExportEventDuration.StartStop:
                    {
						var eventTimestamps = toExport.Select(e => e.From);
						var stopTimestamps = toExport.Select(e => e.To);
                        var providerStart = new EnumerableTimestampProvider(channelName + " Start", eventTimestamps);
                        var providerStop = new EnumerableTimestampProvider(channelName + " Stop", stopTimestamps);
                        providers.Add(providerStart);
                        providers.Add(providerStop);
                    }
                    break;
            }

            // A duration setting matching neither case leaves this list empty, so that display
            // contributes no provider.
            return providers;
        }

    }
}
