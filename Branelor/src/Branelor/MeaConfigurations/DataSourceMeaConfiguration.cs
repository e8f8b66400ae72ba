/*
 * Reads BranelorDeviceConfiguration.xml from a directory, finds the device entry whose hex vendor
 * and product IDs match a DeviceID, and registers the predefined layouts of its MEA connectors
 * into a Layouts collection. Each layout named by a MeaID is loaded from its own XML file in the
 * same directory. Load must run first, because it creates that collection; AddCustomLayouts then
 * adds layouts from a separate custom directory, and the getters only pass queries on to it.
 * Per-layout load errors are joined into one message, and any message makes Load fail even when
 * other layouts were registered.
 */
using Branelor.DeviceTools;
using CaldaNor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using static Branelor.DeviceTools.DeviceID;

namespace Branelor.MeaConfigurations
{
    public class DataSourceMeaConfiguration
    {
        /// <summary>
        /// Replaced with a new, empty collection on every Load call, so layouts from an earlier
        /// Load or AddCustomLayouts call are dropped.
        /// </summary>
        private Layouts layouts;
        /// <summary>
        /// Set from the header FileDate while the configuration is loaded, and left unchanged when
        /// the date cannot be parsed.
        /// </summary>
        private DateTime dateTime;
        public int MaxParallelMeaConnectors { get; set; }

        /// <summary>
        /// Written once per connector of the matching device, so after Load it holds the value of
        /// the last connector read.
        /// </summary>
        public int MaxParallelChips { get; set; }

        /// <summary>
        /// Release is the default: LoadMeaIDs and ConvertStringToLayoutUsage use it when no
        /// LayoutUsage attribute or no known name is found.
        /// </summary>
        public enum EnLayoutUsage { Unknown = 0, Release, TestMode, Experimental, Custom, CustomNMI, Custom1, Custom2, Custom3 };

        public DataSourceMeaConfiguration()
        {
        }

        #region Methods
        /// <summary>
        /// Example: configFilePath "cfg" and meaID "A" give "cfg" combined with "A.xml", using the
        /// platform's path separator.
        /// </summary>
        public static string GetLayoutFilePath(string configFilePath, string meaID)
        {
            return Path.Combine(configFilePath, meaID + ".xml");
        }

