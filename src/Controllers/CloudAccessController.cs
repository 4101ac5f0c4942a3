using Newtonsoft.Json;
using Server.Helper;
using Server.Management;
using Server.Models;
using Server.Models.CloudAccess;
using System;
using System.Data.SqlClient;
using System.Globalization;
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
            try
            {
                //verify is from AC or not
                string ip = System.Web.HttpContext.Current.Request.UserHostAddress;
                AccessController controller = DataManagement.GetDeviceFromIP(ip) as AccessController;
                if (controller == null)
                {
                    throw new Exception("NOT ALLOWED");
                }

                string requeststr = await Request.Content.ReadAsStringAsync();
                AccessRequest request = JsonConvert.DeserializeObject<AccessRequest>(CloudAccessAESHelper.Decrypt(requeststr.Trim(), controller.AES));

                AccessResponse response = new AccessResponse();
                int.Parse(request.Status, NumberStyles.HexNumber);
                int input = int.Parse(request.Input, NumberStyles.HexNumber);
                switch (request.type)
                {
                    case AccessType.NET_DATA_TYPE_CARD:
                        response.AcsRes = AccessResponse.ACTION_OPEN;
                        response.ActIndex = request.Reader;
                        response.Time = "6";
                        break;
                    case AccessType.NET_DATA_TYPE_BUTTON:
                        if (controller.EnablePushToExit)
                        {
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
                    default:
                        response.AcsRes = AccessResponse.ACTION_DENY;
                        response.ActIndex = "0";
                        break;
                }
                string responsestr = CloudAccessAESHelper.Encrypt(JsonConvert.SerializeObject(response), controller.AES);

                //response
                HttpContext.Current.Response.AddHeader("Content-Type", "text/html");
                HttpContext.Current.Response.AddHeader("Content-Length", responsestr.Length.ToString());
                HttpContext.Current.Response.Write(responsestr);
                HttpContext.Current.Response.Flush();
            }
            catch (Exception e)
            {
                SendError(HttpStatusCode.Forbidden, e.Message);
            }
        }
    }
}
