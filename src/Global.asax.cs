/*
 * Sets up the web application at start-up. It maps the Web API route, the SignalR hubs and the MVC
 * default route, then loads the stored data and starts the service checks. The header names and
 * the MySQL connection string are shared with the rest of the server.
 */
using System.Configuration;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using Microsoft.AspNet.SignalR;
using Server.Management;

namespace Server
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        public static readonly string HEADER_Auth = "Auth";
        public static readonly string HEADER_Login = "Login";
        public static readonly string HEADER_Expire = "Expire";
        public static readonly string HEADER_TYPE = "ClientType";
        /// <summary>
        /// This is read once, when the class is first used. If there is no "MySQL" connection
        /// string entry, this throws.
        /// </summary>
        public static readonly string KEY_SQL = ConfigurationManager.ConnectionStrings["MySQL"].ConnectionString;

        protected void Application_Start()
        {
            GlobalConfiguration.Configure(config =>
            {
                config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional });
            });
            RouteTable.Routes.MapSignalR();
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });

            DataManagement.Init();
            ServiceManagement.Start();
        }
    }
}
