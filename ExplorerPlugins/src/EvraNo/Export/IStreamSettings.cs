using System;
using System.Collections.Generic;

namespace ExplorerPlugins.EvraNo.Export
{
    internal interface IStreamSettings
    {
        /// <summary>
        /// Export from spike explorer window UI
        /// </summary>
        /// <returns></returns>
        public List<int> GetSelectedChannelIDs();
        /// <summary>
        /// Export from Sidebar
        /// </summary>
        public List<int> GetSelectedChannelIDsForSelectedArray();
        /// <summary>
        /// Hardware IDs may have gaps, so names are looked up per ID instead of by index.
        /// </summary>
        public string GetNameForElectrodeHardwareID(int id);

        /// <returns>Stream GUID for segments</returns>
        Guid GetStreamGuid();

        /// <summary>
        /// Entity IDs can differ from hardware IDs, so the mapping must be used when reading the
        /// stream.
        /// </summary>
        int GetEntityIDForHardwareID(int id);
    }
}
