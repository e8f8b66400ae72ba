/*
 * Finds the data-acquisition and stimulator devices that the installed plugins support, builds a
 * device list for each category, and keeps public ID lists in step with that list's arrival and
 * removal events. Each Load method asks GetSupportedPluginDevices for the first plugin metadata of
 * its category, then filters the devices that plugin supports, optionally merged with extra DAQ
 * definitions given to the constructor. Arrival and removal handlers update the ID lists first and
 * then re-raise one event per device. The handlers are subscribed only by the Load methods, so a
 * list's events can reach this class only after its Load call has succeeded.
 */
using MeaConfigurations.Configuration.MeaSystem;
using GalteLio.PluginManagement;
using Branelor.DeviceList;
using Branelor.DeviceTools;
using CaldaNor;
using BranelorSDK.Core.ExtensionDefinitions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static BranelorSDK.Core.ExtensionDefinitions.ExtensionEnumerations;

namespace GalteLio.DeviceManagement
{
    public class DeviceManager
    {
        public List<DeviceID> AvailableDataSourceIDs { get; private set; }
        public List<DeviceID> AvailableStimulatorIDs { get; private set; }
        public List<DeviceID> AvailableLiquidHandlingDeviceIDs { get; private set; }

        /// <summary>
        /// Set as a side effect of GetSupportedPluginDevices, so it holds the metadata from the
        /// latest successful lookup for its category.
        /// </summary>
        public IBranelorExtensionMetadata DataAcquisitionMetaData { get; private set; }
        public IBranelorExtensionMetadata StimulatorMetaData { get; private set; }

        public event Action<DeviceID> EvtDeviceArrival;
        public event Action<DeviceID> EvtDeviceRemoval;

        public event Action<DeviceID> EvtStimulatorArrival;
        public event Action<DeviceID> EvtStimulatorRemoval;

        /// <summary>
        /// Deserialized only for plugin categories other than Network, Stimulator and Headstage;
        /// null skips it entirely.
        /// </summary>
        private readonly string additionalDaqDevices;

        private DeviceList meaDeviceList;
        private DeviceList stimulatorDeviceList;
        /// <summary>
        /// Stored by LoadAvailableDataSources and reused when UpdateHeadstageConfigurationCount
        /// rebuilds a device list.
        /// </summary>
        private int instanceIndex;

        public DeviceManager(string additionalDevices)
        {
            additionalDaqDevices = additionalDevices;
        }

        /// <summary>
        /// The ID list is replaced before the lookup, so on failure it is empty and no device list
        /// is built or subscribed.
        /// </summary>
        public ResultTuple LoadAvailableDataSources(int instanceIndex, bool isMe2100MultiInstance)
        {
            AvailableDataSourceIDs = new List<DeviceID>();

            this.instanceIndex = instanceIndex;

            var result = GetSupportedPluginDevices(out var supportedDevices, DeviceCategory.DataAcquisition);
            if (result.IsOK())
            {
                meaDeviceList = new DeviceList(supportedDevices, BranelorUsbListDeviceEnum.NotOpened);
                meaDeviceList.BuildDeviceList(AvailableDataSourceIDs, instanceIndex, isMe2100MultiInstance);

                meaDeviceList.EvtDeviceArrival += OnDeviceArrival;
                meaDeviceList.EvtDeviceRemoval += OnDeviceRemoval;
            }

            return result;
        }

        public ResultTuple LoadAvailableStimulators(int instanceIndex, bool isMe2100MultiInstance)
        {
            AvailableStimulatorIDs = new List<DeviceID>();

            var result = GetSupportedPluginDevices(out var supportedDevices, DeviceCategory.Stimulator);
            if (result.IsOK())
            {
                stimulatorDeviceList = new DeviceList(supportedDevices, BranelorUsbListDeviceEnum.NotAssigned);
                stimulatorDeviceList.BuildDeviceList(AvailableStimulatorIDs, instanceIndex, isMe2100MultiInstance);

                stimulatorDeviceList.EvtDeviceArrival += OnStimulatorArrival;
                stimulatorDeviceList.EvtDeviceRemoval += OnStimulatorRemoval;
            }

            return result;
        }

        /// <summary>
        /// IDs are added before the subscriber check, so AvailableDataSourceIDs stays complete even
        /// when no one listens. With no subscriber, though, the headstage update below is skipped
        /// too.
        /// </summary>
        private void OnDeviceArrival(List<DeviceID> list)
        {
            AvailableDataSourceIDs.AddRange(list);

            if (EvtDeviceArrival == null)
                return;

            foreach (var id in list)
            {
                // Only SCU multi-instance devices with settings are refreshed, and this happens
                // before the event, so subscribers see the updated headstage data.
                if (id.IsScuDevice() && id.IsScuMultiInstance() && id.Me2100Settings != null)
                    UpdateHeadstageConfigurationCount(id);

                EvtDeviceArrival?.Invoke(id);
            }
        }

