// Stand-in for the missing BranelorSDK library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Branelor.DataStream;
using BranelorSDK.Core.Streams;

namespace BranelorSDK.Core.ExtensionDefinitions
{
    /// <summary>
    /// What the instrument factory and the palette read about an extension (explorer or instrument).
    /// </summary>
    public interface IBranelorExtensionMetadata
    {
        string Guid { get; }
        string UniqueName { get; }
        string DisplayName { get; }
        string Description { get; }
        string DeviceCategory { get; }
        string PaletteCategory { get; }
        string OperationMode { get; }
        int VersionMajor { get; }
        int VersionMinor { get; }
        int VersionPatchLevel { get; }
        string VersionBuild { get; }
        string ReleaseTag { get; }
        string StatusTag { get; }
        string Cardinality { get; }
        string BundleName { get; }
        string Author { get; }
        string Copyright { get; }
        string Url { get; }
        string IconImagePath { get; }
        string SupportedDevices { get; }
    }

    /// <summary>
    /// Marks a class as an extension the instrument factory can create. The categories are written as
    /// strings (DeviceCategory = "DataSource", PaletteCategory = "Data Sources"); ExtensionEnumerations
    /// converts them to and from the enum values the shell tests.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class BranelorExtensionMetadataAttribute : Attribute, IBranelorExtensionMetadata
    {
        public string Guid { get; set; }
        public string UniqueName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string DeviceCategory { get; set; }
        public string PaletteCategory { get; set; }
        public string OperationMode { get; set; }
        public int VersionMajor { get; set; }
        public int VersionMinor { get; set; }
        public int VersionPatchLevel { get; set; }
        public string VersionBuild { get; set; }
        public string ReleaseTag { get; set; }
        public string StatusTag { get; set; }
        public string Cardinality { get; set; }
        public string BundleName { get; set; }
        public string Author { get; set; }
        public string Copyright { get; set; }
        public string Url { get; set; }
        public string IconImagePath { get; set; }

        /// <summary>
        /// Devices a data source extension supports, as a list string; empty for the offline plug-ins.
        /// </summary>
        public string SupportedDevices { get; set; } = string.Empty;

        /// <summary>
        /// Returns the metadata attribute of an extension type, or null if it has none.
        /// </summary>
        public static BranelorExtensionMetadataAttribute GetFrom(Type type)
        {
            return type == null ? null : (BranelorExtensionMetadataAttribute)GetCustomAttribute(type, typeof(BranelorExtensionMetadataAttribute), false);
        }
    }

    /// <summary>
    /// The category enums and their string forms. Each enum value has one string that the plug-ins
    /// write into their metadata; the parse methods accept that string and the enum name.
    /// </summary>
    public static class ExtensionEnumerations
    {
        public enum DeviceCategory
        {
            None,
            Explorer,
            DataAcquisition,
            Stimulator,
            Headstage,
            Network,
            MediaDisplay
        }

        public enum PaletteCategory
        {
            General,
            Neuro,
            Explorer,
            Video,
            Media,
            Recorder,
            AmplifierInstrument
        }

        private static readonly Dictionary<DeviceCategory, string> DeviceCategoryStrings = new Dictionary<DeviceCategory, string>
        {
            { DeviceCategory.None, "None" },
            { DeviceCategory.Explorer, "DataSource" },
            { DeviceCategory.DataAcquisition, "DataAcquisition" },
            { DeviceCategory.Stimulator, "Stimulator" },
            { DeviceCategory.Headstage, "Headstage" },
            { DeviceCategory.Network, "Network" },
            { DeviceCategory.MediaDisplay, "MediaDisplay" }
        };

        private static readonly Dictionary<PaletteCategory, string> PaletteCategoryStrings = new Dictionary<PaletteCategory, string>
        {
            { PaletteCategory.General, "General" },
            { PaletteCategory.Neuro, "Neuro" },
            { PaletteCategory.Explorer, "Data Sources" },
            { PaletteCategory.Video, "Video" },
            { PaletteCategory.Media, "Media" },
            { PaletteCategory.Recorder, "Recorder" },
            { PaletteCategory.AmplifierInstrument, "Amplifier Instruments" }
        };

