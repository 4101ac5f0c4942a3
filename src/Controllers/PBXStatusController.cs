/*
 * Accepts, from the local machine only, a list of call IDs; an account whose call ID appears in
 * the list counts as registered. On a thread-pool thread it reconciles the remote registration
 * flag of every flat and door panel against that list. Only a change of state is acted on: clients
 * are notified and a concierge log is written. A lost registration also re-pushes the SIP account,
 * plus the configuration of every indoor monitor in a flat. A ping task runs once both loops
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Http;
using Server.Management;
using Server.Models;

namespace Server.Controllers
{
    public class PBXStatusController : ApiController
    {
        public void Post([FromBody] ICollection<string> list)
        {
            // Calls from other hosts and a null body are dropped silently, with no error status.
            // The class derives from ApiController rather than AuthBase, so no client header is
            // checked.
            if(!RequestContext.IsLocal)
            {
                return;
            }
            if (list == null)
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(new WaitCallback(SIPRegisterCheckWorkThread), list);
        }

        private void SIPRegisterCheckWorkThread(object obj)
        {
            ICollection<string> list = obj as ICollection<string>;
            if (list == null)
            {
                return;
            }
            foreach (Flat flat in DataManagement.GetFlat().Values)
            {
                SIPAccountInfo info = flat.SipAccount;
                if (info == null)
                {
                    continue;
                }
                // An empty list turns every account currently flagged as registered into
                // unregistered. For example, a flat flagged registered whose call ID is missing is
                // set to false; its account is re-pushed, clients are notified, the change is
                // logged and each of its monitors receives its configuration again.
                if (list.Contains(info.GetCallID()))
                {
                    if (!info.IsRemoteRegister)
                    {
                        info.IsRemoteRegister = true;
                        ClientManagement.NotifyMsgUpdate(flat);
                        LogManagement.Create(LogType.ConciergeProfile, "Account " + info.ToString() + " is Registered", flat.ToString(), flat);
                    }
                }
                else
                {
                    if (info.IsRemoteRegister)
                    {
                        info.IsRemoteRegister = false;
                        flat.PushSIPAccount();
                        ClientManagement.NotifyMsgUpdate(flat);
                        LogManagement.Create(LogType.ConciergeProfile, "Account " + info.ToString() + " is Unregistered", flat.ToString(), flat);
                        foreach (IndoorMonitor monitor in flat.GetMonitors())
                        {
                            monitor.PushConfig();
                        }
                    }
                }
            }
            foreach (DoorPanel panel in DataManagement.GetDoorPanel().Values)
            {
                SIPAccountInfo info = panel.SipAccount;
                if (info == null)
                {
                    continue;
                }
                if (list.Contains(info.GetCallID()))
                {
                    if (!info.IsRemoteRegister)
                    {
                        info.IsRemoteRegister = true;
                        ClientManagement.NotifyMsgUpdate(panel);
                        LogManagement.Create(LogType.ConciergeProfile, "Account " + info.ToString() + " is Registered", panel.ToString(), panel);
                    }
                }
                else
                {
                    if (info.IsRemoteRegister)
                    {
                        info.IsRemoteRegister = false;
                        panel.PushSIPAccount();
                        ClientManagement.NotifyMsgUpdate(panel);
                        LogManagement.Create(LogType.ConciergeProfile, "Account " + info.ToString() + " is Unregistered", panel.ToString(), panel);
                    }
                }
            }
            // Runs after both loops whether or not any flag changed.
            MonitorManagement.PingTask();
        }
    }
}
