/*
 * Stores a flat record through BaseObj, together with a SIP account that is registered with a
 * local HTTP service on port 5678 when the record is created and removed when the record is
 * removed. Door panel pushes read the flat's door entry ID and redirect flag. The flat also keeps
 * sets of linked residents, monitors and groups in memory only. Updating merges selected values
 * from an incoming flat: location and links stay, and register flags move from the old SIP account
 * to the new one.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Server.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Web;

namespace Server.Models
{
    public class Flat : BaseObj
    {
        [Required]
        [JsonProperty]
        public string Estate { get; set; }

        [Required]
        [JsonProperty]
        public string Building { get; set; }

        [Required]
        [JsonProperty]
        public string Floor { get; set; }

        [Required]
        [JsonProperty]
        public string Name { get; set; }

        [JsonProperty]
        public string Tag { get; set; }

        [JsonProperty]
        public FlatMessageStatus LastMsgStatus { get; set; }

        [JsonProperty]
        public string LastMsgDetail { get; set; }

        [JsonProperty]
        public DateTime LastMsgTime { get; set; }

        [JsonProperty]
        public SIPAccountInfo SipAccount { get; set; }

        [JsonProperty]
        public string DoorEntryID { get; set; }

        [JsonProperty]
        public bool Redirect { get; set; }

        /// <summary>
        /// The sets are excluded from JSON, so every new or deserialized flat starts with them
        /// empty, and only the Link methods fill them.
        /// </summary>
        [JsonIgnore]
        private HashSet<UserResident> Residents = new HashSet<UserResident>();
        [JsonIgnore]
        private HashSet<IndoorMonitor> Monitors = new HashSet<IndoorMonitor>();
        [JsonIgnore]
        private HashSet<MessagingGroup> Groups = new HashSet<MessagingGroup>();

        public Flat() { }

        public static System.Collections.Generic.Dictionary<string, Flat> Retrieve()
        {
            return SQLSelect<Flat>();
        }

        public void SetDoorEntryID(string value)
        {
            DoorEntryID = value;
        }

        public void SetRedirect(bool value)
        {
            Redirect = value;
        }

        public bool IsRedirect()
        {
            return Redirect;
        }

        public string GetDoorEntryID()
        {
            return DoorEntryID;
        }

        public DateTime GetLastMsgTime()
        {
            return LastMsgTime;
        }

        public void SetLastMsgTime(DateTime value)
        {
            LastMsgTime = value;
        }

        public SIPAccountInfo GetSIPAccount()
        {
            return SipAccount;
        }

        public void SetSIPAccount(SIPAccountInfo value)
        {
            SipAccount = value;
        }

        public void SetEstate(string value)
        {
            Estate = value;
        }

        public void SetBuilding(string value)
        {
            Building = value;
        }

        public void SetFloor(string value)
        {
            Floor = value;
        }

        public void SetName(string value)
        {
            Name = value;
        }

        public void SetTag(string value)
        {
            Tag = value;
        }

        public string GetEstate()
        {
            return Estate;
        }

        public string GetBuilding()
        {
            return Building;
        }

        public string GetFloor()
        {
            return Floor;
        }

        public string GetName()
        {
            return Name;
        }

        public string GetTag()
        {
            return Tag;
        }

        public FlatMessageStatus GetLastMsgStatus()
        {
            return LastMsgStatus;
        }

        public void SetLastMsgStatus(FlatMessageStatus value)
        {
            LastMsgStatus = value;
        }

        public void SetLastMsgDetail(string value)
        {
            LastMsgDetail = value;
        }

        public string GetLastMsgDetail()
        {
            return LastMsgDetail;
        }

        /// <summary>
        /// Returns the live set, not a copy, so a caller's changes reach it. The empty-array
        /// fallback covers a flat whose sets were nulled by UpdateTheObj; that array is fixed size,
        /// so Add on it throws.
        /// </summary>
        public System.Collections.Generic.ICollection<UserResident> GetResidents()
        {
            if (Residents == null)
            {
                return new UserResident[0];
            }
            return Residents;
        }

        public System.Collections.Generic.ICollection<IndoorMonitor> GetMonitors()
        {
            if (Monitors == null)
            {
                return new IndoorMonitor[0];
            }
            return Monitors;
        }

        public ICollection<MessagingGroup> GetGroups()
        {
            if (Groups == null)
            {
                return new MessagingGroup[0];
            }
            return Groups;
        }

        /// <summary>
        /// Linking a resident that is already linked changes nothing.
        /// </summary>
        public void LinkResidents(UserResident Resident)
        {
            if (Residents.Contains(Resident))
            {
                return;
            }
            Residents.Add(Resident);
        }

        /// <summary>
        /// A null or unlinked resident is ignored.
        /// </summary>
        public void UnlinkResidents(UserResident Resident)
        {
            if (Resident == null)
            {
                return;
            }
            if (!Residents.Contains(Resident))
            {
                return;
            }
            Residents.Remove(Resident);
        }

        public void LinkMonitors(IndoorMonitor Monitor)
        {
            if (Monitors.Contains(Monitor))
            {
                return;
            }
            Monitors.Add(Monitor);
        }

        public void UnlinkMonitors(IndoorMonitor Monitor)
        {
            if (Monitor == null)
            {
                return;
            }
            if (Monitors.Contains(Monitor))
            {
                Monitors.Remove(Monitor);
            }
        }

        public void LinkGroups(MessagingGroup Group)
        {
            if (Groups.Contains(Group))
            {
                return;
            }
            Groups.Add(Group);
        }

        public void UnlinkGroups(MessagingGroup Group)
        {
            if (Group == null)
            {
                return;
            }
            if (Groups.Contains(Group))
            {
                Groups.Remove(Group);
            }
        }

        /// <summary>
        /// The row is inserted before the SIP account push is queued, the reverse of the door
        /// panel's order.
        /// </summary>
        public override void CreateTheObj()
        {
            base.CreateTheObj();
            PushSIPAccount();
        }

        /// <summary>
        /// Prepares the incoming flat so the merge keeps this flat's link sets, Estate and
        /// Building, and its SIP account inherits the current register flags. This flat's own
        /// account is cleared first, so afterwards it holds the incoming account, or none when that
        /// is null. Other fields are taken from the incoming flat wherever it holds a non-null
        /// value, which value types such as Redirect always do. The incoming object is changed, and
        /// no SIP push is queued.
        /// </summary>
        public override void UpdateTheObj(BaseObj obj)
        {
            Flat flat = obj as Flat;
            if (flat == null)
            {
                return;
            }
            flat.Residents = null;
            flat.Monitors = null;
            flat.Groups = null;
            flat.Estate = null;
            flat.Building = null;

            if (SipAccount != null && flat.SipAccount != null)
            {
                flat.SipAccount.IsLocalRegister = SipAccount.IsLocalRegister;
                flat.SipAccount.IsRemoteRegister = SipAccount.IsRemoteRegister;
            }
            
            SipAccount = null;

            base.UpdateTheObj(flat);
        }

        /// <summary>
        /// Links are dropped before the row delete, and the extension removal is queued last; it
        /// reads the SIP account and its call ID here, before the worker runs.
        /// </summary>
        public override void RemoveTheObj()
        {
            Residents.Clear();
            Monitors.Clear();
            Groups.Clear();
            base.RemoveTheObj();
            RemoveSIPAccount();
        }

        public void PushSIPAccount()
        {
            // The account is passed as state, so an update that swaps it before the work item runs
            // does not leave the worker without one.
            if (SipAccount != null)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(PushSIPAccountWork, SipAccount);
            }
        }

        /// <summary>
        /// Passes the call ID as state, so the worker deletes that extension even if the account
        /// changes later.
        /// </summary>
        public void RemoveSIPAccount()
        {
            if (SipAccount != null && SipAccount.GetCallID() != null)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(RemoveSIPAccountWork, SipAccount.GetCallID());
            }
        }

        /// <summary>
        /// Queues removal of the given call ID, but only while this flat has a SIP account of its
        /// own.
        /// </summary>
        private void RemoveSIPAccount(string callid)
        {
            if (SipAccount != null)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(RemoveSIPAccountWork, callid);
            }
        }

        /// <summary>
        /// Adds the extension for the passed account, with Name as first name and "Estate /
        /// Building / Floor" as last name, both read from this flat when the worker runs. The
        /// request times out after ten seconds, and any failure is dropped without retry.
        /// </summary>
        private void PushSIPAccountWork(object obj)
        {
            SIPAccountInfo account = (SIPAccountInfo)obj;
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(10);

                    httpClient.BaseAddress = new Uri("http://127.0.0.1:5678/");

                    string query = string.Format("AddExtension?num={0}&username={1}&password={2}&firstname={3}&lastname={4}", HttpUtility.UrlEncode(account.GetCallID()), HttpUtility.UrlEncode(account.GetUsername()), HttpUtility.UrlEncode(account.GetPassword()), HttpUtility.UrlEncode(Name), HttpUtility.UrlEncode(Estate + " / " + Building + " / " + Floor));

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
        /// Asks the same service to delete the extension with the given call ID; the outcome is not
        /// reported back and exceptions are swallowed.
        /// </summary>
        private void RemoveSIPAccountWork(object obj)
        {
            string callid = obj as string;
            if (callid == null)
            {
                return;
            }
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(10);

                    httpClient.BaseAddress = new Uri("http://127.0.0.1:5678/");

                    string query = string.Format("DeleteExtension?num={0}", callid);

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
        }

        /// <summary>
        /// Estate E, building B, floor 3 and name A give "E / B / 3 / A".
        /// </summary>
        public override string ToString()
        {
            return Estate + " / " + Building + " / " + Floor + " / " + Name;
        }
    }
}
