/*
 * Carries one access request as Newtonsoft.Json properties: card, reader and device identifiers,
 * input state, and personal fields such as name, birthday, sex, nation and address. Every field is
 * a string except the AccessType enum. The lowercase type property keeps that spelling as its JSON
 * key. There is no logic here; the parameterless constructor lets the serializer create instances.
 */
using System;
using Newtonsoft.Json;

namespace Server.Models.CloudAccess
{
    public class AccessRequest
    {
        [JsonProperty]
        public string Card { get; set; }
        [JsonProperty]
        public AccessType type { get; set; }
        [JsonProperty]
        public string Serial { get; set; }
        [JsonProperty]
        public string ID { get; set; }
        [JsonProperty]
        public string Reader { get; set; }
        [JsonProperty]
        public string Status { get; set; }
        [JsonProperty]
        public string Input { get; set; }
        [JsonProperty]
        public string Index { get; set; }
        [JsonProperty]
        public string MAC { get; set; }
        [JsonProperty]
        public string Name { get; set; }
        [JsonProperty]
        public string Bthday { get; set; }
        [JsonProperty]
        public string Sex { get; set; }
        [JsonProperty]
        public string Nation { get; set; }
        [JsonProperty]
        public string Addr { get; set; }

        public AccessRequest() { }
    }
}
