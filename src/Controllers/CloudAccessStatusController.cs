/*
 * Receives encrypted status reports from access controllers. The sender is identified by its IP
 * and checked against the device ID inside the decrypted body. The handler stores the hex status
 * and input bit fields, may send an open-fire-alarm command, and answers with the echoed key and
 * the current time, encrypted with the same AES key. That answer is flushed first; decoding the
 * bits into door, relay and input flags and notifying clients happens afterwards in a thread-pool
 * work item.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Threading;
using Newtonsoft.Json;
using Server.Helper;
using Server.Management;
using Server.Models;
using Server.Models.CloudAccess;

namespace Server.Controllers
{
    public class CloudAccessStatusController : AuthBase
    {
        public async System.Threading.Tasks.Task Post()
        {
            // Taken before the await: the answer is written through it after the body is read.
            HttpContext context = HttpContext.Current;
            try
            {
                string host = context.Request.UserHostAddress;
                AccessController control = DataManagement.GetDeviceFromIP(host) as AccessController;
                if (control == null)
                {
                    throw new Exception("NOT ALLOWED");
                }
                string encrypted_data = await Request.Content.ReadAsStringAsync();
                // A decryption or JSON failure lands in the catch, like an unknown sender or a
                // mismatched ID, and becomes a 403 carrying the exception message.
                StatusRequest incoming = JsonConvert.DeserializeObject<StatusRequest>(CloudAccessAESHelper.Decrypt(encrypted_data.Trim(), control.AES));
                if (!incoming.ID.Equals(control.DeviceID))
                {
                    throw new Exception("NOT ALLOWED");
                }
                StatusResponse resp = new StatusResponse();
                // Both fields are hex strings. A status of "C3" gives 195, which is bits 128, 64,
                // 2 and 1; the work thread reads these as relay B, relay A, door 2 and door 1.
                control.STATUS = Int32.Parse(incoming.Status, System.Globalization.NumberStyles.HexNumber);
                control.INPUT = Int32.Parse(incoming.Input, System.Globalization.NumberStyles.HexNumber);
                // InputStateFire here reflects earlier reports, because this report's INPUT is
                // applied only by the queued work item. The command is sent if any of bits 1, 2,
                // 64 or 128 is clear, so "C3" sends nothing.
                if (control.InputStateFire)
                {
                    if ((control.STATUS & 1) == 0 || (control.STATUS & 2) == 0 || (control.STATUS & 64) == 0 || (control.STATUS & 128) == 0)
                    {
                        control.RemoteControl(new AccessFunction
                        {
                            ID = control.UUID,
                            Function = RemoteAction.OPEN_FIRE_ALARM
                        });
                    }
                }
                resp.Key = incoming.Key;
                // The time is yyyyMMddHHmmss followed by the day-of-week number, with Sunday as 0,
                // so a Monday gives fifteen digits ending in 1.
                resp.Now = String.Format("{0}{1}", DateTime.Now.ToString("yyyyMMddHHmmss"), DateTime.Now.DayOfWeek.ToString("D"));
                string response = CloudAccessAESHelper.Encrypt(JsonConvert.SerializeObject(resp), control.AES);
                context.Response.AddHeader("Content-Type", "text/html");
                context.Response.AddHeader("Content-Length", response.Length.ToString());
                context.Response.Write(response);
                context.Response.Flush();

                ThreadPool.QueueUserWorkItem(new WaitCallback(CloudAccessStatusWorkThread), control);
            }
            catch (Exception ex)
            {
                SendError(HttpStatusCode.Forbidden, ex.Message);
            }
        }

        private void CloudAccessStatusWorkThread(object obj)
        {
            AccessController control = obj as AccessController;
            if (control == null)
            {
                return;
            }
            // The input flags are only ever set here, never cleared: bit 32 turns InputStateFire
            // on and bit 16 turns InputStateNormal on.
            if ((control.INPUT & 32) == 32 || control.InputStateFire)
            {
                control.InputStateFire = true;
            }
            if ((control.INPUT & 16) == 16 || control.InputStateNormal)
            {
                control.InputStateNormal = true;
            }
            control.OutputAlarmState = (control.STATUS & 4) == 4;
            control.OutputRelayAState = (control.STATUS & 64) == 64;
            control.OutputRelayBState = (control.STATUS & 128) == 128;
            ClientManagement.NotifyMsgUpdate(control);
            if (control.Door1 != null)
            {
                control.Door1.DoorStatus = (control.STATUS & 1) == 1;
                control.Door1.LockStatus = (control.STATUS & 16) == 16;
                // When door 1's status bit is clear, any long release on it is cancelled before
                // clients are notified; door 2 follows the same rule with bit 2.
                if (!control.Door1.DoorStatus && control.Door1.LongRelease == true)
                {
                    control.Door1.LongRelease = false;
                }
                ClientManagement.NotifyMsgUpdate(control.Door1);
            }
            if (control.Door2 != null)
            {
                control.Door2.DoorStatus = (control.STATUS & 2) == 2;
                control.Door2.LockStatus = (control.STATUS & 32) == 32;
                if (!control.Door2.DoorStatus && control.Door2.LongRelease == true)
                {
                    control.Door2.LongRelease = false;
                }
                ClientManagement.NotifyMsgUpdate(control.Door2);
            }
        }
    }
}
