/*
 * Renders and edits the shared system configuration from an admin web page. Every action first
 * checks that the session holds a UserAdmin and otherwise redirects to Home/Index. Edit actions
 * validate their form input, change SYSTEMCONFIG in place, call UpdateTheObj and broadcast the new
 * configuration through ClientManagement with a null client. They then call Index directly, so the
 * config view is rendered again in the same response. Index also builds comma-joined lists of
 * estates, buildings and floors for the view and records the host's first IPv4 address as the data
 * server IP.
 */
using Server.Management;
using Server.Models;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Web.Mvc;
using static Server.Management.DataManagement;

namespace Server.Controllers
{
	public class ConfigController : Controller
	{
        public ActionResult AddEstate(string input_newestate)
        {
            if (!VerifyLogin())
                return RedirectToAction("Index", "Home");

            // The blank check trims, but the untrimmed input is what gets passed on, so " A " is
            // added with its spaces.
            if (input_newestate != null && input_newestate.Trim().Length > 0)
            {
                // A false result from AddEstate skips both the save and the broadcast.
                if(SYSTEMCONFIG.AddEstate(input_newestate))
                {
                    SYSTEMCONFIG.UpdateTheObj();
                    ClientManagement.NotifyMsgUpdate(SYSTEMCONFIG, null);
                }
            }

            // Calling Index rather than redirecting renders the view under this action's URL;
            // Index repeats the login check itself.
            return Index();
        }

        public ActionResult DeleteEstate(string[] input_deleteestate)
        {
            if (!VerifyLogin())
                return RedirectToAction("Index", "Home");

            if (input_deleteestate != null && input_deleteestate.Length > 0)
            {
                // RemoveEstate's result is ignored: the configuration is saved and broadcast once
                // after the loop, even if no name matched.
                foreach (string estate in input_deleteestate)
                {
                    SYSTEMCONFIG.RemoveEstate(estate);
                }
                SYSTEMCONFIG.UpdateTheObj();
                ClientManagement.NotifyMsgUpdate(SYSTEMCONFIG, null);
            }

            return Index();
        }

        public ActionResult AddBuilding(string input_newbuilding)
        {
            if (!VerifyLogin())
                return RedirectToAction("Index", "Home");

            // Same rules as for estates: blank names are ignored, others pass untrimmed, and only
            // a true result from AddBuilding saves and broadcasts.
            if (input_newbuilding != null && input_newbuilding.Trim().Length > 0)
            {
                if (SYSTEMCONFIG.AddBuilding(input_newbuilding))
                {
                    SYSTEMCONFIG.UpdateTheObj();
                    ClientManagement.NotifyMsgUpdate(SYSTEMCONFIG, null);
                }
            }

            return Index();
        }

        public ActionResult DeleteBuilding(string[] input_deletebuilding)
        {
            if (!VerifyLogin())
                return RedirectToAction("Index", "Home");

            // Buildings are removed one by one, then saved and broadcast once.
            if (input_deletebuilding != null && input_deletebuilding.Length > 0)
            {
                foreach (string building in input_deletebuilding)
                {
                    SYSTEMCONFIG.RemoveBuilding(building);
                }
                SYSTEMCONFIG.UpdateTheObj();
                ClientManagement.NotifyMsgUpdate(SYSTEMCONFIG, null);
            }

            return Index();
        }

        public ActionResult AddFloor(string input_newfloor)
        {
            if (!VerifyLogin())
                return RedirectToAction("Index", "Home");

            // Floors follow the same add pattern: blank input is ignored, and only a true result
            // leads to a save and broadcast.
            if (input_newfloor != null && input_newfloor.Trim().Length > 0)
            {
                if (SYSTEMCONFIG.AddFloor(input_newfloor))
                {
                    SYSTEMCONFIG.UpdateTheObj();
                    ClientManagement.NotifyMsgUpdate(SYSTEMCONFIG, null);
                }
            }

            return Index();
        }

        public ActionResult DeleteFloor(string[] input_deletefloor)
        {
            if (!VerifyLogin())
                return RedirectToAction("Index", "Home");

            // One save and one broadcast follow the removal of all listed floors.
            if (input_deletefloor != null && input_deletefloor.Length > 0)
            {
                foreach (string floor in input_deletefloor)
                {
                    SYSTEMCONFIG.RemoveFloor(floor);
                }
                SYSTEMCONFIG.UpdateTheObj();
                ClientManagement.NotifyMsgUpdate(SYSTEMCONFIG, null);
            }

            return Index();
        }

        private bool VerifyLogin()
        {
            // A missing session entry is null, which fails the is-test just as an object of
            // another type does.
            if (!(Session["user"] is UserAdmin))
            {
                return false;
            }
            return true;
        }

        public ActionResult Index()
        {
            if (!VerifyLogin())
                return RedirectToAction("Index", "Home");

            ViewBag.IsLogin = true;
            ViewBag.Title = "System Config";
            ViewBag.Config = SYSTEMCONFIG;

            StringBuilder sb = new StringBuilder();
            // Estates are joined with ", ", giving "A, B" for estates A and B.
            foreach (String estate in SYSTEMCONFIG.GetEstateList())
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(estate);
            }
            ViewBag.Estate = sb.ToString();

