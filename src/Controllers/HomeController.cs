/*
 * Serves the MVC management pages. Index puts a title and the list from
 * ClientManagement.GetClients into ViewBag and renders the Index view. Login authenticates and
 * stores a UserAdmin in Session["user"], and Logout clears the session. Login and Logout both end
 * by calling Index, so every outcome renders the same page, and the view must read the session to
 * tell signed-in from signed-out.
 */
using System.Web.Mvc;
using Server.Helper;
using Server.Properties;
using Server.Management;
using Server.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;

namespace Server.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        { 
            ViewBag.Title = "Home Page";
            ViewBag.Client = ClientManagement.GetClients();
            
            return View("Index");
        }

        public ActionResult Login(string input_username, string input_password)
        {
            string hashed_password = string.Empty;

            // The trimmed password keys HMAC-SHA256 over the trimmed username, giving one Base64
            // string that serves both the built-in check and UserAdmin.Login.
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.ASCII.GetBytes(input_password.Trim())))
            {
                hashed_password = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(input_username.Trim())));
            }

            // A match against the decrypted resource signs in a fixed account with no database
            // record, so its log entry is created without a user argument.
            if (hashed_password.Equals(AESHelper.Decrypt(Convert.FromBase64String(Resources.BUILTIN_ACCOUNT))))
            {
                UserAdmin builtin = new UserAdmin()
                {
                    FirstName = "Nordvale",
                    LastName = "Systems"
                };

                // Session.Timeout is in minutes, so a signed-in session lasts ten idle minutes.
                Session.Timeout = 10;
                Session["user"] = builtin;
                LogManagement.Create(LogType.General, "Nv Concierge Server Management Login", builtin.ToString());
                return Index();
            }

            UserAdmin user = UserAdmin.Login(hashed_password);

            // Only installer accounts get a session; an unknown user or a non-installer falls
            // through to Index with no session set and no log entry.
            if (user != null && user.IsInstaller)
            {
                Session.Timeout = 10;
                Session["user"] = user;
                LogManagement.Create(LogType.General, "Nv Concierge Server Management Login", user.ToString(), user);  
            }

            return Index();
        }

        public ActionResult Logout()
        {
            Session.RemoveAll();

            return Index();
        }
    }
}
