using System;
using Newtonsoft.Json;

namespace Server.Models.CloudAccess
{
    /// <summary>
    /// Periodic status report from a door controller.
    /// </summary>
    public class StatusRequest
    {
        /// <summary> The serial number used to identify the access controller </summary>
        [JsonProperty]
        public string Serial { get; set; }
        /// <summary> The ID, to be returned along with the response </summary>
        [JsonProperty]
        public string ID { get; set; }
        /// <summary> A random value, to be returned along with the response </summary>
        [JsonProperty]
        public string Key { get; set; }
        /// <summary> Status of input, 1 – closed；0 – opened </summary>
        [JsonProperty]
        public string Status { get; set; }
        /// <summary> VM number, current access controller exists or not; 1 – exists; 0 – no such access controller </summary>
        [JsonProperty]
        public string Input { get; set; }
        /// <summary> NTP time of access controller </summary>
        [JsonProperty]
        public string Now { get; set; }
        /// <summary> Temperature sensor 1 </summary>
        [JsonProperty]
        public string T1 { get; set; }
        /// <summary> Humi sensor 1 </summary>
        [JsonProperty]
        public string H1 { get; set; }
        /// <summary> Temperature sensor 2 </summary>
        [JsonProperty]
        public string T2 { get; set; }
        /// <summary> Humi sensor 2 </summary>
        [JsonProperty]
        public string H2 { get; set; }
        /// <summary> Position number in the server </summary>
        [JsonProperty]
        public string Index { get; set; }
        /// <summary> Access controller software version </summary>
        [JsonProperty]
        public string Ver { get; set; }
        /// <summary> status logs </summary>
        [JsonProperty]
        public string NextNum { get; set; }
        /// <summary>
        /// Network hardware address of the controller.
        /// </summary>
        [JsonProperty]
        public string MAC { get; set; }
        /// <summary> modbus sensors, temperature, humidity and electric </summary>
        [JsonProperty]
        public string Modbus { get; set; }

        public StatusRequest() { }
    }
}
