// Stand-in for the missing Branelor.DeviceTools library: only the members this program calls.
using System;

namespace Branelor.DeviceTools
{
    /// <summary>
    /// Identity of one data source or stimulator: USB IDs, names, serial number and its configuration.
    /// The device family queries read the device and product names, so an ID built from a stored
    /// recording answers them too.
    /// </summary>
    public class DeviceID
    {
        public enum EnAdapterType
        {
            NONE = 0,
            UNKNOWN = 1,
            MEA60_HS_1 = 10,
            MEA60_HS_2 = 11,
            MEA120_HS_1 = 12,
            MEA21_W252_4ENC = 20,
            MEA21_W252_2ENC = 21,
            MEA21_W252_2ENC_6Wellplate = 22,
            MEA21_W252_2ENC_9Wellplate = 23,
            MEA21_W252_2ENC_Test = 24
        }

        public enum EnBusType { Unknown = 0, Usb, Network, Virtual }

        /// <summary>
        /// Outcome of a device operation: OK, or failed with a message.
        /// </summary>
        public class DeviceResult
        {
            private readonly bool isOK;

            public string Message { get; private set; }

            private DeviceResult(bool isOK, string message)
            {
                this.isOK = isOK;
                Message = message ?? string.Empty;
            }

            public static DeviceResult CreateOkResult()
            {
                return new DeviceResult(true, string.Empty);
            }

            public static DeviceResult CreateFailResult(string message)
            {
                return new DeviceResult(false, message);
            }

            public bool IsOK()
            {
                return isOK;
            }
        }

        public ushort VendorID { get; set; }
        public ushort ProductID { get; set; }
        public ushort BcdDevice { get; set; }
        public int Version { get; set; }
        public string SerialNumber { get; set; } = string.Empty;
        public string DeviceName { get; set; } = string.Empty;
        public string ProductName { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public string HwVersion { get; set; } = string.Empty;
        public string DevicePath { get; set; } = string.Empty;
        public string Ident { get; set; } = string.Empty;
        public EnBusType BusType { get; set; }
        public bool W2100MultiHeadstageMode { get; set; }
        public DeviceUsbInfo DeviceUsbInfo { get; set; }
        public Me2100Settings Me2100Settings { get; set; }
        public PropertyDeviceConfig PropDeviceConfig { get; set; } = new PropertyDeviceConfig();

        /// <summary>
        /// Same physical unit: vendor, product and serial number agree, whatever virtual device or
        /// instance either ID stands for.
        /// </summary>
        public bool EqualsWithoutVirtualDevice(DeviceID other)
        {
            if (other == null)
                return false;
            return VendorID == other.VendorID && ProductID == other.ProductID
                && string.Equals(SerialNumber ?? string.Empty, other.SerialNumber ?? string.Empty, StringComparison.Ordinal);
        }

        public bool IsMe2100Device()
        {
            return NameContains("ME2100");
        }

        public bool IsMea2100LpDevice()
        {
            return NameContains("MEA2100LP");
        }

        public bool IsMea21_256Device()
        {
            return NameContains("MEA2100256");
        }

        public bool IsW2100Device()
        {
            return NameContains("W2100");
        }

        public bool IsGe2100Device()
        {
            return NameContains("GE2100");
        }

        public bool IsCampdenDevice()
        {
            return NameContains("CAMPDEN");
        }

        /// <summary>
        /// Devices that run through the SCU connector: the ME2100 and the MEA2100 LP families.
        /// </summary>
        public bool IsScuDevice()
        {
            return IsMe2100Device() || IsMea2100LpDevice() || NameContains("SCU");
        }

        public bool IsScuMultiInstance()
        {
            return IsScuDevice() && Me2100Settings != null && Me2100Settings.IsMe2100MultiInstanceMode;
        }

        public bool IsMe2100OrMea2100LpMultiInstance()
        {
            return (IsMe2100Device() || IsMea2100LpDevice()) && Me2100Settings != null && Me2100Settings.IsMe2100MultiInstanceMode;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1:X4}:{2:X4}) {3}", DeviceName, VendorID, ProductID, SerialNumber);
        }

        // Compares against the device and product names, upper case, without blanks, '-' and '_'.
        private bool NameContains(string family)
        {
            return Normalize(DeviceName).Contains(family) || Normalize(ProductName).Contains(family);
        }

        private static string Normalize(string name)
        {
            if (string.IsNullOrEmpty(name))
                return string.Empty;
            return name.ToUpperInvariant().Replace(" ", string.Empty).Replace("-", string.Empty).Replace("_", string.Empty);
        }
    }
}
