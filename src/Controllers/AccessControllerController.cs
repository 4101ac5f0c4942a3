/*
 * Serves access controller records over Web API: listing, filtering by estate and building, single
 * lookup, insert, update, delete, remote commands and log queries. Each action first calls
 * VerifyClient. Writes keep the client it returns, so that DataManagement's result can be passed
 * together with that client to the matching ClientManagement notification.
 */
using Server.Management;
using Server.Models;
using Server.Models.CloudAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;

namespace Server.Controllers
{
    public class AccessControllerController : AuthBase
    {
        public ICollection<AccessController> Get()
        {
            VerifyClient();
            return DataManagement.ACCESSCONTROLS.Values;
        }
        public ICollection<AccessController> Get([FromUri]string estate, string building)
        {
            VerifyClient();
            return DataManagement.GetAccessController(estate, building);
        }
        public AccessController Get([FromUri]string ID)
        {
            VerifyClient();
            return DataManagement.GetAccessController(ID);
        }

        public void Post([FromBody]AccessController controller)
        {
            GAClient client = VerifyClient();
            try
            {
                // If AddModel throws, no notification is sent and the exception message comes back
                // through SendError as 403 Forbidden.
                ClientManagement.NotifyMsgInsert(DataManagement.AddModel(controller), client);
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }
        public void Put([FromBody]AccessController controller)
        {
            GAClient client = VerifyClient();
            try
            {
                ClientManagement.NotifyMsgUpdate(DataManagement.UpdateModel(controller), client);
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }

        public void Patch([FromBody]AccessFunction function)
        {
            VerifyClient();
            // An unknown ID ends the call quietly, with no error and no command sent.
            AccessController ac = DataManagement.GetAccessController(function.ID);
            if (ac == null)
                return;

            ac.RemoteControl(function);
        }

        public void Delete([FromUri]string ID)
        {
            GAClient client = VerifyClient();
            try
            {
                // The lookup result goes straight into RemoveModel; any exception from the lookup,
                // the removal or the notification becomes a 403 carrying its message.
                ClientManagement.NotifyMsgDelete(DataManagement.RemoveModel(DataManagement.GetAccessController(ID)), client);
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }

        public ICollection<Log> Get([FromUri]DateTime from, DateTime to, LogType type, string id, int limit = -1)
        {
            VerifyClient();

            // An unknown id yields an empty array rather than null. The limit is -1 unless given
            // and is passed to LogManagement.Retrieve unchanged.
            if (DataManagement.ACCESSCONTROLS.ContainsKey(id))
            {
                return LogManagement.Retrieve(DataManagement.ACCESSCONTROLS[id], from, to, type, limit);
            }
            return new Log[0];
        }
    }
}
