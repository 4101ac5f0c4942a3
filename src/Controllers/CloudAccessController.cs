/*
 * Decides door openings for access controllers that post requests to the server. The sender is
 * identified by its IP address, and the body is decrypted with that controller's AES key and
 * deserialized. A card swipe or exit-button press is then judged, and the answer is encrypted with
 * the same key and written straight into the HTTP response. Any exception, such as an unregistered
 * IP, bad ciphertext or a non-hex field, ends in 403 Forbidden.
 */
using Newtonsoft.Json;
using Server.Helper;
using Server.Management;
using Server.Models;
using Server.Models.CloudAccess;
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;

namespace Server.Controllers
{
    public class CloudAccessController : AuthBase
    {
        //invoke by cloud access manager
        public async System.Threading.Tasks.Task Post()
        {
            // Taken before the await: the answer is written through it after the body is read.
            HttpContext context = HttpContext.Current;
            try
            {
                //verify is from AC or not
                string ip = context.Request.UserHostAddress;
                // The as-cast gives null for devices of other types, so only access controllers
                // pass this check.
                AccessController controller = DataManagement.GetDeviceFromIP(ip) as AccessController;
                if (controller == null)
                {
                    throw new Exception("NOT ALLOWED");
                }

                string requeststr = await Request.Content.ReadAsStringAsync();
                // Trimming first matters because Decrypt drops a fixed six-character prefix, and
                // leading whitespace would shift it.
                AccessRequest request = JsonConvert.DeserializeObject<AccessRequest>(CloudAccessAESHelper.Decrypt(requeststr.Trim(), controller.AES));

                AccessResponse response = new AccessResponse();
                // The parsed status is discarded; the parse only makes a non-hex Status throw and
                // end in 403.
                int.Parse(request.Status, NumberStyles.HexNumber);
                // Input is a hex bit mask: "3" parses to 3, which has bits 0 and 1 set.
                int input = int.Parse(request.Input, NumberStyles.HexNumber);
                switch (request.type)
                {
                    case AccessType.NET_DATA_TYPE_CARD:
                        // The card opens the door of its reader only when its fob is enabled and
                        // unexpired, lists that door, and has an access time covering this time of day.
                        Fob fob = DataManagement.GetFobFromAccessID(request.Card);
                        // The reader index picks Door1 or Door2. Null doors are skipped, and when
                        // nothing matches, door stays null and the swipe is denied.
                        AccessDoor door = new[] { controller.Door1, controller.Door2 }.FirstOrDefault(d => d != null && d.Index.Equals(request.Reader));
                        TimeSpan now = DateTime.Now.TimeOfDay;
                        // Access time ids that resolve to null are skipped. Only time-of-day parts
                        // are compared, so a window of 08:00 to 18:00 admits a swipe at 12:30 on
                        // any date.
                        if (fob != null && fob.IsFobEnabled && (!fob.NeedExpireFob || fob.ValidUntil > DateTime.Now) && door != null && fob.AccessDoorList.Contains(door.UUID)
                            && fob.AccessTimeList.Select(id => DataManagement.GetAccessTime(id)).Any(t => t != null && t.FromTime.TimeOfDay <= now && now <= t.ToTime.TimeOfDay))
                        {
                            response.AcsRes = AccessResponse.ACTION_OPEN;
                            response.ActIndex = request.Reader;
                            response.Time = "6";
                        }
                        else
                        {
                            response.AcsRes = AccessResponse.ACTION_DENY;
                            response.ActIndex = request.Reader;
                            response.Time = "0";
                        }
                        break;
                    case AccessType.NET_DATA_TYPE_BUTTON:
                        if (controller.EnablePushToExit)
                        {
                            // Either of the two low bits opens the door: input 2 gives (2 & 1) = 0
                            // but (2 & 2) = 2. With push-to-exit on but neither bit set, as for
                            // input 0 or 4, no field is assigned and the response keeps its
                            // defaults.
                            if ((input & 1) == 1)
                            {
                                response.AcsRes = AccessResponse.ACTION_OPEN;
                                response.ActIndex = request.Reader;
                                response.Time = "6";
                            }
                            else if ((input & 2) == 2)
                            {
                                response.AcsRes = AccessResponse.ACTION_OPEN;
                                response.ActIndex = request.Reader;
                                response.Time = "6";
                            }
                        }
                        else
                        {
                            response.AcsRes = AccessResponse.ACTION_DENY;
                            response.ActIndex = request.Reader;
                            response.Time = "0";
                        }
                        break;
                    // Other request types are denied with ActIndex "0", and Time is left unset.
                    default:
                        response.AcsRes = AccessResponse.ACTION_DENY;
                        response.ActIndex = "0";
                        break;
                }
                string responsestr = CloudAccessAESHelper.Encrypt(JsonConvert.SerializeObject(response), controller.AES);

                //response
                context.Response.AddHeader("Content-Type", "text/html");
                // The encrypted text holds only the DATAS={ prefix, hex digits and a closing
                // brace, all ASCII, so its character count equals its UTF-8 byte count.
                context.Response.AddHeader("Content-Length", responsestr.Length.ToString());
                context.Response.Write(responsestr);
                context.Response.Flush();
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }
    }
}
