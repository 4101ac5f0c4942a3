/*
 * Holds a stored access controller and its two doors. The doors are attached after loading through
 * LinkAccessDoor, according to their Index. RemoteControl marks a long-open door, logs the action
 * against the controller, and then encrypts the command with the controller's own AES key. The
 * post to the device runs on a pool thread, so the caller does not wait on the network.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Server.Helper;
using Server.Management;
using Server.Models.CloudAccess;

namespace Server.Models
{
    /// <summary>
    /// A two-door access controller. It reports to api/CloudAccess and api/CloudAccessStatus, and
    /// takes remote actions over HTTP on its IP, both encrypted with its AES key.
    /// </summary>
    public class AccessController : BaseObj
    {
        [JsonProperty]
        public string Estate { get; set; }

        [JsonProperty]
        public string Building { get; set; }

        [JsonProperty]
        public string DeviceName { get; set; }

        [JsonProperty]
        public string SerialNumber { get; set; }

        [JsonProperty]
        public string DeviceID { get; set; }

        /// <summary>
        /// Its IP is the host that RemoteControlWork posts to.
        /// </summary>
        [JsonProperty]
        public NetworkInfo Network { get; set; }

        [JsonProperty]
        public string ServerIP { get; set; }

        /// <summary>
        /// This is the key passed to CloudAccessAESHelper.Encrypt for each remote command.
        /// </summary>
        [JsonProperty]
        public string AES { get; set; }

        [JsonProperty]
        public bool EnablePushToExit { get; set; }

        [JsonProperty]
        public int STATUS { get; set; }

        [JsonProperty]
        public int INPUT { get; set; }

        [JsonProperty]
        public bool InputStateFire { get; set; }

        [JsonProperty]
        public bool InputStateNormal { get; set; }

        [JsonProperty]
        public bool OutputAlarmState { get; set; }

        [JsonProperty]
        public bool OutputRelayAState { get; set; }

        [JsonProperty]
        public bool OutputRelayBState { get; set; }

        /// <summary>
        /// Linked from the doors' Index after loading, never stored.
        /// </summary>
        [JsonIgnore]
        public AccessDoor Door1;

        [JsonIgnore]
        public AccessDoor Door2;

        public AccessController() : base() { }

        /// <summary>
        /// Door1 and Door2 of the loaded controllers stay null until LinkAccessDoor is called for
        /// each door.
        /// </summary>
        public static Dictionary<string, AccessController> Retrieve()
        {
            return SQLSelect<AccessController>();
        }

        public void LinkAccessDoor(AccessDoor door)
        {
            // Any other Index links nothing. A later door with the same Index replaces the earlier
            // one.
            if ("0".Equals(door.Index)) { Door1 = door; }
            if ("1".Equals(door.Index)) { Door2 = door; }
        }

        public void UnlinkAccessDoor(AccessDoor door)
        {
            // This compares references, so only the exact instance that was linked is cleared.
            if (Door1 == door) { Door1 = null; }
            if (Door2 == door) { Door2 = null; }
        }

        /// <summary>
        /// Posts the action to the controller on a pool thread. A long-open command marks its door
        /// as held open.
        /// </summary>
        public void RemoteControl(AccessFunction function)
        {
            // The flag is set on the caller's thread before the post is queued. A failed post does
            // not clear it.
            if (function.Function == RemoteAction.LONG_OPEN_DOOR_A && Door1 != null) { Door1.LongRelease = true; }
            if (function.Function == RemoteAction.LONG_OPEN_DOOR_B && Door2 != null) { Door2.LongRelease = true; }
            LogManagement.Create(LogType.AccessControl, string.Format("Remote action {0} sent to access controller {1}", function.Function, ToString()), "", this);
            // The payload is encrypted before it is queued, so the pool thread only receives the
            // finished string.
            ThreadPool.QueueUserWorkItem(RemoteControlWork, CloudAccessAESHelper.Encrypt(JsonConvert.SerializeObject(function), AES));
        }

        private void RemoteControlWork(object obj)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(10);
                    httpClient.BaseAddress = new Uri(string.Format("http://{0}/", Network.IP));
                    // This blocks the pool thread for up to the 10 second timeout. The response is
                    // disposed without its status being read.
                    httpClient.PostAsync("RemoteControl", new StringContent((string)obj, Encoding.ASCII, "text/html")).Result.Dispose();
                }
            }
            catch { }
        }

        public override string ToString()
        {
            // RemoteControl uses this text in its log titles.
            return Estate + " / " + Building + " / " + DeviceName;
        }
    }
}
