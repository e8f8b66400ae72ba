using System;
using System.Collections.Generic;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// Display grid of one array: which hardware channel sits in which cell. Cells without an
    /// electrode, or with an electrode that has no hardware channel, read as -1.
    /// </summary>
    public class DisplayElectrodeArrayLayout
    {
        private readonly int[,] hwIDs;
        private readonly Dictionary<int, string> names = new Dictionary<int, string>();
        private readonly string arrayName;

        public int DisplayLayoutRows { get; }

        public int DisplayLayoutColumns { get; }

        /// <summary>
        /// Number of cells that show a hardware channel.
        /// </summary>
        public int Count { get; private set; }

        public DisplayElectrodeArrayLayout(int rows, int columns, string arrayName, IEnumerable<MeaElectrode> electrodes)
        {
            DisplayLayoutRows = rows;
            DisplayLayoutColumns = columns;
            this.arrayName = arrayName ?? string.Empty;
            hwIDs = new int[rows, columns];
            for (int row = 0; row < rows; row++)
                for (int col = 0; col < columns; col++)
                    hwIDs[row, col] = -1;

            // Electrodes outside the grid are not shown; a later electrode in the same cell wins.
            foreach (var electrode in electrodes)
            {
                if (electrode.HardwareID < 0 || electrode.Row < 0 || electrode.Row >= rows || electrode.Column < 0 || electrode.Column >= columns)
                    continue;
                if (hwIDs[electrode.Row, electrode.Column] == -1)
                    Count++;
                hwIDs[electrode.Row, electrode.Column] = electrode.HardwareID;
                names[electrode.HardwareID] = electrode.Name;
            }
        }

        public int GetHwIDFromRowColumn(int row, int column)
        {
            if (row < 0 || row >= DisplayLayoutRows || column < 0 || column >= DisplayLayoutColumns)
                return -1;
            return hwIDs[row, column];
        }

        /// <summary>
        /// Hardware ID to electrode name; with withArrayName the array's name is put in front
        /// ("A_12").
        /// </summary>
        public Dictionary<int, string> GetChannelDisplayNames(bool withArrayName = false)
        {
            var result = new Dictionary<int, string>();
            foreach (var item in names)
                result[item.Key] = withArrayName ? arrayName + "_" + item.Value : item.Value;
            return result;
        }

        /// <summary>
        /// Hardware ID to the (row, column) cells showing it; transposed swaps row and column.
        /// </summary>
        public Dictionary<int, List<Tuple<int, int>>> GetChannelSlotLayout(bool transposed)
        {
            var result = new Dictionary<int, List<Tuple<int, int>>>();
            for (int row = 0; row < DisplayLayoutRows; row++)
            {
                for (int col = 0; col < DisplayLayoutColumns; col++)
                {
                    int hwID = hwIDs[row, col];
                    if (hwID == -1)
                        continue;
                    if (!result.ContainsKey(hwID))
                        result[hwID] = new List<Tuple<int, int>>();
                    result[hwID].Add(transposed ? Tuple.Create(col, row) : Tuple.Create(row, col));
                }
            }
            return result;
        }

        /// <summary>
        /// Highest (row, column) index of a cell that shows a channel; (-1, -1) when none does.
        /// </summary>
        public Tuple<int, int> GetLayoutGridSize()
        {
            int maxRow = -1;
            int maxColumn = -1;
            for (int row = 0; row < DisplayLayoutRows; row++)
            {
                for (int col = 0; col < DisplayLayoutColumns; col++)
                {
                    if (hwIDs[row, col] == -1)
                        continue;
                    maxRow = Math.Max(maxRow, row);
                    maxColumn = Math.Max(maxColumn, col);
                }
            }
            return Tuple.Create(maxRow, maxColumn);
        }
    }
}
