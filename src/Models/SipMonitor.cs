using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace Server.Models
{
    /// <summary>
    /// A SIP device: door panel or indoor monitor. The device is reached over HTTP on port 80 of
    /// Network.IP with its config username and password; its extension lives on the phone server.
    /// </summary>
    public abstract class SipMonitor : BaseObj
    {
        [JsonProperty]
        public string DeviceName { get; set; }

        [JsonProperty]
        public DeviceType type { get; set; }

        [JsonProperty]
        public NetworkInfo Network { get; set; }

        [JsonProperty]
        public SIPAccountInfo SipAccount { get; set; }

        [JsonProperty]
        public string ConfigUsername { get; set; }

        [JsonProperty]
        public string ConfigPassword { get; set; }

        [JsonProperty]
        public int Timeout { get; set; }

        [JsonProperty]
        public bool IsDeviceOnLine { get; set; }

        [JsonProperty]
        public bool IgnoreOffline { get; set; }

        [JsonProperty]
        public bool Rebooting { get; set; }

        /// <summary>
        /// Config pushes made since the device last reported an unregistered account.
        /// </summary>
        [JsonProperty]
        public int PushWhenUnregisterdetected { get; set; }

        /// <summary>
        /// A monitor's extension is its flat's, so it only gets the account in its config.
        /// </summary>
        public virtual void PushSIPAccount()
        {
            PushConfig();
        }

        public void RemoveSIPAccount()
        {
            if (SipAccount != null && SipAccount.GetCallID() != null)
            {
                ThreadPool.QueueUserWorkItem(RemoveSIPAccountWork, SipAccount.GetCallID());
            }
        }

        private void RemoveSIPAccountWork(object obj)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(10);
                    httpClient.BaseAddress = new Uri("http://127.0.0.1:5678/");
                    httpClient.GetAsync(string.Format("DeleteExtension?num={0}", HttpUtility.UrlEncode((string)obj))).Result.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// Sends the SIP account and NTP server to the device on a pool thread.
        /// </summary>
        public void PushConfig(object obj = null)
        {
            if (Network != null && SipAccount != null)
            {
                ThreadPool.QueueUserWorkItem(state => SendToDevice("cgi-bin/config.cgi", ConfigQuery()));
            }
        }

        public override string ToString()
        {
            return string.Format("{0}@{1}", type, Network?.IP);
        }

        protected virtual string ConfigQuery()
        {
            return string.Format("sip_callid={0}&sip_username={1}&sip_password={2}&sip_server={3}&sip_server1={4}&ntp={5}",
                HttpUtility.UrlEncode(SipAccount.GetCallID()), HttpUtility.UrlEncode(SipAccount.GetUsername()), HttpUtility.UrlEncode(SipAccount.GetPassword()),
                HttpUtility.UrlEncode(SipAccount.GetServerIP()), HttpUtility.UrlEncode(SipAccount.GetBackupServerIP()), HttpUtility.UrlEncode(Network.NTP));
        }

        /// <summary>
        /// True when the device accepts a connection on port 80 within a second.
        /// </summary>
        public bool PingCommand(object obj)
        {
            try
            {
                using (TcpClient tcp = new TcpClient())
                {
                    return tcp.ConnectAsync(Network.IP, 80).Wait(1000) && tcp.Connected;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Posts the form body to the device, or gets the path when there is none; false on any
        /// failure.
        /// </summary>
        protected bool SendToDevice(string path, string body)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(10);
                    httpClient.BaseAddress = new Uri(string.Format("http://{0}/", Network.IP));
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.ASCII.GetBytes(ConfigUsername + ":" + ConfigPassword)));
                    Task<HttpResponseMessage> request = body == null ? httpClient.GetAsync(path)
                        : httpClient.PostAsync(path, new StringContent(body, Encoding.ASCII, "application/x-www-form-urlencoded"));
                    using (HttpResponseMessage response = request.Result)
                    {
                        return response.IsSuccessStatusCode;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
