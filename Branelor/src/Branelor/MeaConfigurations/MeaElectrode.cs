namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// One electrode of a layout: its ID within its array, the hardware channel it is wired to
    /// (-1 when none), its name and its cell in the array's display grid.
    /// </summary>
    public class MeaElectrode
    {
        public enum EnElectrodeType { Unknown = 0, Recording, Reference }

        public int ID { get; set; }

        public int HardwareID { get; set; }

        public string Name { get; set; }

        public int ArrayIndex { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        public EnElectrodeType ElectrodeType { get; set; }

        public MeaElectrode()
        {
            ID = -1;
            HardwareID = -1;
            Name = string.Empty;
            ElectrodeType = EnElectrodeType.Recording;
        }

        public MeaElectrode(int id, int hardwareID, string name, int arrayIndex, int row, int column, EnElectrodeType electrodeType)
        {
            ID = id;
            HardwareID = hardwareID;
            Name = name;
            ArrayIndex = arrayIndex;
            Row = row;
            Column = column;
            ElectrodeType = electrodeType;
        }

        public MeaElectrode Copy()
        {
            return new MeaElectrode(ID, HardwareID, Name, ArrayIndex, Row, Column, ElectrodeType);
        }
    }
}
