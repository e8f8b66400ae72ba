// Stand-in for the missing Branelor.DeviceTools library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.DeviceTools
{
    /// <summary>
    /// Adapter and channel configuration of a device.
    /// </summary>
    public class PropertyDeviceConfig
    {
        public DeviceID.EnAdapterType AdapterType { get; set; } = DeviceID.EnAdapterType.NONE;
        public int ChannelCountDSP { get; set; }
        public int ChannelCountHS1 { get; set; }
        public int ChannelCountHS2 { get; set; }
        public int ChannelCountIF { get; set; }
        public int ConsecutiveHeadstageIndex { get; set; }
        public int HeadstageConnectorIndex { get; set; }
        public int HeadstageId { get; set; }
        public int InstanceIndex { get; set; }
        public int VirtualDevice { get; set; }
        public uint LockMaskDataSource { get; set; }
        public int NumVirtualDevicesConfiguration { get; set; }

        /// <summary>
        /// The adapter type as the text configuration files use: the enum name.
        /// </summary>
        public string GetAdapterTypeString()
        {
            return AdapterType.ToString();
        }

        /// <summary>
        /// Reads an adapter type name (case ignored); an empty text is NONE, an unknown one UNKNOWN.
        /// </summary>
        public static DeviceID.EnAdapterType GetAdapterTypeFromString(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return DeviceID.EnAdapterType.NONE;
            DeviceID.EnAdapterType result;
            var name = text.Trim();
            if (!name.All(char.IsDigit) && Enum.TryParse(name, true, out result) && Enum.IsDefined(typeof(DeviceID.EnAdapterType), result))
                return result;
            return DeviceID.EnAdapterType.UNKNOWN;
        }
    }

    /// <summary>
    /// Settings of an SCU system: multi-instance mode, suspend mode and its headstages by serial number.
    /// </summary>
    public class Me2100Settings
    {
        public int Version { get; set; }
        public string DeviceName { get; set; } = string.Empty;
        public bool IsMe2100MultiInstanceMode { get; set; }
        public string SelectedMultiInstanceSerialNumber { get; set; } = string.Empty;
        public bool MultiHeadstageMode { get; set; }
        public bool SuspendModeEnabled { get; set; }
        public int SuspendModeAcqDuration { get; set; }
        public int SuspendModeSleepDuration { get; set; }
        public Dictionary<string, Me2100HeadstageSetting> HeadstageSettings { get; set; } = new Dictionary<string, Me2100HeadstageSetting>();
    }

    /// <summary>
    /// One headstage of an SCU system.
    /// </summary>
    public class Me2100HeadstageSetting
    {
        public bool Connected { get; set; }

        /// <summary>
        /// A headstage serial number is a non-empty run of decimal digits (array names such as
        /// "A1" or "Well 3" are not).
        /// </summary>
        public static bool IsValidMe2100HeadstageSerialNumber(string serialNumber)
        {
            if (string.IsNullOrWhiteSpace(serialNumber))
                return false;
            return serialNumber.Trim().All(c => c >= '0' && c <= '9');
        }
    }

    /// <summary>
    /// USB details of a connected device.
    /// </summary>
    public class DeviceUsbInfo
    {
        public enum EnUsbSpeed { Unknown = 0, Low, Full, High, Super }

        public string RootHubName { get; set; } = string.Empty;
        public string RootHubVendorName { get; set; } = string.Empty;
        public EnUsbSpeed DeviceSpeed { get; set; }
        public EnUsbSpeed EnumerationSpeed { get; set; }
        public ushort UsbVendorIdEnum { get; set; }
    }

    /// <summary>
    /// Devices a plug-in supports, each named by its vendor and product ID.
    /// </summary>
    public class SupportedDevices : List<DeviceID>
    {
    }

    /// <summary>
    /// An instrument bound to a device.
    /// </summary>
    public interface IDevice
    {
        DeviceID GetDeviceID();
    }
}
