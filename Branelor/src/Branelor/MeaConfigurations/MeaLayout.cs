using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Branelor.DataStream;
using CaldaNor;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// Electrode layout of an MEA, a multiwell plate or a set of headstages: the electrodes of
    /// each array, their hardware channels, names and display grid cells. Electrode IDs count
    /// within their array.
    /// </summary>
    /// <remarks>
    /// Layout file (XML): root with a Header (see MeaLayoutHeader), an optional Custom element
    /// (see MeaLayoutCustom), an optional Arrays list of
    /// &lt;Array Index="0" Name="..." Rows="8" Columns="8"/&gt; and an Electrodes list of
    /// &lt;Electrode ID="0" HardwareID="23" Name="12" Array="0" Row="0" Column="1" Type="Recording"/&gt;.
    /// Name, Array and Type are optional (ID+1 as text, 0, Recording); without Arrays each
    /// array's grid is as large as its electrodes need.
    /// </remarks>
    public class MeaLayout
    {
        public MeaLayoutHeader Header { get; set; }

        /// <summary>
        /// All electrodes of all arrays.
        /// </summary>
        public List<MeaElectrode> electrodes { get; set; }

        public MultiWellSettings MultiWellInfo { get; set; }

        /// <summary>
        /// True for a multiwell layout whose wells are fed by multi-linear (wireless) headstages;
        /// such a layout is kept as it is rather than rebuilt as a plain linear one.
        /// </summary>
        public bool IsW2100Multiwell { get; set; }

        public bool IsSingleWellFromMultiWell { get; set; }

        public string MeaID => Header.MeaID;

        public string MeaName => Header.MeaName;

        public string ArrayTypeName => Header.ArrayTypeName;

        public string FileDate => Header.FileDate;

        public int Version => Header.Version;

        public bool IsCustomLayout => Header.IsCustom;

        /// <summary>
        /// True when there is an array entry for every array, as every layout built here has.
        /// </summary>
        public bool HasValidMultiWellInfo =>
            MultiWellInfo != null && MultiWellInfo.MultiwellArrayInfo != null && MultiWellInfo.NumberOfArrays > 0;

        public MeaLayout()
        {
            Header = new MeaLayoutHeader();
            electrodes = new List<MeaElectrode>();
            MultiWellInfo = new MultiWellSettings();
        }

        #region Loading
        /// <summary>
        /// Reads a layout file. On failure the layout keeps what it held before.
        /// </summary>
        public ResultTuple Load(string fileName)
        {
            try
            {
                var xDoc = XDocument.Load(fileName);
                var header = new MeaLayoutHeader();
                header.ReadXml(xDoc);

                var newElectrodes = new List<MeaElectrode>();
                foreach (var el in xDoc.Root.Elements("Electrodes").Elements("Electrode"))
                {
                    int id = IntAttribute(el, "ID", null);
                    var type = MeaElectrode.EnElectrodeType.Recording;
                    if (el.Attribute("Type") != null && !Enum.TryParse(el.Attribute("Type").Value, out type))
                        return ResultTuple.CreateFailTuple("Unknown electrode type " + el.Attribute("Type").Value + " in " + fileName);
                    newElectrodes.Add(new MeaElectrode(id, IntAttribute(el, "HardwareID", null),
                        el.Attribute("Name")?.Value ?? (id + 1).ToString(CultureInfo.InvariantCulture),
                        IntAttribute(el, "Array", 0), IntAttribute(el, "Row", null), IntAttribute(el, "Column", null), type));
                }
                if (newElectrodes.Count == 0)
                    return ResultTuple.CreateFailTuple("No electrodes in " + fileName);

                var arrays = new List<ElectrodeArrayInfo>();
                foreach (var el in xDoc.Root.Elements("Arrays").Elements("Array"))
                {
                    string name = el.Attribute("Name")?.Value ?? header.MeaName;
                    arrays.Add(new ElectrodeArrayInfo(IntAttribute(el, "Index", null), name, name, IntAttribute(el, "Rows", null), IntAttribute(el, "Columns", null)));
                }
                if (arrays.Count == 0)
                {
                    int numberOfArrays = newElectrodes.Max(e => e.ArrayIndex) + 1;
                    for (int i = 0; i < numberOfArrays; i++)
                    {
                        var inArray = newElectrodes.Where(e => e.ArrayIndex == i).ToList();
                        int rows = inArray.Count == 0 ? 0 : inArray.Max(e => e.Row) + 1;
                        int columns = inArray.Count == 0 ? 0 : inArray.Max(e => e.Column) + 1;
                        arrays.Add(new ElectrodeArrayInfo(i, header.MeaName, header.MeaName, rows, columns));
                    }
                }
                arrays = arrays.OrderBy(a => a.ArrayIndex).ToList();
                for (int i = 0; i < arrays.Count; i++)
                {
                    if (arrays[i].ArrayIndex != i)
                        return ResultTuple.CreateFailTuple("Array indices in " + fileName + " must count up from 0");
                }
                if (newElectrodes.Any(e => e.ArrayIndex < 0 || e.ArrayIndex >= arrays.Count))
                    return ResultTuple.CreateFailTuple("Electrode of an unknown array in " + fileName);

                Header = header;
                electrodes = newElectrodes;
                MultiWellInfo = new MultiWellSettings();
                MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.AddRange(arrays);
                IsW2100Multiwell = false;
                IsSingleWellFromMultiWell = false;
                return ResultTuple.CreateOkTuple();
            }
            catch (Exception ex)
            {
                return ResultTuple.CreateFailTuple(ex.Message);
            }
        }

        /// <summary>
        /// Reads only the Custom element of a layout file; fails when the file has none.
        /// </summary>
        public (MeaLayoutCustom, ResultTuple) LoadCustomInfo(string fileName)
        {
            var custom = new MeaLayoutCustom();
            try
            {
                var xDoc = XDocument.Load(fileName);
                if (xDoc.Root.Element("Custom") == null)
                    return (custom, ResultTuple.CreateFailTuple("No custom info in " + fileName));
                return (custom, custom.ReadXml(xDoc));
            }
            catch (Exception ex)
            {
                return (custom, ResultTuple.CreateFailTuple(ex.Message));
            }
        }

        private static int IntAttribute(XElement el, string name, int? defaultValue)
        {
            var attr = el.Attribute(name);
            if (attr == null)
            {
                if (defaultValue.HasValue)
                    return defaultValue.Value;
                throw new FormatException(el.Name + " without attribute " + name);
            }
            return int.Parse(attr.Value, CultureInfo.InvariantCulture);
        }
        #endregion

        #region Creating layouts
        /// <summary>
        /// Builds a layout from multi-linear headstage info: with withMultiWell one array per
        /// headstage (in serial number order, named by the serial number), else one array with all
        /// channels. Electrodes fill the grid row by row, gridColumns per row, in channel order.
        /// hardwarePrefix and elementNamePrefix become the layout's name and usage label.
        /// </summary>
        public static MeaLayout CreateMultiLinearLayout(bool valid, MultiLinearLayoutInfo multiLinear, string hardwarePrefix, string elementNamePrefix, string layoutName, int gridColumns, bool withMultiWell = true)
        {
            var info = multiLinear ?? new MultiLinearLayoutInfo();
            var layout = new MeaLayout
            {
                Header = MeaLayoutHeader.CreateGeneratedWithInvalid(valid, hardwarePrefix, elementNamePrefix, layoutName, hardwarePrefix + "_" + layoutName),
            };
            layout.MultiWellInfo.MultiLinearLayoutInfo = multiLinear;

            var groups = withMultiWell
                ? info.MultiLinear.Select(kv => (kv.Key, kv.Value)).ToList()
                : new List<(string, List<MultiLinearLayoutInfo.MultiLinearChannel>)> { (layoutName, info.MultiLinear.Values.SelectMany(c => c).ToList()) };

            for (int arrayIndex = 0; arrayIndex < groups.Count; arrayIndex++)
            {
                var channels = groups[arrayIndex].Item2;
                var (rows, columns) = AddLinear(layout, arrayIndex, gridColumns,
                    channels.Select(c => (c.HwID, c.ChannelName, c.EnElectrodeType)).ToList());
                layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Add(
                    new ElectrodeArrayInfo(arrayIndex, groups[arrayIndex].Item1, groups[arrayIndex].Item1, rows, columns));
            }
            return layout;
        }

        /// <summary>
        /// One-array layout of the selected auxiliary channels (entries whose Item1 is true), one
        /// per row in hardware ID order, named by Item2.
        /// </summary>
        public static MeaLayout GetAuxiliaryChannelsLinearLayout(Dictionary<int, Tuple<bool, string>> selectedState)
        {
            var layout = new MeaLayout
            {
                Header = MeaLayoutHeader.CreateGenerated("Auxiliary", "Auxiliary", "Linear", "Auxiliary"),
            };
            var channels = selectedState.Where(kv => kv.Value.Item1).OrderBy(kv => kv.Key)
                .Select(kv => (kv.Key, kv.Value.Item2, MeaElectrode.EnElectrodeType.Unknown)).ToList();
            var (rows, columns) = AddLinear(layout, 0, 1, channels);
            layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Add(new ElectrodeArrayInfo(0, "Auxiliary", "Auxiliary", rows, columns));
            return layout;
        }

        private static (int, int) AddLinear(MeaLayout layout, int arrayIndex, int gridColumns, List<(int hwID, string name, MeaElectrode.EnElectrodeType type)> channels)
        {
            int columns = Math.Max(1, gridColumns);
            for (int i = 0; i < channels.Count; i++)
            {
                layout.electrodes.Add(new MeaElectrode(i, channels[i].hwID, channels[i].name, arrayIndex, i / columns, i % columns, channels[i].type));
            }
            int rows = (channels.Count + columns - 1) / columns;
            return (rows, channels.Count == 0 ? 0 : columns);
        }

        /// <summary>
        /// Puts the first array of each layout into one well each; a null entry leaves an empty
        /// well. With multi-linear info, well i gets headstage i: its serial number as name, its
        /// offset added to the hardware IDs and, if electrodeTypeFromMultiLinear, the electrode
        /// types stored there. Without it, each well's hardware IDs follow those of the wells
        /// before it.
        /// </summary>
        public static MeaLayout CreateMultiWellElectrodeLayout(List<MeaLayout> layouts, bool electrodeTypeFromMultiLinear, MultiLinearLayoutInfo multiLinear, string name, string arrayType)
        {
            var result = new MeaLayout
            {
                Header = MeaLayoutHeader.CreateGenerated(name, string.Empty, arrayType, name),
                IsW2100Multiwell = multiLinear != null,
            };
            result.MultiWellInfo.MultiLinearLayoutInfo = multiLinear;
            var serialNumbers = multiLinear?.GetSerialNumbers() ?? new List<string>();

            int runningOffset = 0;
            for (int well = 0; well < layouts.Count; well++)
            {
                var source = layouts[well];
                bool hasHeadstage = well < serialNumbers.Count;
                int offset = runningOffset;
                if (hasHeadstage)
                {
                    var channels = multiLinear.MultiLinear[serialNumbers[well]];
                    offset = channels.Count > 0 ? channels[0].Offset : 0;
                }

                string wellName = hasHeadstage ? serialNumbers[well] : source?.MeaName ?? string.Empty;
                int rows = 0, columns = 0;
                if (source != null)
                {
                    foreach (var electrode in source.electrodes.Where(e => e.ArrayIndex == 0))
                    {
                        var copy = electrode.Copy();
                        copy.ArrayIndex = well;
                        if (copy.HardwareID >= 0)
                        {
                            copy.HardwareID += offset;
                            if (electrodeTypeFromMultiLinear && multiLinear != null)
                                copy.ElectrodeType = multiLinear.GetElectrodeTypeFromHardwareID(copy.HardwareID);
                        }
                        result.electrodes.Add(copy);
                    }
                    rows = source.DisplayGridRows(0);
                    columns = source.DisplayGridColumns(0);
                    var hwIDs = source.GetHardwareIDsForArray(0);
                    runningOffset = offset + (hwIDs.Count == 0 ? 0 : hwIDs.Max() + 1);
                }
                result.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Add(new ElectrodeArrayInfo(well, wellName, wellName, rows, columns));
            }
            return result;
        }

        /// <summary>
        /// A one-array layout with the electrodes of the given array (hardware IDs kept), or null
        /// for an index out of range.
        /// </summary>
        public static MeaLayout GetMeaLayoutForArray(int arrayIndex, MeaLayout layout)
        {
            var info = layout.GetArrayInfo(arrayIndex);
            if (info == null)
                return null;
            var result = new MeaLayout
            {
                Header = layout.Header.Copy(),
                IsW2100Multiwell = layout.IsW2100Multiwell,
                IsSingleWellFromMultiWell = layout.GetNumberOfArrays() > 1,
            };
            foreach (var electrode in layout.electrodes.Where(e => e.ArrayIndex == arrayIndex))
            {
                var copy = electrode.Copy();
                copy.ArrayIndex = 0;
                result.electrodes.Add(copy);
            }
            result.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Add(
                new ElectrodeArrayInfo(0, info.ArrayName, info.MultiwellArrayName, info.Rows, info.Columns));
            return result;
        }
        #endregion

        #region Arrays
        public int GetNumberOfArrays()
        {
            return MultiWellInfo?.NumberOfArrays ?? 0;
        }

        private ElectrodeArrayInfo GetArrayInfo(int arrayIndex)
        {
            if (arrayIndex < 0 || arrayIndex >= GetNumberOfArrays())
                return null;
            return MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex];
        }

        public string GetArrayNameFromArrayIndex(int arrayIndex)
        {
            return GetArrayInfo(arrayIndex)?.ArrayName ?? string.Empty;
        }

        public string GetMultiwellArrayNameFromArrayIndex(int arrayIndex)
        {
            return GetArrayInfo(arrayIndex)?.MultiwellArrayName ?? string.Empty;
        }

        public int DisplayGridRows(int arrayIndex)
        {
            return GetArrayInfo(arrayIndex)?.Rows ?? 0;
        }

        public int DisplayGridColumns(int arrayIndex)
        {
            return GetArrayInfo(arrayIndex)?.Columns ?? 0;
        }

        public DisplayElectrodeArrayLayout GetDisplayElectrodeArrayLayout(int arrayIndex)
        {
            return new DisplayElectrodeArrayLayout(DisplayGridRows(arrayIndex), DisplayGridColumns(arrayIndex),
                GetArrayNameFromArrayIndex(arrayIndex), electrodes.Where(e => e.ArrayIndex == arrayIndex));
        }

        /// <summary>
        /// Serial numbers of the multi-linear headstages; empty for other layouts.
        /// </summary>
        public List<string> GetSerialNumbers()
        {
            return MultiWellInfo?.MultiLinearLayoutInfo?.GetSerialNumbers() ?? new List<string>();
        }
        #endregion

        #region Electrodes
        /// <summary>
        /// Hardware IDs of the array's electrodes in electrode ID order, without unwired ones.
        /// </summary>
        public List<int> GetHardwareIDsForArray(int arrayIndex)
        {
            return electrodes.Where(e => e.ArrayIndex == arrayIndex && e.HardwareID >= 0)
                .OrderBy(e => e.ID).Select(e => e.HardwareID).ToList();
        }

        /// <summary>
        /// Hardware IDs of all arrays, array by array, each once.
        /// </summary>
        public List<int> GetAvailableElectrodeHardwareIDs()
        {
            var result = new List<int>();
            for (int arrayIndex = 0; arrayIndex < GetNumberOfArrays(); arrayIndex++)
                result.AddRange(GetHardwareIDsForArray(arrayIndex));
            return result.Distinct().ToList();
        }

        /// <summary>
        /// Number of grid cells an overview of all arrays needs: the wired electrodes, or in SCU
        /// multi-instance mode every electrode, so that unwired headstage channels keep their place.
        /// </summary>
        public int GetNumberOfAllAvailableElectrodes(bool isScuMultiInstance)
        {
            return isScuMultiInstance ? electrodes.Count : GetAvailableElectrodeHardwareIDs().Count;
        }

        /// <summary>
        /// Array index of the electrode wired to this hardware channel, -1 if none is.
        /// </summary>
        public int GetArrayFromHardwareID(int hardwareID)
        {
            var electrode = electrodes.FirstOrDefault(e => e.HardwareID == hardwareID && hardwareID >= 0);
            return electrode?.ArrayIndex ?? -1;
        }

        /// <summary>
        /// The electrode wired to this hardware channel; for an unknown channel an electrode with
        /// ID -1 and an empty name.
        /// </summary>
        public MeaElectrode GetElectrodeFromHardwareID(int hardwareID)
        {
            var electrode = electrodes.FirstOrDefault(e => e.HardwareID == hardwareID && hardwareID >= 0);
            return electrode ?? new MeaElectrode { HardwareID = hardwareID, ElectrodeType = MeaElectrode.EnElectrodeType.Unknown };
        }

        /// <summary>
        /// ID of the electrode in this grid cell of the array, -1 for an empty cell.
        /// </summary>
        public int GetElectrodeIDFromRowCol(int row, int column, int arrayIndex)
        {
            var electrode = electrodes.LastOrDefault(e => e.ArrayIndex == arrayIndex && e.Row == row && e.Column == column);
            return electrode?.ID ?? -1;
        }

        /// <summary>
        /// Hardware channel of the electrode, -1 for an unknown or unwired electrode.
        /// </summary>
        public int GetHardwareID(int arrayIndex, int electrodeID)
        {
            return FindElectrode(arrayIndex, electrodeID)?.HardwareID ?? -1;
        }

        public string GetNameFromElectrodeId(int electrodeID, int arrayIndex)
        {
            return FindElectrode(arrayIndex, electrodeID)?.Name ?? string.Empty;
        }

        private MeaElectrode FindElectrode(int arrayIndex, int electrodeID)
        {
            return electrodes.FirstOrDefault(e => e.ArrayIndex == arrayIndex && e.ID == electrodeID);
        }
        #endregion
    }
}
