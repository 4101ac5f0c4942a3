/*
 * Holds the string fields of a status reply for Newtonsoft.Json: Key and Now, then the same
 * access-result fields that AccessResponse carries, except Times. Values are set by callers and
 * are not checked.
 */
using Newtonsoft.Json;

namespace Server.Models.CloudAccess
{
    public class StatusResponse
    {
        [JsonProperty]
        public string Key { get; set; }
        [JsonProperty]
        public string Now { get; set; }
        [JsonProperty]
        public string AcsRes { get; set; }
        [JsonProperty]
        public string ActIndex { get; set; }
        [JsonProperty]
        public string Time { get; set; }
        [JsonProperty]
        public string Name { get; set; }
        [JsonProperty]
        public string Note { get; set; }
        [JsonProperty]
        public string Card { get; set; }
        [JsonProperty]
        public string Voice { get; set; }
        [JsonProperty]
        public string Systime { get; set; }

        public StatusResponse() { }
    }
}
