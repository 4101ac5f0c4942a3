/*
 * Serves access time records over Web API: list all, fetch one by ID (null when absent), and
 * insert, update or delete with a ClientManagement notification that carries the calling client.
 * Any exception from a write is answered with 403 Forbidden and its message.
 */
using Server.Helper;
using Server.Management;
using Server.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Http;

namespace Server.Controllers
{
    public class AccessTimeController : AuthBase
    {
        public ICollection<AccessTime> Get()
        {
            VerifyClient();
            return DataManagement.ACCESSTIME.Values;
        }
        public AccessTime Get([FromUri]string ID)
        {
            VerifyClient();
            // The ContainsKey guard keeps an unknown ID from throwing in the indexer; the caller
            // gets null instead.
            if (DataManagement.ACCESSTIME.ContainsKey(ID))
            {
                return DataManagement.ACCESSTIME[ID];
            }
            return null;
        }
        public void Post([FromBody]AccessTime time)
        {
            GAClient client = VerifyClient();
            try
            {
                ClientManagement.NotifyMsgInsert(DataManagement.AddModel(time), client);
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }
        public void Put([FromBody]AccessTime time)
        {
            GAClient client = VerifyClient();
            try
            {
                ClientManagement.NotifyMsgUpdate(DataManagement.UpdateModel(time), client);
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
                // Deletion looks the record up by ID first and hands that result to RemoveModel;
                // failures end in the catch below.
                ClientManagement.NotifyMsgDelete(DataManagement.RemoveModel(DataManagement.GetAccessTime(ID)), client);
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }
    }
}
