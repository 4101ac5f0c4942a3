using System.Net.Sockets;
using System.Text;
using Server.Management;
using Server.Models.SIP;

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

        [Newtonsoft.Json.JsonIgnore]
        private Flat flat;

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
            IndoorMonitor m_obj = obj as IndoorMonitor;
            if (m_obj != null)
            {
                // The incoming object's flat link and FlatGUID are cleared before the base copy,
                // so an update never moves a monitor to another flat.
                m_obj.flat = null;
                m_obj.FlatGUID = null;
                base.UpdateTheObj(obj);
            }
        }
        
        /// <summary>
        /// Sends a single raw HTTP GET to port 80 of the monitor and never reads the reply; only G9
        /// devices are contacted, and any socket failure is swallowed so callers never see an
        /// error.
        /// </summary>
        public void TriggerAlarm()
        {
            try
            {
                if (type == DeviceType.G9)
                {
                    using (TcpClient tcp = new TcpClient(Network.IP, 80))
                    {
                        // Only the send has a timeout; the TcpClient constructor connects
                        // synchronously and may block for the system connect timeout.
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
