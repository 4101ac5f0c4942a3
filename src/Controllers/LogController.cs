/*
 * Lets verified clients query logs by time range and type, or the recent entries for one fob. It
 * also accepts new log entries, which are broadcast through ClientManagement along with the
 * sender.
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
    public class LogController : AuthBase
    {
        public ICollection<Log> Get([FromUri] DateTime from, DateTime to, LogType type, int limit = -1)
        {
            VerifyClient();
            return LogManagement.Retrieve(from, to, type, limit);
        }

        public ICollection<Log> Get([FromUri] string FobID, int limit = -1)
        {
            VerifyClient();
            return LogManagement.RetrieveRecentFob(FobID, limit);
        }

        public void Post([FromBody]Log log)
        {
            GAClient client = VerifyClient();
            // Each check throws through SendError, so the null check must come first. ModelState
            // and Insert are then never reached with a null log, and the notification only follows
            // a successful insert.
            if (log == null)
            {
                SendError(HttpStatusCode.Forbidden, "request failed, log object can not be null.");
            }
            if (!ModelState.IsValid)
            {
                SendError(HttpStatusCode.Forbidden, "request failed, object is not valid");
            }
            if (!log.Insert())
            {
                SendError(HttpStatusCode.InternalServerError, "request failed, log is not able to write to the database");
            }

            ClientManagement.NotifyLogMsg(log, client);
        }
    }
}
