/*
 * Holds a named access period and loads all stored periods. Its text form shows only the hour and
 * minute of each end.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Server.Models
{
    /// <summary>
    /// A named period in which fobs may open doors.
    /// </summary>
    public class AccessTime : BaseObj
    {
        [JsonProperty]
        public string Name { get; set; }

        [JsonProperty]
        public DateTime FromTime { get; set; }

        [JsonProperty]
        public DateTime ToTime { get; set; }

        public AccessTime() : base() { }

        public static Dictionary<string, AccessTime> Retrieve()
        {
            return SQLSelect<AccessTime>();
        }

        public override string ToString()
        {
            // For example, Name "Night" running from 22:00 to 06:00 gives "Night 22:00 - 06:00".
            return string.Format("{0} {1} - {2}", Name, FromTime.ToString("HH:mm"), ToTime.ToString("HH:mm"));
        }
    }
}
