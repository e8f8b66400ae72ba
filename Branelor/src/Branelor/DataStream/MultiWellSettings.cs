using System.Collections.Generic;
using Branelor.MeaConfigurations;

// The explorers name this type through "using Branelor.DataStream" only, but it holds a
// MultiLinearLayoutInfo and MeaLayout.MultiWellInfo returns it, so it lives in this assembly.
namespace Branelor.DataStream
{
    /// <summary>
    /// The arrays (wells or headstages) of a layout, and the multi-linear headstage info when the
    /// layout was built from one (null otherwise).
    /// </summary>
    public class MultiWellSettings
    {
        public MultiwellArrayInfo MultiwellArrayInfo { get; set; }

        public MultiLinearLayoutInfo MultiLinearLayoutInfo { get; set; }

        public int NumberOfArrays
        {
            get { return MultiwellArrayInfo == null ? 0 : MultiwellArrayInfo.ElectrodeArrayInfos.Count; }
        }

        public MultiWellSettings()
        {
            MultiwellArrayInfo = new MultiwellArrayInfo();
        }
    }

    public class MultiwellArrayInfo
    {
        /// <summary>
        /// One entry per array, in array index order.
        /// </summary>
        public List<ElectrodeArrayInfo> ElectrodeArrayInfos { get; set; }

        public MultiwellArrayInfo()
        {
            ElectrodeArrayInfos = new List<ElectrodeArrayInfo>();
        }
    }

    /// <summary>
    /// Name and display grid of one array. For arrays fed by a headstage, ArrayName and
    /// MultiwellArrayName hold the headstage serial number.
    /// </summary>
    public class ElectrodeArrayInfo
    {
        public int ArrayIndex { get; set; }

        public string ArrayName { get; set; }

        public string MultiwellArrayName { get; set; }

        public int Rows { get; set; }

        public int Columns { get; set; }

        public ElectrodeArrayInfo()
        {
            ArrayName = string.Empty;
            MultiwellArrayName = string.Empty;
        }

        public ElectrodeArrayInfo(int arrayIndex, string arrayName, string multiwellArrayName, int rows, int columns)
        {
            ArrayIndex = arrayIndex;
            ArrayName = arrayName ?? string.Empty;
            MultiwellArrayName = multiwellArrayName ?? string.Empty;
            Rows = rows;
            Columns = columns;
        }
    }
}
