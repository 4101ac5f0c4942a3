/*
 * Issues a one-time code in the auth response header to a caller whose auth header matches the
 * ClientAuthKey app setting; ClientController.Get then checks that code.
 */
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Server.Helper;
using Server.Management;

namespace Server.Controllers
{
    public class AuthController : AuthBase
    {
        public void Get()
        {
            string bioAuthKey = GetBioAuthHeader();
            // Only a client that holds the site's client key gets a one-time code.
            if (!bioAuthKey.Equals(ConfigurationManager.AppSettings["ClientAuthKey"]))
            {
                SendError(HttpStatusCode.Unauthorized, "request failed, verification failed.");
            }
            HttpContext.Current.Response.AddHeader(WebApiApplication.HEADER_Auth, OnetimeCodeManage.GenerateCode());
        }
    }
}
