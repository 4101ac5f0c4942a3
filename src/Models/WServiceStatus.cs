/*
 * Tracks whether a named Windows service is running and exposes that state via JSON and data
 * contracts. Check refreshes LastCheck, queries the service controller and sets Status. It logs
 * only when Status flips from true to false, so an outage is logged once until the service is seen
 * running again. Because Status starts false, a service that is down from the first check is not
 * logged.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceProcess;
using Newtonsoft.Json;
using Server.Management;

namespace Server.Models
{
    [DataContract]
    public class WServiceStatus
    {
        [DataMember]
        [JsonProperty]
        public string Name { get; set; }
        [DataMember]
        [JsonProperty]
        public bool Status { get; set; }
        [DataMember]
        [JsonProperty]
        public DateTime LastCheck { get; set; }

        public WServiceStatus(string name)
        {
            Name = name;
            Status = false;
            LastCheck = DateTime.Now;
        }

        public void Check()
        {
            LastCheck = DateTime.Now;
            try
            {
                using (ServiceController controller = new ServiceController(Name))
                {
                    if (controller.Status != ServiceControllerStatus.Running)
                    {
                        if (Status) {
                            Status = false;
                            LogManagement.Create(LogType.General, "Service " + Name + " is not running", "");
                        }
                    }
                    else
                        Status = true;
                }
            }
            catch (Exception e)
            {
                // A missing service or an access error throws when Status is read and counts as
                // not running; the exception message goes into the log.
                if (Status) {
                    Status = false;
                    LogManagement.Create(LogType.General, "Service " + Name + " is not running", e.Message);
                }
            }
        }
    }
}
