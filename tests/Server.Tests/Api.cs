using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
    /// <summary>
    /// Calls the server started by start.sh, as a desktop client, a device or a person would.
    /// </summary>
    public static class Api
    {
        public const string Server = "http://127.0.0.1:8080/";
        public const string InstallerUser = "installer", InstallerPassword = "installer-pass";
        public const string StaffUser = "staff", StaffPassword = "staff-pass";
        /// <summary>The ClientAuthKey of src/Web.config.</summary>
        public const string ClientKey = "change-this-client-key-on-each-site";
        /// <summary>
        /// DeviceIP and Unique share this generator and lock it, since Random is not safe for use
        /// from several threads at once.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// An HttpClient whose connections come from the given local address, as a device there.
        /// </summary>
        public static HttpClient From(string ip, bool cookies = false)
        {
            // Cookies stay off unless asked for, and redirects are not followed, so a test sees
            // the server's own status codes.
            var handler = new SocketsHttpHandler
            {
                UseCookies = cookies,
                AllowAutoRedirect = false,
                ConnectCallback = async (context, token) =>
                {
                    var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.Bind(new IPEndPoint(IPAddress.Parse(ip), 0));
                    await socket.ConnectAsync(context.DnsEndPoint, token);
                    return new NetworkStream(socket, true);
                }
            };
            return new HttpClient(handler) { BaseAddress = new Uri(Server), Timeout = TimeSpan.FromSeconds(60) };
        }

        public static async Task<string> OnetimeCode(HttpClient http)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "api/Auth");
            request.Headers.Add("Auth", ClientKey);
            var response = await http.SendAsync(request);
            // GetValues throws if the answer has no Auth header, as with a wrong key.
            return response.Headers.GetValues("Auth").First();
        }

        public static async Task<Client> SignOn(string ip = "127.0.0.1")
        {
            var http = From(ip);
            var request = new HttpRequestMessage(HttpMethod.Get, "api/Client");
            // A code is good for one sign-on only, so each SignOn fetches a new one on the same
            // HttpClient and source address.
            request.Headers.Add("Auth", await OnetimeCode(http));
            var response = await http.SendAsync(request);
            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
            // The client ID only works from the address it signed on from; a call with it from
            // another address gets 401.
            return new Client(http, response.Headers.GetValues("Auth").First());
        }

        public static string Secret(string user, string password)
        {
            // HMAC-SHA256 keyed with the password over the user name, in Base64; admin login sends
            // this as its Login header.
            return Convert.ToBase64String(new HMACSHA256(Encoding.ASCII.GetBytes(password)).ComputeHash(Encoding.ASCII.GetBytes(user)));
        }

        /// <summary>
        /// A loopback address no other test uses, for a device.
        /// </summary>
        public static string DeviceIP()
        {
            lock (random) { return $"127.{random.Next(1, 255)}.{random.Next(1, 255)}.{random.Next(2, 255)}"; }
        }

        public static string Unique(string prefix)
        {
            // Appends a six-digit number from 100000 to 999998 to the prefix, for example "Door
            // 482913".
            lock (random) { return prefix + random.Next(100000, 999999); }
        }

        public static JsonObject Network(string ip)
        {
            return new JsonObject { ["IP"] = ip, ["Subnet"] = "255.0.0.0", ["Gateway"] = "127.0.0.1", ["DNS"] = "127.0.0.1", ["NTP"] = "127.0.0.1", ["MAC"] = "00:11:22:33:44:55" };
        }

        public static JsonObject Sip(string callId)
        {
            return new JsonObject { ["SipCallID"] = callId, ["SipServerIP"] = "127.0.0.1", ["SipUserName"] = callId, ["SipPassword"] = "secret" };
        }

        /// <summary>
        /// What the phone server stand-in holds.
        /// </summary>
        public static async Task<JsonNode> Pbx()
        {
            using var http = new HttpClient();
            return JsonNode.Parse(await http.GetStringAsync("http://127.0.0.1:5678/state"));
        }

        /// <summary>
        /// The requests the device stand-in got on the given address.
        /// </summary>
        public static async Task<JsonArray> DeviceRequests(string ip)
        {
            using var http = new HttpClient();
            // The to parameter asks only for requests sent to that address.
            return JsonNode.Parse(await http.GetStringAsync("http://127.0.0.1:5679/requests?to=" + ip)).AsArray();
        }

        /// <summary>
        /// Retries the check for up to 20 seconds, for what the server does on its pool threads.
        /// </summary>
        public static async Task<T> Eventually<T>(Func<Task<T>> get, Func<T, bool> done)
        {
            T value = default;
            // 80 tries with 250 ms between them make the 20 seconds. If done never holds, the last
            // value is returned so that the caller's assertion fails on it.
            for (int i = 0; i < 80; i++)
            {
                value = await get();
                if (done(value)) { return value; }
                await Task.Delay(250);
            }
            return value;
        }
    }

    public class Client
    {
        public HttpClient Http { get; }
        public string ID { get; }

        public Client(HttpClient http, string id)
        {
            Http = http;
            ID = id;
        }

        public async Task<HttpResponseMessage> Send(HttpMethod method, string path, JsonNode body = null)
        {
            var request = new HttpRequestMessage(method, path);
            // Every request carries the client ID in Auth. A body, when given, goes as UTF-8 JSON.
            request.Headers.Add("Auth", ID);
            if (body != null)
            {
                request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            }
            return await Http.SendAsync(request);
        }

        public async Task<JsonNode> Get(string path)
        {
            var response = await Send(HttpMethod.Get, path);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // A body of JSON null parses to null, which is how the tests see a deleted record.
            return JsonNode.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Posts a new object with a fresh UUID and returns it.
        /// </summary>
        public async Task<JsonObject> Add(string controller, JsonObject obj)
        {
            // The ??= operator fills UUID only when it is missing or null. The object passed in is
            // changed and returned, so callers keep using it as the stored record.
            obj["UUID"] ??= Guid.NewGuid().ToString();
            var response = await Send(HttpMethod.Post, "api/" + controller, obj);
            Assert.True(response.IsSuccessStatusCode, controller + ": " + await response.Content.ReadAsStringAsync());
            return obj;
        }

        /// <summary>
        /// Like Add, but it returns the status instead of asserting success, for calls that are
        /// expected to be refused. It also fills a missing UUID in the caller's object.
        /// </summary>
        public async Task<HttpStatusCode> Try(HttpMethod method, string controller, JsonObject obj)
        {
            obj["UUID"] ??= Guid.NewGuid().ToString();
            return (await Send(method, "api/" + controller, obj)).StatusCode;
        }

        /// <summary>
        /// Adds the estate, building and floor to the system config when missing.
        /// </summary>
        public async Task Location(string estate, string building, string floor)
        {
            // The whole config is read and only missing names are appended, so repeated calls
            // leave each value in its list once.
            var config = (await Get("api/SystemConfig")).AsObject();
            foreach (var (list, value) in new[] { ("EstateList", estate), ("BuildingList", building), ("FloorList", floor) })
            {
                if (!config[list].AsArray().Any(v => (string)v == value)) { config[list].AsArray().Add(value); }
            }
            // The changed config goes back whole in one PUT, which must answer 204.
            var response = await Send(HttpMethod.Put, "api/SystemConfig", config);
            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        }

        /// <summary>
        /// A flat in a location of its own, with a SIP account.
        /// </summary>
        public async Task<JsonObject> Flat(string estate = "Estate T", string building = "Block T", string floor = "Floor T", string entry = null, bool sip = true)
        {
            await Location(estate, building, floor);
            // Note1 is sent as an empty string. With sip set, the flat gets an account under a
            // fresh call ID starting with 1.
            var flat = new JsonObject { ["Estate"] = estate, ["Building"] = building, ["Floor"] = floor, ["Name"] = Api.Unique("Flat "), ["Note1"] = "" };
            if (sip) { flat["SipAccount"] = Api.Sip(Api.Unique("1")); }
            if (entry != null) { flat["DoorEntryID"] = entry; }
            return await Add("Flat", flat);
        }
    }
}
