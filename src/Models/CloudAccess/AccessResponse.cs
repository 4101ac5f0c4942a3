using Newtonsoft.Json;

namespace Server.Models.CloudAccess
{
    /*
     * Count# 	Number of the response message.
     * json{
     * "AcsRes":"0"  Response message: 0--Denied.  1--Lock/open.  2--Lock-making sound (Alarm)  3--Lock/open, after some time, lock automatically.
     * "ActIndex":"1" 1 None 2 WG 26 3 RS 232 4 GPIO
     * "Time":"2017-01-10 12:50:05" The local time of the access controller
     * "Name":"..." Name of the user, must be returned
     * "Note":"null" Remarks
     * "Card":"2613583380" Card number
     * "Voice":"..." return a voice message, UTF-8
     * "Systime":"20170110125405" timestamp in yyyyMMddHHmmss format
     * } 
     * */
    public class AccessResponse
    {
        /// <summary>
        /// Codes for AcsRes, as listed above.
        /// </summary>
        public static readonly string ACTION_DENY = "0";
        public static readonly string ACTION_OPEN = "1";
        public static readonly string ACTION_ALARM = "2";
        /// <summary>
        /// Code 3 opens the lock and then relocks it automatically after a delay.
        /// </summary>
        public static readonly string ACTION_CLOSE = "3";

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
        /// <summary>
        /// Not part of the message layout listed above.
        /// </summary>
        [JsonProperty]
        public string Times { get; set; }

        public AccessResponse() { }
    }
}
