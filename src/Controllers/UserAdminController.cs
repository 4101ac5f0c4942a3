/*
 * Signs concierge admins in and edits them over Web API. Get checks a one-time code instead of
 * calling VerifyClient and logs in with the value of the bio login header. It writes a
 * ConciergeProfile log entry only when a user comes back. The log query and Put require a verified
 * client.
 */
using Server.Management;
using Server.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Http;

namespace Server.Controllers
{
    public class UserAdminController : AuthBase
    {
        public UserAdmin Get()
        {
            VerifyOnetimeCode();

            UserAdmin user = UserAdmin.Login(GetBioLoginHeader());
            
            if (user != null)
            {
                // The message tells installer logins apart from ordinary admin logins; a failed
                // login returns null with no log entry.
                LogManagement.Create(LogType.ConciergeProfile, user.IsInstaller ? "Concierge Installer Logged In" : "Concierge Admin Logged In", user.ToString(), user);
            }

            return user;
        }

        public ICollection<Log> Get([FromUri] DateTime from, DateTime to, LogType type, string id, int limit = -1)
        {
            VerifyClient();
            return DataManagement.ADMINS.ContainsKey(id) ? LogManagement.Retrieve(DataManagement.ADMINS[id], from, to, type, limit) : new Log[] { };
        }

        public void Put([FromBody] UserAdmin admin)
        {
            GAClient client = VerifyClient();

            if (admin == null)
            {
                SendError(HttpStatusCode.Forbidden, "request failed, resident object can not be null.");
            }

            if (!ModelState.IsValid)
            {
                SendError(HttpStatusCode.Forbidden, "request failed, object is not valid.");
            }

            if (!DataManagement.ADMINS.ContainsKey(admin.UUID))
            {
                SendError(HttpStatusCode.NotFound, "request failed, resident does not exit.");
            }

            // The entry held under admin.GetGUID() is read before UpdateAdmin runs, and that entry
            // is what ClientManagement is notified with when UpdateAdmin returns true; false leads
            // to InternalServerError.
            UserAdmin updated = DataManagement.ADMINS[admin.GetGUID()];

            if(DataManagement.UpdateAdmin(admin))
            {
                ClientManagement.NotifyMsgUpdate(updated, client);
            }
            else
            {
                SendError(HttpStatusCode.InternalServerError, "request failed, unable to update from the database.");
            }
        }
    }
}
