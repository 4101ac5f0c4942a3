/*
 * Reads and updates the single shared system configuration for verified clients, and broadcasts an
 * accepted update with the acting client.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Server.Management;
using Server.Models;

namespace Server.Controllers
{
    public class SystemConfigController : AuthBase
    {
        public SystemConfig Get()
        {
            VerifyClient();
            return DataManagement.SYSTEMCONFIG;
        }

        public void Put([FromBody] SystemConfig config)
        {
            GAClient client = VerifyClient();
            // Each failing check throws, so a null config never reaches ModelState or
            // UpdateSystemConfig. On success the broadcast sends DataManagement.SYSTEMCONFIG, not
            // the posted object.
            if (config == null)
            {
                SendError(HttpStatusCode.Forbidden, "request failed, systemConfig object can not be null.");
            }
            if (!ModelState.IsValid)
            {
                SendError(HttpStatusCode.Forbidden, "request failed, object is not valid");
            }
            if (DataManagement.UpdateSystemConfig(config))
            {
                ClientManagement.NotifyMsgUpdate(DataManagement.SYSTEMCONFIG, client);
            }
            else
            {
                SendError(HttpStatusCode.InternalServerError, "request failed, unable to remove from the database.");
            }
        }
    }
}
