/*
 * Exposes messaging groups over Web API. VerifyClient guards each action, and reads go through
 * DataManagement.GetMessagingGroup. Writes pass the result of AddModel, UpdateModel or RemoveModel
 * to ClientManagement along with the calling client, and any exception becomes a Forbidden
 * response carrying its message.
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
    public class MessagingGroupController : AuthBase
    {
        public ICollection<MessagingGroup> Get()
        {
            VerifyClient();
            // The Values of the full group collection are returned as they are.
            return DataManagement.GetMessagingGroup().Values;
        }

        public MessagingGroup Get([FromUri] string ID)
        {
            VerifyClient();
            return DataManagement.GetMessagingGroup(ID);
        }

        public void Post([FromBody] MessagingGroup group)
        {
            GAClient client = VerifyClient();

            try
            {
                ClientManagement.NotifyMsgInsert(DataManagement.AddModel(group), client);
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }

        public void Put([FromBody] MessagingGroup group)
        {
            GAClient client = VerifyClient();

            try
            {
                ClientManagement.NotifyMsgUpdate(DataManagement.UpdateModel(group), client);
            }
            catch(Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }

        public void Delete([FromUri] string ID)
        {
            GAClient client = VerifyClient();

            try
            {
                // The group is looked up by ID first, and RemoveModel receives whatever that
                // lookup returns.
                ClientManagement.NotifyMsgDelete(DataManagement.RemoveModel(DataManagement.GetMessagingGroup(ID)), client);
            }
            catch(Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }

        public ICollection<Log> Get([FromUri] DateTime from, DateTime to, LogType type, string id, int limit = -1)
        {
            VerifyClient();
            
            MessagingGroup group = DataManagement.GetMessagingGroup(id);
            // An unknown id, for which GetMessagingGroup returns null, yields an empty array
            // instead of a log query.
            return group == null ? new Log[] { } : LogManagement.Retrieve(group, from, to, type, limit);
        }
    }
}
