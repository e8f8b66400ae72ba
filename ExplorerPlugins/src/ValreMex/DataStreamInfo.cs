/*
 * Describes a data stream by name and Guid. Equality and hash code use only the Guid, so instances
 * with different names but equal Guids match. ToString returns the name.
 */
using System;

namespace ExplorerPlugins.ValreMex
{
    public class DataStreamInfo : IEquatable<DataStreamInfo>
    {
        public string StreamName { get; set; }

        public Guid Guid { get; set; }

        public bool Equals(DataStreamInfo other)
        {
            return this.Guid == other.Guid;
        }

        public override int GetHashCode()
        {
            return this.Guid.GetHashCode();
        }

        public override string ToString()
        {
            return StreamName;
        }
    }
}
