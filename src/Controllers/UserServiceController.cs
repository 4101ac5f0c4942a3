/*
 * Exposes service users over Web API. VerifyClient runs first in every action, and reads come from
 * the in-memory DataManagement.SERVICES dictionary keyed by ID. Each write's returned model is
 * sent to ClientManagement with the calling client.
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
    public class UserServiceController : AuthBase
    {
        public ICollection<UserService> Get()
        {
            VerifyClient();
            return DataManagement.SERVICES.Values;
        }

        public UserService Get([FromUri] string ID)
        {
            VerifyClient();
            // An unknown ID gives null rather than an error.
            return DataManagement.SERVICES.ContainsKey(ID) ? DataManagement.SERVICES[ID] : null;
        }

        public void Post([FromBody] UserService service)
        {
            GAClient client = VerifyClient();

            try
            {
                // ClientManagement receives the model AddModel returns, not the posted object.
                ClientManagement.NotifyMsgInsert(DataManagement.AddModel(service), client);
            }
            catch (Exception e)
            {
                // Any exception, such as one from AddModel, becomes a Forbidden response with its
                // message.
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }

        public void Put([FromBody] UserService service)
        {
            GAClient client = VerifyClient();

            try
            {
                ClientManagement.NotifyMsgUpdate(DataManagement.UpdateModel(service), client);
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
                ClientManagement.NotifyMsgDelete(DataManagement.RemoveModel(DataManagement.GetService(ID)), client);
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }

        public ICollection<Log> Get([FromUri] DateTime from, DateTime to, LogType type, string id, int limit = -1)
        {
            VerifyClient();
            // An unknown id gives an empty array instead of a log query.
            return DataManagement.SERVICES.ContainsKey(id) ? LogManagement.Retrieve(DataManagement.SERVICES[id], from, to, type, limit) : new Log[] { };
        }
    }
}
