using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Client sign-on, admins, logs, ping and the real-time hub.
    /// </summary>
    public class ClientTests
    {
        [Fact]
        public async Task ClientSignsOnAndRefreshesItsExpiry()
        {
            var client = await Api.SignOn();
            var response = await client.Send(HttpMethod.Put, "api/Client");
            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
            // A PUT on api/Client answers the expiry in an Expire header, which the test expects
            // to be 600.
            Assert.Equal("600", response.Headers.GetValues("Expire").First());
            Assert.NotNull(await client.Get("api/Flat"));
        }

        [Fact]
        public async Task SignOnIsRefusedWithoutItsHeadersOrWithAUsedCode()
        {
            var http = Api.From("127.0.0.1");
            // With no Auth header the answer is 403, and with a wrong key it is 401.
            Assert.Equal(HttpStatusCode.Forbidden, (await http.GetAsync("api/Auth")).StatusCode);
            var wrongKey = new HttpRequestMessage(HttpMethod.Get, "api/Auth");
            wrongKey.Headers.Add("Auth", "hello");
            Assert.Equal(HttpStatusCode.Unauthorized, (await http.SendAsync(wrongKey)).StatusCode);

            string code = await Api.OnetimeCode(http);
            // The same code is sent twice: the first sign-on answers 204 and the repeat answers
            // 401.
            foreach (var expected in new[] { HttpStatusCode.NoContent, HttpStatusCode.Unauthorized })
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "api/Client");
                request.Headers.Add("Auth", code);
                Assert.Equal(expected, (await http.SendAsync(request)).StatusCode);
            }
        }

        [Fact]
        public async Task ClientIDIsRefusedFromAnotherHost()
        {
            var client = await Api.SignOn("127.0.0.1");
            // Same client ID, but calling from another loopback address.
            var other = new Client(Api.From("127.0.0.2"), client.ID);
            Assert.Equal(HttpStatusCode.Unauthorized, (await other.Send(HttpMethod.Get, "api/Flat")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await new Client(client.Http, "unknown").Send(HttpMethod.Get, "api/Flat")).StatusCode);
        }

        private static async Task<JsonObject> AdminLogin(string user, string password)
        {
            var http = Api.From("127.0.0.1");
            var request = new HttpRequestMessage(HttpMethod.Get, "api/UserAdmin");
            request.Headers.Add("Auth", await Api.OnetimeCode(http));
            request.Headers.Add("Login", Api.Secret(user, password));
            var body = await (await http.SendAsync(request)).Content.ReadAsStringAsync();
            // The as cast gives null when the body is anything other than an object, such as the
            // JSON null a failed login is expected to return.
            return JsonNode.Parse(body) as JsonObject;
        }

        [Fact]
        public async Task AdminLogsInSeesItsLogsAndIsUpdated()
        {
            var admin = await AdminLogin(Api.InstallerUser, Api.InstallerPassword);
            Assert.True((bool)admin["IsInstaller"]);
            Assert.Null(await AdminLogin(Api.InstallerUser, "wrong"));

            var client = await Api.SignOn();
            string id = (string)admin["UUID"];
            var logs = (await client.Get($"api/UserAdmin?from={DateTime.Now.AddMinutes(-5):s}&to={DateTime.Now.AddMinutes(1):s}&type=10&id={id}")).AsArray();
            // The log is asked for by type 10 and the admin's id within the window. The entry must
            // carry that id in UserAdminID.
            Assert.Contains(logs, log => (string)log["Title"] == "Concierge Installer Logged In" && (string)log["UserAdminID"] == id);

            string staffId = Api.Unique("S");
            admin["StaffID"] = staffId;
            // The admin object from login is sent back whole with a new StaffID, and a fresh login
            // must show the stored value.
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/UserAdmin", admin)).StatusCode);
            Assert.Equal(staffId, (string)(await AdminLogin(Api.InstallerUser, Api.InstallerPassword))["StaffID"]);
        }

        [Fact]
        public async Task LogsArePostedTold_AndReadByDateTypeAndFob()
        {
            var client = await Api.SignOn();
            // The listener signs on separately, so it is a second client beside the one that
            // posts.
            var listener = await Hub.Connect(await Api.SignOn());
            string fob = Api.Unique("F");
            // TimeString is day-first and TimeTick is in Unix seconds. The fob ID comes from
            // Unique, so the later queries can single this entry out.
            var log = new JsonObject { ["TimeString"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), ["TimeTick"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["logType"] = 2, ["Title"] = "Door opened", ["FobID"] = fob };
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Post, "api/Log", log)).StatusCode);

            // The posted log is pushed to hub clients as a Log message whose first argument is the
            // log itself.
            Assert.Contains(await listener.Poll(), m => (string)m["M"] == "Log" && (string)m["A"][0]["FobID"] == fob);
            Assert.Single((await client.Get("api/Log?FobID=" + fob)).AsArray());
            var byDate = (await client.Get($"api/Log?from={DateTime.Now.AddMinutes(-1):s}&to={DateTime.Now.AddMinutes(1):s}&type=2")).AsArray();
            Assert.Contains(byDate, l => (string)l["FobID"] == fob);
            Assert.All(byDate, l => Assert.Equal(2, (int)l["logType"]));
            // The limit=1 parameter must cap the answer at a single entry.
            Assert.Single((await client.Get($"api/Log?from={DateTime.Now.AddMinutes(-1):s}&to={DateTime.Now.AddMinutes(1):s}&type=0&limit=1")).AsArray());
            var stranger = new Client(client.Http, "unknown");
            Assert.Equal(HttpStatusCode.Unauthorized, (await stranger.Send(HttpMethod.Get, $"api/Log?from={DateTime.Now.AddMinutes(-1):s}&to={DateTime.Now.AddMinutes(1):s}&type=2")).StatusCode);
        }

        [Fact]
        public async Task PingListsTheWatchedServices()
        {
            var client = await Api.SignOn();
            var services = (await client.Get("api/Ping")).AsArray();
            // The names must come in exactly this order, and every service must report Status
            // true.
            Assert.Equal(new[] { "MySQL", "PBX" }, services.Select(s => (string)s["Name"]));
            Assert.All(services, s => Assert.True((bool)s["Status"]));
        }

        [Fact]
        public async Task HubBindsClientsAndPassesMessagesAndChanges()
        {
            var sender = await Api.SignOn();
            var senderHub = await Hub.Connect(sender);
            var listener = await Hub.Connect(await Api.SignOn());

            // The home page is fetched without any Auth header and must still list the sender's
            // connection and its long-polling transport.
            var home = await new HttpClient().GetStringAsync(Api.Server + "Home/Index");
            Assert.Contains(senderHub.ConnectionId, home);
            Assert.Contains("LONGPOLLING", home);

            await senderHub.Send("hello");
            var holiday = await sender.Add("Holiday", new JsonObject { ["Name"] = Api.Unique("Day "), ["FromTime"] = "2027-01-01T00:00:00", ["ToTime"] = "2027-01-02T00:00:00" });
            var messages = await listener.Poll();
            Assert.Contains(messages, m => (string)m["M"] == "Broadcast" && (string)m["A"][0] == "hello");
            Assert.Contains(messages, m => (string)m["M"] == "Insert" && (string)m["A"][0] == "Holiday" && (string)m["A"][1]["UUID"] == (string)holiday["UUID"]);
            // The sender's own queue must hold neither its Broadcast nor the Insert, since both go
            // to the other clients only.
            Assert.DoesNotContain(await senderHub.Poll(), m => (string)m["M"] == "Broadcast" || (string)m["M"] == "Insert");

            var stranger = new HttpRequestMessage(HttpMethod.Get, "signalr/connect?hub=ClientHub&transport=longPolling");
            stranger.Headers.Add("Auth", "unknown");
            Assert.Equal(HttpStatusCode.Forbidden, (await sender.Http.SendAsync(stranger)).StatusCode);
        }
    }

    /// <summary>
    /// A connection to ClientHub through the SignalR stand-in.
    /// </summary>
    public class Hub
    {
        private readonly Client client;
        public string ConnectionId { get; private set; }

        private Hub(Client client)
        {
            this.client = client;
        }

        public static async Task<Hub> Connect(Client client)
        {
            var hub = new Hub(client);
            var request = new HttpRequestMessage(HttpMethod.Get, "signalr/connect?hub=ClientHub&transport=longPolling");
            request.Headers.Add("Auth", client.ID);
            request.Headers.Add("ClientType", "Desktop");
            // The connect answer is a JSON object whose ConnectionId the later send and poll calls
            // put in their query.
            hub.ConnectionId = (string)JsonNode.Parse(await (await client.Http.SendAsync(request)).Content.ReadAsStringAsync())["ConnectionId"];
            return hub;
        }

        public async Task Send(string message)
        {
            var body = new StringContent(new JsonArray(message).ToJsonString(), Encoding.UTF8, "application/json");
            var response = await client.Http.PostAsync($"signalr/send?hub=ClientHub&connectionId={ConnectionId}&method=Send", body);
            Assert.True(response.IsSuccessStatusCode);
        }

        public async Task<JsonArray> Poll()
        {
            // Each poll empties the connection's queue, so a message is seen by one poll only. An
            // unknown connection gets 404, which GetStringAsync turns into an exception.
            return JsonNode.Parse(await client.Http.GetStringAsync("signalr/poll?connectionId=" + ConnectionId)).AsArray();
        }
    }
}
