// Stand-in for the missing GalteLio plug-in management library: only the members this program calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Branelor.DeviceTools;

namespace GalteLio.PluginManagement
{
    /// <summary>
    /// The devices a data source plug-in supports. A device list is a text of entries separated by
    /// ';', each "VendorID:ProductID" in hexadecimal (with or without "0x"), optionally followed by
    /// ":Name", e.g. "0x0650:0x0040:Amplifier;0650:0041". Deserialize adds devices given besides the
    /// plug-in's own (from the program's settings).
    /// </summary>
    public class SupportedPluginDevices
    {
        private readonly List<DeviceID> additionalDevices = new List<DeviceID>();

        /// <summary>
        /// Adds the devices of a device list text to the additional devices. Entries that cannot be
        /// read are skipped.
        /// </summary>
        public void Deserialize(string deviceList)
        {
            foreach (DeviceID id in Parse(deviceList))
            {
                if (!additionalDevices.Any(d => d.VendorID == id.VendorID && d.ProductID == id.ProductID))
                {
                    additionalDevices.Add(id);
                }
            }
        }

        /// <summary>
        /// The devices of the plug-in's device list text together with the additional devices, each
        /// vendor/product pair once.
        /// </summary>
        public SupportedDevices GetSupportedDevices(string pluginDeviceList)
        {
            var result = new SupportedDevices();
            foreach (DeviceID id in Parse(pluginDeviceList).Concat(additionalDevices))
            {
                if (!result.Any(d => d.VendorID == id.VendorID && d.ProductID == id.ProductID))
                {
                    result.Add(id);
                }
            }
            return result;
        }

        private static IEnumerable<DeviceID> Parse(string deviceList)
        {
            if (string.IsNullOrWhiteSpace(deviceList))
            {
                yield break;
            }
            foreach (string entry in deviceList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(':');
                if (parts.Length < 2 || !TryParseHex(parts[0], out ushort vendor) || !TryParseHex(parts[1], out ushort product))
                {
                    continue;
                }
                yield return new DeviceID
                {
                    VendorID = vendor,
                    ProductID = product,
                    DeviceName = parts.Length > 2 ? parts[2].Trim() : string.Empty
                };
            }
        }

        private static bool TryParseHex(string text, out ushort value)
        {
            string hex = text.Trim();
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                hex = hex.Substring(2);
            }
            return ushort.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
        }
    }
}