            sb.Clear();
            foreach (String building in SYSTEMCONFIG.GetBuildingList())
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                // Each building also gets a trailing space, so B1 and B2 become "B1 , B2 "; floors
                // below are joined the same way.
                sb.Append(building + " ");
            }
            ViewBag.Building = sb.ToString();

            sb.Clear();
            foreach (String floor in SYSTEMCONFIG.GetFloorList())
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(floor + " ");
            }
            ViewBag.Floor = sb.ToString();

            // On every page view, the first IPv4 address in the host's DNS entry is written to
            // SYSTEMCONFIG, without UpdateTheObj or a broadcast.
            foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
#pragma warning disable CS0618 // 類型或成員已經淘汰
                    SYSTEMCONFIG.SetDataServerIP(ip.ToString());
                    break;
                }
            }
            try
            {
                string stringLocalIP = string.Empty;
                System.Net.IPAddress localIP = null;
                foreach (System.Net.IPAddress ip in System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList)
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        localIP = ip;
                        stringLocalIP = ip.ToString();
                        break;
                    }
                }

                if (localIP != null)
                {
                    bool checkFlag = false;
                    foreach (System.Net.NetworkInformation.NetworkInterface netI in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    {
                        foreach (System.Net.NetworkInformation.UnicastIPAddressInformation uniIpInfo in netI.GetIPProperties().UnicastAddresses)
                        {
                            if (uniIpInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                                && localIP.Equals(uniIpInfo.Address))
                            {
                                checkFlag = true;
                                string stringIPv4subnetMask = uniIpInfo.IPv4Mask.ToString();
                                break;
                            }
                        }
                        if (checkFlag)
                        {
                            string stringMAC = netI.GetPhysicalAddress().ToString();
                            string stringGateway = netI.GetIPProperties().GatewayAddresses.First().Address.ToString();
                            string stringDNS = netI.GetIPProperties().DnsAddresses.First().ToString();
                            break;
                        }
                    }
                }

            }
            catch
            {
            }

            // The view is named explicitly because the edit actions also call Index, and an
            // unnamed View would look for a view named after the action that ran.
            return View("Config", SYSTEMCONFIG);
        }

        public ActionResult EditServerIP(string input_datantp)
        {
            if (!VerifyLogin())
                return RedirectToAction("Index", "Home");

            if (input_datantp != null && input_datantp.Trim().Length > 0)
            {
                // The trimmed value is stored as the concierge network's NTP setting.
                SYSTEMCONFIG.ConciergeNetwork.SetNTP(input_datantp.Trim());
                SYSTEMCONFIG.UpdateTheObj();
                ClientManagement.NotifyMsgUpdate(SYSTEMCONFIG, null);
            }

            return Index();
        }

        public ActionResult EditSIPAccount(string input_csipserver, string input_ccallid, string input_caccount, string input_cpassword)
        {
            if (!VerifyLogin())
                return RedirectToAction("Index", "Home");

            // All four fields must be non-blank. If any is missing, nothing changes; otherwise
            // each is stored trimmed.
            if (input_csipserver != null && input_csipserver.Trim().Length > 0
                && input_ccallid != null && input_ccallid.Trim().Length > 0
                && input_caccount != null && input_caccount.Trim().Length > 0
                && input_cpassword != null && input_cpassword.Trim().Length > 0)
            {
                SIPAccountInfo conciergeaccount = SYSTEMCONFIG.GetConciergeSIPAccount();
                conciergeaccount.SetCallID(input_ccallid.Trim());
                conciergeaccount.SetPassword(input_cpassword.Trim());
                conciergeaccount.SetServerIP(input_csipserver.Trim());
                conciergeaccount.SetUsername(input_caccount.Trim());
                // This reads the account's SipServerIP after SetServerIP, so the top-level
                // SIPServerIP follows the address just set on the account.
                SYSTEMCONFIG.SIPServerIP = conciergeaccount.SipServerIP;

                SYSTEMCONFIG.UpdateTheObj();
                ClientManagement.NotifyMsgUpdate(SYSTEMCONFIG, null);
            }

            return Index();
        }

        public ActionResult Additional(SystemConfig config)
        {
            if (!VerifyLogin())
                return RedirectToAction("Index", "Home");

            // Only AutoRecording is taken from the posted model; any other bound field is ignored.
            SYSTEMCONFIG.AutoRecording = config.AutoRecording;
            SYSTEMCONFIG.UpdateTheObj();
            ClientManagement.NotifyMsgUpdate(SYSTEMCONFIG, null);

            // The cast cannot fail here, since VerifyLogin has just found a UserAdmin in the
            // session. The log entry records the new value and the admin.
            UserAdmin useradmin = (UserAdmin)Session["user"];
            LogManagement.Create(LogType.General, "Auto Recording Status Changed : " + config.AutoRecording.ToString(), useradmin.ToString(), useradmin);

            return Index();
        }
    }
}
