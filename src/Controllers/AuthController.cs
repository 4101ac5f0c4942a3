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
            HttpContext.Current.Response.AddHeader(WebApiApplication.HEADER_Auth, OnetimeCodeManage.GenerateCode());
        }
    }
}
