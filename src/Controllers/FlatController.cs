/*
 * Handles create, read, update, delete and log queries for flats, with each action gated by
 * VerifyClient. Changes go through DataManagement and are broadcast with the acting client through
 * ClientManagement. The filtered Get passes estate, building, floor and an optional search text to
 * DataManagement. A failed Post answers 403, while failures in Put and Delete answer 500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Server.Management;
using Server.Models;

namespace Server.Controllers
{
    public class FlatController : AuthBase
    {
        public ICollection<Flat> Get()
        {
            VerifyClient();
            return DataManagement.GetFlat().Values;
        }

        public ICollection<Flat> Get([FromUri] string estate, string building, string floor, string search = null)
        {
            VerifyClient();
            return DataManagement.GetFlat(estate, building, floor, search);
        }

        public Flat Get([FromUri] string ID)
        {
            VerifyClient();
            return DataManagement.GetFlat(ID);
        }

        public void Post([FromBody] Flat flat)
        {
            GAClient client = VerifyClient();
            try
            {
                ClientManagement.NotifyMsgInsert(DataManagement.AddModel(flat), client);
            }
            catch (Exception ex)
            {
                SendError(HttpStatusCode.Forbidden, ex.Message);
            }
        }

        public void Put([FromBody] Flat flat)
        {
            GAClient client = VerifyClient();
            try
            {
                ClientManagement.NotifyMsgUpdate(DataManagement.UpdateModel(flat), client);
            }
            catch (Exception ex)
            {
                SendError(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        public void Delete([FromUri] string ID)
        {
            GAClient client = VerifyClient();
            try
            {
                // The lookup and the removal both run inside the try, so either one failing
                // becomes a 500 with the exception message.
                ClientManagement.NotifyMsgDelete(DataManagement.RemoveModel(DataManagement.GetFlat(ID)), client);
            }
            catch (Exception ex)
            {
                SendError(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        public ICollection<Log> Get([FromUri] DateTime from, DateTime to, LogType type, string id, int limit = -1)
        {
            VerifyClient();
            Flat flat = DataManagement.GetFlat(id);
            if (flat == null)
            {
                // An unknown flat ID returns an empty list, and the limit, which defaults to -1,
                // is passed through as given.
                return new Log[0];
            }
            return LogManagement.Retrieve(flat, from, to, type, limit);
        }
    }
}
