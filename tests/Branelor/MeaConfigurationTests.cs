/*
 * Tests the MEA configuration against XML written into a fresh temporary folder. It loads a device
 * configuration file and the layout files it names. It lists the layouts a device offers for
 * release or test use. It combines a layout with headstage information into one well per
 * headstage. It also keeps only the custom layout files that fit a device and its connector. Each
 * test deletes its folder at the end.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Xunit;

namespace Tests
{
    public class MeaConfigurationTests
    {
        private static string NewDir()
        {
            // A random name under the temp path keeps repeated or parallel runs from seeing each
            // other's files.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ConfigurationLoadsDeviceLayoutsAndCombinesThemIntoWells()
        {
            string dir = NewDir();
            // Lists one device with one connector "HS4" of 4 channels and up to 3 parallel chips.
            // It offers "4MEA" without a usage mark and "4MEA_T" marked TestMode.
            File.WriteAllText(Path.Combine(dir, "BranelorDeviceConfiguration.xml"),
                "<BranelorDeviceConfiguration><Header><Version>1</Version><FileDate>2020-01-01</FileDate></Header><Devices>"
                + "<Device><VendorID>0650</VendorID><ProductID>0100</ProductID><MaxParallelMEAConnectors>1</MaxParallelMEAConnectors>"
                + "<MEAConnectors><MEAConnector><Name>HS4</Name><MaxParallelChips>3</MaxParallelChips><NumberOfChannels>4</NumberOfChannels>"
                + "<MeaIDs><MeaID>4MEA</MeaID><MeaID LayoutUsage=\"TestMode\">4MEA_T</MeaID></MeaIDs></MEAConnector></MEAConnectors></Device>"
                + "</Devices></BranelorDeviceConfiguration>");
            // The layout files are named after the IDs the configuration lists, and both start at
            // hardware ID 0.
            File.WriteAllText(Path.Combine(dir, "4MEA.xml"), TestLayouts.Layout("4MEA", "Four", 0));
            File.WriteAllText(Path.Combine(dir, "4MEA_T.xml"), TestLayouts.Layout("4MEA_T", "Four test", 0));
            var device = new DeviceID { VendorID = 0x650, ProductID = 0x100, DeviceName = "Amplifier-4" };

            var config = new DataSourceMeaConfiguration();
            Assert.True(config.Load(device, dir).IsOK());
            // A product ID the file does not list fails to load, and loading with the listed
            // device afterwards succeeds again.
            Assert.False(config.Load(new DeviceID { VendorID = 0x650, ProductID = 0x101 }, dir).IsOK());
            Assert.True(config.Load(device, dir).IsOK());

            Assert.Equal(3, config.MaxParallelChips);
            // Release usage returns only the unmarked ID, as a tuple of layout ID, layout name,
            // connector name and channel count. TestMode returns both IDs.
            Assert.Equal(new[] { ("4MEA", "Four", "HS4", 4) }, config.GetAvailableMeaIDs(DataSourceMeaConfiguration.EnLayoutUsage.Release));
            Assert.Equal(2, config.GetAvailableMeaIDs(DataSourceMeaConfiguration.EnLayoutUsage.TestMode).Count);
            Assert.Equal("4MEA", config.GetDefaultMeaLayout().MeaID);

            // Three headstages 32 IDs apart; the second electrode of each is a reference.
            var types = new List<MeaElectrode.EnElectrodeType>
            {
                MeaElectrode.EnElectrodeType.Recording, MeaElectrode.EnElectrodeType.Reference,
                MeaElectrode.EnElectrodeType.Recording, MeaElectrode.EnElectrodeType.Recording,
            };
            // With a step of 32, the three headstages get hardware IDs 0–3, 32–35 and 64–67.
            MultiLinearLayoutInfo.CreateLayoutInfoFromHeadstageInfo(
                new List<(string, int, List<MeaElectrode.EnElectrodeType>)> { ("HS-1", 4, types), ("HS-2", 4, types), ("HS-3", 4, types) },
                out var multiLinear, 32);

            // The empty ID keeps well 1 empty; the unknown one is dropped.
            var wells = config.CombinePredefined(multiLinear, true, new List<string> { "4MEA", "", "nope", "4MEA" }, "3Well", "MEA");

            // There is one well per headstage. Array 1 holds no hardware IDs, and array 2 carries
            // the third headstage's block 64–67.
            Assert.Equal(3, wells.GetNumberOfArrays());
            Assert.True(wells.IsW2100Multiwell);
            Assert.Equal("HS-3", wells.GetArrayNameFromArrayIndex(2));
            Assert.Empty(wells.GetHardwareIDsForArray(1));
            Assert.Equal(new[] { 64, 65, 66, 67 }, wells.GetHardwareIDsForArray(2));
            // Hardware ID 65 lies in the block starting at 64. It is that headstage's second
            // electrode, which the type list marks as Reference. 67 is the fourth and stays
            // Recording.
            Assert.Equal(2, wells.GetArrayFromHardwareID(65));
            Assert.Equal(MeaElectrode.EnElectrodeType.Reference, wells.GetElectrodeFromHardwareID(65).ElectrodeType);
            Assert.Equal(MeaElectrode.EnElectrodeType.Recording, wells.GetElectrodeFromHardwareID(67).ElectrodeType);
            // The 2×2 layout file gives each well 2 display rows.
            Assert.Equal(2, wells.DisplayGridRows(2));
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Builds the custom-info block embedded in a layout file. Only the connector name and its
        /// channel count vary between the test files.
        /// </summary>
        private static string Custom(string connector, int channels)
        {
            return "<Custom Version=\"1\"><DeviceName>Any name</DeviceName><VendorID>0650</VendorID><ProductID>0200</ProductID>"
                + "<BCDDevice>1</BCDDevice><AdapterType>MEA21_W252_4ENC</AdapterType><MaxParallelMEAConnectors>1</MaxParallelMEAConnectors>"
                + "<Connector>" + connector + "</Connector><ConnectorNumberOfChannels>" + channels + "</ConnectorNumberOfChannels>"
                + "<Comment>test</Comment></Custom>";
        }

        [Fact]
        public void CustomLayoutsKeepOnlyFilesForTheDeviceAndItsConnector()
        {
            string dir = NewDir();
            // Of the five files only fits.xml comes back. otherConnector differs in connector,
            // channels in channel count (252 instead of 256), plain has no custom block, and
            // broken is not well-formed XML.
            File.WriteAllText(Path.Combine(dir, "fits.xml"), TestLayouts.Layout("C1", "Fits", 0, Custom("BRANELOR_MEA2100-256", 256)));
            File.WriteAllText(Path.Combine(dir, "otherConnector.xml"), TestLayouts.Layout("C2", "Other connector", 0, Custom("OtherConnector", 256)));
            File.WriteAllText(Path.Combine(dir, "channels.xml"), TestLayouts.Layout("C3", "Channel count", 0, Custom("BRANELOR_MEA2100-256", 252)));
            File.WriteAllText(Path.Combine(dir, "plain.xml"), TestLayouts.Layout("C4", "No custom info", 0));
            File.WriteAllText(Path.Combine(dir, "broken.xml"), "<MeaLayout>");
            var device = new DeviceID { VendorID = 0x650, ProductID = 0x200, DeviceName = "MEA2100-256" };
            // The adapter type set on the device equals the AdapterType written in every custom
            // block.
            device.PropDeviceConfig.AdapterType = DeviceID.EnAdapterType.MEA21_W252_4ENC;

            var custom = new CustomLayouts();
            custom.SetCustomFileDirectory(dir);
            var (result, list) = custom.LoadFilesForDevice(device);

            // Skipped files, including the broken one, do not turn the overall result into a
            // failure.
            Assert.True(result.IsOK());
            var (layout, info) = Assert.Single(list);
            Assert.Equal("C1", layout.MeaID);
            // The info tuple holds the adapter type, connector, channel count and usage. Usage is
            // Release because the custom block carries no usage of its own.
            Assert.Equal((DeviceID.EnAdapterType.MEA21_W252_4ENC, "BRANELOR_MEA2100-256", 256, DataSourceMeaConfiguration.EnLayoutUsage.Release), info);

            // A folder that does not exist makes the load fail.
            custom.SetCustomFileDirectory(Path.Combine(dir, "missing"));
            Assert.False(custom.LoadFilesForDevice(device).Item1.IsOK());
            Directory.Delete(dir, true);
        }
    }
}
