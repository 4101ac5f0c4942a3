using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Access times, controllers and doors, and the controllers' own calls.
    /// </summary>
    public class AccessTests
    {
        /// <summary>
        /// Sixteen ASCII characters, so a 128-bit AES key. It is registered with each controller
        /// and also used by FromController and Decrypt, so all three must agree.
        /// </summary>
        private const string Key = "0123456789abcdef";

        /// <summary>
        /// Adds the location to the system config first, then posts a controller whose name, serial
        /// number and device ID come from Api.Unique. Its Network block carries the given address.
        /// The posted object is returned with its UUID filled in by Client.Add.
        /// </summary>
        private static async Task<JsonObject> Controller(Client client, string ip, bool pushToExit = true)
        {
            await client.Location("Estate T", "Block T", "Floor T");
            return await client.Add("AccessController", new JsonObject
            {
                ["Estate"] = "Estate T", ["Building"] = "Block T", ["DeviceName"] = Api.Unique("Controller "), ["SerialNumber"] = Api.Unique("SN"),
                ["DeviceID"] = Api.Unique("D"), ["Network"] = Api.Network(ip), ["ServerIP"] = "127.0.0.1", ["AES"] = Key, ["EnablePushToExit"] = pushToExit
            });
        }

        /// <summary>
        /// Only builds the door object; callers decide whether it goes through Add, which asserts
        /// success, or Try, which returns the status.
        /// </summary>
        private static JsonObject Door(JsonObject controller, string index)
        {
            return new JsonObject { ["ControllerGUID"] = (string)controller["UUID"], ["Index"] = index, ["Estate"] = "Estate T", ["Building"] = "Block T", ["Name"] = Api.Unique("Door ") };
        }

        /// <summary>
        /// Sends the JSON as a controller does: DATAS= and the Base64 of its AES-ECB encryption.
        /// </summary>
        private static async Task<HttpResponseMessage> FromController(string ip, string path, JsonObject message)
        {
            // Zero padding fills the JSON with NUL bytes up to a multiple of 16, and Decrypt
            // strips them again. Posting through Api.From(ip) makes the call come from the
            // controller's address.
            using var aes = Aes.Create();
            aes.Key = Encoding.ASCII.GetBytes(Key);
            string body = "DATAS=" + Convert.ToBase64String(aes.EncryptEcb(Encoding.ASCII.GetBytes(message.ToJsonString()), PaddingMode.Zeros));
            return await Api.From(ip).PostAsync(path, new StringContent(body));
        }

        /// <summary>
        /// Reads a DATAS={hex} answer or remote action.
        /// </summary>
        private static JsonNode Decrypt(string datas)
        {
            using var aes = Aes.Create();
            aes.Key = Encoding.ASCII.GetBytes(Key);
            // Drops the seven characters of DATAS={ and the closing brace. What remains must be an
            // even-length hex string, since Convert.FromHexString throws otherwise.
            string hex = datas.Substring("DATAS={".Length).TrimEnd('}');
            return JsonNode.Parse(Encoding.ASCII.GetString(aes.DecryptEcb(Convert.FromHexString(hex), PaddingMode.Zeros)).TrimEnd('\0'));
        }

        [Fact]
        public async Task AccessTimesAreAddedChangedAndRemoved()
        {
            var client = await Api.SignOn();
            // Only the fields set here are read back later, so the 2027 date plays no part in this
            // test.
            var time = await client.Add("AccessTime", new JsonObject { ["Name"] = Api.Unique("Day "), ["FromTime"] = "2027-01-01T08:00:00", ["ToTime"] = "2027-01-01T18:00:00" });
            string id = (string)time["UUID"];
            Assert.Contains((await client.Get("api/AccessTime")).AsArray(), t => (string)t["UUID"] == id);
            time["ToTime"] = "2027-01-01T20:00:00";
            // The update is a PUT of the whole object, and its success is 204 rather than 200.
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/AccessTime", time)).StatusCode);
            Assert.Equal("2027-01-01T20:00:00", (string)(await client.Get("api/AccessTime/" + id))["ToTime"]);
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Delete, "api/AccessTime/" + id)).StatusCode);
            // After deletion the server still answers 200 for the id, but with a JSON null body,
            // which Client.Get returns as null.
            Assert.Null(await client.Get("api/AccessTime/" + id));
        }

        [Fact]
        public async Task ControllerIsManagedAndTakesRemoteActions()
        {
            var client = await Api.SignOn();
            string ip = Api.DeviceIP();
            var controller = await Controller(client, ip);
            string id = (string)controller["UUID"];
            // The list is filtered by estate and building. The test only checks that the new
            // controller is among the results.
            Assert.Contains((await client.Get("api/AccessController?estate=Estate T&building=Block T")).AsArray(), c => (string)c["UUID"] == id);

            controller["DeviceName"] = Api.Unique("Controller ");
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/AccessController", controller)).StatusCode);
            Assert.Equal((string)controller["DeviceName"], (string)(await client.Get("api/AccessController/" + id))["DeviceName"]);

            // A PATCH carries a remote action, made of the controller id and a function number.
            // The test then expects the number to reach the controller at /RemoteControl and a log
            // entry titled OPEN_DOOR_B.
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Patch, "api/AccessController", new JsonObject { ["ID"] = id, ["Function"] = 4 })).StatusCode);
            var sent = (await Api.Eventually(() => Api.DeviceRequests(ip), r => r.Count > 0)).Single();
            Assert.Equal("/RemoteControl", (string)sent["path"]);
            Assert.Equal(4, (int)Decrypt((string)sent["body"])["Function"]);
            // The :s format gives sortable local times such as 2027-01-01T08:00:00. The window
            // runs from five minutes before now to one minute after, and the query asks for type 2
            // logs of this controller.
            var logs = (await client.Get($"api/AccessController?from={DateTime.Now.AddMinutes(-5):s}&to={DateTime.Now.AddMinutes(1):s}&type=2&id={id}")).AsArray();
            Assert.Contains(logs, l => ((string)l["Title"]).StartsWith("Remote action OPEN_DOOR_B"));

            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Delete, "api/AccessController/" + id)).StatusCode);
            Assert.Null(await client.Get("api/AccessController/" + id));
        }

        [Fact]
        public async Task DoorsTakeAFreeSlotOfTheirController()
        {
            var client = await Api.SignOn();
            var controller = await Controller(client, Api.DeviceIP());
            var door = await client.Add("AccessDoor", Door(controller, "0"));
            string id = (string)door["UUID"];
            // Slot 0 is now taken, so a second door there is refused with 403. Index 2 is expected
            // to be refused as well.
            Assert.Equal(HttpStatusCode.Forbidden, await client.Try(HttpMethod.Post, "AccessDoor", Door(controller, "0")));
            Assert.Equal(HttpStatusCode.Forbidden, await client.Try(HttpMethod.Post, "AccessDoor", Door(controller, "2")));

            Assert.Contains((await client.Get("api/AccessDoor?estate=Estate T&building=Block T")).AsArray(), d => (string)d["UUID"] == id);
            door["Name"] = Api.Unique("Door ");
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/AccessDoor", door)).StatusCode);
            Assert.Equal((string)door["Name"], (string)(await client.Get("api/AccessDoor/" + id))["Name"]);
            // Exactly two type-10 entries are expected for this door in the window at this point,
            // after one add and one change.
            var logs = (await client.Get($"api/AccessDoor?from={DateTime.Now.AddMinutes(-5):s}&to={DateTime.Now.AddMinutes(1):s}&type=10&id={id}")).AsArray();
            Assert.Equal(2, logs.Count);
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Delete, "api/AccessDoor/" + id)).StatusCode);
            Assert.Null(await client.Get("api/AccessDoor/" + id));
            // Once the door is deleted its slot is free again, and Add asserts that a new door on
            // slot 0 succeeds.
            await client.Add("AccessDoor", Door(controller, "0"));
        }

        [Fact]
        public async Task ControllerDeviceIDIsTakenOnce()
        {
            var client = await Api.SignOn();
            var controller = await Controller(client, Api.DeviceIP());
            // The clone keeps DeviceID and SerialNumber. UUID is set to null so that Try assigns a
            // new one through ??=, and the name and network get fresh values, so only the kept
            // fields repeat.
            var copy = controller.DeepClone().AsObject();
            copy["UUID"] = null;
            copy["DeviceName"] = Api.Unique("Controller ");
            copy["Network"] = Api.Network(Api.DeviceIP());
            Assert.Equal(HttpStatusCode.Forbidden, await client.Try(HttpMethod.Post, "AccessController", copy));
        }

        [Fact]
        public async Task CloudAccessOpensForAFobsCardAndForAButtonOnlyWithPushToExit()
        {
            var client = await Api.SignOn();
            string ip = Api.DeviceIP();
            // The controller has push to exit turned off, and the door takes its slot 1.
            var door = await client.Add("AccessDoor", Door(await Controller(client, ip, pushToExit: false), "1"));
            var time = await client.Add("AccessTime", new JsonObject { ["Name"] = Api.Unique("All day "), ["FromTime"] = "2027-01-01T00:00:00", ["ToTime"] = "2027-01-01T23:59:59" });
            // Client.Flat adds a new flat, with its location, for the resident to live in.
            var resident = await client.Add("UserResident", new JsonObject { ["FlatGUID"] = (string)(await client.Flat())["UUID"], ["FirstName"] = "Fay", ["LastName"] = Api.Unique("Card") });
            string card = Api.Unique("7");
            // The fob ties the card to this one door and to the all-day time, and is enabled.
            await client.Add("Fob", new JsonObject { ["AccessID"] = card, ["UserGUID"] = (string)resident["UUID"], ["AccessDoorList"] = new JsonArray((string)door["UUID"]), ["AccessTimeList"] = new JsonArray((string)time["UUID"]), ["IsFobEnabled"] = true });
            // The fob's card opens its door; an unknown card and the button, without push to exit, do not.
            foreach (var (cardNumber, type, expected) in new[] { (card, 0, "1"), (Api.Unique("7"), 0, "0"), (card, 3, "0") })
            {
                // Every case sends the same reader, status and input, and changes only the card
                // and the type. The expected AcsRes is "1" where the door should open and "0"
                // where it should not.
                var request = new JsonObject { ["Card"] = cardNumber, ["type"] = type, ["Reader"] = "1", ["Status"] = "00", ["Input"] = "01" };
                var response = await FromController(ip, "api/CloudAccess", request);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal(expected, (string)Decrypt(await response.Content.ReadAsStringAsync())["AcsRes"]);
            }
            // This is a fresh address with no controller registered on it.
            var refused = await FromController(Api.DeviceIP(), "api/CloudAccess", new JsonObject { ["type"] = 0, ["Status"] = "00", ["Input"] = "00" });
            Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        }

        [Fact]
        public async Task StatusUpdatesControllerAndDoorsAndRunsTheFireRule()
        {
            var client = await Api.SignOn();
            // The listener connects before any change, so that the Update for the door lands in
            // its queue.
            var listener = await Hub.Connect(client);
            string ip = Api.DeviceIP();
            var controller = await Controller(client, ip);
            string id = (string)controller["UUID"];
            var door = await client.Add("AccessDoor", Door(controller, "0"));

            // ID is the controller's DeviceID, not its UUID. The Key value is expected back
            // unchanged in the answer.
            var status = new JsonObject { ["ID"] = (string)controller["DeviceID"], ["Key"] = "k42", ["Status"] = "41", ["Input"] = "20" };
            var response = await FromController(ip, "api/CloudAccessStatus", status);
            Assert.Equal("k42", (string)Decrypt(await response.Content.ReadAsStringAsync())["Key"]);
            // Eventually waits until a read shows InputStateFire, and OutputRelayAState is checked
            // on that same read.
            Assert.True((bool)(await Api.Eventually(() => client.Get("api/AccessController/" + id), c => (bool)c["InputStateFire"]))["OutputRelayAState"]);
            // The test expects STATUS 65 for the Status "41" it sent.
            Assert.Equal(65, (int)(await client.Get("api/AccessController/" + id))["STATUS"]);
            Assert.True((bool)(await client.Get("api/AccessDoor/" + (string)door["UUID"]))["DoorStatus"]);
            // Poll returns everything queued since connecting. That includes the Update message
            // whose first argument names the AccessDoor table.
            Assert.Contains(await listener.Poll(), m => (string)m["M"] == "Update" && (string)m["A"][0] == "AccessDoor");

            // After this second identical status, the test expects exactly one request to the
            // controller's address, carrying Function 8.
            await FromController(ip, "api/CloudAccessStatus", status);
            var alarm = await Api.Eventually(() => Api.DeviceRequests(ip), r => r.Count > 0);
            Assert.Equal(8, (int)Decrypt((string)alarm.Single()["body"])["Function"]);
        }
    }
}
