/*
 * Integration tests that drive a running server over HTTP through the Api helper. Each test signs
 * on, creates records with Add, reads them back, changes them with PUT, deletes them and checks
 * both status codes and stored values. Rule breaks are sent through Try, and the tests expect
 * Forbidden for them. Surnames, fob IDs, names and floors come from Api.Unique, so runs against a
 * shared server don't match each other's records. The config test also polls the PBX feed until a
 * change made through the API shows up there.
 */
using System.Net;
using System.Text.Json.Nodes;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Residents, service staff, fobs, holidays and the system config.
    /// </summary>
    public class PeopleTests
    {
        /// <summary>
        /// Builds a complete person body for both residents and service staff, whose callers then
        /// add FlatGUID or JobTitle. The unique LastName lets a surname search match only this
        /// person.
        /// </summary>
        private static JsonObject Person(string first)
        {
            return new JsonObject
            {
                ["Title"] = "Ms", ["FirstName"] = first, ["LastName"] = Api.Unique("Lee"), ["Birth"] = "1990-05-01T00:00:00", ["Gender"] = "F",
                ["Phone"] = "0123", ["Email"] = "a@b.c", ["vehicle"] = "AB12", ["Note1"] = ""
            };
        }

        /// <summary>
        /// History query for one record over a window from five minutes ago to one minute ahead,
        /// formatted with the sortable "s" pattern, so it covers changes made moments before;
        /// type=10 is passed as it stands.
        /// </summary>
        private static string Period(string controller, string id) =>
            $"api/{controller}?from={DateTime.Now.AddMinutes(-5):s}&to={DateTime.Now.AddMinutes(1):s}&type=10&id={id}";

        [Fact]
        public async Task ResidentsAreFoundChangedAndRemoved()
        {
            var client = await Api.SignOn();
            var flat = await client.Flat();
            var resident = Person("Ann");
            resident["FlatGUID"] = (string)flat["UUID"];
            await client.Add("UserResident", resident);
            // The UUID is read from the object passed to Add, so the test relies on Add writing
            // the server's id back into it.
            string id = (string)resident["UUID"];
            // A resident with no vehicle, email or note, as the sheet import makes them.
            await client.Add("UserResident", new JsonObject { ["FlatGUID"] = (string)flat["UUID"], ["FirstName"] = "Al", ["LastName"] = Api.Unique("Bare") });

            // Single fails on zero or several hits, so the unique surname must be the only match
            // under Estate T, Block T and Floor T.
            var found = (await client.Get($"api/UserResident?estate=Estate T&building=Block T&floor=Floor T&search={resident["LastName"]}")).AsArray();
            Assert.Equal(id, (string)found.Single()["UUID"]);
            resident["Phone"] = "0999";
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/UserResident", resident)).StatusCode);
            Assert.Equal("0999", (string)(await client.Get("api/UserResident/" + id))["Phone"]);
            // Two history entries are expected in the window: the add and the phone change.
            Assert.Equal(2, (await client.Get(Period("UserResident", id))).AsArray().Count);
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Delete, "api/UserResident/" + id)).StatusCode);
            // Deletion is checked against the full list, not just the single-record route.
            Assert.DoesNotContain((await client.Get("api/UserResident")).AsArray(), r => (string)r["UUID"] == id);

            // Ages count full years: born tomorrow, forty years back, the resident is still 39.
            string floor = Api.Unique("Floor ");
            // A fresh floor keeps the age search below from seeing anyone but the one resident
            // added to it.
            await client.Location("Estate T", "Block T", floor);
            var aged = await client.Add("Flat", new JsonObject { ["Estate"] = "Estate T", ["Building"] = "Block T", ["Floor"] = floor, ["Name"] = "Flat Age" });
            var birth = DateTime.Today.AddDays(1).AddYears(-40);
            await client.Add("UserResident", new JsonObject { ["FlatGUID"] = (string)aged["UUID"], ["FirstName"] = "Old", ["LastName"] = "Age", ["Birth"] = birth.ToString("s") });
            // Computes the expected age by the same full-years rule, and the search term is that
            // number, so the floor's only resident must match it.
            int age = DateTime.Today.Year - birth.Year - (birth.AddYears(DateTime.Today.Year - birth.Year) > DateTime.Today ? 1 : 0);
            Assert.Single((await client.Get($"api/UserResident?estate=Estate T&building=Block T&floor={floor}&search={age}")).AsArray());

            var homeless = Person("Bob");
            homeless["FlatGUID"] = Guid.NewGuid().ToString();
            // A FlatGUID that names no flat must be refused with Forbidden rather than stored.
            Assert.Equal(HttpStatusCode.Forbidden, await client.Try(HttpMethod.Post, "UserResident", homeless));
        }

        [Fact]
        public async Task ServiceStaffAreListedGetAFobAndAreRemoved()
        {
            var client = await Api.SignOn();
            var person = Person("Cleo");
            person["JobTitle"] = "Cleaner";
            await client.Add("UserService", person);
            string id = (string)person["UUID"];
            // Staff are found by UUID in the whole list, since other runs may have added more.
            Assert.Contains((await client.Get("api/UserService")).AsArray(), s => (string)s["UUID"] == id);

            person["JobTitle"] = "Caretaker";
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/UserService", person)).StatusCode);
            Assert.Equal("Caretaker", (string)(await client.Get("api/UserService/" + id))["JobTitle"]);
            // A fob is issued to this staff member so the delete below can be checked to remove it
            // too.
            await client.Add("Fob", new JsonObject { ["AccessID"] = Api.Unique("FOB"), ["UserGUID"] = id, ["AccessDoorList"] = new JsonArray("door"), ["AccessTimeList"] = new JsonArray("time") });
            // Expects two history entries for this staff member within the window.
            Assert.Equal(2, (await client.Get(Period("UserService", id))).AsArray().Count);

            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Delete, "api/UserService/" + id)).StatusCode);
            Assert.DoesNotContain((await client.Get("api/UserService")).AsArray(), s => (string)s["UUID"] == id);
            // Deleting the staff member must also leave no fob pointing at them.
            Assert.DoesNotContain((await client.Get("api/Fob")).AsArray(), f => (string)f["UserGUID"] == id);
        }

        [Fact]
        public async Task FobsAreIssuedChangedAndRemoved()
        {
            var client = await Api.SignOn();
            var resident = Person("Dan");
            resident["FlatGUID"] = (string)(await client.Flat())["UUID"];
            await client.Add("UserResident", resident);
            // The fob starts enabled so that switching it off below is a real change that the GET
            // can confirm.
            var fob = await client.Add("Fob", new JsonObject { ["AccessID"] = Api.Unique("FOB"), ["UserGUID"] = (string)resident["UUID"], ["AccessDoorList"] = new JsonArray("door"), ["AccessTimeList"] = new JsonArray("time"), ["IsFobEnabled"] = true });
            string id = (string)fob["UUID"];
            Assert.Contains((await client.Get("api/Fob")).AsArray(), f => (string)f["UUID"] == id);

            fob["IsFobEnabled"] = false;
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/Fob", fob)).StatusCode);
            Assert.False((bool)(await client.Get("api/Fob/" + id))["IsFobEnabled"]);
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Delete, "api/Fob/" + id)).StatusCode);
            // After deletion the single-record GET is expected to give null rather than fail.
            Assert.Null(await client.Get("api/Fob/" + id));
            // Removes the resident too, so the test leaves no record of its own behind.
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Delete, "api/UserResident/" + resident["UUID"])).StatusCode);
        }

        [Fact]
        public async Task FobNeedsADoorATimeAndAFreeID()
        {
            var client = await Api.SignOn();
            var resident = Person("Eve");
            resident["FlatGUID"] = (string)(await client.Flat())["UUID"];
            await client.Add("UserResident", resident);
            string oldId = Api.Unique("FOB"), accessId = Api.Unique("FOB");
            // The fob starts under oldId and is then renumbered; adding another fob with oldId
            // afterwards succeeds only if the renumbering released that ID.
            var renumbered = await client.Add("Fob", new JsonObject { ["AccessID"] = oldId, ["UserGUID"] = (string)resident["UUID"], ["AccessDoorList"] = new JsonArray("door"), ["AccessTimeList"] = new JsonArray("time") });
            renumbered["AccessID"] = accessId;
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/Fob", renumbered)).StatusCode);
            await client.Add("Fob", new JsonObject { ["AccessID"] = oldId, ["UserGUID"] = (string)resident["UUID"], ["AccessDoorList"] = new JsonArray("door"), ["AccessTimeList"] = new JsonArray("time") });

            // accessId is now held by the renumbered fob, so this body asks for an ID already in
            // use.
            var taken = new JsonObject { ["AccessID"] = accessId, ["UserGUID"] = (string)resident["UUID"], ["AccessDoorList"] = new JsonArray("door"), ["AccessTimeList"] = new JsonArray("time") };
            var noDoor = new JsonObject { ["AccessID"] = Api.Unique("FOB"), ["UserGUID"] = (string)resident["UUID"], ["AccessDoorList"] = new JsonArray(), ["AccessTimeList"] = new JsonArray("time") };
            var noTime = new JsonObject { ["AccessID"] = Api.Unique("FOB"), ["UserGUID"] = (string)resident["UUID"], ["AccessDoorList"] = new JsonArray("door"), ["AccessTimeList"] = new JsonArray() };
            foreach (var fob in new[] { taken, noDoor, noTime })
            {
                // Each of the three bodies (taken ID, empty door list, empty time list) must be
                // refused with Forbidden.
                Assert.Equal(HttpStatusCode.Forbidden, await client.Try(HttpMethod.Post, "Fob", fob));
            }
        }

        [Fact]
        public async Task HolidaysAreAddedChangedAndRemoved_AndMustEndAfterTheyStart()
        {
            var client = await Api.SignOn();
            // A two-day holiday whose From is before its To, so it passes the order rule checked
            // at the end.
            var holiday = await client.Add("Holiday", new JsonObject { ["Name"] = Api.Unique("Day "), ["FromTime"] = "2027-05-01T00:00:00", ["ToTime"] = "2027-05-03T00:00:00" });
            string id = (string)holiday["UUID"];
            Assert.Contains((await client.Get("api/Holiday")).AsArray(), h => (string)h["UUID"] == id);
            holiday["Name"] = Api.Unique("Day ");
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/Holiday", holiday)).StatusCode);
            Assert.Equal((string)holiday["Name"], (string)(await client.Get("api/Holiday/" + id))["Name"]);
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Delete, "api/Holiday/" + id)).StatusCode);
            Assert.Null(await client.Get("api/Holiday/" + id));

            // From lies after To, which the server must refuse with Forbidden.
            var backwards = new JsonObject { ["Name"] = Api.Unique("Day "), ["FromTime"] = "2027-05-03T00:00:00", ["ToTime"] = "2027-05-01T00:00:00" };
            Assert.Equal(HttpStatusCode.Forbidden, await client.Try(HttpMethod.Post, "Holiday", backwards));
        }

        [Fact]
        public async Task SystemConfigIsUpdatedOnlyUnderItsOwnGUID()
        {
            var client = await Api.SignOn();
            // The whole config is fetched and sent back, so the PUT carries the config's own UUID
            // along with the changed fields.
            var config = (await client.Get("api/SystemConfig")).AsObject();
            // A unique call ID gives a new extension key, so the PBX check cannot match one left
            // by an earlier run.
            string call = Api.Unique("9");
            config["ConciergeSIPAccount"]["SipCallID"] = call;
            config["MasterPin"] = "2468";
            Assert.Equal(HttpStatusCode.NoContent, (await client.Send(HttpMethod.Put, "api/SystemConfig", config)).StatusCode);
            Assert.Equal("2468", (string)(await client.Get("api/SystemConfig"))["MasterPin"]);
            // Eventually polls Api.Pbx until the extension for this call ID exists, then expects
            // its first name to be Concierge.
            Assert.Equal("Concierge", (string)(await Api.Eventually(Api.Pbx, p => p["extensions"][call] != null))["extensions"][call]["firstname"]);

            // Sending the same config under a new random UUID must fail with a server error.
            config["UUID"] = Guid.NewGuid().ToString();
            config["MasterPin"] = "1357";
            Assert.Equal(HttpStatusCode.InternalServerError, (await client.Send(HttpMethod.Put, "api/SystemConfig", config)).StatusCode);
            // The failed PUT must not have changed anything: the pin is still the one set above.
            Assert.Equal("2468", (string)(await client.Get("api/SystemConfig"))["MasterPin"]);
        }
    }
}
