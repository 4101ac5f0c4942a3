/*
 * Registers a new client for the caller's address once it presents a valid one-time code. It
 * returns the new client ID in the auth header along with the expiry time, and VerifyClient in the
 * other controllers then accepts that ID. Put only re-verifies an existing client and repeats the
 * expiry header.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Server.Management;
using Server.Models;

namespace Server.Controllers
{
    public class ClientController : AuthBase
    {
        public void Get()
        {
            VerifyOnetimeCode();

            GAClient client = new GAClient();
            client.Host = HttpContext.Current.Request.UserHostAddress;
            ClientManagement.Add(client);

            HttpContext.Current.Response.AddHeader(WebApiApplication.HEADER_Auth, client.ID);
            HttpContext.Current.Response.AddHeader(WebApiApplication.HEADER_Expire, GAClient.DEFAULT_EXPIRETIME.ToString());

            LogManagement.Create(LogType.General, "Client Verifired", String.Format("IP: {0}, User Agent: {1}", GetUserHostAddress(), GetUserAgent()));
        }

        public void Put()
        {
            VerifyClient();
            HttpContext.Current.Response.AddHeader(WebApiApplication.HEADER_Expire, GAClient.DEFAULT_EXPIRETIME.ToString());
        }
    }
}
