/*
 * Holds a custom MEA layout bound to one device identity (vendor, product and BCD values, name and
 * adapter type) and to one connector with a fixed channel count. The values come either from a
 * DeviceID plus connector details given to the constructor, or from the "Custom" element of a
 * layout XML document through ReadXml. IsCompatible then checks a connected DeviceID against the
 * stored identity and asks DataSourceMeaConfiguration whether the stored connector and channel
 * count fit that device. ReadXml and Write report errors as a ResultTuple instead of throwing.
 */
using Branelor.DeviceTools;
using System;
using CaldaNor;
using System.Xml.Linq;
using System.Xml.Schema;
using System.ComponentModel.Design;

namespace Branelor.MeaConfigurations
{
    public class MeaLayoutCustom
    {
        private ushort vendorID = 0;
        private ushort productID = 0;
        private ushort bcdDevice = 0;
        private string deviceName;

        private int maxParallelMeaConnectors = 0;
        private string connector;
        private int connectorNumberOfChannels = 0;

        private string comment;

        public DeviceID.EnAdapterType AdapterType { get; private set; }

        public string ConnectorName { get { return connector; } }

        public int ConnectorNumberOfChannels { get { return connectorNumberOfChannels; } }
        public string Comment { get { return comment; } }
        public string IconFileName { get { return "CustomLayout.png"; } }

        private readonly int version = 1;

        public MeaLayoutCustom() { }
        /// <summary>
        /// Copies the identity straight from the DeviceID; the comment field is not set here, so
        /// Comment stays null for layouts built this way.
        /// </summary>
        public MeaLayoutCustom(DeviceID devID, int maxConnectors, string conn, int numChannels)
        {
            vendorID = devID.VendorID;
            productID = devID.ProductID;
            bcdDevice = devID.BcdDevice;
            deviceName = devID.DeviceName;
            AdapterType = devID.PropDeviceConfig.AdapterType;
            maxParallelMeaConnectors = maxConnectors;
            connector = conn;
            connectorNumberOfChannels = numChannels;
        }

        /// <summary>
        /// Every element under "Custom" is required: a missing one makes Element(...) return null,
        /// and the resulting exception is turned into a fail tuple. Fields are assigned in order,
        /// so the fields read before a failure keep their new values.
        /// </summary>
        public ResultTuple ReadXml(XDocument xDoc)
        {
            try
            {
                XElement el = xDoc.Root;
                int version = int.Parse(el.Element("Custom").Attribute("Version").Value);
                deviceName = el.Element("Custom").Element("DeviceName").Value;

                // The IDs are parsed as hexadecimal, so a stored "1A" yields 26 and a non-hex text
                // fails the whole read.
                vendorID = System.Convert.ToUInt16(el.Element("Custom").Element("VendorID").Value, 16);
                productID = System.Convert.ToUInt16(el.Element("Custom").Element("ProductID").Value, 16);
                bcdDevice = System.Convert.ToUInt16(el.Element("Custom").Element("BCDDevice").Value, 16);
                AdapterType = PropertyDeviceConfig.GetAdapterTypeFromString(el.Element("Custom").Element("AdapterType").Value);

                maxParallelMeaConnectors = int.Parse(el.Element("Custom").Element("MaxParallelMEAConnectors").Value);
                connector = el.Element("Custom").Element("Connector").Value;
                connectorNumberOfChannels = int.Parse(el.Element("Custom").Element("ConnectorNumberOfChannels").Value);

                comment = el.Element("Custom").Element("Comment").Value;
            }
            catch (Exception ex)
            {
                return ResultTuple.CreateFailTuple(ex.Message);
            }

            return ResultTuple.CreateOkTuple();
        }

        public ResultTuple Write()
        {
            try
            {
                XElement cust = new XElement("Custom");
                cust.SetAttributeValue("Version", version);
            }
            catch (Exception ex)
            {
                return ResultTuple.CreateFailTuple(ex.Message);
            }
            return ResultTuple.CreateOkTuple();
        }
        /// <summary>
        /// The BCD value, device name and adapter type are not compared; only vendor and product
        /// must match exactly.
        /// </summary>
        public bool IsCompatible(DeviceID deviceID)
        {
            if (vendorID != deviceID.VendorID || productID != deviceID.ProductID)
                return false;
            // Only devices for which IsMea21_256Device is true must also have the connector listed
            // in DataSourceMeaConfiguration.
            if (deviceID.IsMea21_256Device() && !DataSourceMeaConfiguration.Exists(deviceID, connector))
                return false;
            // The channel count that DataSourceMeaConfiguration returns for this device and
            // connector must equal the stored count, or the layout is rejected.
            if (DataSourceMeaConfiguration.GetConnectorNumberOfChannels(deviceID, connector, connectorNumberOfChannels) != connectorNumberOfChannels)
                return false;
            if (!DataSourceMeaConfiguration.AcceptHeadstageFirst(deviceID, connector))
                return false; ;
            return true;
        }
    }
}
