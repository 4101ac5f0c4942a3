/*
 * Serves access door records over Web API in the same shape as the access controller endpoints,
 * but without remote commands. Reads return DataManagement's collections or a single door, and
 * writes pass DataManagement's result with the calling client to ClientManagement. Exceptions
 * during a write are answered with 403 Forbidden carrying the exception message.
 */
using Server.Management;
using Server.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;

namespace Server.Controllers
{
    public class AccessDoorController : AuthBase
    {
        public ICollection<AccessDoor> Get()
        {
            VerifyClient();
            return DataManagement.ACCESSDOORS.Values;
        }
        public ICollection<AccessDoor> Get([FromUri]string estate, string building)
        {
            VerifyClient();
            return DataManagement.GetAccessDoor(estate, building);
        }
        public AccessDoor Get([FromUri]string ID)
        {
            VerifyClient();
            // The ContainsKey check makes an unknown ID return null instead of letting the indexer
            // throw KeyNotFoundException.
            if (DataManagement.ACCESSDOORS.ContainsKey(ID))
            {
                return DataManagement.ACCESSDOORS[ID];
            }
            return null;
        }

        public void Post([FromBody]AccessDoor door)
        {
            GAClient client = VerifyClient();
            try
            {
                ClientManagement.NotifyMsgInsert(DataManagement.AddModel(door), client);
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }
        public void Put([FromBody]AccessDoor door)
        {
            GAClient client = VerifyClient();
            try
            {
                ClientManagement.NotifyMsgUpdate(DataManagement.UpdateModel(door), client);
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }

        public void Delete([FromUri]string ID)
        {
            GAClient client = VerifyClient();
            try
            {
                // GetAccessDoor's result goes to RemoveModel unchecked; a failure at any step of
                // the chain reaches the catch.
                ClientManagement.NotifyMsgDelete(DataManagement.RemoveModel(DataManagement.GetAccessDoor(ID)), client);
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }

        public ICollection<Log> Get([FromUri]DateTime from, DateTime to, LogType type, string id, int limit = -1)
        {
            VerifyClient();

            // Unknown ids return an empty array, so callers get a collection rather than null.
            if (DataManagement.ACCESSDOORS.ContainsKey(id))
            {
                return LogManagement.Retrieve(DataManagement.ACCESSDOORS[id], from, to, type, limit);
            }
            return new Log[0];
        }
    }
}