        /// <summary>
        /// Builds a fresh data-acquisition device list in multi-instance mode and looks for entries
        /// with the same ProductID and SerialNumber as id. If id has no headstages yet, it takes
        /// the fresh entry's settings and virtual-device count. Otherwise it marks matching
        /// headstages as connected. The lookup also reassigns DataAcquisitionMetaData.
        /// </summary>
        private void UpdateHeadstageConfigurationCount(DeviceID id)
        {
          var neuroSuiteSimIds = new List<DeviceID>();
          GetSupportedPluginDevices(out var supportedNeuroSuiteSimDevices, DeviceCategory.DataAcquisition);
          var deviceList = new DeviceList(supportedNeuroSuiteSimDevices, BranelorUsbListDeviceEnum.NotOpened);
          deviceList.BuildDeviceList(neuroSuiteSimIds, instanceIndex, true);

          foreach (var neuroSuiteSimDeviceId in neuroSuiteSimIds)
          {
            var neuroSuiteSimSetting = neuroSuiteSimDeviceId.Me2100Settings;
            if (neuroSuiteSimSetting == null)
              continue;

            if (neuroSuiteSimDeviceId.ProductID != id.ProductID)
              continue;
            if (neuroSuiteSimDeviceId.SerialNumber != id.SerialNumber)
              continue;

            if (id.Me2100Settings.HeadstageSettings.Count == 0)
            {
              id.Me2100Settings = neuroSuiteSimDeviceId.Me2100Settings;

              id.PropDeviceConfig.NumVirtualDevicesConfiguration =
                neuroSuiteSimDeviceId.PropDeviceConfig.NumVirtualDevicesConfiguration;
            }
            else
            {
              // Example: fresh keys A and B, id keys A and C, so A becomes Connected and C keeps
              // its current value; nothing is set to false here.
              foreach (var simHeadstage in neuroSuiteSimDeviceId.Me2100Settings.HeadstageSettings)
              {
                foreach (var headstage in id.Me2100Settings.HeadstageSettings)
                {
                  if (headstage.Key == simHeadstage.Key)
                    headstage.Value.Connected = true;
                }
              }
            }
          }
        }

        /// <summary>
        /// EqualsWithoutVirtualDevice drops every entry of the same physical device, whatever its
        /// virtual part. The event fires once with the given id, even if nothing was removed.
        /// </summary>
        private void OnDeviceRemoval(DeviceID id)
        {
            AvailableDataSourceIDs.RemoveAll(e => e.EqualsWithoutVirtualDevice(id));
            EvtDeviceRemoval?.Invoke(id);
        }

        /// <summary>
        /// Same order as OnDeviceArrival, but stimulators get no headstage refresh.
        /// </summary>
        private void OnStimulatorArrival(List<DeviceID> list)
        {
            AvailableStimulatorIDs.AddRange(list);

            if (EvtStimulatorArrival == null)
                return;

            foreach (var id in list)
                EvtStimulatorArrival?.Invoke(id);
        }

        private void OnStimulatorRemoval(DeviceID id)
        {
            AvailableStimulatorIDs.RemoveAll(e => e.EqualsWithoutVirtualDevice(id));
            EvtStimulatorRemoval?.Invoke(id);
        }

        /// <summary>
        /// The out parameter is always a new object, so callers get an empty collection on any
        /// failure. metaInfos.Item2 holds metadata and Item1 holds error entries. The first
        /// metadata is used when there is any, else the first error's text is returned, else a
        /// generic message.
        /// </summary>
        private ResultTuple GetSupportedPluginDevices(out SupportedDevices supportedPluginDevices, DeviceCategory deviceCategory)
        {
            supportedPluginDevices = new SupportedDevices();

            Trace.TraceInformation("Get all instrument plugins for device category {0}", deviceCategory);

            var metaInfos = InstrumentFactory.GetAllInstrumentDescriptionsWhere(e => e.DeviceCategory == deviceCategory.GetDeviceCategoryString(), true);
            if (metaInfos == null)
            {
                Trace.TraceWarning("DataSourceMetaInfo is null");
                return ResultTuple.CreateFailTuple("Could not get meta info from plugin");
            }

            if (metaInfos.Item2.Count > 0)
            {
                var metaInfo = metaInfos.Item2.FirstOrDefault();
                // Reached only if the list's first element is itself null, because Item2 is known
                // to be non-empty here.
                if (metaInfo == null)
                {
                    return ResultTuple.CreateFailTuple("No metadata found");
                }

                if (deviceCategory == DeviceCategory.DataAcquisition)
                {
                    DataAcquisitionMetaData = metaInfo;
                }
                else if (deviceCategory == DeviceCategory.Stimulator)
                {
                    StimulatorMetaData = metaInfo;
                }

                return GetAndFilterSupportedPluginDevices(supportedPluginDevices, metaInfo);
            }

            if (metaInfos.Item1.Count > 0)
                return ResultTuple.CreateFailTuple(metaInfos.Item1[0].Item1);

            return ResultTuple.CreateFailTuple("No valid " + deviceCategory.GetDeviceCategoryString() + " extension (meta data) found");
        }

        /// <summary>
        /// Devices are appended to the caller's collection only on success; on failure it is left
        /// untouched.
        /// </summary>
        private ResultTuple GetAndFilterSupportedPluginDevices(SupportedDevices supportedDevices, IBranelorExtensionMetadata pluginMetaInfo)
        {
            var supportedPluginDevices = new SupportedPluginDevices();

            // For example, a DataAcquisition plugin with a non-null string loads the extra
            // definitions before filtering, while a Stimulator plugin ignores them.
            if (additionalDaqDevices != null)
                if ((pluginMetaInfo.DeviceCategory != DeviceCategory.Network.GetDeviceCategoryString()) &&
                    (pluginMetaInfo.DeviceCategory != DeviceCategory.Stimulator.GetDeviceCategoryString()) &&
                    (pluginMetaInfo.DeviceCategory != DeviceCategory.Headstage.GetDeviceCategoryString()))

                {
                    supportedPluginDevices.Deserialize(additionalDaqDevices);
                }

            // Filters the plugin's declared devices through supportedPluginDevices, including any
            // definitions deserialized above.
            var me2100Ids = supportedPluginDevices.GetSupportedDevices(pluginMetaInfo.SupportedDevices);

            if (me2100Ids.Count <= 0)
                return ResultTuple.CreateFailTuple("No supported devices found");

            supportedDevices.AddRange(me2100Ids);
            return ResultTuple.CreateOkTuple();
        }
    }
}
