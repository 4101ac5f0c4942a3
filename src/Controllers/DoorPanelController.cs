/*
 * Handles create, read, update, delete and log queries for door panels, and every action first
 * requires a verified client. Writes go through DataManagement, and ClientManagement broadcasts
 * the resulting model together with the client that made the change. Any exception from those
 * calls is returned as 403 with its message. The Get overloads are told apart by the query
 * parameters the request supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Server.Management;
using Server.Models;

namespace Server.Controllers
{
    public class DoorPanelController : AuthBase
    {
        public ICollection<DoorPanel> Get()
        {
            VerifyClient();
            return DataManagement.GetDoorPanel().Values;
        }

        public ICollection<DoorPanel> Get([FromUri] string estate, string building)
        {
            VerifyClient();
            return DataManagement.GetDoorPanel(estate, building);
        }

        public DoorPanel Get([FromUri] string ID)
        {
            VerifyClient();
            return DataManagement.GetDoorPanel(ID);
        }

        public void Post([FromBody] DoorPanel panel)
        {
            GAClient client = VerifyClient();
            try
            {
                ClientManagement.NotifyMsgInsert(DataManagement.AddModel(panel), client);
            }
            catch (Exception ex)
            {
                SendError(HttpStatusCode.Forbidden, ex.Message);
            }
        }

        public void Put([FromBody] DoorPanel panel)
        {
            GAClient client = VerifyClient();
            try
            {
                ClientManagement.NotifyMsgUpdate(DataManagement.UpdateModel(panel), client);
            }
            catch (Exception ex)
            {
                SendError(HttpStatusCode.Forbidden, ex.Message);
            }
        }

        public void Delete([FromUri] string ID)
        {
            GAClient client = VerifyClient();
            try
            {
                // The lookup and the removal both run inside the try, so a failure in either also
                // maps to 403.
                ClientManagement.NotifyMsgDelete(DataManagement.RemoveModel(DataManagement.GetDoorPanel(ID)), client);
            }
            catch (Exception ex)
            {
                SendError(HttpStatusCode.Forbidden, ex.Message);
            }
        }

        public ICollection<Log> Get([FromUri] DateTime from, DateTime to, LogType type, string id, int limit = -1)
        {
            VerifyClient();
            DoorPanel panel = DataManagement.GetDoorPanel(id);
            if (panel == null)
            {
                // An unknown panel ID yields an empty list rather than an error. The limit
                // defaults to -1 and is passed on to LogManagement unchanged.
                return new Log[0];
            }
            return LogManagement.Retrieve(panel, from, to, type, limit);
        }
    }
}
