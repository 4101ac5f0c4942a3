/*
 * Shared request checks for the API controllers: they read the auth and login headers, verify
 * either a one-time code or a registered client against the caller's address, and turn any failure
 * into an HTTP error. SendError always throws HttpResponseException, so every check ends the
 * action at the first failure and code after a failing check never runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Server.Management;

namespace Server.Controllers
{
    public abstract class AuthBase : ApiController
    {
        /// <summary>
        /// Used by the client registration step: the auth header must carry a code that
        /// OnetimeCodeManage accepts, otherwise the request ends with 401.
        /// </summary>
        protected void VerifyOnetimeCode()
        {
            if (!OnetimeCodeManage.Verify(GetBioAuthHeader()))
            {
                SendError(HttpStatusCode.Unauthorized, "request failed, verification failed.");
            }
        }

        protected string GetBioAuthHeader()
        {
            IEnumerable<string> values = null;
            try
            {
                // GetValues throws when the header is absent and SendError then throws 403, so
                // First below only runs when the header exists, and it takes the first value if
                // several were sent.
                values = Request.Headers.GetValues(WebApiApplication.HEADER_Auth);
            }
            catch
            {
                SendError(HttpStatusCode.Forbidden, "request failed, missing required header.");
            }
            return values.First();
        }

        protected string GetBioLoginHeader()
        {
            IEnumerable<string> values = null;
            try
            {
                values = Request.Headers.GetValues(WebApiApplication.HEADER_Login);
            }
            catch
            {
                SendError(HttpStatusCode.Forbidden, "request failed, missing required header.");
            }
            return values.First();
        }

        protected string GetUserHostAddress()
        {
            return HttpContext.Current.Request.UserHostAddress;
        }

        protected string GetUserAgent()
        {
            return HttpContext.Current.Request.UserAgent;
        }

        /// <summary>
        /// Checks that the auth header holds a client ID that ClientManagement accepts for this
        /// caller's address. On success it reports the expiry time in a response header.
        /// </summary>
        protected GAClient VerifyClient()
        {
            string host = HttpContext.Current.Request.UserHostAddress;
            if (host == null)
            {
                SendError(HttpStatusCode.Forbidden, "request failed, host address is not valid.");
            }
            GAClient client = ClientManagement.Verify(GetBioAuthHeader(), host);
            if (client == null)
            {
                SendError(HttpStatusCode.Unauthorized, "request failed, access key is not valid.");
            }
            HttpContext.Current.Response.AddHeader(WebApiApplication.HEADER_Expire, GAClient.DEFAULT_EXPIRETIME.ToString());
            return client;
        }

        protected void SendError(HttpStatusCode code, String message)
        {
            var resp = Request.CreateErrorResponse(code, message);
            throw new HttpResponseException(resp);
        }
    }
}
