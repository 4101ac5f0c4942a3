using System.Net;
using System.Text.Json.Nodes;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Flats, door panels, indoor monitors, call groups, monitor actions and the phone server's
    /// status, seen through the phone server and device stand-ins.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Reads one property as a string; the explicit JsonNode-to-string cast gives null for a
        /// missing key, which the phone server checks below rely on when comparing to null.
        /// </summary>
        private static string Qs(JsonObject o, string key) => (string)o[key];

        /// <summary>
        /// Adds a door panel in the flat's estate and building at the given IP, with a fresh device
        /// name and its own fresh SIP account rather than the flat's. The object returned by
        /// client.Add is what callers read for UUID, DeviceName and SipAccount, and what they send
        /// back on PUT.
        /// </summary>
        private static async Task<JsonObject> Panel(Client client, JsonObject flat, string ip)
        {
            return await client.Add("DoorPanel", new JsonObject
            {
                ["Estate"] = Qs(flat, "Estate"), ["Building"] = Qs(flat, "Building"), ["DeviceName"] = Api.Unique("Gate "), ["type"] = 1,
                ["RTSP"] = "", ["Bitrate"] = 512, ["Ringtime"] = 30, ["UnlockTimeout"] = 5, ["UnlockDelay"] = 0,
                ["ConfigUsername"] = "admin", ["ConfigPassword"] = "pw", ["Network"] = Api.Network(ip), ["SipAccount"] = Api.Sip(Api.Unique("8"))
            });
        }

        /// <summary>
        /// Adds an indoor monitor to the flat by the flat's UUID and gives it a deep copy of the
        /// flat's SIP account. DeepClone is required because a JsonNode can have only one parent,
        /// so the flat's own node cannot be placed inside a second object.
        /// </summary>
        private static async Task<JsonObject> Monitor(Client client, JsonObject flat, string ip)
        {
            return await client.Add("IndoorMonitor", new JsonObject
            {
                ["FlatGUID"] = Qs(flat, "UUID"), ["DeviceName"] = "Monitor", ["type"] = 3, ["ConfigUsername"] = "admin", ["ConfigPassword"] = "pw",
                ["Network"] = Api.Network(ip), ["SipAccount"] = flat["SipAccount"].DeepClone()
            });
        }

        /// <summary>
        /// Keeps only the bodies of requests made to the config CGI path, in recorded order, so
        /// callers can count them and look at the newest with Last.
        /// </summary>
        private static IEnumerable<string> Configs(JsonArray requests) =>
            requests.Where(r => (string)r["path"] == "/cgi-bin/config.cgi").Select(r => (string)r["body"]);

        /// <summary>
        /// Gives back all requests recorded for the IP once any of them has a path starting with
        /// the prefix. A prefix match lets paths with a query string, such as key.cgi?key=OK,
        /// satisfy the wait; callers then filter for the exact path they expect.
        /// </summary>
        private static async Task<JsonArray> Wait(string ip, string path)
        {
            return await Api.Eventually(() => Api.DeviceRequests(ip), r => r.Any(x => ((string)x["path"]).StartsWith(path)));
        }

        [Fact]
        public async Task FlatsAreListedFoundChangedAndRemoved_WithTheirExtension()
        {
            var client = await Api.SignOn();
            string building = Api.Unique("Block ");
            var flat = await client.Flat(building: building);
            string id = Qs(flat, "UUID"), call = Qs(flat["SipAccount"].AsObject(), "SipCallID");
            // The extension appears only after the server pushes it, so the check waits for the
            // key; its firstname must equal the flat's Name.
            var pbx = await Api.Eventually(Api.Pbx, p => p["extensions"][call] != null);
            Assert.Equal(Qs(flat, "Name"), (string)pbx["extensions"][call]["firstname"]);

            Assert.Contains((await client.Get("api/Flat")).AsArray(), f => (string)f["UUID"] == id);
            // A flat with no note, whose resident has no vehicle, as the imports make them.
            var bare = await client.Add("Flat", new JsonObject { ["Estate"] = "Estate T", ["Building"] = building, ["Floor"] = "Floor T", ["Name"] = Api.Unique("Flat ") });
            // The searches that follow run with this bare flat in the same building, so listing
            // and filtering have to cope with a flat and resident lacking those fields.
            await client.Add("UserResident", new JsonObject { ["FlatGUID"] = Qs(bare, "UUID"), ["FirstName"] = "Al", ["LastName"] = "Bare", ["Phone"] = "0123" });
            // Filters by estate, building, floor and the first flat's name as search text; the
            // created flat must be among the results.
            Assert.Contains((await client.Get($"api/Flat?estate=Estate T&building={building}&floor=Floor T&search={Qs(flat, "Name")}")).AsArray(), f => (string)f["UUID"] == id);
            Assert.Equal(id, (string)(await client.Get("api/Flat/" + id))["UUID"]);

            string newCall = Api.Unique("1");
            // Swapping in a new SIP account should move the extension. The wait asks for the new
            // key present and the old key gone in the same snapshot, so a half-done update does
            // not pass.
            flat["SipAccount"] = Api.Sip(newCall);
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/Flat", flat)).StatusCode);
            pbx = await Api.Eventually(Api.Pbx, p => p["extensions"][newCall] != null && p["extensions"][call] == null);
            Assert.NotNull(pbx["extensions"][newCall]);

            // The :s format writes the times in sortable form, e.g. 2024-01-31T09:05:00, and the
            // window runs from five minutes back to one minute ahead. Type 10 with the flat's ID
            // is expected to include a log titled New Location for the changed account.
            var logs = (await client.Get($"api/Flat?from={DateTime.Now.AddMinutes(-5):s}&to={DateTime.Now.AddMinutes(1):s}&type=10&id={id}")).AsArray();
            Assert.Contains(logs, l => ((string)l["Title"]).StartsWith("New Location"));

            // Deleting the flat must also take its current extension off the phone server and drop
            // it from the flat listing.
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Delete, "api/Flat/" + id)).StatusCode);
            Assert.Null((await Api.Eventually(Api.Pbx, p => p["extensions"][newCall] == null))["extensions"][newCall]);
            Assert.DoesNotContain((await client.Get("api/Flat")).AsArray(), f => (string)f["UUID"] == id);
        }

        [Fact]
        public async Task FlatRulesRefuseATakenCallIDAndADoorEntryOutOfRange()
        {
            var client = await Api.SignOn();
            var flat = await client.Flat();
            // Otherwise a valid new flat, but carrying a copy of the existing flat's SIP account,
            // so its call ID is already taken and the POST must be refused with 403.
            var same = new JsonObject { ["Estate"] = "Estate T", ["Building"] = "Block T", ["Floor"] = "Floor T", ["Name"] = Api.Unique("Flat "), ["SipAccount"] = flat["SipAccount"].DeepClone() };
            Assert.Equal(HttpStatusCode.Forbidden, await client.Try(HttpMethod.Post, "Flat", same));
            // Each of these door entry IDs must be refused: zero, a number out of range, and a
            // value that is not all digits.
            foreach (var entry in new[] { "0", "9900", "12a" })
            {
                var bad = new JsonObject { ["Estate"] = "Estate T", ["Building"] = "Block T", ["Floor"] = "Floor T", ["Name"] = Api.Unique("Flat "), ["DoorEntryID"] = entry };
                Assert.Equal(HttpStatusCode.Forbidden, await client.Try(HttpMethod.Post, "Flat", bad));
            }

            // A flat given a new door entry ID, with its SIP account unchanged, frees the old one and takes the new one.
            string building = Api.Unique("Block ");
            // Created with entry 101 and then updated to 102, keeping every other field of the
            // returned object, including its SIP account.
            var moved = await client.Flat(building: building, entry: "101");
            moved["DoorEntryID"] = "102";
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/Flat", moved)).StatusCode);
            // Builds another flat in the same building with the given entry. The two posts below
            // show that 102 is now held by the moved flat and that 101 was given up by it.
            JsonObject Entry(string entry) => new JsonObject { ["Estate"] = "Estate T", ["Building"] = building, ["Floor"] = "Floor T", ["Name"] = Api.Unique("Flat "), ["DoorEntryID"] = entry };
            Assert.Equal(HttpStatusCode.Forbidden, await client.Try(HttpMethod.Post, "Flat", Entry("102")));
            // Try returns the bare status code; a successful create answers 204 here.
            Assert.Equal(HttpStatusCode.NoContent, await client.Try(HttpMethod.Post, "Flat", Entry("101")));
        }

        [Fact]
        public async Task DoorPanelGetsItsExtensionAndTheFlatsForwarding()
        {
            var client = await Api.SignOn();
            string building = Api.Unique("Block ");
            var flat = await client.Flat(building: building, entry: "101");
            string ip = Api.DeviceIP();
            var panel = await Panel(client, flat, ip);
            // The panel's own call ID, not the flat's, is the extension key checked below.
            string call = Qs(panel["SipAccount"].AsObject(), "SipCallID");

            // The phone server lists the panel under its call ID with the panel's DeviceName as
            // firstname.
            Assert.Equal(Qs(panel, "DeviceName"), (string)(await Api.Eventually(Api.Pbx, p => p["extensions"][call] != null))["extensions"][call]["firstname"]);
            var forward = (await Wait(ip, "/cgi-bin/forward.cgi")).First(r => (string)r["path"] == "/cgi-bin/forward.cgi");
            Assert.Equal($"room=101&tel={Qs(flat["SipAccount"].AsObject(), "SipCallID")}", (string)forward["body"]);
            // A name dial request must reach the panel as well.
            Assert.Contains(await Wait(ip, "/cgi-bin/name_dial.cgi"), r => (string)r["path"] == "/cgi-bin/name_dial.cgi");

            // Single with a predicate requires exactly one panel in the building listing to carry
            // this UUID.
            Assert.Single((await client.Get($"api/DoorPanel?estate=Estate T&building={building}")).AsArray(), p => (string)p["UUID"] == Qs(panel, "UUID"));
            panel["DeviceName"] = Api.Unique("Gate ");
            // A rename sent as PUT of the whole object must be read back unchanged through GET by
            // UUID.
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/DoorPanel", panel)).StatusCode);
            Assert.Equal(Qs(panel, "DeviceName"), (string)(await client.Get("api/DoorPanel/" + Qs(panel, "UUID")))["DeviceName"]);
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Delete, "api/DoorPanel/" + Qs(panel, "UUID"))).StatusCode);
            // Deleting the panel must take its extension off the phone server.
            Assert.Null((await Api.Eventually(Api.Pbx, p => p["extensions"][call] == null))["extensions"][call]);
        }

        [Fact]
        public async Task DeviceIPIsTakenOnce()
        {
            var client = await Api.SignOn();
            var flat = await client.Flat();
            string ip = Api.DeviceIP();
            await Panel(client, flat, ip);
            var monitor = new JsonObject { ["FlatGUID"] = Qs(flat, "UUID"), ["Network"] = Api.Network(ip), ["SipAccount"] = flat["SipAccount"].DeepClone() };
            // The monitor asks for the IP the panel already holds, so the server must refuse it
            // with 403 even though the device kind differs.
            Assert.Equal(HttpStatusCode.Forbidden, await client.Try(HttpMethod.Post, "IndoorMonitor", monitor));
        }

        [Fact]
        public async Task IndoorMonitorIsFilteredAndGetsItsFlatsNewAccount()
        {
            var client = await Api.SignOn();
            string floor = Api.Unique("Floor ");
            var flat = await client.Flat(floor: floor);
            string ip = Api.DeviceIP();
            var monitor = await Monitor(client, flat, ip);
            string id = Qs(monitor, "UUID");

            // Single without a predicate means the floor-filtered listing must hold exactly this
            // one monitor; the fresh floor name keeps other tests' monitors out of it.
            Assert.Equal(id, (string)(await client.Get($"api/IndoorMonitor?estate=Estate T&building=Block T&floor={floor}")).AsArray().Single()["UUID"]);
            string call = Api.Unique("1");
            // A new SIP account on the flat is expected to reach its monitor twice over: a config
            // request whose body starts with sip_callid= and the new ID followed by &, and the
            // monitor's stored SipAccount.
            flat["SipAccount"] = Api.Sip(call);
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/Flat", flat)).StatusCode);
            Assert.Contains(await Wait(ip, "/cgi-bin/config.cgi"), r => ((string)r["body"]).StartsWith($"sip_callid={call}&"));
            Assert.Equal(call, (string)(await client.Get("api/IndoorMonitor/" + id))["SipAccount"]["SipCallID"]);

            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Delete, "api/IndoorMonitor/" + id)).StatusCode);
            // After deletion the test expects client.Get of the monitor to give null.
            Assert.Null(await client.Get("api/IndoorMonitor/" + id));
        }

        [Fact]
        public async Task CallGroupsGoToThePhoneServerOrTheMonitors()
        {
            var client = await Api.SignOn();
            string floor = Api.Unique("Floor ");
            var flat = await client.Flat(floor: floor);
            string ip = Api.DeviceIP();
            await Monitor(client, flat, ip);

            string num = Api.Unique("6");
            // GroupCallType 3 with an estate, building and floor picks members by location. The
            // phone server must show a RingGroup whose single member is the flat's call ID, which
            // holds because the fresh floor contains only this flat.
            var ring = await client.Add("MessagingGroup", new JsonObject { ["Name"] = Api.Unique("Ring "), ["FlatGUID"] = new JsonArray(), ["UserGUID"] = new JsonArray(), ["IsCallEnabled"] = true, ["CallNumber"] = num, ["GroupCallType"] = 3, ["Estate"] = "Estate T", ["Building"] = "Block T", ["Floor"] = floor });
            var group = (await Api.Eventually(Api.Pbx, p => p["groups"][num] != null))["groups"][num];
            Assert.Equal("RingGroup", (string)group["type"]);
            Assert.Equal(Qs(flat["SipAccount"].AsObject(), "SipCallID"), (string)group["members"].AsArray().Single());

            // A group of picked flats reaches the phone server with its members, added and updated.
            string pickedNum = Api.Unique("6");
            // IsSelectionMode with a FlatGUID list names the members directly instead of by
            // location.
            var picked = await client.Add("MessagingGroup", new JsonObject { ["Name"] = Api.Unique("Paging "), ["FlatGUID"] = new JsonArray(Qs(flat, "UUID")), ["UserGUID"] = new JsonArray(), ["IsCallEnabled"] = true, ["CallNumber"] = pickedNum, ["GroupCallType"] = 1, ["IsSelectionMode"] = true });
            // Pass 0 checks the group as added; pass 1 renames it with PUT and checks the update.
            // Each pass waits until the phone server's group name equals the current Name, so a
            // stale entry from the earlier pass is never read.
            for (int update = 0; update < 2; update++)
            {
                if (update == 1)
                {
                    picked["Name"] = Api.Unique("Paging ");
                    Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/MessagingGroup", picked)).StatusCode);
                }
                // The ?[ stops the condition from throwing while the group is still missing; the
                // null name then compares unequal and the wait goes on.
                var pushed = (await Api.Eventually(Api.Pbx, p => (string)p["groups"][pickedNum]?["name"] == Qs(picked, "Name")))["groups"][pickedNum];
                Assert.Equal(Qs(flat["SipAccount"].AsObject(), "SipCallID"), (string)pushed["members"].AsArray().Single());
            }

            // A group sent without its flat and user lists is added, updated and removed.
            var bare = await client.Add("MessagingGroup", new JsonObject { ["Name"] = Api.Unique("Bare "), ["IsCallEnabled"] = false });
            // The group was added without FlatGUID or UserGUID lists; updating and deleting it
            // must still answer 204.
            bare["Name"] = Api.Unique("Bare ");
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/MessagingGroup", bare)).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Delete, "api/MessagingGroup/" + Qs(bare, "UUID"))).StatusCode);

            // GroupCallType 2 with a multicast address and port is checked on the monitor rather
            // than the phone server: its newest config body must end with the multicast setting.
            var multicast = await client.Add("MessagingGroup", new JsonObject { ["Name"] = Api.Unique("Page "), ["FlatGUID"] = new JsonArray(), ["UserGUID"] = new JsonArray(), ["IsCallEnabled"] = true, ["CallNumber"] = Api.Unique("6"), ["GroupCallType"] = 2, ["Estate"] = "Estate T", ["Building"] = "Block T", ["Floor"] = floor, ["MulticastAddress"] = "224.0.0.9", ["MulticastPort"] = "5000" });
            // The list of config bodies seen so far is kept so the next wait can tell a newer
            // config from these by count.
            var configs = Configs(await Api.Eventually(() => Api.DeviceRequests(ip), r => Configs(r).LastOrDefault()?.EndsWith("&multicast=224.0.0.9:5000") == true)).ToList();
            Assert.EndsWith("&multicast=224.0.0.9:5000", configs.Last());
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Delete, "api/MessagingGroup/" + Qs(multicast, "UUID"))).StatusCode);
            // After the group is deleted, waits for at least one further config and expects the
            // newest to carry no multicast setting.
            var after = Configs(await Api.Eventually(() => Api.DeviceRequests(ip), r => Configs(r).Count() > configs.Count));
            Assert.DoesNotContain("multicast", after.Last());

            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Delete, "api/MessagingGroup/" + Qs(ring, "UUID"))).StatusCode);
            // Deleting the ring group takes its number off the phone server, while the picked-flat
            // group must stay in the listing.
            Assert.Null((await Api.Eventually(Api.Pbx, p => p["groups"][num] == null))["groups"][num]);
            var listed = (await client.Get("api/MessagingGroup")).AsArray();
            Assert.DoesNotContain(listed, g => (string)g["UUID"] == Qs(ring, "UUID"));
            Assert.Contains(listed, g => (string)g["UUID"] == Qs(picked, "UUID"));
        }

        [Fact]
        public async Task MonitorActionURLsComeFromTheMonitorItself()
        {
            var client = await Api.SignOn();
            var flat = await client.Flat();
            string ip = Api.DeviceIP();
            string id = Qs(await Monitor(client, flat, ip), "UUID");

            // MonitorAction is a GET carrying the device's IP as value. Sent from another source
            // address it is refused with 403; sent from the device's own IP it is accepted with
            // 204.
            Assert.Equal(HttpStatusCode.Forbidden, (await Api.From("127.0.0.1").GetAsync($"api/MonitorAction?action=OpenDND&value={ip}")).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, (await Api.From(ip).GetAsync($"api/MonitorAction?action=OpenDND&value={ip}")).StatusCode);
            // OpenDND sets the monitor's DND flag.
            Assert.True((bool)(await Api.Eventually(() => client.Get("api/IndoorMonitor/" + id), m => (bool)m["DND"]))["DND"]);
            Assert.Equal(HttpStatusCode.NoContent, (await Api.From(ip).GetAsync($"api/MonitorAction?action=Registered&value={ip}")).StatusCode);
            // Registered sets the monitor's SIP IsLocalRegister, and once that is set the monitor
            // must also read as online.
            Assert.True((bool)(await Api.Eventually(() => client.Get("api/IndoorMonitor/" + id), m => (bool)m["SipAccount"]["IsLocalRegister"]))["IsDeviceOnLine"]);

            // A door panel's registration is recorded too.
            string panelIp = Api.DeviceIP();
            string panel = Qs(await Panel(client, flat, panelIp), "UUID");
            // The same Registered action from a panel's own IP sets the panel's IsLocalRegister.
            Assert.Equal(HttpStatusCode.NoContent, (await Api.From(panelIp).GetAsync($"api/MonitorAction?action=Registered&value={panelIp}")).StatusCode);
            Assert.True((bool)(await Api.Eventually(() => client.Get("api/DoorPanel/" + panel), p => (bool)p["SipAccount"]["IsLocalRegister"]))["SipAccount"]["IsLocalRegister"]);
        }

        [Fact]
        public async Task MonitorGetsKeyPressesAndFunctions()
        {
            var client = await Api.SignOn();
            var flat = await client.Flat();
            string ip = Api.DeviceIP();
            string id = Qs(await Monitor(client, flat, ip), "UUID");

            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Patch, "api/MonitorAction", new JsonObject { ["ID"] = id, ["Key"] = 1, ["Function"] = 1 })).StatusCode);
            // Besides the path, the request must carry exactly the Basic authorization value
            // shown.
            Assert.Contains(await Wait(ip, "/cgi-bin/key.cgi"), r => (string)r["path"] == "/cgi-bin/key.cgi?key=OK" && (string)r["auth"] == "Basic YWRtaW46cHc=");
            Assert.Contains(await Wait(ip, "/cgi-bin/function.cgi"), r => (string)r["path"] == "/cgi-bin/function.cgi?function=Reboot");
            // Sending the reboot function marks the monitor as Rebooting.
            Assert.True((bool)(await Api.Eventually(() => client.Get("api/IndoorMonitor/" + id), m => (bool)m["Rebooting"]))["Rebooting"]);
        }

        [Fact]
        public async Task PhoneServerStatusMarksAccountsRegisteredAndPingsTheDevices()
        {
            var client = await Api.SignOn();
            var flat = await client.Flat();
            string id = Qs(flat, "UUID"), call = Qs(flat["SipAccount"].AsObject(), "SipCallID");
            string monitor = Qs(await Monitor(client, flat, Api.DeviceIP()), "UUID");

            // The status body is a JSON array of call IDs reported as registered, here only the
            // flat's.
            var status = new StringContent(new JsonArray(call).ToJsonString(), System.Text.Encoding.UTF8, "application/json");
            // Posted from the loopback address, with no signed-on client.
            Assert.Equal(HttpStatusCode.NoContent, (await Api.From("127.0.0.1").PostAsync("api/PBXStatus", status)).StatusCode);
            // The flat's account must be marked remotely registered, and the monitor sharing that
            // account must read as online.
            Assert.True((bool)(await Api.Eventually(() => client.Get("api/Flat/" + id), f => (bool)f["SipAccount"]["IsRemoteRegister"]))["SipAccount"]["IsRemoteRegister"]);
            Assert.True((bool)(await Api.Eventually(() => client.Get("api/IndoorMonitor/" + monitor), m => (bool)m["IsDeviceOnLine"]))["IsDeviceOnLine"]);
            // Same log window as in the first test; an entry ending in is Registered must be
            // written for the flat.
            var logs = (await client.Get($"api/Flat?from={DateTime.Now.AddMinutes(-5):s}&to={DateTime.Now.AddMinutes(1):s}&type=10&id={id}")).AsArray();
            Assert.Contains(logs, l => ((string)l["Title"]).EndsWith("is Registered"));
        }
    }
}
