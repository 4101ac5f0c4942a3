/*
 * Handles create, read, update and delete for fobs behind VerifyClient. Reads go straight to the
 * shared DataManagement.FOBS collection. Writes go through DataManagement and are broadcast with
 * the acting client; a failed insert answers 403, and a failed update or delete answers 500.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Server.Management;
using Server.Models;

namespace Server.Controllers
{
    public class FobController : AuthBase
    {
        public ICollection<Fob> Get()
        {
            VerifyClient();
            return DataManagement.FOBS.Values;
        }

        public Fob Get([FromUri] string ID)
        {
            VerifyClient();
            // The key is checked first, so a missing ID returns null instead of reaching the
            // indexer.
            if (DataManagement.FOBS.ContainsKey(ID))
            {
                return DataManagement.FOBS[ID];
            }
            else
            {
                return null;
            }
        }

        public void Post([FromBody] Fob fob)
        {
            GAClient client = VerifyClient();
            try
            {
                ClientManagement.NotifyMsgInsert(DataManagement.AddModel(fob), client);
            }
            catch (Exception ex)
            {
                SendError(HttpStatusCode.Forbidden, ex.Message);
            }
        }

        public void Put([FromBody] Fob fob)
        {
            GAClient client = VerifyClient();
            try
            {
                ClientManagement.NotifyMsgUpdate(DataManagement.UpdateModel(fob), client);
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
                // Delete fetches the fob with GetFob rather than from FOBS, and both the fetch and
                // the removal run inside the try.
                ClientManagement.NotifyMsgDelete(DataManagement.RemoveModel(DataManagement.GetFob(ID)), client);
            }
            catch (Exception ex)
            {
                SendError(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
