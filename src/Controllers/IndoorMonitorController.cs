/*
 * Exposes indoor monitors over Web API. Reads come straight from the in-memory
 * DataManagement.MONITORS dictionary keyed by ID. Writes go through DataManagement, and
 * ClientManagement is then told of each insert, update or delete along with the client that made
 * it. Every action calls VerifyClient before anything else.
 */
using Server.Management;
using Server.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Server.Controllers
{
    public class IndoorMonitorController : AuthBase
    {
        public ICollection<IndoorMonitor> Get()
        {
            VerifyClient();
            return DataManagement.MONITORS.Values;
        }

        public ICollection<IndoorMonitor> Get([FromUri] string estate, string building, string floor)
        {
            VerifyClient();
            LinkedList<IndoorMonitor> monitors = new LinkedList<IndoorMonitor>();

            // A null parameter skips that test, so the filters combine: estate "A" with building
            // and floor null returns every monitor whose flat is in estate A, and all three null
            // returns every monitor.
            foreach (IndoorMonitor monitor in DataManagement.MONITORS.Values)
            {
                if(estate != null && !monitor.GetFlat().GetEstate().Equals(estate))
                {
                    continue;
                }

                if (building != null && !monitor.GetFlat().GetBuilding().Equals(building))
                {
                    continue;
                }

                if (floor != null && !monitor.GetFlat().GetFloor().Equals(floor))
                {
                    continue;
                }

                monitors.AddLast(monitor);
            }

            return monitors;
        }

        public IndoorMonitor Get([FromUri] string ID)
        {
            VerifyClient();
            // An unknown ID gives null rather than an error.
            return DataManagement.MONITORS.ContainsKey(ID) ? DataManagement.MONITORS[ID] : null;
        }

        public void Post([FromBody] IndoorMonitor monitor)
        {
            GAClient client = VerifyClient();

            try
            {
                // The model returned by AddModel, not the posted one, is what gets sent to
                // ClientManagement with the calling client.
                ClientManagement.NotifyMsgInsert(DataManagement.AddModel(monitor), client);
            }
            catch (Exception e)
            {
                // Any exception from the data layer or the notification is reported as Forbidden
                // with its message, whatever its cause.
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }

        public void Put([FromBody] IndoorMonitor monitor)
        {
            GAClient client = VerifyClient();

            try
            {
                ClientManagement.NotifyMsgUpdate(DataManagement.UpdateModel(monitor), client);
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }

        public void Delete([FromUri] string ID)
        {
            GAClient client = VerifyClient();

            try
            {
                ClientManagement.NotifyMsgDelete(DataManagement.RemoveModel(DataManagement.GetIndoorMonitor(ID)), client);
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }

        public ICollection<Log> Get([FromUri] DateTime from, DateTime to, LogType type, string id, int limit = -1)
        {
            VerifyClient();
            // An unknown id gives an empty array; limit defaults to -1 and is passed to
            // LogManagement.Retrieve unchanged.
            return DataManagement.MONITORS.ContainsKey(id) ? LogManagement.Retrieve(DataManagement.MONITORS[id], from, to, type, limit) : new Log[] { };
        }
    }
}
