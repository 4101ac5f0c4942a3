/*
 * Holds a named holiday period with start and end dates, loads the full set through the base SQL
 * select, and prints itself as a one-line summary.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Server.Management;

namespace Server.Models
{
    public class Holiday : BaseObj
    {
        [Newtonsoft.Json.JsonProperty]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public DateTime FromTime { get; set; }

        [Newtonsoft.Json.JsonProperty]
        public DateTime ToTime { get; set; }

        public Holiday() : base() { }

        public override string ToString()
        {
            // The day count is inclusive and counts whole days only, so 01/03 to 03/03 gives 2 + 1
            // = 3.
            return string.Format("{0} {1} - {2}, {3} day(s)", Name, FromTime.ToString("dd/MM/yyyy"), ToTime.ToString("dd/MM/yyyy"), (ToTime - FromTime).Days + 1);
        }

        public static Dictionary<string, Holiday> Retrieve()
        {
            return SQLSelect<Holiday>();
        }
    }
}
