using System.Collections.Generic;
using System.Linq;
using Server.Models;

namespace Server.Management
{
    public static class MonitorManagement
    {
        /// <summary>
        /// Pings every indoor monitor and door panel and records the ones whose state changed. A
        /// device that is rebooting or whose offline state is ignored is not marked offline.
        /// </summary>
        public static void PingTask()
        {
            List<SipMonitor> devices = DataManagement.MONITORS.Values.Cast<SipMonitor>().Concat(DataManagement.DOORPANELS.Values).ToList();
            foreach (SipMonitor device in devices)
            {
                bool online = device.PingCommand(null);
                if (online == device.IsDeviceOnLine || (!online && (device.IgnoreOffline || device.Rebooting)))
                {
                    continue;
                }
                device.IsDeviceOnLine = online;
                device.UpdateTheObj();
                ClientManagement.NotifyMsgUpdate(device);
                LogManagement.Create(LogType.ConciergeProfile, string.Format("Device {0}@{1} is {2}", device.type, device.Network.IP, online ? "online" : "offline"), device.ToString(), device);
            }
        }
    }
}
