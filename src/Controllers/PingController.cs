/*
 * Returns the status of the services from ServiceManagement to a verified client.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Server.Management;
using Server.Models;

namespace Server.Controllers
{
    public class PingController : AuthBase
    {
        public ICollection<WServiceStatus> Get()
        {
            VerifyClient();
            return ServiceManagement.GetStatus();
        }
    }
}
