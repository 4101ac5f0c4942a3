/*
 * Handles events that SIP devices report about themselves and actions that clients request on
 * monitors. Device events arrive through Get, which reads no auth header; instead the value must
 * equal the caller's own address. The matching handler is then queued on the thread pool with that
 * address, and the request returns at once. Each handler finds the device by IP, changes its
 * state, saves it with UpdateTheObj, notifies clients and writes a concierge log. Patch sits
 * behind VerifyClient and queues key presses and function calls for the monitor named by ID.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Http;
using Server.Management;
using Server.Models;

namespace Server.Controllers
{
    public class MonitorActionController : AuthBase
    {
        public void Get([FromUri] String action, String value)
        {
            String host = HttpContext.Current.Request.UserHostAddress;
            if (host == null)
            {
                SendError(HttpStatusCode.Forbidden, "request failed, host address is not valid.");
            }

            // A device can only report on its own address: value must equal the sender's IP, and
            // the handlers look the device up by that value.
            if (!host.Equals(value))
            {
                SendError(HttpStatusCode.Forbidden, "request failed, host address is not valid.");
            }

            // Matching ignores case. "unregistered" and "registerfailed" share one handler, while
            // "missedcall" and any unknown action are accepted and do nothing.
            switch (action.ToLower())
            {
                case "opendnd":
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.OpenDNDThreadWork), value);
                    break;
                case "closednd":
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.CloseDNDThreadWork), value);
                    break;
                case "setupcompleted":
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.SetupCompletedThreadWork), value);
                    break;
                case "registered":
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.RegisteredThreadWork), value);
                    break;
                case "unregistered":
                case "registerfailed":
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.UnregisteredThreadWork), value);
                    break;
                case "missedcall":
                    break;
            }
        }

        public void Patch([FromBody] MonitorActionDetail action)
        {
            VerifyClient();
            // A request can carry both a key and a function. Each becomes its own work item, and
            // the thread pool does not fix which one runs first.
            if (action.Key != KEYS.None)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.MonitorKeyActionWork), action);
            }
            if (action.Function != ActionFunction.None)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.MonitorFunctionActionWork), action);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread with the MonitorActionDetail as its state. A null ID or an
        /// ID missing from MONITORS is ignored, with nothing reported back to the client.
        /// </summary>
        private void MonitorKeyActionWork(object obj)
        {
            MonitorActionDetail detail = obj as MonitorActionDetail;
            if (detail == null)
            {
                return;
            }
            if (detail.ID == null)
            {
                return;
            }
            if (DataManagement.MONITORS.ContainsKey(detail.ID))
            {
                DataManagement.MONITORS[detail.ID].ActionKeyPress(detail.Key);
            }
        }

        private void MonitorFunctionActionWork(object obj)
        {
            MonitorActionDetail detail = obj as MonitorActionDetail;
            if (detail == null)
            {
                return;
            }
            if (detail.ID == null)
            {
                return;
            }
            if (DataManagement.MONITORS.ContainsKey(detail.ID))
            {
                DataManagement.MONITORS[detail.ID].ActionFunction(detail.Function);
            }
        }

        private void OpenDNDThreadWork(object obj)
        {
            // Exceptions anywhere in this handler are caught and discarded, as in the other
            // handlers except the unregistered one.
            try
            {
                String host = obj as String;
                if (host == null)
                {
                    return;
                }
                // The as cast yields null for anything that is not an IndoorMonitor, and the
                // handler then does nothing.
                IndoorMonitor monitor = DataManagement.GetDeviceFromIP(host) as IndoorMonitor;
                if (monitor == null)
                {
                    return;
                }
                // GetFlat may be null here, and the log's detail text is then null. Reporting DND
                // also marks the monitor online and no longer rebooting.
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Indoor Monitor {0}@{1} DND is ON", monitor.type, monitor.Network.IP), monitor.GetFlat()?.ToString(), monitor);
                monitor.IsDeviceOnLine = true;
                monitor.Rebooting = false;
                monitor.DND = true;
                monitor.UpdateTheObj();
                ClientManagement.NotifyMsgUpdate(monitor);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works like OpenDNDThreadWork, but sets DND to false and logs an OFF message.
        /// </summary>
        private void CloseDNDThreadWork(object obj)
        {
            try
            {
                String host = obj as String;
                if (host == null)
                {
                    return;
                }
                IndoorMonitor monitor = DataManagement.GetDeviceFromIP(host) as IndoorMonitor;
                if (monitor == null)
                {
                    return;
                }
                LogManagement.Create(LogType.ConciergeProfile, String.Format("Indoor Monitor {0}@{1} DND is OFF", monitor.type, monitor.Network.IP), monitor.GetFlat()?.ToString(), monitor);
                monitor.IsDeviceOnLine = true;
                monitor.Rebooting = false;
                monitor.DND = false;
                monitor.UpdateTheObj();
                ClientManagement.NotifyMsgUpdate(monitor);
            }
            catch (Exception)
            {
            }
        }

        private void SetupCompletedThreadWork(object obj)
        {
            try
            {
                String host = obj as String;
                if (host == null)
                {
                    return;
                }
                // SipMonitor covers both device kinds handled below. The later checks compare
                // exact runtime types, so a subclass of DoorPanel or IndoorMonitor is saved and
                // notified but gets no log entry.
                SipMonitor monitor = DataManagement.GetDeviceFromIP(host) as SipMonitor;
                if (monitor == null)
                {
                    return;
                }
                monitor.IsDeviceOnLine = true;
                monitor.IgnoreOffline = false;
                monitor.Rebooting = false;
                monitor.UpdateTheObj();
                ClientManagement.NotifyMsgUpdate(monitor);
                if (monitor.GetType() == typeof(DoorPanel))
                {
                    DoorPanel panel = monitor as DoorPanel;
                    LogManagement.Create(LogType.ConciergeProfile, String.Format("Door Panel {0}@{1} Bootup Completed", panel.type, panel.Network.IP), panel.ToString(), monitor);
                } else if (monitor.GetType() == typeof(IndoorMonitor))
                {
                    IndoorMonitor indoor = monitor as IndoorMonitor;
                    LogManagement.Create(LogType.ConciergeProfile, String.Format("Indoor Monitor {0}@{1} Bootup Completed", monitor.type, monitor.Network.IP), indoor.GetFlat().ToString(), monitor);
                }
            }
            catch (Exception)
            {
            }
        }

        private void RegisteredThreadWork(object obj)
        {
            try
            {
                String host = obj as String;
                if (host == null)
                {
                    return;
                }
                SipMonitor monitor = DataManagement.GetDeviceFromIP(host) as SipMonitor;
                if (monitor == null)
                {
                    return;
                }
                // A successful registration resets the retry counter used by the unregistered
                // handler, so each later loss of registration gets its two re-pushes again.
                monitor.PushWhenUnregisterdetected = 0;
                monitor.IsDeviceOnLine = true;
                monitor.SipAccount.IsLocalRegister = true;
                monitor.Rebooting = false;
                monitor.UpdateTheObj();
                ClientManagement.NotifyMsgUpdate(monitor);
                if (monitor.GetType() == typeof(DoorPanel))
                {
                    DoorPanel panel = monitor as DoorPanel;
                    LogManagement.Create(LogType.ConciergeProfile, String.Format("Door Panel {0}@{1} Device SIP Registered", panel.type, panel.Network.IP), panel.ToString(), monitor);
                }
                else if (monitor.GetType() == typeof(IndoorMonitor))
                {
                    IndoorMonitor indoor = monitor as IndoorMonitor;
                    LogManagement.Create(LogType.ConciergeProfile, String.Format("Indoor Monitor {0}@{1} Device SIP Registered", monitor.type, monitor.Network.IP), indoor.GetFlat().ToString(), monitor);
                }
            }
            catch (Exception)
            {
            }
        }

        private void UnregisteredThreadWork(object obj)
        {
            try
            {
                String host = obj as String;
                if (host == null)
                {
                    return;
                }
                SipMonitor monitor = DataManagement.GetDeviceFromIP(host) as SipMonitor;
                if (monitor == null)
                {
                    return;
                }
                // While the counter is below 2, each unregistration report re-pushes the
                // configuration and the SIP account. Counts 0 and 1 go through and become 1 and 2.
                // From the third report on nothing is done, with no save, notification or log,
                // until a registration resets the counter.
                if (monitor.PushWhenUnregisterdetected < 2)
                {
                    monitor.PushWhenUnregisterdetected++;
                    monitor.PushConfig(null);
                    // The device sent this report, so it is marked online; only its local SIP
                    // registration flag is cleared.
                    monitor.IsDeviceOnLine = true;
                    monitor.SipAccount.IsLocalRegister = false;
                    monitor.Rebooting = false;
                    monitor.UpdateTheObj();
                    ClientManagement.NotifyMsgUpdate(monitor);
                    if (monitor.GetType() == typeof(DoorPanel))
                    {
                        DoorPanel panel = monitor as DoorPanel;
                        panel.PushSIPAccount();
                        LogManagement.Create(LogType.ConciergeProfile, String.Format("Door Panel {0}@{1} Device SIP Unregistered, Error Count: {2}", panel.type, panel.Network.IP, monitor.PushWhenUnregisterdetected), panel.ToString(), monitor);
                    }
                    else if (monitor.GetType() == typeof(IndoorMonitor))
                    {
                        IndoorMonitor indoor = monitor as IndoorMonitor;
                        // For an indoor monitor the SIP account is re-pushed through its flat, and
                        // for a door panel through the panel itself.
                        indoor.GetFlat().PushSIPAccount();
                        LogManagement.Create(LogType.ConciergeProfile, String.Format("Indoor Monitor {0}@{1} Device SIP Unregistered, Error Count: {2}", monitor.type, monitor.Network.IP, monitor.PushWhenUnregisterdetected), indoor.GetFlat().ToString(), monitor);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one logs the exception's message and stack trace
                // as an error.
                LogManagement.Create(LogType.Error, ex.Message, ex.StackTrace);
            }
        }
    }
}
