/*
 * Exercises the installer web pages as a browser would, with url-encoded form posts and multipart
 * uploads sent through an HttpClient from Api.From that keeps cookies, so the session set by
 * LoggedIn carries into later requests. Outcomes are read back through the JSON API with a
 * signed-on Client, and for settings that reach the phone server, through Api.Pbx. Import tests
 * build their upload files in memory: configuration text as CRLF-separated lines, and a small
 * .xlsx produced by Sheet from rows of cells. The last test checks what the server set up at
 * start-up.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The installers' pages, posted as a browser would, and the start-up.
    /// </summary>
    public class PageTests
    {
        /// <summary>
        /// Keeps cookies so a session set by Home/Login is sent on later calls from the same
        /// client; each call gives a fresh client with no session.
        /// </summary>
        private static HttpClient Browser() => Api.From("127.0.0.1", cookies: true);

        /// <summary>
        /// Sends the pairs as a url-encoded form, requires 200 and returns the page HTML for
        /// searching. A refused login still answers 200, with a page lacking the logged-in text.
        /// </summary>
        private static async Task<string> Post(HttpClient browser, string path, params (string, string)[] fields)
        {
            var response = await browser.PostAsync(path, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadAsStringAsync();
        }

        private static async Task<HttpClient> LoggedIn()
        {
            var browser = Browser();
            // Logging in succeeds when the returned page contains the logged-in text; the client
            // then holds the session cookie.
            Assert.Contains("Logged in as", await Post(browser, "Home/Login", ("input_username", Api.InstallerUser), ("input_password", Api.InstallerPassword)));
            return browser;
        }

        /// <summary>
        /// Posts the bytes as part file under the given file name, plus check_remove as true or
        /// false, which the imports take as whether to remove existing data first. The response is
        /// returned unchecked so callers can read its text.
        /// </summary>
        private static async Task<HttpResponseMessage> Upload(HttpClient browser, string path, byte[] file, string name, bool remove)
        {
            var form = new MultipartFormDataContent
            {
                { new ByteArrayContent(file), "file", name },
                { new StringContent(remove ? "true" : "false"), "check_remove" }
            };
            return await browser.PostAsync(path, form);
        }

        [Fact]
        public async Task HomeShowsClientsAndLetsOnlyInstallersIn()
        {
            var client = await Api.SignOn();
            var browser = Browser();
            // The home page lists client IDs even without a login.
            Assert.Contains(client.ID, await browser.GetStringAsync("Home/Index"));
            // Staff credentials and a wrong installer password are both refused, so only installer
            // accounts get in.
            Assert.DoesNotContain("Logged in as", await Post(browser, "Home/Login", ("input_username", Api.StaffUser), ("input_password", Api.StaffPassword)));
            Assert.DoesNotContain("Logged in as", await Post(browser, "Home/Login", ("input_username", Api.InstallerUser), ("input_password", "wrong")));

            browser = await LoggedIn();
            Assert.Equal(HttpStatusCode.OK, (await browser.GetAsync("Config/Index")).StatusCode);
            Assert.Contains("input_username", await browser.GetStringAsync("Home/Logout"));
            // After logout the config page redirects again, so the session is ended server-side as
            // well as on the page.
            Assert.Equal(HttpStatusCode.Redirect, (await browser.GetAsync("Config/Index")).StatusCode);
        }

        [Fact]
        public async Task PagesSendStrangersHome()
        {
            var browser = Browser();
            // Every page here, with or without a query, must redirect a browser with no session to
            // the root path.
            foreach (var path in new[] { "Config/Index", "Config/AddEstate?input_newestate=X", "Backup/Index", "Backup/Sample", "Backup/Export" })
            {
                var response = await browser.GetAsync(path);
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                // OriginalString is read because Location may be a relative Uri, for which
                // AbsoluteUri throws.
                Assert.Equal("/", response.Headers.Location.OriginalString);
            }
        }

        [Fact]
        public async Task ConfigPageChangesEverySetting()
        {
            var browser = await LoggedIn();
            var client = await Api.SignOn();
            string estate = Api.Unique("Estate "), building = Api.Unique("Block "), floor = Api.Unique("Floor ");
            await Post(browser, "Config/AddEstate", ("input_newestate", estate));
            await Post(browser, "Config/AddBuilding", ("input_newbuilding", building));
            // The last post answers with the config page, which must list the estate added two
            // posts earlier.
            string page = await Post(browser, "Config/AddFloor", ("input_newfloor", floor));
            Assert.Contains(estate, page);
            var config = await client.Get("api/SystemConfig");
            Assert.Contains(building, config["BuildingList"].AsArray().Select(b => (string)b));
            Assert.Contains(floor, config["FloorList"].AsArray().Select(b => (string)b));

            await Post(browser, "Config/DeleteEstate", ("input_deleteestate", estate));
            await Post(browser, "Config/DeleteBuilding", ("input_deletebuilding", building));
            await Post(browser, "Config/DeleteFloor", ("input_deletefloor", floor));
            // The NTP field of this form ends up as ConciergeNetwork.NTP in the system config.
            await Post(browser, "Config/EditServerIP", ("input_datantp", "127.0.0.5"));
            string call = Api.Unique("9");
            // A fresh call ID for the concierge's own SIP account, so its extension can be found
            // on the phone server afterwards.
            await Post(browser, "Config/EditSIPAccount", ("input_csipserver", "127.0.0.1"), ("input_ccallid", call), ("input_caccount", call), ("input_cpassword", "pw"));
            // Flips the current AutoRecording so the check shows a change whatever the starting
            // value; sent as lower-case true or false.
            bool recording = !(bool)(await client.Get("api/SystemConfig"))["AutoRecording"];
            await Post(browser, "Config/Additional", ("AutoRecording", recording.ToString().ToLower()));

            config = await client.Get("api/SystemConfig");
            Assert.DoesNotContain(estate, config["EstateList"].AsArray().Select(b => (string)b));
            Assert.DoesNotContain(building, config["BuildingList"].AsArray().Select(b => (string)b));
            Assert.DoesNotContain(floor, config["FloorList"].AsArray().Select(b => (string)b));
            Assert.Equal("127.0.0.5", (string)config["ConciergeNetwork"]["NTP"]);
            Assert.Equal(call, (string)config["ConciergeSIPAccount"]["SipCallID"]);
            Assert.Equal(recording, (bool)config["AutoRecording"]);
            Assert.NotNull((await Api.Eventually(Api.Pbx, p => p["extensions"][call] != null))["extensions"][call]);
        }

        [Fact]
        public async Task BackupGivesTheSampleExportsAndImports()
        {
            var browser = await LoggedIn();
            var client = await Api.SignOn();
            Assert.Contains("Import Residents", await browser.GetStringAsync("Backup/Index"));
            Assert.StartsWith("# Concierge configuration template", await browser.GetStringAsync("Backup/Sample"));
            var flat = await client.Flat();
            // The export writes each flat as a Concierge.Location line of estate, building, floor
            // and name.
            Assert.Contains($"Concierge.Location = Estate T,Block T,Floor T,{flat["Name"]}", await browser.GetStringAsync("Backup/Export"));

            string estate = Api.Unique("Estate "), name = Api.Unique("Flat "), call = Api.Unique("1");
            // Key = value lines in blocks: a global block naming the estate, building and floor, a
            // location with its SIP call ID, password and server, and a door panel with its
            // network, SIP and config lines.
            string file = $"Concierge.Global =\r\nConcierge.Global.Estate = {estate}\r\nConcierge.Global.Building = Block I\r\nConcierge.Global.Floor = Floor I\r\n\r\n"
                + $"Concierge.Location = {estate},Block I,Floor I,{name}\r\nConcierge.Location.SIP = {call},pw,127.0.0.1\r\n\r\n"
                + $"Concierge.DoorPanel = {estate},Block I,Gate I,A3\r\nConcierge.DoorPanel.Network = {Api.DeviceIP()},00:11:22:33:44:66\r\n"
                + $"Concierge.DoorPanel.SIP = {Api.Unique("8")},pw,127.0.0.1\r\nConcierge.DoorPanel.Config = admin,pw,false,\r\n";
            // check_remove false, so data from other tests stays in place.
            var response = await Upload(browser, "Backup/Import", Encoding.UTF8.GetBytes(file), "config.txt", false);
            Assert.Contains("Data Import was successful!", await response.Content.ReadAsStringAsync());
            // The fresh estate means exactly one flat and one panel match the filters.
            var imported = (await client.Get($"api/Flat?estate={estate}&building=Block I&floor=Floor I")).AsArray().Single();
            Assert.Equal(name, (string)imported["Name"]);
            Assert.Equal(call, (string)imported["SipAccount"]["SipCallID"]);
            Assert.Equal("Gate I", (string)(await client.Get($"api/DoorPanel?estate={estate}&building=Block I")).AsArray().Single()["DeviceName"]);
        }

        [Fact]
        public async Task ImportWithAMalformedLineReportsItAndChangesNothing()
        {
            var browser = await LoggedIn();
            var client = await Api.SignOn();
            string estate = Api.Unique("Estate ");
            // The location line names only an estate and a building, with no floor or flat name.
            string file = $"Concierge.Global =\r\nConcierge.Global.Estate = {estate}\r\n\r\nConcierge.Location = {estate},Block I\r\n";
            // A door panel whose camera flag is neither true nor false.
            string panel = $"Concierge.Global =\r\nConcierge.Global.Estate = {estate}\r\n\r\nConcierge.DoorPanel = {estate},Block I,Gate I,A3\r\n"
                + $"Concierge.DoorPanel.Network = {Api.DeviceIP()},00:11:22:33:44:66\r\nConcierge.DoorPanel.SIP = {Api.Unique("8")},pw,127.0.0.1\r\nConcierge.DoorPanel.Config = admin,pw,maybe,\r\n";
            foreach (var (text, line) in new[] { (file, $"4: Concierge.Location = {estate},Block I"), (panel, "7: Concierge.DoorPanel.Config = admin,pw,maybe,") })
            {
                // Sent with check_remove true, yet afterwards the estate is absent and flats still
                // exist, so a failing import removes nothing and adds nothing.
                var response = await Upload(browser, "Backup/Import", Encoding.UTF8.GetBytes(text), "config.txt", true);
                Assert.Contains($"Error in Line {line}", await response.Content.ReadAsStringAsync());
                Assert.DoesNotContain(estate, (await client.Get("api/SystemConfig"))["EstateList"].AsArray().Select(e => (string)e));
                Assert.NotEmpty((await client.Get("api/Flat")).AsArray());
            }
        }

        [Fact]
        public async Task ResidentsAreImportedFromASheet()
        {
            var browser = await LoggedIn();
            var client = await Api.SignOn();
            string number = Api.Unique(""), last = Api.Unique("Smith");
            await client.Location("Woodland", "Ground Floor", "Floor W");
            // The sheet's Full Address, the number then Ground Floor, Woodland, must be matched to
            // this flat's name and location.
            var flat = await client.Add("Flat", new JsonObject { ["Estate"] = "Woodland", ["Building"] = "Ground Floor", ["Floor"] = "Floor W", ["Name"] = "Flat " + number });

            // Two title rows come before the header row.
            var rows = new[]
            {
                new object[] { "Resident list" },
                new object[] { "Exported" },
                new object[] { "No", "Full Address", "Full Name", "Contact Value", "Tenancy Start Date", "Relationship to Head of Household" },
                // A column with no header is left out.
                new object[] { 1, $"{number} Ground Floor, Woodland", $"Mr John {last}", "0777", 45000, "Head", "x" }
            };
            await Upload(browser, "Backup/ImportResidentData", Sheet(rows), "residents.xlsx", false);
            // Full Name Mr John plus the surname yields FirstName John and the surname as
            // LastName, leaving the title out; the number cell in the tenancy column comes back as
            // the Birth value asserted below.
            var resident = (await client.Get("api/UserResident")).AsArray().Single(r => (string)r["LastName"] == last);
            Assert.Equal((string)flat["UUID"], (string)resident["FlatGUID"]);
            Assert.Equal("John", (string)resident["FirstName"]);
            Assert.Equal("0777", (string)resident["Phone"]);
            Assert.Equal("2023-03-15T00:00:00", (string)resident["Birth"]);

            // A sheet that fails partway through, here on a blank tenancy date, changes nothing.
            var broken = rows.Append(new object[] { 2, $"{number} Ground Floor, Woodland", $"Ms Jane {last}", "0778", "", "Spouse" }).ToArray();
            // check_remove true, yet the broken sheet must leave the resident imported before in
            // place.
            await Upload(browser, "Backup/ImportResidentData", Sheet(broken), "residents.xlsx", true);
            Assert.Contains((await client.Get("api/UserResident")).AsArray(), r => (string)r["UUID"] == (string)resident["UUID"]);

            // Removing first takes every resident out, and the sheet's are written again.
            await Upload(browser, "Backup/ImportResidentData", Sheet(rows), "residents.xlsx", true);
            // With removal first, exactly one resident remains across all flats, and its new UUID
            // shows it was written afresh rather than kept.
            var left = (await client.Get("api/UserResident")).AsArray();
            Assert.Equal(last, (string)left.Single()["LastName"]);
            Assert.NotEqual((string)resident["UUID"], (string)left.Single()["UUID"]);
        }

        [Fact]
        public async Task StartUpLoadsTheStoredDataAndTheDefaultConfig()
        {
            var client = await Api.SignOn();
            Assert.False(string.IsNullOrEmpty((string)(await client.Get("api/SystemConfig"))["UUID"]));
            // Log type 1 over the past day must include the entry written when start-up loading
            // finished.
            var logs = (await client.Get($"api/Log?from={DateTime.Now.AddDays(-1):s}&to={DateTime.Now.AddMinutes(1):s}&type=1")).AsArray();
            Assert.Contains(logs, l => (string)l["Title"] == "Data Management Init Finished");
        }

        /// <summary>
        /// A one-sheet .xlsx with text and number cells from A1.
        /// </summary>
        private static byte[] Sheet(object[][] rows)
        {
            const string rels = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            // Each entry maps a zip path to its XML: content types, root relationships pointing to
            // the workbook, the workbook naming one sheet, its relationship to that sheet, and the
            // sheet data. Cells are addressed by a letter from A plus their index and a row from
            // 1, e.g. the third cell of the fourth row is C4, so letters hold for up to 26
            // columns. Strings become escaped inline strings; any other value is written through
            // ToString inside a v element.
            var parts = new Dictionary<string, string>
            {
                ["[Content_Types].xml"] = "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                    + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>",
                ["_rels/.rels"] = $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{rels}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>",
                ["xl/workbook.xml"] = $"<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"{rels}\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>",
                ["xl/_rels/workbook.xml.rels"] = $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{rels}/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>",
                ["xl/worksheets/sheet1.xml"] = "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>" + string.Concat(rows.Select((row, r) =>
                    $"<row r=\"{r + 1}\">" + string.Concat(row.Select((cell, c) => $"<c r=\"{(char)('A' + c)}{r + 1}\"" + (cell is string text
                        ? $" t=\"inlineStr\"><is><t>{System.Security.SecurityElement.Escape(text)}</t></is></c>" : $"><v>{cell}</v></c>"))) + "</row>")) + "</sheetData></worksheet>"
            };
            // The archive has to be disposed before ToArray because the zip's central directory is
            // written on dispose, which is why its using block closes first.
            using var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                foreach (var part in parts)
                {
                    // Disposing the writer flushes it and closes the entry stream before the next
                    // entry is made; a ZipArchive in Create mode allows only one open entry at a
                    // time.
                    using var writer = new StreamWriter(zip.CreateEntry(part.Key).Open());
                    writer.Write(part.Value);
                }
            }
            return stream.ToArray();
        }
    }
}