        /// <summary>
        /// Steps run in order: file exists, header is valid, at least one Device element exists,
        /// then every matching device and connector is processed. Only NullReferenceException is
        /// caught in the loop, so a bad hex ID or integer text escapes as an exception.
        /// </summary>
        public DeviceResult Load(DeviceID deviceID, string configFilePath)
        {
            layouts = new Layouts();
            var fullPath = Path.Combine(configFilePath, "BranelorDeviceConfiguration.xml");

            DeviceResult result;
            if (!File.Exists(fullPath))
                return DeviceResult.CreateFailResult(fullPath + " not found");

            var configDocument = XDocument.Load(fullPath);
            // A missing Header, Version or FileDate element stops the load before any device is
            // read.
            result = VersionAndDate(configDocument);
            if (!result.IsOK())
                return result;

            // Expected shape: BranelorDeviceConfiguration/Devices/Device, each with hex VendorID
            // and ProductID and a MEAConnectors list.
            var deviceElements = configDocument.Elements("BranelorDeviceConfiguration")
                .Elements("Devices")
                .Elements("Device");

            // Makes the element sequence a list so that Any and the loop that follows do not run
            // the query twice.
            var deviceElementList = deviceElements as IList<XElement>
                                    ?? deviceElements.ToList();

            if (!deviceElementList.Any())
                return DeviceResult.CreateFailResult("Device element not found in configuration file");

            var message = string.Empty;
            bool deviceIDFound = false;
            try
            {
                foreach (var device in deviceElementList)
                {
                    // IDs are read as base 16, so "1A" gives 26; a missing VendorID or ProductID
                    // element throws NullReferenceException, which is caught below and added to
                    // the message.
                    var vid = System.Convert.ToUInt16(device.Element("VendorID").Value, 16);
                    var pid = System.Convert.ToUInt16(device.Element("ProductID").Value, 16);
                    if (vid == deviceID.VendorID && pid == deviceID.ProductID)
                    {
                        MaxParallelMeaConnectors = int.Parse(device.Element("MaxParallelMEAConnectors").Value);
                        foreach (var mEAConnector in device.Elements("MEAConnectors").Elements("MEAConnector"))
                        {
                            var connector = mEAConnector.Element("Name").Value;
                            // NumberOfChannels is optional and stays 0 when absent, so
                            // amountOfChannels can fill in a default.
                            MaxParallelChips = int.Parse(mEAConnector.Element("MaxParallelChips").Value);
                            int numberOfChannels = 0;
                            if (mEAConnector.Element("NumberOfChannels") != null)
                            {
                                numberOfChannels = int.Parse(mEAConnector.Element("NumberOfChannels").Value);
                            }

                            // workaround to restrict the layouts to a certain connector
                            bool loadLayouts = true;
                            // For these devices the channel count is forced to 256 whatever the
                            // file says, and only the connector that matches the adapter type
                            // loads layouts.
                            if (deviceID.IsMea21_256Device())
                            {
                                numberOfChannels = 256;
                                loadLayouts = IsMea2_256_Connector(deviceID, connector);
                            }

                            numberOfChannels = amountOfChannels(deviceID, connector, numberOfChannels);

                            // if 256 chanels device just load for connect. MEA2100_Mini_256
                            if (loadLayouts)
                            {
                                // until this point we usually do not know "EXpert mode" or not, so collect all layouts.
                                var res = LoadMeaIDs(deviceID, configFilePath, connector, mEAConnector, numberOfChannels);
                                // An empty result counts as success even when ConnectorOK rejected
                                // the connector and nothing was loaded.
                                if (res != string.Empty)
                                {
                                    message += res;
                                }
                                else
                                {
                                    deviceIDFound = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                message += ex.Message;
            }

            // An error message takes precedence over a found device; a device with no loaded
            // connectors is reported with hex IDs and the file path.
            if (message != string.Empty)
                result = DeviceResult.CreateFailResult(message);
            else if (deviceIDFound)
                result = DeviceResult.CreateOkResult();
            else
                result = DeviceResult.CreateFailResult(string.Format("Device ({0:X},{1:X}) not found in configuration file {2}", deviceID.VendorID, deviceID.ProductID, fullPath));
            return result;
        }

        /// <summary>
        /// Fills in a channel count only for the BRANELOR_SCU connector when the file gave 0.
        /// Example: an MEA2100-LP device with 0 gets 64; any other connector, or any nonzero count,
        /// is returned unchanged.
        /// </summary>
        internal static int amountOfChannels(DeviceID deviceID, string connector, int nrChannels)
        {
            int result = nrChannels;
            if (connector == "BRANELOR_SCU" && nrChannels == 0)
            {
                if (deviceID.IsMe2100Device())
                {
                    result = 32;
                }
                else if (deviceID.IsMea2100LpDevice())
                {
                    result = 64;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false for every adapter type not listed, so such devices load no connector's
        /// layouts.
        /// </summary>
        internal static bool IsMea2_256_Connector(DeviceID deviceID, string connector)
        {
            bool loadLayouts = false;
            switch (deviceID.PropDeviceConfig.AdapterType)
            {
                case EnAdapterType.MEA21_W252_4ENC:
                    loadLayouts = connector == "BRANELOR_MEA2100-256";
                    break;

                case EnAdapterType.MEA21_W252_2ENC:
                    loadLayouts = connector == "BRANELOR_MEA2100-2_252_2";
                    break;

                case EnAdapterType.MEA21_W252_2ENC_6Wellplate:
                    loadLayouts = connector == "BRANELOR_MEA2100-2_252_2_6Well";
                    break;

                case EnAdapterType.MEA21_W252_2ENC_9Wellplate:
                    loadLayouts = connector == "BRANELOR_MEA2100-2_252_2_9Well";
                    break;

                case EnAdapterType.MEA21_W252_2ENC_Test:
                    loadLayouts = connector == "BRANELOR_MEA2100-2_252_2_Test";
                    break;

                case EnAdapterType.UNKNOWN:
                    loadLayouts = connector == "Unknown";
                    break;

                case EnAdapterType.NONE:
                    loadLayouts = connector == "None";
                    break;

                default: break;
            }
            return loadLayouts;
        }

        /// <summary>
        /// Collects the error text of all MeaIDs of one connector; an empty string means every
        /// listed layout was loaded, or that ConnectorOK skipped the connector.
        /// </summary>
        private string LoadMeaIDs(DeviceID deviceID, string configFilePath, string connector, XElement connectorElement, int numberOfChannels)
        {
            string res = string.Empty;

            // zwei unterschiedliche HS Layouts nicht mehr unterst√ºtzt
            if (ConnectorOK(deviceID, connector))
            {
                foreach (var mealayout in connectorElement.Elements("MeaIDs").Elements("MeaID"))
                {
                    var layoutUsage = EnLayoutUsage.Release;
                    // Only an attribute named LayoutUsage counts; if it appeared more than once,
                    // the last one would win.
                    foreach (var attr in mealayout.Attributes())
                    {
                        if (attr.Name == "LayoutUsage")
                        {
                            layoutUsage = ConvertStringToLayoutUsage(attr.Value);
                        }
                    }
                    // Each call returns the message text so far, with any new error text appended.
                    res = AddLayoutFileFromMeaID(configFilePath, mealayout.Value, res, deviceID.PropDeviceConfig.AdapterType, connector, numberOfChannels, layoutUsage);
                }
            }
            return res;
        }

        /// <summary>
        /// For a headstage adapter, the connector is accepted only when its name equals the
        /// adapter's connector name; for every other adapter type any connector is accepted.
        /// </summary>
        internal static bool ConnectorOK(DeviceID deviceID, string connector)
        {
            string adapterConnector;
            switch (deviceID.PropDeviceConfig.AdapterType)
            {
                case EnAdapterType.MEA60_HS_1:
                    adapterConnector = "MEA2100_HS60";
                    break;

                case EnAdapterType.MEA60_HS_2:
                    adapterConnector = "MEA2100_HS2x60";
                    break;

                case EnAdapterType.MEA120_HS_1:
                    adapterConnector = "MEA2100_HS120";
                    break;

                default:
                    //unterscheidung: name wird aus adaptertype erzeugt
                    if ((int)deviceID.PropDeviceConfig.AdapterType >= 1000 && (int)deviceID.PropDeviceConfig.AdapterType <= 1005)
                    {
                        // Adapter type values 1000 through 1005 take their connector name from the
                        // adapter type string, matching the range IsHSConnector treats as
                        // headstage.
                        adapterConnector = deviceID.PropDeviceConfig.GetAdapterTypeString();
                    }
                    else
                    {
                        string emptyString = string.Empty;
                        adapterConnector = emptyString;
                    }
                    break;
            }
            return ((IsHSConnector(deviceID.PropDeviceConfig.AdapterType)) && (connector == adapterConnector)) || (!IsHSConnector(deviceID.PropDeviceConfig.AdapterType));
        }

        /// <summary>
        /// Whether the device loads layouts for this connector: for 256-channel devices only the
        /// connector of their adapter type, as Load does.
        /// </summary>
        public static bool Exists(DeviceID deviceID, string connector)
        {
            return IsMea2_256_Connector(deviceID, connector);
        }

        /// <summary>
        /// The channel count Load registers for this connector when the file gives nrChannels.
        /// </summary>
        public static int GetConnectorNumberOfChannels(DeviceID deviceID, string connector, int nrChannels)
        {
            return amountOfChannels(deviceID, connector, deviceID.IsMea21_256Device() ? 256 : nrChannels);
        }

        /// <summary>
        /// A headstage adapter accepts only the connector named after it, as Load does.
        /// </summary>
        public static bool AcceptHeadstageFirst(DeviceID deviceID, string connector)
        {
            return ConnectorOK(deviceID, connector);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "release" or an unknown name falls back to
        /// Release.
        /// </summary>
        private EnLayoutUsage ConvertStringToLayoutUsage(string layoutUsage)
        {
            switch (layoutUsage)
            {
                case "Release":
                    return EnLayoutUsage.Release;

                case "TestMode":
                    return EnLayoutUsage.TestMode;

                case "Experimental":
                    return EnLayoutUsage.Experimental;

                case "Custom":
                    return EnLayoutUsage.Custom;

                case "CustomNMI":
                    return EnLayoutUsage.CustomNMI;

                case "Custom1":
                    return EnLayoutUsage.Custom1;

                case "Custom2":
                    return EnLayoutUsage.Custom2;

                case "Custom3":
                    return EnLayoutUsage.Custom3;
            }
            return EnLayoutUsage.Release;
        }

        /// <summary>
        /// On failure the error text and a newline are appended to retValue; on success the layout
        /// is added and retValue is returned unchanged.
        /// </summary>
        private string AddLayoutFileFromMeaID(string configFilePath, string meaID, string retValue, EnAdapterType adapterType, string connector, int numberOfChannels, EnLayoutUsage layoutUsage)
        {
            MeaLayout layout;
            var result = LoadMeaLayoutFromConfigFiles(configFilePath, meaID, out layout);
            if (!result.IsOK())
                retValue += result.Message + "\n";
            else
                layouts.Add(layout, adapterType, connector, numberOfChannels, layoutUsage);
            return retValue;
        }

        /// <summary>
        /// Needs a prior Load, which creates the collection these layouts join; nothing is added
        /// when the custom load finds no matching layout.
        /// </summary>
        public void AddCustomLayouts(DeviceID deviceID, string customLayoutPath)
        {
            var customLayouts = new CustomLayouts();
            customLayouts.SetCustomFileDirectory(customLayoutPath);
            
            (ResultTuple, List<(MeaLayout, (DeviceID.EnAdapterType, string, int, DataSourceMeaConfiguration.EnLayoutUsage))>) custom = customLayouts.LoadFilesForDevice(deviceID);

            if (custom.Item1.IsOK())
            {
                foreach (var item in custom.Item2)
                {
                    layouts.Add(item);
                }
            }
        }

        /// <summary>
        /// True for the three listed HS adapter types and for the adapter type values 1000 through
        /// 1005, the same set ConnectorOK treats as headstage.
        /// </summary>
        private static bool IsHSConnector(DeviceID.EnAdapterType AdapterType)
        {
            bool result = false;
            switch (AdapterType)
            {
                case EnAdapterType.MEA60_HS_1:
                case EnAdapterType.MEA60_HS_2:
                case EnAdapterType.MEA120_HS_1:
                    result = true; break;

                default:
                    if ((int)AdapterType >= 1000 && (int)AdapterType <= 1005) result = true;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reads the layout from the BranelorMeaLayoutFile and returns it.
        /// </summary>
        /// <param name="configFilePath"></param>
        /// <param name="meaID"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static ResultTuple LoadMeaLayoutFromConfigFiles(string configFilePath, string meaID, out MeaLayout layout)
        {
            // layout is always a new MeaLayout, even on failure. An exception from Load becomes a
            // fail tuple carrying its message, so callers only check the result.
            layout = new MeaLayout();
            var layoutFile = GetLayoutFilePath(configFilePath, meaID);
            try
            {
                var result = layout.Load(layoutFile);
                return ResultTuple.Create(Tuple.Create(result.IsOK(), result.Message));
            }
            catch (Exception ex)
            {
                return ResultTuple.CreateFailTuple(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Version must be present, but its value is not compared. A FileDate that cannot be parsed
        /// is only traced, and the result stays OK.
        /// </summary>
        private DeviceResult VersionAndDate(XDocument configFile)
        {
            string strValue = "";

            try
            {
                // Read out the version information.
                XElement vers = configFile.Root.Element("Header");
                strValue = vers.Element("Version").Value;
                {
                    // Read out the file date and parse it. Then bring it into a data
                    // structure for fast access.
                    XElement dt = configFile.Root.Element("Header");
                    string strDateTime = dt.Element("FileDate").Value;
                    try
                    {
                        dateTime = DateTime.Parse(strDateTime);
                    }
                    catch (FormatException exc)
                    {
                        System.Diagnostics.Trace.TraceInformation("Could not parse BranelorDeviceConfiguration date: " + exc.Message);
                    }
                    return DeviceResult.CreateOkResult();
                }
            }
            catch (NullReferenceException e)
            {
                return DeviceResult.CreateFailResult(e.Message);
            }
        }

        /// <summary>
        /// An empty ID adds a null at its position in the list passed on. An ID that the collection
        /// does not know is left out, so the list can be shorter than selectedIDs.
        /// </summary>
        public MeaLayout CombinePredefined(MultiLinearLayoutInfo multiLinear, bool electrodeTypeFromMultiLinear, List<string> selectedIDs, string name, string arrayType)
        {
            var layouts = new List<MeaLayout>();

            foreach (var layoutID in selectedIDs)
            {
                if (layoutID == string.Empty)
                    layouts.Add(null);
                else
                {
                    var layout = this.layouts.GetMeaLayout(layoutID);
                    if (layout != null)
                        layouts.Add(layout);
                }
            }
            return MeaLayout.CreateMultiWellElectrodeLayout(layouts, electrodeTypeFromMultiLinear, multiLinear, name, arrayType);
        }

        public MeaLayout GetDefaultMeaLayout()
        {
            return layouts.DefaultMeaLayout();
        }

        public MeaLayout GetDefaultMeaLayout(EnAdapterType adapterType, int numberOfChannels)
        {
            return layouts.DefaultMeaLayout(adapterType, numberOfChannels);
        }

        public MeaLayout GetDefaultLinearLayout()
        {
            return layouts.DefaultLinearLayout();
        }

        public MeaLayout GetDefaultLayoutLayout()
        {
            return layouts.DefaultLayoutLayout();
        }

        public MeaLayout GetDefaultLayoutForChannels(int numChannels, bool isW14Plus2=false)
        {
            return layouts.DefaultLayoutForChannels(numChannels, isW14Plus2);
        }

        /// <summary>
        /// Static, so it does not use the loaded collection; it builds a linear layout from the
        /// multi-linear info with fixed arguments.
        /// </summary>
        public static MeaLayout GetDynamicWirelessLayout(bool valid, string name, string usageLabel, MultiLinearLayoutInfo multiLinear, bool withMultiWell)
        {
            return MeaLayout.CreateMultiLinearLayout(valid, multiLinear, name, usageLabel, "Linear", 8, withMultiWell);
        }

        public MeaLayout GetPredefinedMeaLayoutFromID(string meaID)
        {
            return layouts.GetMeaLayout(meaID);
        }

        /// <summary>
        /// Each tuple comes unchanged from the Layouts collection, filtered by the requested usage.
        /// </summary>
        public List<(string, string, string, int)> GetAvailableMeaIDs(EnLayoutUsage layoutUsage)
        {
            return layouts.GetAvailableMeaIDs(layoutUsage);
        }
        public List<(string, string, string, int)> GetAvailableMeaIDsForChannels(int numChannels, EnLayoutUsage layoutUsage)
        {
            return layouts.GetAvailableMeaIDsForChannels(numChannels, layoutUsage);
        }
        public List<(string, string, string, int)> GetAvailableLinearMeaIDs(EnLayoutUsage layoutUsage)
        {
            return layouts.GetAvailableLinearMeaIDs(layoutUsage);
        }

        public List<(string, string, string, int)> GetAvailableLayoutMeaIDs(EnLayoutUsage layoutUsage)
        {
            return layouts.GetAvailableLayoutMeaIDs(layoutUsage);
        }
    }
}
