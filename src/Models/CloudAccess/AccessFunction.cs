/*
 * Holds a JSON-serialized pairing of an ID string with a RemoteAction value.
 */
using Newtonsoft.Json;

namespace Server.Models.CloudAccess
{
    public class AccessFunction
    {
        [JsonProperty]
        public string ID { get; set; }
        [JsonProperty]
        public RemoteAction Function { get; set; }

        public AccessFunction() { }
    }
}
