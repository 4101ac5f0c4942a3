using System.Collections.Generic;
using Newtonsoft.Json;

namespace Server.Models
{
    /// <summary>
    /// A door of an access controller; Index "0" is the controller's first door, "1" its second.
    /// The state fields come from the controller's status reports.
    /// </summary>
    public class AccessDoor : BaseObj
    {
        [JsonProperty]
        public string ControllerGUID { get; set; }

        [JsonProperty]
        public string Index { get; set; }

        [JsonProperty]
        public string Estate { get; set; }

        [JsonProperty]
        public string Building { get; set; }

        [JsonProperty]
        public string Name { get; set; }

        [JsonProperty]
        public bool PublicAccess { get; set; }

        [JsonProperty]
        public bool DoorStatus { get; set; }

        [JsonProperty]
        public bool LockStatus { get; set; }

        /// <summary>
        /// Set when the door is held open by a long-open command, until it is seen closed.
        /// </summary>
        [JsonProperty]
        public bool LongRelease { get; set; }

        [JsonIgnore]
        public AccessController Controller;

        public AccessDoor() : base() { }

        public static Dictionary<string, AccessDoor> Retrieve()
        {
            return SQLSelect<AccessDoor>();
        }

        public void LinkController(AccessController controller)
        {
            Controller = controller;
        }

        public override string ToString()
        {
            return Estate + " / " + Building + " / " + Name;
        }
    }
}
