/*
 * Models an indoor monitor device that belongs to a flat, and drives that device over HTTP.
 * FlatGUID is the serialized reference to the flat, while the Flat object exists only in memory
 * and is set by LinkFlat. The provisioning label and the multicast query both read that link, so
 * it must be set before they give flat-specific output. Commands go through the base SendToDevice;
 * the alarm is the exception and writes a raw HTTP request over TCP.
 */
using System.Net.Sockets;
using System.Text;
using Server.Management;

namespace Server.Models
{
    public class MonitorActionDetail
    {
        public string ID { get; set; }
        public KEYS Key { get; set; }
        public ActionFunction Function { get; set; }
    }

    public class IndoorMonitor : SipMonitor
    {
        [Newtonsoft.Json.JsonProperty]
        public string FlatGUID { get; set; }

        /// <summary>
        /// This stays null until LinkFlat is called, and it is not part of the JSON form.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        private Flat flat;

        [Newtonsoft.Json.JsonProperty]
        public bool DND { get; set; }

        public IndoorMonitor() : base() { }

        public static System.Collections.Generic.Dictionary<string, IndoorMonitor> Retrieve()
        {
            return SQLSelect<IndoorMonitor>();
        }

        public Flat GetFlat()
        {
            return flat;
        }

        public void LinkFlat(Flat flat)
        {
            this.flat = flat;
        }

        public string GetFlatGUID()
        {
            return FlatGUID;
        }

        public override void UpdateTheObj(BaseObj obj)
        {
            // An argument that is not an IndoorMonitor is ignored and the base update does not
            // run. Otherwise the incoming object's flat link and FlatGUID are cleared first, so
            // the base call takes neither from it.
            IndoorMonitor m_obj = obj as IndoorMonitor;
            if (m_obj != null)
            {
                m_obj.flat = null;
                m_obj.FlatGUID = null;
                base.UpdateTheObj(obj);
            }
        }
        
        /// <summary>
        /// Writes the device's provisioning file, named after its MAC, beside the shared ones that
        /// SystemConfig writes; with autoPNow the device is then told to fetch it.
        /// </summary>
        public void GenerateAutoP(bool autoPNow)
        {
            try
            {
                // The file name is the MAC with colons removed and lower-cased, so
                // 00:1A:2B:3C:4D:5E becomes 001a2b3c4d5e.cfg. An existing file of that name is
                // overwritten.
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(@"C:\inetpub\autop\" + Network.MAC.Replace(":", "").ToLower() + ".cfg", false, System.Text.Encoding.Default))
                {
                    file.WriteLine("Config.Account1.GENERAL.Enable = 1");
                    // Without a linked flat, the label falls back to the device name.
                    file.WriteLine("Config.Account1.GENERAL.Label = " + (flat == null ? DeviceName : flat.GetName()));
                    file.WriteLine("Config.Account1.GENERAL.UserName = " + SipAccount.GetCallID());
                    file.WriteLine("Config.Account1.GENERAL.AuthName = " + SipAccount.GetUsername());
                    file.WriteLine("Config.Account1.GENERAL.Pwd = " + SipAccount.GetPassword());
                    file.WriteLine("Config.Account1.SIP.SIPServer = " + SipAccount.GetServerIP());
                }
            }
            catch { }
            // Any exception while writing is caught and dropped, so the fetch request is still
            // sent even when no file was written.
            if (autoPNow)
            {
                ActionFunction(global::Server.Models.ActionFunction.AutoPNow);
            }
        }

        public void ActionKeyPress(KEYS key)
        {
            // The name of the enum value is appended as the key parameter, without URL encoding.
            SendToDevice("cgi-bin/key.cgi?key=" + key, null);
        }

        /// <summary>
        /// A reboot marks the monitor as rebooting until it reports its setup completed.
        /// </summary>
        public void ActionFunction(ActionFunction function)
        {
            // The local state changes only when the device accepted the request and the function
            // was Reboot; every other function leaves it unchanged.
            if (SendToDevice("cgi-bin/function.cgi?function=" + function, null) && function == global::Server.Models.ActionFunction.Reboot)
            {
                Rebooting = true;
                UpdateTheObj();
                ClientManagement.NotifyMsgUpdate(this);
            }
        }

        /// <summary>
        /// Adds the multicast paging groups that reach the monitor's flat: the selected ones linked
        /// to it, and the others whose estate, building and floor (null for any) match it.
        /// </summary>
        protected override string ConfigQuery()
        {
            StringBuilder sb = new StringBuilder(base.ConfigQuery());
            foreach (MessagingGroup group in DataManagement.GetMessagingGroup().Values)
            {
                // With no linked flat, no group matches, and the base query comes back unchanged.
                if (flat == null || !group.IsCallEnabled || group.GroupCallType != CallGroupType.Multicast_Paging)
                {
                    continue;
                }
                if (group.IsSelectionMode ? flat.GetGroups().Contains(group)
                    : (group.Estate == null || group.Estate.Equals(flat.Estate)) && (group.Building == null || group.Building.Equals(flat.Building)) && (group.Floor == null || group.Floor.Equals(flat.Floor)))
                {
                    // Each matching group appends one parameter; a group at address A on port 5000
                    // adds &multicast=A:5000.
                    sb.AppendFormat("&multicast={0}:{1}", group.MulticastAddress, group.MulticastPort);
                }
            }
            return sb.ToString();
        }

        public void TriggerAlarm()
        {
            try
            {
                // Only G9 monitors get the alarm, and other types return without sending anything.
                // The request is written once with a one-second send timeout, its response is
                // never read, and connection errors are ignored.
                if (type == DeviceType.G9)
                {
                    using (TcpClient tcp = new TcpClient(Network.IP, 80))
                    {
                        tcp.SendTimeout = 1000;
                        using (NetworkStream ns = tcp.GetStream())
                        {
                            string requestString = string.Format("GET /cgi-bin/ext/e_alarm.cgi?zone=15&value=2 HTTP/1.1\r\nHost: {0}\r\n\r\n", Network.IP);
                            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(requestString);
                            ns.Write(bytes, 0, bytes.Length);
                            ns.Flush();
                        }
                    }
                }
            }
            catch { }
        }
    }
}
