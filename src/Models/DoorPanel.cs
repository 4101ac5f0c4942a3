/*
 * Stores a door panel record and keeps the panel's call forwarding and name list in line with the
 * flats of its estate and building. Creating or updating the record queues a push on the thread
 * pool. The push compares the flats that have a SIP account and a door entry ID with
 * DoorEntryList, the record of what the panel was last sent, and queues one HTTP POST for each
 * added, changed or withdrawn room. A failed post marks its room in DoorEntryList so the next push
 * retries it. The workers and RemoveTheObj take one static lock around that list. The panel's own
 * SIP account is registered with a local service over HTTP.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Server.Management;
using Server.Models;
using Server.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Xml.Linq;

using static Server.Management.DataManagement;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Threading;
using Server.Helper;

namespace Server.Models
{
    public class DoorPanel : SipMonitor
    {
        [Required]
        [JsonProperty]
        public string Estate { get; set; }

        [Required]
        [JsonProperty]
        public string Building { get; set; }

        [Required]
        [JsonProperty]
        public string RTSP { get; set; }

        [JsonProperty]
        public string IPCameraAddress { get; set; }

        [JsonProperty]
        public bool UseIPCamera { get; set; }
        [JsonProperty]
        public bool PublicAccess { get; set; }

        [Required]
        [JsonProperty]
        public int Bitrate { get; set; }

        [Required]
        [JsonProperty]
        public int Ringtime { get; set; }

        [JsonProperty]
        public bool Redirect { get; set; }

        [JsonProperty]
        public string UnlockCode1 { get; set; }

        [JsonProperty]
        public string UnlockCode2 { get; set; }

        [JsonProperty]
        public string UnlockCode3 { get; set; }

        [JsonProperty]
        public string UnlockCode4 { get; set; }

        [JsonProperty]
        public string UnlockCode5 { get; set; }

        [JsonProperty]
        public string UnlockCode6 { get; set; }

        [JsonProperty]
        public string UnlockCode7 { get; set; }

        [JsonProperty]
        public string UnlockCode8 { get; set; }

        [JsonProperty]
        public string LCDDisplay1 { get; set; }

        [JsonProperty]
        public string LCDDisplay2 { get; set; }

        [JsonProperty]
        public string LCDDisplay3 { get; set; }

        [JsonProperty]
        public string LCDDisplay4 { get; set; }

        [JsonProperty]
        public bool LCDDisplayEnable { get; set; }

        [JsonProperty]
        public int UnlockTimeout { get; set; }

        [JsonProperty]
        public int UnlockDelay { get; set; }

        /// <summary>
        /// Maps a door entry ID to a pair: the GUID of the flat last sent for that room, and "1" or
        /// "0" for that flat's Redirect flag at the time. An empty GUID marks a room whose last
        /// send failed.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, string[]> DoorEntryList { get; set; }

        /// <summary>
        /// Taken while the forwarding workers read and write DoorEntryList. Static, so that the
        /// field copy of an update never replaces it.
        /// </summary>
        private static readonly object forwardingLock = new object();

        public DoorPanel() { }

        public static System.Collections.Generic.Dictionary<string, DoorPanel> Retrieve()
        {
            return SQLSelect<DoorPanel>();
        }
        public void SetCommunityArea(bool value)
        {
            PublicAccess = value;
        }
        public bool IsCommunityArea()
        {
            return PublicAccess;
        }
        public string GetEstate()
        {
            return Estate;
        }

        public string GetBuilding()
        {
            return Building;
        }

        public string GetRTSPAddress()
        {
            return RTSP;
        }

        public bool IsIPCameraEnabled()
        {
            return UseIPCamera;
        }

        public void SetUseIPCamera(bool value)
        {
            UseIPCamera = value;
        }

        public void SetEstate(string value)
        {
            Estate = value;
        }

        public void SetBuilding(string value)
        {
            Building = value;
        }

        public void SetRTSPAddress(string value)
        {
            RTSP = value;
        }

        /// <summary>
        /// Writes the same RTSP property as SetRTSPAddress, so the two setter and getter pairs are
        /// interchangeable.
        /// </summary>
        public void SetBuiltInRTSPAddress(string value)
        {
            RTSP = value;
        }

        public string GetBuiltInRTSPAddress()
        {
            return RTSP;
        }

        public void SetRedirect(bool value)
        {
            Redirect = value;
        }

        public bool IsRedirect()
        {
            return Redirect;
        }

        /// <summary>
        /// Both pushes are only queued and return at once, so the row insert that follows does not
        /// wait for the panel or the SIP service.
        /// </summary>
        public override void CreateTheObj()
        {
            PushSIPAccount();
            PushForwarding();
            base.CreateTheObj();
        }

        public override void UpdateTheObj(BaseObj obj)
        {
            DoorPanel DP = obj as DoorPanel;
            if (DP == null)
            {
                return;
            }
            if (DeviceType.A3 == DP.type || DeviceType.C3 == DP.type)
            {
                DP.RTSP = string.Format("rtsp://{0}:{1}@{2}:8554/ch01", Uri.EscapeDataString(DP.ConfigUsername ?? ""), Uri.EscapeDataString(DP.ConfigPassword ?? ""), DP.Network.IP);
            }

            // A changed redirect setting makes the push resend every entry instead of only the
            // changed ones.
            bool redirectChanged = DP.Redirect != Redirect;

            Redirect = DP.Redirect;
            // The push runs on a worker thread, so it is queued once the copy below has written
            // the new values.
            base.UpdateTheObj(obj);
            PushForwarding(redirectChanged);
            PushSIPAccount();
        }

        /// <summary>
        /// Applies the same RTSP rebuild to this object's own values before the row is rewritten;
        /// no push is queued here.
        /// </summary>
        public override void UpdateTheObj()
        {
            if (DeviceType.A3 == type || DeviceType.C3 == type)
            {
                RTSP = string.Format("rtsp://{0}:{1}@{2}:8554/ch01", Uri.EscapeDataString(ConfigUsername ?? ""), Uri.EscapeDataString(ConfigPassword ?? ""), Network.IP);
            }
            base.UpdateTheObj();
        }

        /// <summary>
        /// The list is cleared under the lock so no worker runs its comparison or failure marking
        /// at the same time. It is emptied before the row is deleted and the SIP account removal is
        /// queued.
        /// </summary>
        public override void RemoveTheObj()
        {
            lock (forwardingLock)
            {
                if (DoorEntryList != null)
                {
                    DoorEntryList.Clear();
                }
            }
            base.RemoveTheObj();
            RemoveSIPAccount();
        }

        /// <summary>
        /// ReWriteAll reaches the worker as "1" or "0"; with "1" every listed room is resent even
        /// if its flat and flag are unchanged. Nothing is queued when the panel has no Network or a
        /// blank IP.
        /// </summary>
        public void PushForwarding(bool ReWriteAll = false)
        {
            if (Network == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(Network.IP))
            {
                return;
            }

            System.Threading.ThreadPool.QueueUserWorkItem(PushForwardingThreadWork, ReWriteAll ? "1" : "0");
        }

        private void PushForwardingThreadWork(object obj)
        {
            string strForceFlush = obj as string;
            if (strForceFlush == null)
            {
                return;
            }

            bool ForceFlush = strForceFlush.Equals("1");

            // When PingCommand(null) returns false, the push ends before taking the lock and
            // DoorEntryList is left as it was, so the next push still sees every pending
            // difference.
            if (!PingCommand(null))
            {
                return;
            }

            // One worker at a time reads and writes DoorEntryList.
            lock (forwardingLock)
            {
                Dictionary<string, Flat> flats = new Dictionary<string, Flat>();
                // Builds the current flats keyed by door entry ID, skipping flats with no SIP
                // account or a blank ID; when two flats share an ID, the first one GetFlat returns
                // is kept.
                foreach (Flat flat in DataManagement.GetFlat(Estate, Building, null, null))
                {
                    if (flat.SipAccount == null)
                    {
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(flat.DoorEntryID))
                    {
                        continue;
                    }

                    if (flats.ContainsKey(flat.DoorEntryID))
                    {
                        continue;
                    }

                    flats.Add(flat.DoorEntryID, flat);
                }

                // DoorEntryList holds what was last sent to the panel; a forced flush keeps it, so
                // entries of removed flats are still withdrawn, and resends every flat.
                if (DoorEntryList == null)
                {
                    DoorEntryList = new Dictionary<string, string[]>();
                }
                Dictionary<string, string[]> newDict = new Dictionary<string, string[]>();
                // Rooms are handled in ascending string order, so "10" comes before "9". Each room
                // found in the old list is removed from it whether or not it is resent, so only
                // rooms with no current flat are left there afterwards. Example: old list {101:
                // [A, "0"], 102: [B, "0"]} with flats 101 (A, no redirect) and 103 (C). Room 101
                // matches and is skipped, 103 is sent, and 102 stays behind to be withdrawn.
                foreach (var item in from item in flats orderby item.Value.DoorEntryID ascending select item)
                {
                    newDict.Add(item.Key, new string[]
                    {
                        item.Value.UUID,
                        item.Value.IsRedirect() ? "1" : "0"
                    });

                    if (DoorEntryList.ContainsKey(item.Key))
                    {
                        bool Redir = false;
                        if (DoorEntryList[item.Key][1].Equals("1"))
                        {
                            Redir = true;
                        }

                        if (!ForceFlush && DoorEntryList[item.Key][0].Equals(item.Value.UUID)
                            && Redir == item.Value.IsRedirect())
                        {
                            DoorEntryList.Remove(item.Key);
                            continue;
                        }
                        else
                        {
                            DoorEntryList.Remove(item.Key);
                        }
                    }

                    // Forwarding is sent only for A3 and C3 panels, but the name entry below is
                    // queued for every device type.
                    AddDNAKEForwarding(item.Key, item.Value);

                    System.Threading.ThreadPool.QueueUserWorkItem(ApplyDNAKEPhoneBookThreadWork, string.Format("name={0}&room={1}", HttpUtility.UrlEncode(item.Value.Name), item.Value.DoorEntryID));
                }


                // Each remaining room has its forwarding removed. If its stored GUID still finds a
                // flat, that flat's name is posted with room 0.
                foreach (var item in DoorEntryList)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(ApplyDNAKEForwardingThreadWork, string.Format("room={0}&remove=1", item.Key));

                    Flat flat = DataManagement.GetFlat(item.Value[0]);
                    if (flat != null)
                    {
                        System.Threading.ThreadPool.QueueUserWorkItem(ApplyDNAKEPhoneBookThreadWork, string.Format("name={0}&room=0", HttpUtility.UrlEncode(flat.Name)));
                    }
                }

                // The new list becomes the record of what was sent; a queued forwarding or name
                // request that fails marks its entry to be sent again.
                DoorEntryList = newDict;
            }
        }



        /// <summary>
        /// Picks the number the room forwards to. This is the concierge account's call ID when this
        /// panel or the flat has Redirect set, and otherwise the flat's own SIP call ID, whose
        /// account the caller has already checked is not null. Other device types get nothing.
        /// </summary>
        private void AddDNAKEForwarding(string number, Flat flat)
        {
            if (DeviceType.A3 == type || DeviceType.C3 == type)
            {
                string query = string.Empty;
                if (IsRedirect() || flat.IsRedirect())
                {
                    query = string.Format("room={0}&tel={1}", number, DataManagement.SYSTEMCONFIG.GetConciergeSIPAccount().GetCallID());
                    System.Threading.ThreadPool.QueueUserWorkItem(ApplyDNAKEForwardingThreadWork, query);
                }
                else
                {
                    query = string.Format("room={0}&tel={1}", number, flat.SipAccount.GetCallID());
                    System.Threading.ThreadPool.QueueUserWorkItem(ApplyDNAKEForwardingThreadWork, query);
                }
            }
        }

        /// <summary>
        /// Sends one form-encoded POST to the panel's forward.cgi on port 80 over a raw TCP
        /// connection, with Basic authorization from Resources.DNAKE_AUTH. A connect failure, or a
        /// reply too short to hold a status, throws and is handled like a refusal.
        /// </summary>
        private void ApplyDNAKEForwardingThreadWork(object obj)
        {
            string query = obj as string;
            if (query == null)
            {
                return;
            }

            try
            {
                string Authorization = Resources.DNAKE_AUTH;
                using (TcpClient client = new TcpClient(Network.IP, 80))
                {
                    using (NetworkStream ns = client.GetStream())
                    {
                        using (StreamReader sr = new StreamReader(ns))
                        {
                            string buffers = string.Format("POST /cgi-bin/forward.cgi HTTP/1.1\r\nHost: {0}\r\nAuthorization: Basic {1}\r\nConnection: close\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: {2}\r\n\r\n{3}", Network.IP, Authorization, query.Length, query);
                            byte[] writeBuffer = Encoding.ASCII.GetBytes(buffers);
                            ns.Write(writeBuffer, 0, writeBuffer.Length);
                            ns.Flush();
                            // Reads until the panel closes the connection; an answer other than
                            // 200 counts as a failure.
                            if (sr.ReadToEnd().Split(' ')[1] != "200")
                            {
                                throw new IOException("forwarding refused");
                            }
                        }
                    }
                }
            }
            catch
            {
                // The entry is recorded with no flat, so the next push sends it, or withdraws it,
                // again.
                lock (forwardingLock)
                {
                    if (DoorEntryList != null) { DoorEntryList[HttpUtility.ParseQueryString(query)["room"]] = new string[] { "", "0" }; }
                }
            }
        }
        /// <summary>
        /// Posts a name entry to the panel's name_dial.cgi in the same raw HTTP form as the
        /// forwarding sender. Any status other than 200, an empty reply or a connect failure counts
        /// as a failure.
        /// </summary>
        private void ApplyDNAKEPhoneBookThreadWork(object obj)
        {
            string query = obj as string;
            if (query == null)
            {
                return;
            }

            try
            {
                string Authorization = Resources.DNAKE_AUTH;
                using (TcpClient client = new TcpClient(Network.IP, 80))
                {
                    using (NetworkStream ns = client.GetStream())
                    {
                        using (StreamReader sr = new StreamReader(ns))
                        {
                            string buffers = string.Format("POST /cgi-bin/name_dial.cgi HTTP/1.1\r\nHost: {0}\r\nAuthorization: Basic {1}\r\nConnection: close\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: {2}\r\n\r\n{3}", Network.IP, Authorization, query.Length, query);
                            byte[] writeBuffer = Encoding.ASCII.GetBytes(buffers);
                            ns.Write(writeBuffer, 0, writeBuffer.Length);
                            ns.Flush();
                            if (sr.ReadToEnd().Split(' ')[1] != "200")
                            {
                                throw new IOException("name dial refused");
                            }
                        }
                    }
                }
            }
            catch
            {
                // A flat still listed is recorded with no GUID, so the next push sends its name
                // again.
                lock (forwardingLock)
                {
                    // A failed name withdrawal carries room 0, so it marks an entry only if a room
                    // "0" is listed.
                    string room = HttpUtility.ParseQueryString(query)["room"];
                    if (DoorEntryList != null && DoorEntryList.ContainsKey(room)) { DoorEntryList[room] = new string[] { "", "0" }; }
                }
            }
        }

        /// <summary>
        /// Queued only when the panel has a SIP account; the worker reads SipAccount, DeviceName,
        /// Estate and Building when it runs.
        /// </summary>
        public override void PushSIPAccount()
        {
            if (SipAccount != null)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(PushDoorPanelSIPAccountWork);
            }
        }

        /// <summary>
        /// Asks the local service on port 5678 to add an extension with the panel's call ID and
        /// credentials, using the device name as first name and "Estate / Building" as last name.
        /// The worker blocks for at most ten seconds, and a failed status or an exception is
        /// dropped without retry.
        /// </summary>
        private void PushDoorPanelSIPAccountWork(object obj)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(10);

                    httpClient.BaseAddress = new Uri("http://127.0.0.1:5678/");

                    string query = string.Format("AddExtension?num={0}&username={1}&password={2}&firstname={3}&lastname={4}", HttpUtility.UrlEncode(SipAccount.GetCallID()), HttpUtility.UrlEncode(SipAccount.GetUsername()), HttpUtility.UrlEncode(SipAccount.GetPassword()), HttpUtility.UrlEncode(DeviceName), HttpUtility.UrlEncode(Estate + " / " + Building));

                    using (HttpResponseMessage response = httpClient.GetAsync(query).Result)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            return;
                        }
                    }
                }
            }
            catch
            {
                return;
            }

            return;

        }

        /// <summary>
        /// Estate E, building B and device name D give "E / B / D".
        /// </summary>
        public override string ToString()
        {
            return Estate + " / " + Building + " / " + DeviceName;
        }
    }
}
