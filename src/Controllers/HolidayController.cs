/*
 * Handles create, read, update and delete for holidays behind VerifyClient. Reads come from the
 * shared DataManagement.HOLIDAYS collection. Inserts, updates and deletes go through
 * DataManagement and are broadcast with the acting client, and every write failure is answered
 * with 403 and the exception's message.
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
    public class HolidayController : AuthBase
    {
        public ICollection<Holiday> Get()
        {
            VerifyClient();
            return DataManagement.HOLIDAYS.Values;
        }

        public Holiday Get([FromUri] string ID)
        {
            VerifyClient();
            // The key is checked first, so an unknown ID returns null instead of reaching the
            // indexer.
            if (DataManagement.HOLIDAYS.ContainsKey(ID))
            {
                return DataManagement.HOLIDAYS[ID];
            }
            else
            {
                return null;
            }
        }

        public void Post([FromBody] Holiday holiday)
        {
            GAClient client = VerifyClient();
            try
            {
                ClientManagement.NotifyMsgInsert(DataManagement.AddModel(holiday), client);
            }
            catch (Exception ex)
            {
                SendError(HttpStatusCode.Forbidden, ex.Message);
            }
        }

        public void Put([FromBody] Holiday holiday)
        {
            GAClient client = VerifyClient();
            try
            {
                ClientManagement.NotifyMsgUpdate(DataManagement.UpdateModel(holiday), client);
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
                // GetHoliday and RemoveModel both run inside the try, so a failure in either is
                // reported as 403.
                ClientManagement.NotifyMsgDelete(DataManagement.RemoveModel(DataManagement.GetHoliday(ID)), client);
            }
            catch (Exception ex)
            {
                SendError(HttpStatusCode.Forbidden, ex.Message);
            }
        }
    }
}
