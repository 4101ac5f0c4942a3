/*
 * Keeps the site-wide settings as one persisted BaseObj and pushes changes out to other systems.
 * The settings are the estate, building and floor lists, the concierge SIP account and network,
 * server addresses, and master pin and fob values. Create and update persist through the base
 * class first. They then queue pool-thread work that registers the concierge extension with a
 * local HTTP service and rewrites two provisioning files. Removal, and an update that changes the
 * call ID, queue deletion of the old extension. Push and file work read the object's fields when
 * they run; removal captures the call ID when it is queued.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web;

namespace Server.Models
{
    public class SystemConfig : BaseObj
    {
        /// <summary>
        /// The list properties must be non-null before any getter or Add/Remove method is called,
        /// since each one dereferences them directly.
        /// </summary>
        [JsonProperty]
        [Required]
        public
        List<string>    EstateList { get; set; }
        [JsonProperty]
        [Required]
        public
        List<string>    BuildingList { get; set; }
        [JsonProperty]
        [Required]
        public
        List<string>    FloorList { get; set; }
        [JsonProperty]
        [Required]
        public
        SIPAccountInfo  ConciergeSIPAccount { get; set; }
        [JsonProperty]
        [Required]
        public
        NetworkInfo     ConciergeNetwork { get; set; }
        [JsonProperty]
        [Required]
        public
        string          SIPServerIP { get; set; }
        [JsonProperty]
        public
        string          SIPServerIP1 { get; set; }
        /// <summary>
        /// Used as the host in every URL written to the provisioning files and as the
        /// remote-control allow list.
        /// </summary>
        [JsonProperty]
        [Required]
        public
        string          DataServerIP { get; set; }
        [JsonProperty]
        public
        bool            AutoRecording { get; set; }

        [JsonProperty]
        public
        string MasterPin { get; set; }
        [JsonProperty]
        public
        string MasterFob1 { get; set; }
        [JsonProperty]
        public
        string MasterFob2 { get; set; }
        [JsonProperty]
        public
        string MasterFob3 { get; set; }
        [JsonProperty]
        public
        string MasterFob4 { get; set; }
        [JsonProperty]
        public
        string MasterFob5 { get; set; }

        /// <summary>
        /// ToArray returns a snapshot, so changing the returned array does not touch EstateList.
        /// </summary>
        public string[] GetEstateList()
        {
            return EstateList.ToArray();
        }

        public string[] GetBuildingList()
        {
            return BuildingList.ToArray();
        }

        public string[] GetFloorList()
        {
            return FloorList.ToArray();
        }

        /// <summary>
        /// Contains uses ordinal, case-sensitive equality, so "Tower A" is added even when "tower
        /// a" is present. An exact duplicate returns false and leaves the list unchanged.
        /// </summary>
        public bool AddEstate(string value)
        {
            if (EstateList.Contains(value)) return false;
            EstateList.Add(value);
            return true;
        }

        /// <summary>
        /// Returns false when the value is absent. Otherwise it removes the first match only.
        /// </summary>
        public bool RemoveEstate(string value)
        {
            return EstateList.Remove(value);
        }

        public bool AddBuilding(string value)
        {
            if (BuildingList.Contains(value)) return false;
            BuildingList.Add(value);
            return true;
        }

        public bool RemoveBuilding(string value)
        {
            return BuildingList.Remove(value);
        }

        public bool AddFloor(string value)
        {
            if (FloorList.Contains(value)) return false;
            FloorList.Add(value);
            return true;
        }

        public bool RemoveFloor(string value)
        {
            return FloorList.Remove(value);
        }

        public string GetSIPServerIP()
        { return SIPServerIP; }

        public void SetSIPServerIP(string value)
        { SIPServerIP = value; }

        public string GetBackupSIPServerIP()
        { return SIPServerIP1; }

        public void SetBackupSIPServerIP(string value)
        { SIPServerIP1 = value; }

        public string GetDataServerIP()
        { return DataServerIP; }

        public void SetDataServerIP(string value)
        { DataServerIP = value; }

        public void SetConciergeSIPAccount(SIPAccountInfo info)
        {
            ConciergeSIPAccount = info;
        }

        public SIPAccountInfo GetConciergeSIPAccount()
        {
            return ConciergeSIPAccount;
        }

        public NetworkInfo GetConciergeNetwork()
        {
            return ConciergeNetwork;
        }

        public void SetConciergeNetwork(NetworkInfo value)
        {
            ConciergeNetwork = value;
        }

        public SystemConfig() { }

        /// <summary>
        /// Returns the first entry of the SQLSelect result, or null when nothing is stored, so
        /// callers must handle a missing config.
        /// </summary>
        public static SystemConfig Retrieve()
        {
            Dictionary<string, SystemConfig> cfg = SQLSelect<SystemConfig>();
            return cfg.Count > 0 ? cfg.First().Value : null;
        }

        /// <summary>
        /// Persists before queuing; the push and file work run later on pool threads, so this
        /// returns before either one finishes.
        /// </summary>
        public override void CreateTheObj()
        {
            base.CreateTheObj();
            PushSIPAccount();
            GenerateAutoP();
        }

        public override void UpdateTheObj()
        {
            base.UpdateTheObj();
            PushSIPAccount();
            GenerateAutoP();
        }

        /// <summary>
        /// Queued rather than run inline so the file writes do not block the caller; errors stay
        /// inside the worker.
        /// </summary>
        public void GenerateAutoP()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(GenerateIcareAutoPWork));
        }

        /// <summary>
        /// Each file has its own try block, so a failure on the first, such as a null
        /// ConciergeSIPAccount or ConciergeNetwork, still lets the second be attempted. Passing
        /// false to StreamWriter replaces any existing file.
        /// </summary>
        private void GenerateIcareAutoPWork(Object obj)
        {
            try
            {
                // Encoding.Default writes text in the machine's default code page.
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(@"C:\inetpub\autop\r000000000034.cfg", false, System.Text.Encoding.Default))
                {
                    file.WriteLine(@"Config.Features.ALARM.CallAddress05 = " + ConciergeSIPAccount.SipCallID);
                    file.WriteLine(@"Config.Settings.RINGTONE.Type = Ring1.wav");
                    file.WriteLine(@"Config.Settings.SNTP.NTPServer1 = " + ConciergeNetwork.NTP);
                    file.WriteLine(@"Config.Features.REMOTECONTROL.ActionURIAllowIPList = " + DataServerIP);
                    file.WriteLine(string.Format("Config.Autoprovision.GENERAL.Url = http://{0}/autoconfig/", DataServerIP));
                    file.WriteLine(string.Format("Config.Features.ACTIONURL.OpenDND = http://{0}/api/MonitorAction?action=OpenDND&value=$ip", DataServerIP));
                    file.WriteLine(string.Format("Config.Features.ACTIONURL.CloseDND = http://{0}/api/MonitorAction?action=CloseDND&value=$ip", DataServerIP));
                    file.WriteLine(string.Format("Config.Features.ACTIONURL.SetupCompleted = http://{0}/api/MonitorAction?action=SetupCompleted&value=$ip", DataServerIP));
                    file.WriteLine(string.Format("Config.Features.ACTIONURL.Registered = http://{0}/api/MonitorAction?action=Registered&value=$ip", DataServerIP));
                    file.WriteLine(string.Format("Config.Features.ACTIONURL.Unregistered = http://{0}/api/MonitorAction?action=Unregistered&value=$ip", DataServerIP));
                    file.WriteLine(string.Format("Config.Features.ACTIONURL.RegisterFailed = http://{0}/api/MonitorAction?action=RegisterFailed&value=$ip", DataServerIP));
                    file.WriteLine(string.Format("Config.Features.ACTIONURL.MissedCall = http://{0}/api/MonitorAction?action=MissedCall&value=$ip", DataServerIP));
                    // The resource text comes after the generated lines, so those generated
                    // settings appear first in the file.
                    file.WriteLine(Server.Properties.Resources.ICareAutoP);
                    file.Flush();
                    file.Close();
                }
            }
            catch { }

            try
            {
                // The second file takes the same call ID, NTP server and data server host, in its
                // own key format, followed by its resource text.
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(@"C:\inetpub\autop\PH658N.cfg", false, System.Text.Encoding.Default))
                {
                    file.WriteLine(@"Emergency_Call_Number = " + ConciergeSIPAccount.SipCallID);
                    file.WriteLine(@"NTP_server_address = " + ConciergeNetwork.NTP);
                    file.WriteLine(string.Format("URL = http://{0}/autoconfig/", DataServerIP));
                    file.WriteLine(Server.Properties.Resources.AudioHandsetAutoP);
                    file.Flush();
                    file.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// The old extension removal is queued before the base update and the new one after it, so
        /// both run on pool threads and their order on the phone server is not guaranteed. The old
        /// one is therefore removed only when the call ID changes.
        /// </summary>
        public override void UpdateTheObj(BaseObj obj)
        {
            // The as cast yields null for an argument that is not a SystemConfig, and removal is
            // then skipped.
            SIPAccountInfo incoming = (obj as SystemConfig)?.ConciergeSIPAccount;
            // Example: a stored call ID of 100 and an incoming 101 queue deletion of 100, then a
            // push after the base update. Equal IDs skip the removal, and the push re-adds the
            // extension. Unlike the parameterless UpdateTheObj, this overload does not regenerate
            // the provisioning files.
            if (incoming != null && ConciergeSIPAccount != null && incoming.GetCallID() != ConciergeSIPAccount.GetCallID())
            {
                // The current call ID is captured as a string at queue time, so nothing the base
                // update does changes which extension is deleted.
                RemoveSIPAccount();
            }
            base.UpdateTheObj(obj);
            PushSIPAccount();
        }

        /// <summary>
        /// The base removal runs first; the extension delete is then queued from the call ID still
        /// held in memory.
        /// </summary>
        public override void RemoveTheObj()
        {
            base.RemoveTheObj();
            RemoveSIPAccount();
        }

        /// <summary>
        /// Does nothing when there is no account. Otherwise the worker reads ConciergeSIPAccount
        /// when it runs, not now.
        /// </summary>
        public void PushSIPAccount()
        {
            if (ConciergeSIPAccount == null)
                return;
            ThreadPool.QueueUserWorkItem(new WaitCallback(PushSIPAccountWork));
        }
        
        /// <summary>
        /// The call ID is passed as the work-item state, which fixes the number to delete at queue
        /// time.
        /// </summary>
        public void RemoveSIPAccount()
        {
            if (ConciergeSIPAccount == null)
                return;
            ThreadPool.QueueUserWorkItem(new WaitCallback(RemoveSIPAccountWork), ConciergeSIPAccount.GetCallID());
        }

        /// <summary>
        /// Sends an AddExtension GET request; .Result blocks the pool thread for up to the
        /// 10-second timeout.
        /// </summary>
        private void PushSIPAccountWork(Object obj)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    client.BaseAddress = new Uri("http://127.0.0.1:5678/");
                    // Call ID, username and password are URL-encoded, so a password such as p&q is
                    // sent as p%26q. The first name is always Concierge and the last name is
                    // empty.
                    string query = string.Format("AddExtension?num={0}&username={1}&password={2}&firstname={3}&lastname={4}",
                        HttpUtility.UrlEncode(ConciergeSIPAccount.GetCallID()), HttpUtility.UrlEncode(ConciergeSIPAccount.GetUsername()), HttpUtility.UrlEncode(ConciergeSIPAccount.GetPassword()), "Concierge", "");
                    using (var response = client.GetAsync(query).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {

                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns at once when the state is not a string. Otherwise it sends DeleteExtension with
        /// that number, with the same 10-second timeout.
        /// </summary>
        private void RemoveSIPAccountWork(Object obj)
        {
            string num = obj as string;
            if (num == null) return;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    client.BaseAddress = new Uri("http://127.0.0.1:5678/");
                    string query = string.Format("DeleteExtension?num={0}", num);
                    using (var response = client.GetAsync(query).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {

                        }
                    }
                }
            }
            catch { }
        }
    }
}
