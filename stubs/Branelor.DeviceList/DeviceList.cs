// Stand-in for the missing Branelor.DeviceList library: only the members this program calls.
using System;
using System.Collections.Generic;
using Branelor.DeviceTools;

namespace Branelor.DeviceList
{
    /// <summary>
    /// Which units of the supported devices a list takes: those not opened by a program, or those not
    /// assigned to an instrument.
    /// </summary>
    public enum BranelorUsbListDeviceEnum
    {
        NotOpened,
        NotAssigned
    }

    /// <summary>
    /// The connected units of the supported devices. A plain stand-in: there is no USB bus to ask, so
    /// no unit is connected, and no arrival or removal is ever reported.
    /// </summary>
    public class DeviceList
    {
        /// <param name="supportedDevices">The devices whose units the list takes.</param>
        /// <param name="usage">Which of their units it takes.</param>
        public DeviceList(SupportedDevices supportedDevices, BranelorUsbListDeviceEnum usage)
        {
        }

        /// <summary>
        /// Raised with the units that were plugged in.
        /// </summary>
        public event Action<List<DeviceID>> EvtDeviceArrival;

        /// <summary>
        /// Raised with a unit that was unplugged.
        /// </summary>
        public event Action<DeviceID> EvtDeviceRemoval;

        /// <summary>
        /// Adds the connected units of the supported devices that are free for this list's usage to
        /// <paramref name="deviceIDs"/>; the stand-in finds none.
        /// </summary>
        public void BuildDeviceList(List<DeviceID> deviceIDs, int instanceIndex, bool isMe2100MultiInstance)
        {
            if (deviceIDs == null)
            {
                throw new ArgumentNullException(nameof(deviceIDs));
            }
        }
    }
}
