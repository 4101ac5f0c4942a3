/*
 * Exposes residents over Web API, and each action first calls VerifyClient. Reads use the
 * in-memory DataManagement.RESIDENTS dictionary keyed by ID. Inserts, updates and deletes go
 * through DataManagement, and the returned model is then passed to ClientManagement together with
 * the calling client. Exceptions from any write are turned into Forbidden responses carrying the
 * exception message.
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
    public class UserResidentController : AuthBase
    {
        public ICollection<UserResident> Get()
        {
            VerifyClient();
            return DataManagement.RESIDENTS.Values;
        }

        public ICollection<UserResident> Get([FromUri] string estate, string building, string floor, string search = null)
        {
            VerifyClient();
            // Filtering by estate, building, floor and the optional search text is left entirely
            // to DataManagement.GetResidents.
            return DataManagement.GetResidents(estate, building, floor, search);
        }

        public UserResident Get([FromUri] string ID)
        {
            VerifyClient();
            // An unknown ID gives null rather than an error.
            return DataManagement.RESIDENTS.ContainsKey(ID) ? DataManagement.RESIDENTS[ID] : null;
        }

        public void Post([FromBody] UserResident resident)
        {
            GAClient client = VerifyClient();

            try
            {
                ClientManagement.NotifyMsgInsert(DataManagement.AddModel(resident), client);
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }

        public void Put([FromBody] UserResident resident)
        {
            GAClient client = VerifyClient();

            try
            {
                ClientManagement.NotifyMsgUpdate(DataManagement.UpdateModel(resident), client);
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
                // GetResident resolves the ID first, and RemoveModel receives whatever that lookup
                // returns.
                ClientManagement.NotifyMsgDelete(DataManagement.RemoveModel(DataManagement.GetResident(ID)), client);
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }

        public ICollection<Log> Get([FromUri] DateTime from, DateTime to, LogType type, string id, int limit = -1)
        {
            VerifyClient();
            // An unknown id gives an empty array; otherwise limit, default -1, passes unchanged to
            // LogManagement.Retrieve.
            return DataManagement.RESIDENTS.ContainsKey(id) ? LogManagement.Retrieve(DataManagement.RESIDENTS[id], from, to, type, limit) : new Log[] { };
        }
    }
}
