using System.Collections.Generic;
using System.Linq;
using Branelor.DeviceTools;
using static Branelor.MeaConfigurations.DataSourceMeaConfiguration;

namespace Branelor.MeaConfigurations
{
    /// <summary>
    /// The layouts a device offers, each registered with the adapter, connector, channel count
    /// and usage it was listed under. A layout listed under several connectors is held once per
    /// connector. ArrayTypeName sorts them into linear layouts ("Linear"), free layouts
    /// ("Layout") and MEA layouts (anything else).
    /// </summary>
    public class Layouts
    {
        private readonly List<(MeaLayout Layout, (DeviceID.EnAdapterType AdapterType, string Connector, int NumberOfChannels, EnLayoutUsage Usage) Info)> entries =
            new List<(MeaLayout, (DeviceID.EnAdapterType, string, int, EnLayoutUsage))>();

        public void Add(MeaLayout layout, DeviceID.EnAdapterType adapterType, string connector, int numberOfChannels, EnLayoutUsage layoutUsage)
        {
            entries.Add((layout, (adapterType, connector, numberOfChannels, layoutUsage)));
        }

        public void Add((MeaLayout, (DeviceID.EnAdapterType, string, int, EnLayoutUsage)) item)
        {
            entries.Add(item);
        }

        public MeaLayout GetMeaLayout(string meaID)
        {
            return entries.Select(e => e.Layout).FirstOrDefault(l => l.MeaID == meaID);
        }

        private static bool IsLinear(MeaLayout layout) => layout.ArrayTypeName == "Linear";

        private static bool IsLayout(MeaLayout layout) => layout.ArrayTypeName == "Layout";

        private static bool IsMea(MeaLayout layout) => !IsLinear(layout) && !IsLayout(layout);

        /// <summary>
        /// Release layouts are always offered; the others only when their own usage is asked for.
        /// </summary>
        private static bool IsOffered(EnLayoutUsage entryUsage, EnLayoutUsage layoutUsage)
        {
            return entryUsage == EnLayoutUsage.Release || entryUsage == layoutUsage;
        }

        /// <summary>
        /// (MeaID, MeaName, connector, number of channels) of each offered layout of the kind.
        /// </summary>
        private List<(string, string, string, int)> GetAvailable(EnLayoutUsage layoutUsage, System.Func<MeaLayout, bool> kind)
        {
            return entries.Where(e => IsOffered(e.Info.Usage, layoutUsage) && kind(e.Layout))
                .Select(e => (e.Layout.MeaID, e.Layout.MeaName, e.Info.Connector, e.Info.NumberOfChannels)).ToList();
        }

        public List<(string, string, string, int)> GetAvailableMeaIDs(EnLayoutUsage layoutUsage)
        {
            return GetAvailable(layoutUsage, IsMea);
        }

        public List<(string, string, string, int)> GetAvailableMeaIDsForChannels(int numChannels, EnLayoutUsage layoutUsage)
        {
            return GetAvailableMeaIDs(layoutUsage).Where(e => e.Item4 == numChannels).ToList();
        }

        public List<(string, string, string, int)> GetAvailableLinearMeaIDs(EnLayoutUsage layoutUsage)
        {
            return GetAvailable(layoutUsage, IsLinear);
        }

        public List<(string, string, string, int)> GetAvailableLayoutMeaIDs(EnLayoutUsage layoutUsage)
        {
            return GetAvailable(layoutUsage, IsLayout);
        }

        private MeaLayout FirstRelease(System.Func<(MeaLayout Layout, (DeviceID.EnAdapterType AdapterType, string Connector, int NumberOfChannels, EnLayoutUsage Usage) Info), bool> predicate)
        {
            return entries.Where(e => e.Info.Usage == EnLayoutUsage.Release).Where(predicate).Select(e => e.Layout).FirstOrDefault();
        }

        /// <summary>
        /// The first release MEA layout, null when there is none.
        /// </summary>
        public MeaLayout DefaultMeaLayout()
        {
            return FirstRelease(e => IsMea(e.Layout));
        }

        public MeaLayout DefaultMeaLayout(DeviceID.EnAdapterType adapterType, int numberOfChannels)
        {
            return FirstRelease(e => IsMea(e.Layout) && e.Info.AdapterType == adapterType && e.Info.NumberOfChannels == numberOfChannels);
        }

        public MeaLayout DefaultLinearLayout()
        {
            return FirstRelease(e => IsLinear(e.Layout));
        }

        public MeaLayout DefaultLayoutLayout()
        {
            return FirstRelease(e => IsLayout(e.Layout));
        }

        /// <summary>
        /// The first release layout of any kind for this channel count; isW14Plus2 asks for one
        /// with 14 recording electrodes (the other two channels being of other types).
        /// </summary>
        public MeaLayout DefaultLayoutForChannels(int numChannels, bool isW14Plus2)
        {
            return FirstRelease(e => e.Info.NumberOfChannels == numChannels
                && (!isW14Plus2 || e.Layout.electrodes.Count(el => el.ElectrodeType == MeaElectrode.EnElectrodeType.Recording) == 14));
        }
    }
}
