/*
 * Checks the MEA layout model and its lookups between arrays, grid cells, electrode IDs, hardware
 * IDs and names. It covers multi-linear layouts built from per-headstage channel lists, either
 * with one array per headstage or with all channels in one array. It also covers a single-column
 * layout of selected auxiliary channels and a layout loaded from an XML file. TestLayouts writes
 * the 2×2 layout XML these tests share with the configuration tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.MeaConfigurations;
using Xunit;

namespace Tests
{
    public class MeaLayoutTests
    {
        // Two headstages as a recording stores them: "HS-1" with 4 channels, "HS-2" with 3, 32 IDs apart.
        private static MultiLinearLayoutInfo TwoHeadstages()
        {
            // With the step of 32 passed below, HS-1 covers hardware IDs 0–3 and HS-2 covers
            // 32–34.
            var types4 = Enumerable.Repeat(MeaElectrode.EnElectrodeType.Recording, 4).ToList();
            var types3 = Enumerable.Repeat(MeaElectrode.EnElectrodeType.Recording, 3).ToList();
            MultiLinearLayoutInfo.CreateLayoutInfoFromHeadstageInfo(
                new List<(string, int, List<MeaElectrode.EnElectrodeType>)> { ("HS-1", 4, types4), ("HS-2", 3, types3) },
                out var info, 32);
            return info;
        }

        [Fact]
        public void MultiLinearLayoutAsTheRawDataExplorerCreatesItMapsGridIdsAndNames()
        {
            // gridColumns 2 lays each headstage's channels out row by row in two columns.
            var layout = MeaLayout.CreateMultiLinearLayout(true, TwoHeadstages(), hardwarePrefix: "Wireless",
                elementNamePrefix: "MultiLinear", layoutName: "Linear", gridColumns: 2);

            Assert.Equal(2, layout.GetNumberOfArrays());
            Assert.Equal(new[] { "HS-1", "HS-2" }, layout.GetSerialNumbers());
            Assert.Equal("HS-2", layout.GetArrayNameFromArrayIndex(1));
            Assert.Equal("HS-2", layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[1].ArrayName);
            Assert.True(layout.HasValidMultiWellInfo);
            Assert.False(layout.IsW2100Multiwell);

            // 3 channels in rows of 2: the last cell stays empty.
            Assert.Equal(2, layout.DisplayGridRows(1));
            Assert.Equal(2, layout.DisplayGridColumns(1));
            // Filling row by row with 2 columns puts electrodes 0 and 1 in row 0 and electrode 2
            // at row 1, column 0. Row 1, column 1 holds nothing and returns -1.
            Assert.Equal(2, layout.GetElectrodeIDFromRowCol(1, 0, 1));
            Assert.Equal(-1, layout.GetElectrodeIDFromRowCol(1, 1, 1));
            // Electrode 2 of array 1 has hardware ID 32 (the headstage offset) + 2 = 34.
            Assert.Equal(34, layout.GetHardwareID(1, 2));
            // The arguments are electrode ID then array index. The name joins the array letter (B
            // for array 1) with the 1-based channel number (3 for electrode 2).
            Assert.Equal("B_3", layout.GetNameFromElectrodeId(2, 1));

            Assert.Equal(1, layout.GetArrayFromHardwareID(34));
            Assert.Equal(2, layout.GetElectrodeFromHardwareID(34).ID);
            // An unknown hardware ID yields an electrode object whose ID is -1 instead of no
            // object.
            Assert.Equal(-1, layout.GetElectrodeFromHardwareID(99).ID);
            Assert.Equal(new[] { 32, 33, 34 }, layout.GetHardwareIDsForArray(1));
            // The available IDs of all arrays come in headstage order: first HS-1's four, then
            // HS-2's three.
            Assert.Equal(new[] { 0, 1, 2, 3, 32, 33, 34 }, layout.GetAvailableElectrodeHardwareIDs());

            // The display layout of one array maps grid cells to hardware IDs and names.
            var display = layout.GetDisplayElectrodeArrayLayout(1);
            Assert.Equal(3, display.Count);
            Assert.Equal(33, display.GetHwIDFromRowColumn(0, 1));
            Assert.Equal(-1, display.GetHwIDFromRowColumn(1, 1));
            Assert.Equal("B_2", display.GetChannelDisplayNames()[33]);
            // For this 2×2 grid the size reads (1, 1), the largest row and column index.
            Assert.Equal(Tuple.Create(1, 1), display.GetLayoutGridSize());
            // Hardware ID 34, the third channel, sits in row 1, column 0.
            Assert.Equal(Tuple.Create(1, 0), display.GetChannelSlotLayout(false)[34].Single());

            // The chosen array becomes a layout of its own at array index 0 and keeps its hardware
            // IDs and names. Index 2 is past the two arrays and gives null.
            var single = MeaLayout.GetMeaLayoutForArray(1, layout);
            Assert.Equal(1, single.GetNumberOfArrays());
            Assert.Equal(new[] { 32, 33, 34 }, single.GetHardwareIDsForArray(0));
            Assert.Equal("B_1", single.GetElectrodeFromHardwareID(32).Name);
            // Index 2 is past the two arrays and gives null.
            Assert.Null(MeaLayout.GetMeaLayoutForArray(2, layout));
        }

        [Fact]
        public void MultiLinearLayoutWithoutMultiWellPutsAllChannelsInOneArray()
        {
            // The final false turns off one array per headstage, so all seven channels form array
            // 0 with 8 columns, which fits them in one row.
            var layout = MeaLayout.CreateMultiLinearLayout(true, TwoHeadstages(), "Wireless", "Cutouts", "Linear", 8, false);

            Assert.Equal(1, layout.GetNumberOfArrays());
            Assert.Equal(new[] { 0, 1, 2, 3, 32, 33, 34 }, layout.GetHardwareIDsForArray(0));
            // Column 6 of row 0 is the seventh channel, HS-2's last, with hardware ID 34.
            Assert.Equal(34, layout.GetHardwareID(0, layout.GetElectrodeIDFromRowCol(0, 6, 0)));
        }

        [Fact]
        public void AuxiliaryLayoutShowsSelectedChannelsOnePerRow()
        {
            var selected = new Dictionary<int, Tuple<bool, string>>
            {
                { 5, Tuple.Create(true, "A2") },
                { 3, Tuple.Create(true, "A1") },
                { 7, Tuple.Create(false, "A3") },
            };

            // Channel 7 has a false flag and is left out. The others are sorted by hardware ID, so
            // 3 comes before 5 although 5 was added first. Each gets a row of its own in one
            // column. An empty dictionary gives zero rows.
            var layout = MeaLayout.GetAuxiliaryChannelsLinearLayout(selected);

            Assert.Equal(2, layout.DisplayGridRows(0));
            Assert.Equal(1, layout.DisplayGridColumns(0));
            Assert.Equal(3, layout.GetHardwareID(0, layout.GetElectrodeIDFromRowCol(0, 0, 0)));
            Assert.Equal("A2", layout.GetNameFromElectrodeId(layout.GetElectrodeIDFromRowCol(1, 0, 0), 0));
            Assert.Equal(new[] { 3, 5 }, layout.electrodes.Select(e => e.HardwareID));
            Assert.Equal(0, MeaLayout.GetAuxiliaryChannelsLinearLayout(new Dictionary<int, Tuple<bool, string>>()).DisplayGridRows(0));
        }

        [Fact]
        public void LoadReadsLayoutFileAndKeepsOldLayoutOnError()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string good = Path.Combine(dir, "4MEA.xml");
            // firstHwID 10 gives the four electrodes hardware IDs 10–13.
            File.WriteAllText(good, TestLayouts.Layout("4MEA", "Four", 10));
            string bad = Path.Combine(dir, "bad.xml");
            // This file has no MeaLayout root, so it cannot be read as a layout.
            File.WriteAllText(bad, "<Layout><Header><Version>1</Version></Header></Layout>");

            var layout = new MeaLayout();
            Assert.True(layout.Load(good).IsOK());
            // The two failing loads leave the layout read from the good file in place, as the
            // asserts below show.
            Assert.False(layout.Load(bad).IsOK());
            Assert.False(layout.Load(Path.Combine(dir, "missing.xml")).IsOK());

            Assert.Equal("4MEA", layout.MeaID);
            Assert.Equal(2, layout.DisplayGridRows(0));
            Assert.Equal(2, layout.DisplayGridColumns(0));
            // Row 1, column 1 is electrode 3, with hardware ID 10 + 3 = 13, the electrode typed
            // Reference.
            Assert.Equal(13, layout.GetHardwareID(0, layout.GetElectrodeIDFromRowCol(1, 1, 0)));
            Assert.Equal("22", layout.GetNameFromElectrodeId(3, 0));
            Assert.Equal(MeaElectrode.EnElectrodeType.Reference, layout.GetElectrodeFromHardwareID(13).ElectrodeType);
            // The plain layout file has no custom block, so reading custom info from it fails.
            Assert.False(layout.LoadCustomInfo(good).Item2.IsOK());
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// Both the configuration tests and the layout tests use this to write layout files.
    /// </summary>
    internal static class TestLayouts
    {
        /// <summary>
        /// A 2x2 MEA layout with hardware IDs firstHwID..firstHwID+3; the last electrode is a reference.
        /// </summary>
        public static string Layout(string meaID, string name, int firstHwID, string custom = "")
        {
            // The custom text goes between the header and the electrodes. It is empty by default,
            // which gives a layout without custom info.
            return "<MeaLayout><Header><Version>1</Version><FileDate>2020-01-01</FileDate><MeaID>" + meaID
                + "</MeaID><MeaName>" + name + "</MeaName><ArrayTypeName>MEA</ArrayTypeName></Header>" + custom
                + "<Electrodes>"
                + "<Electrode ID=\"0\" HardwareID=\"" + firstHwID + "\" Name=\"11\" Row=\"0\" Column=\"0\" />"
                + "<Electrode ID=\"1\" HardwareID=\"" + (firstHwID + 1) + "\" Name=\"12\" Row=\"0\" Column=\"1\" />"
                + "<Electrode ID=\"2\" HardwareID=\"" + (firstHwID + 2) + "\" Name=\"21\" Row=\"1\" Column=\"0\" />"
                + "<Electrode ID=\"3\" HardwareID=\"" + (firstHwID + 3) + "\" Name=\"22\" Row=\"1\" Column=\"1\" Type=\"Reference\" />"
                + "</Electrodes></MeaLayout>";
        }
    }
}
