/*
 * Models a call or paging group whose members are flats and resident users. Membership is kept
 * twice: as GUID sets that are serialized, and as in-memory object sets. The Add and Remove
 * methods keep the two kinds in step, while the Link methods fill only the object sets.
 * PushSIPAccount and RemoveSIPAccount register or delete the group on a local telephony service
 * from a thread-pool thread. The multicast methods push fresh configuration to the indoor monitors
 * the group reaches. Reset empties the object sets, so updates that depend on current membership
 * must run while the links are still in place.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Threading;
using System.Web;
using Server.Management;
using System.Net.Http;

namespace Server.Models
{
    public class MessagingGroup : BaseObj
    {
        #region Public

        [Required, Newtonsoft.Json.JsonProperty]
        public string Name { get; set; }

        /// <summary>
        /// A group sent or stored without its flat or user list gets an empty one.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public HashSet<string> FlatGUID { get; set; } = new HashSet<string>();

        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public HashSet<string> UserGUID { get; set; } = new HashSet<string>();

        [Newtonsoft.Json.JsonProperty]
        public bool IsCallEnabled { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public bool IsDNDOverwrites { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public string CallNumber { get; set; }

        /// <summary>
        /// The call type steers everything below. Disabled blocks SIP registration,
        /// Multicast_Paging pushes monitor configuration instead of sending a member list, and
        /// Paging and Ring_All register a member list.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public CallGroupType GroupCallType { get; set; }

        /// <summary>
        /// Used only for Multicast_Paging. The address and port are passed on as text without any
        /// checks.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public string MulticastAddress { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public string MulticastPort { get; set; }

        /// <summary>
        /// True means the members are the linked flats and users. False means every flat matched by
        /// Estate, Building and Floor, and in that mode the lists are not consulted for SIP or
        /// device updates.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public bool IsSelectionMode { get; set; }

        /// <summary>
        /// These filters apply when selection mode is off, and they are passed to the flat lookup
        /// as given, including null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public string Estate { get; set; }
        
        [Newtonsoft.Json.JsonProperty]
        public string Building { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public string Floor { get; set; }
        #endregion

        #region Links
        /// <summary>
        /// Not serialized. Only LinkFlat or AddFlat fill this set, so a group read from JSON starts
        /// with empty object sets even when its GUID sets are full.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public HashSet<Flat> FlatList = new HashSet<Flat>();

        [Newtonsoft.Json.JsonIgnore]
        public HashSet<UserResident> UserList = new HashSet<UserResident>();
        #endregion

        public MessagingGroup() : base()
        {
            // Force constructor as public for web service serialization
        }

        #region Method

        public static Dictionary<string, MessagingGroup> Retrieve()
        {
            return SQLSelect<MessagingGroup>();
        }

        public string GetName()
        {
            return Name;
        }
        public void SetName(string value)
        {
            Name = value;
        }

        public bool IsCallFeatureEnabled()
        {
            return IsCallEnabled;
        }
        public void EnableCallFeature(bool state)
        {
            IsCallEnabled = state;
        }

        public bool IsOverwriteDND()
        {
            return IsDNDOverwrites;
        }
        public void EnableOverwriteDND(bool state)
        {
            IsDNDOverwrites = state;
        }

        public string GetCallNumber()
        {
            return CallNumber;
        }
        public void SetCallNumber(string value)
        {
            CallNumber = value;
        }

        public CallGroupType GetCallType()
        {
            return GroupCallType;
        }
        public void SetCallType(CallGroupType value)
        {
            GroupCallType = value;
        }

        public HashSet<string> GetFlatGUID()
        {
            return FlatGUID;
        }

        public HashSet<string> GetUserGUID()
        {
            return UserGUID;
        }

        public HashSet<Flat> GetFlat()
        {
            return FlatList;
        }

        public HashSet<UserResident> GetUser()
        {
            return UserList;
        }

        public void SetMulticastAddress(string value)
        {
            MulticastAddress = value;
        }

        public string GetMulticastAddress()
        {
            return MulticastAddress;
        }

        /// <summary>
        /// Duplicates are detected by GUID rather than by object, so a second Flat instance with
        /// the same GUID is not added. Otherwise the object and its GUID are recorded together.
        /// </summary>
        public void AddFlat(Flat flat)
        {
            if (FlatGUID.Contains(flat.GetGUID()))
                return;
            FlatList.Add(flat);
            FlatGUID.Add(flat.GetGUID());
        }

        public void AddUser(UserResident user)
        {
            if (UserGUID.Contains(user.GetGUID()))
                return;
            UserList.Add(user);
            UserGUID.Add(user.GetGUID());
        }

        /// <summary>
        /// Removing an absent flat or user leaves both sets unchanged.
        /// </summary>
        public void RemoveFlat(Flat flat)
        {
            FlatList.Remove(flat);
            FlatGUID.Remove(flat.GetGUID());
        }

        public void RemoveUser(UserResident user)
        {
            UserList.Remove(user);
            UserGUID.Remove(user.GetGUID());
        }

        /// <summary>
        /// Adds only the object and leaves FlatGUID unchanged, unlike AddFlat. The duplicate check
        /// here is by object, not by GUID.
        /// </summary>
        public void LinkFlat(Flat flat)
        {
            if (FlatList.Contains(flat))
                return;
            FlatList.Add(flat);
        }

        public void LinkUser(UserResident user)
        {
            if (UserList.Contains(user))
                return;
            UserList.Add(user);
        }

        /// <summary>
        /// Each linked flat first drops this group from its own groups, and then all four sets are
        /// cleared. Users are cleared only on this group's side.
        /// </summary>
        public void Reset()
        {
            foreach (var f in FlatList)
                f.UnlinkGroups(this);
            FlatList.Clear();
            FlatGUID.Clear();
            UserList.Clear();
            UserGUID.Clear();
        }

        public override string ToString()
        {
            return Name;
        }
        #endregion

        #region Override
        /// <summary>
        /// Clears membership first so the base copy rebuilds it from the incoming object. The
        /// group is re-registered with the telephony service once it is linked again.
        /// </summary>
        public override void UpdateTheObj(BaseObj obj)
        {
            Reset();
            base.UpdateTheObj(obj);
        }

        /// <summary>
        /// Order matters here: membership is cleared and the base removal runs before the telephony
        /// delete. That delete uses the CallNumber captured when it is queued.
        /// </summary>
        public override void RemoveTheObj()
        {
            Reset();
            base.RemoveTheObj();
            RemoveSIPAccount();
        }
        #endregion
        #region SIP
        public void PushSIPAccount()
        {
            // Returns at once. The request runs later on a pool thread and reads the group's
            // fields only then, so changes made in between are the ones sent.
            if (IsCallEnabled && GroupCallType != CallGroupType.Disabled)
                ThreadPool.QueueUserWorkItem(new WaitCallback(PushSIPAccountWork));
        }

        public void RemoveSIPAccount()
        {
            // CallNumber is captured now and handed to the work item, so the delete uses the
            // number the group has at this call.
            if (IsCallEnabled && GroupCallType != CallGroupType.Disabled)
                ThreadPool.QueueUserWorkItem(new WaitCallback(RemoveSIPAccountWork), CallNumber);
        }

        private void PushSIPAccountWork(object obj)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // Each request is bounded by a ten-second timeout, and the pool thread blocks
                    // on the result.
                    client.Timeout = System.TimeSpan.FromSeconds(10);
                    client.BaseAddress = new System.Uri("http://127.0.0.1:5678/");
                    string requestUrl = null;
                    // Each call type maps to its own endpoint. All values are URL-encoded, so a
                    // name such as A&B is sent as A%26B.
                    switch (GroupCallType)
                    {
                        case CallGroupType.Multicast_Paging:
                            requestUrl = string.Format("AddMulticastPaging?num={0}&name={1}&ip={2}&port={3}",
                                HttpUtility.UrlEncode(CallNumber), HttpUtility.UrlEncode(Name),
                                HttpUtility.UrlEncode(MulticastAddress), HttpUtility.UrlEncode(MulticastPort));
                            break;
                        case CallGroupType.Paging:
                            requestUrl = string.Format("AddPagingGroup?num={0}&name={1}",
                                HttpUtility.UrlEncode(CallNumber), HttpUtility.UrlEncode(Name));
                            break;
                        case CallGroupType.Ring_All:
                            requestUrl = string.Format("AddRingGroup?num={0}&name={1}",
                                HttpUtility.UrlEncode(CallNumber), HttpUtility.UrlEncode(Name));
                            break;
                    }
                    using (var reqMessage = new HttpRequestMessage(HttpMethod.Post, requestUrl))
                    {
                        // Set explicitly
                        if (IsSelectionMode && GroupCallType != CallGroupType.Multicast_Paging)
                        {
                            // Collects distinct SIP call IDs from the selected flats and from the
                            // flats of the selected users. Flats without a SIP account are
                            // skipped.
                            var hset = new HashSet<string>();
                            foreach (var x in FlatList)
                                if (x.SipAccount != null && !hset.Contains(x.SipAccount.SipCallID))
                                    hset.Add(x.SipAccount.SipCallID);
                            foreach (var x in UserList)
                            {
                                if (x.GetFlat().SipAccount != null && !hset.Contains(x.GetFlat().SipAccount.SipCallID))
                                    hset.Add(x.GetFlat().SipAccount.SipCallID);
                            }
                            // The body lists the IDs in set order, each followed by a comma, so
                            // 1001 and 1002 give 1001,1002, with a trailing comma. With no IDs,
                            // the request carries no body.
                            if (hset.Count > 0)
                            {
                                var sbuilder = new StringBuilder();
                                foreach (var x in hset)
                                {
                                    sbuilder.Append(x);
                                    sbuilder.Append(",");
                                }
                                reqMessage.Content = new StringContent(sbuilder.ToString());
                            }
                        }
                        // Set globally
                        if (!IsSelectionMode && GroupCallType != CallGroupType.Multicast_Paging)
                        {
                            var hset = new HashSet<string>();
                            // Global mode takes its flats from the Estate, Building and Floor
                            // lookup instead of the lists.
                            foreach (var x in Server.Management.DataManagement.GetFlat(Estate, Building, Floor, null))
                                if (x.SipAccount != null && !hset.Contains(x.SipAccount.SipCallID))
                                    hset.Add(x.SipAccount.SipCallID);
                            if (hset.Count > 0)
                            {
                                var sbuilder = new StringBuilder();
                                foreach (var x in hset)
                                {
                                    sbuilder.Append(x);
                                    sbuilder.Append(",");
                                }
                                reqMessage.Content = new StringContent(sbuilder.ToString());
                            }
                        }
                        // Multicast paging reaches this point with no body. A non-success status
                        // ends the work silently; only exceptions reach the error log.
                        using (HttpResponseMessage response = client.SendAsync(reqMessage).Result)
                        {
                            if (response.IsSuccessStatusCode)
                                return;
                        }
                    }
                }
            }
            catch (System.Exception e) { LogManagement.Create(LogType.Error, e.Message, e.StackTrace); }
        }

        /// <summary>
        /// A failed delete leaves the group on the telephony service; failures reach the error log.
        /// </summary>
        private void RemoveSIPAccountWork(object obj)
        {
            // A null or non-string state returns without sending any request.
            string num = obj as string;
            if (num == null)
                return;
            try
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = System.TimeSpan.FromSeconds(10);
                    client.BaseAddress = new System.Uri("http://127.0.0.1:5678/");
                    string requestUrl = string.Format("DeleteGroup?num={0}", HttpUtility.UrlEncode(num));
                    // The delete is sent as a GET.
                    using (HttpResponseMessage response = client.GetAsync(requestUrl).Result)
                    {
                        if (response.IsSuccessStatusCode)
                            return;
                    }
                }
            }
            catch (System.Exception e) { LogManagement.Create(LogType.Error, e.Message, e.StackTrace); }
        }

        /// <summary>
        /// Call this while the group still has its old links and fields, for example before
        /// UpdateTheObj resets them. Otherwise the monitors of the previous members are not
        /// reached.
        /// </summary>
        public void RemoveDeviceMulticast()
        {
            if (IsCallEnabled && GroupCallType == CallGroupType.Multicast_Paging)
            {
                if (IsSelectionMode)
                {
                    // Monitors go into a set, so a monitor reached through both a flat and a
                    // user's flat is pushed only once.
                    var iset = new HashSet<IndoorMonitor>();
                    foreach (var x in FlatList)
                    {
                        foreach (var m in x.GetMonitors())
                            if (!iset.Contains(m))
                                iset.Add(m);
                        // Unlinking before the push means a later ConfigQuery no longer finds this
                        // group among the flat's groups, so it drops the multicast entry.
                        x.UnlinkGroups(this);
                    }
                    foreach (var x in UserList)
                    {
                        foreach (var m in x.GetFlat().GetMonitors())
                            if (!iset.Contains(m))
                                iset.Add(m);
                        x.GetFlat().UnlinkGroups(this);
                    }
                    foreach (var x in iset)
                        x.PushConfig(null);
                }
                else
                {
                    // Each matching flat is unlinked, and its monitors are then pushed straight
                    // away with no de-duplication.
                    foreach (var x in Server.Management.DataManagement.GetFlat(Estate, Building, Floor, null))
                    {
                        x.UnlinkGroups(this);
                        foreach (var m in x.GetMonitors())
                            m.PushConfig(null);
                    }
                }
            }
        }

        /// <summary>
        /// Pushes configuration to the monitors of every member without changing any links, so
        /// their ConfigQuery picks up the group's current address and port.
        /// </summary>
        public void UpdateDeviceMulticast()
        {
            if (IsCallEnabled && GroupCallType == CallGroupType.Multicast_Paging)
            {
                if (IsSelectionMode)
                {
                    var iset = new HashSet<IndoorMonitor>();
                    foreach (var x in FlatList)
                    {
                        foreach (var m in x.GetMonitors())
                            if (!iset.Contains(m))
                                iset.Add(m);
                    }
                    foreach (var x in UserList)
                    {
                        foreach (var m in x.GetFlat().GetMonitors())
                            if (!iset.Contains(m))
                                iset.Add(m);
                    }
                    foreach (var x in iset)
                        x.PushConfig(null);
                }
                else
                {
                    // Outside selection mode, the push goes to the monitors of each flat the
                    // filter lookup returns.
                    foreach (var x in Server.Management.DataManagement.GetFlat(Estate, Building, Floor, null))
                        foreach (var m in x.GetMonitors())
                            m.PushConfig(null);
                }
            }
        }
        #endregion
    }
}