        /// <summary>
        /// The string a plug-in writes as DeviceCategory for this category (Explorer is "DataSource").
        /// </summary>
        public static string GetDeviceCategoryString(this DeviceCategory category)
        {
            return DeviceCategoryStrings[category];
        }

        /// <summary>
        /// The string a plug-in writes as PaletteCategory for this category, also the palette group
        /// label (Explorer is "Data Sources").
        /// </summary>
        public static string GetPaletteCategoryDisplayString(PaletteCategory category)
        {
            return PaletteCategoryStrings[category];
        }

        /// <summary>
        /// Reads a DeviceCategory string of the metadata; unknown or empty strings give None.
        /// </summary>
        public static DeviceCategory GetDeviceCategoryFromString(string text)
        {
            return Parse(text, DeviceCategoryStrings, DeviceCategory.None);
        }

        /// <summary>
        /// Reads a PaletteCategory string of the metadata; unknown or empty strings give General.
        /// </summary>
        public static PaletteCategory GetPaletteCategoryFromDisplayString(string text)
        {
            return Parse(text, PaletteCategoryStrings, PaletteCategory.General);
        }

        private static T Parse<T>(string text, Dictionary<T, string> strings, T fallback) where T : struct
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return fallback;
            }
            string trimmed = text.Trim();
            foreach (var pair in strings)
            {
                if (string.Equals(pair.Value, trimmed, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Key;
                }
            }
            return Enum.TryParse(trimmed, true, out T value) ? value : fallback;
        }
    }

    /// <summary>
    /// Base of everything a data port passes on: data packets, timestamps, segments and stop packets.
    /// </summary>
    public abstract class DataEventArgs : EventArgs
    {
        protected DataEventArgs(StreamID streamID)
        {
            StreamID = streamID;
        }

        /// <summary>
        /// The stream the data belongs to.
        /// </summary>
        public StreamID StreamID { get; }
    }

    /// <summary>
    /// Sent as the last packet of a stream; receivers mark the stream finished.
    /// </summary>
    public class StopPacketEventsArgs : DataEventArgs
    {
        public StopPacketEventsArgs(StreamID streamID) : base(streamID)
        {
        }
    }

    /// <summary>
    /// Event timestamps of several event entities, keyed by entity ID.
    /// </summary>
    public class DictionaryEventTimestampsEventArgs : DataEventArgs
    {
        public DictionaryEventTimestampsEventArgs(StreamID streamID, Dictionary<int, List<DataEvent<int>>> events) : base(streamID)
        {
            Events = events ?? new Dictionary<int, List<DataEvent<int>>>();
        }

        public Dictionary<int, List<DataEvent<int>>> Events { get; }
    }

    /// <summary>
    /// Raised by an explorer when it starts dispatching data; the instrument control starts every
    /// instrument with it. Setting Cancel stops the start.
    /// </summary>
    public class StartDataProcessingEventArgs : CancelEventArgs
    {
        /// <param name="startTimeStamp">First timestamp to process, in microseconds.</param>
        /// <param name="stopTimeStamp">Last timestamp to process, in microseconds.</param>
        /// <param name="isOfflineProcessing">True when the data come from a file (an explorer).</param>
        /// <param name="useTimeWindow">True when only the time window is processed.</param>
        public StartDataProcessingEventArgs(long startTimeStamp, long stopTimeStamp, bool isOfflineProcessing, bool useTimeWindow)
        {
            StartTimeStamp = startTimeStamp;
            StopTimeStamp = stopTimeStamp;
            IsOfflineProcessing = isOfflineProcessing;
            UseTimeWindow = useTimeWindow;
        }

        public long StartTimeStamp { get; }

        public long StopTimeStamp { get; }

        public bool IsOfflineProcessing { get; }

        public bool UseTimeWindow { get; }

        /// <summary>
        /// Length of the processed interval in microseconds (0 if stop is not after start).
        /// </summary>
        public long Duration => Math.Max(0, StopTimeStamp - StartTimeStamp);
    }
}
