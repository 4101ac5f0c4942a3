/*
 * Admin-only MVC controller that moves data in and out of the server. Every action first checks
 * that the session holds a UserAdmin, and otherwise redirects to the home page. Export writes the
 * text made by BackupManagement to a timestamped file and sends it back, Sample serves a built-in
 * template, and Import passes an uploaded text file to BackupManagement. ImportResidentData reads
 * an uploaded Excel workbook through Office interop, turns its rows into residents attached to
 * existing flats, and adds them after optionally clearing the stored residents. Import errors are
 * shown on the Index view through ViewBag.ImportError.
 */
using Microsoft.CSharp.RuntimeBinder;
using Server.Management;
using Server.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Mvc;

namespace Server.Areas
{
    public class BackupController : Controller
    {
        /// <summary>
        /// Returns true only when the session's "user" entry is a UserAdmin. A missing entry or any
        /// other type returns false, so each action below treats a non-admin session like a
        /// logged-out one.
        /// </summary>
        private bool VerifyLogin()
        {
            if (!(Session["user"] is UserAdmin))
            {
                return false;
            }
            return true;
        }

        public int duplicatetest(UserResident temp) {

            IEnumerable<UserResident> userResidents = DataManagement.GetResidents();
            if (userResidents.First().FirstName.Equals("Alex"))
            {
                return 1;
            }
            return 0;
        }

        public ActionResult Index()
        {
            if (!VerifyLogin()) return RedirectToAction("Index", "Home");
            // The Index view gets the current system configuration through ViewBag.
            ViewBag.SystemConfig = DataManagement.SYSTEMCONFIG;
            return View();
        }

        public ActionResult Sample()
        {
            if (!VerifyLogin()) return RedirectToAction("Index", "Home");
            // The template text comes from the assembly resources and is encoded with the platform
            // default code page, the same encoding Export uses for its file.
            return File(System.Text.Encoding.Default.GetBytes(global::Server.Properties.Resources.ConciergeConfig), "text/plain", "GA Concierge Template.txt");
        }

        public ActionResult Export()
        {
            if (!VerifyLogin()) return RedirectToAction("Index", "Home");
            UserAdmin user = Session["user"] as UserAdmin;
            // The request is logged before any work starts, so it is recorded even if the export
            // then fails.
            LogManagement.Create(LogType.General, "Data Export Request", user.ToString(), user);
            string content = BackupManagement.Export();
            string folder = "C:\\inetpub\\autop\\Export\\";
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            // The name holds day, month, year, hours, minutes and seconds. Two exports in the same
            // second get the same name, and because the writer below opens with append set to
            // false, the later one replaces the file.
            string fileName = "GA Concierge " + System.DateTime.Now.ToString("[dd.MM.yyyy HH.mm.ss]") + ".txt";
            using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(folder + fileName, false, System.Text.Encoding.Default))
            {
                streamWriter.Write(content);
                streamWriter.Flush();
                streamWriter.Close();
            }
            // The file is read back from disk rather than sent from memory, so its copy stays in
            // the Export folder.
            return File(folder + fileName, "text/plain", fileName);
        }

        public ActionResult Import(HttpPostedFileBase file, bool check_remove)
        {
            if (!VerifyLogin()) return RedirectToAction("Index", "Home");
            UserAdmin user = Session["user"] as UserAdmin;
            LogManagement.Create(LogType.General, "Data Import Request", user.ToString(), user);
            // A missing or empty upload skips the import and just shows the Index view with no
            // error.
            if (file != null && file.ContentLength > 0)
            {
                BackupManagement.Export();
                string folder = "C:\\inetpub\\autop\\Import\\";
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                string fileName = "GA Concierge " + System.DateTime.Now.ToString("[dd.MM.yyyy HH.mm.ss]") + ".txt";
                // The upload is stored under the Import folder and BackupManagement reads it from
                // that path; the copy is kept afterwards.
                file.SaveAs(folder + fileName);
                try
                {
                    BackupManagement.Import(folder + fileName, check_remove);
                    // When Import returns normally, its LastErrorReport is shown; when it throws,
                    // only the exception message is shown.
                    ViewBag.ImportError = BackupManagement.LastErrorReport;
                }
                catch (Exception ex)
                {
                    ViewBag.ImportError = ex.Message;
                }
            }
            return View("Index");
        }

        public ActionResult ImportResidentData(HttpPostedFileBase file, bool check_remove)
        {
            if (!VerifyLogin()) return RedirectToAction("Index", "Home");
            UserAdmin user = Session["user"] as UserAdmin;
            LogManagement.Create(LogType.General, "Resident Data Import Request", user.ToString(), user);
            if (file != null && file.ContentLength > 0)
            {
                BackupManagement.Export();
                string folder = "C:\\inetpub\\autop\\Import\\";
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                string fileName = "GA Resident " + System.DateTime.Now.ToString("[dd.MM.yyyy HH.mm.ss]") + ".xlsx";
                file.SaveAs(folder + fileName);
                Microsoft.Office.Interop.Excel.Application application;
                // Opening the workbook starts an Excel instance on the server. The application is
                // kept in a variable so the finally block can quit it.
                Microsoft.Office.Interop.Excel.Workbook workbook = (application = new Microsoft.Office.Interop.Excel.Application()).Workbooks.Open(folder + fileName);
                // Sheets is 1-based, so only the first worksheet is read.
                Microsoft.Office.Interop.Excel._Worksheet worksheet = workbook.Sheets[1];
                Microsoft.Office.Interop.Excel.Range usedRange = worksheet.UsedRange;
                try
                {
                    // Cells on the used range are indexed relative to its top-left cell, so row 3
                    // and column 2 below count from where the sheet's data begins, not from A1.
                    int count = usedRange.Rows.Count;
                    int columnCount = usedRange.Columns.Count;
                    UserResident resident = BaseObj.NewInstance<UserResident>();
                    // The sheet's residents are collected first. Only once every row has been read are
                    // the residents removed (when check_remove is set) and the new ones added, so a
                    // sheet that fails partway through leaves the stored residents as they were.
                    List<UserResident> newUsers = new List<UserResident>();

                    // Rows from the third to the last are read, and column 1 is never read.
                    for (int i = 3; i <= count; i++)
                    {
                        string title = null;
                        string firstName = null;
                        string lastName = null;
                        string flatName = null;
                        string floor = null;
                        string fullName = null;
                        string phone = null;
                        string tenancyStartDate = null;
                        string relationship = null;
                        for (int j = 2; j <= columnCount; j++)
                        {
                            if (usedRange.Cells[i, j] != null)
                            {
                                // An empty cell gives an empty string rather than null.
                                string cellValue = (usedRange.Cells[i, j]).Value2 != null ? (usedRange.Cells[i, j]).Value2.ToString() : string.Empty;
                                // Headers are read from row 3 of the used range. Columns whose header
                                // is empty or matches no case are ignored.
                                string header = usedRange.Cells[3, j].Value2?.ToString();

                                switch (header)
                                {
                                    case "Full Address":
                                        // Example: "12 Ground Floor, Main Road" splits on the
                                        // comma into two parts. The first part splits on spaces
                                        // into "12", which gives flat name "Flat 12", and the
                                        // remaining words are rejoined with single spaces, which
                                        // gives floor "Ground Floor". An address without a comma
                                        // leaves both flat name and floor null.
                                        string[] addressComponents = cellValue.Split(',');

                                        if (addressComponents.Length > 1)
                                        {
                                            string[] subcomponents = addressComponents[0].Split(' ');
                                            flatName = subcomponents[0];
                                            flatName = "Flat " + flatName;

                                            for(int k = 1; k < subcomponents.Length; k++) 
                                            {
                                                floor += subcomponents[k];
                                                if (k != subcomponents.Length - 1) {
                                                    floor += " ";
                                                } 
                                            }
                                        }
                                        break;

                                    case "Contact Value":
                                        phone = cellValue;
                                        break;

                                    case "Full Name":
                                        fullName = cellValue;
                                        break;

                                    case "Tenancy Start Date":
                                        tenancyStartDate = cellValue;
                                        break;

                                    case "Relationship to Head of Household":
                                        relationship = cellValue;
                                        break;
                                }
                            }
                        }

                        string apartment = "Woodland";
                        // The name is split into title, first and last name only when it has more
                        // than two space-separated parts. Empty parts from repeated spaces are
                        // skipped and words after the third are dropped, so "Mr  John Smith Jr"
                        // gives Mr, John and Smith, while a two-word name leaves all three null.
                        string[] names = fullName.Split(' ');
                        if (names.Length > 2) {
                            int words = 0;
                            for (int j = 0; j < names.Length; j++)
                            {
                                if (!names[j].Equals(""))
                                {
                                    if (words == 0)
                                    {
                                        title = names[j];
                                    }

                                    if (words == 1)
                                    {
                                        firstName = names[j];
                                    }

                                    if (words == 2)
                                    {
                                        lastName = names[j];
                                    }
                                    words++;
                                }
                            }
                        }

                        // Flats are looked up by floor in the fixed apartment, then matched
                        // exactly on Name, such as "Flat 12".
                        IEnumerable<Flat> flats = from x in DataManagement.GetFlat(apartment, floor, null, null)
                                                  where x.Name.Equals(flatName)
                                                  select x;
                        IEnumerable<UserResident> residents = (check_remove ? new UserResident[0] : DataManagement.GetResidents()).Concat(newUsers);
                        // A row is treated as a known resident when its full-name text equals the
                        // ToString of a resident that stays or of one taken earlier from the same
                        // file, so the comparison is exact and case-sensitive.
                        bool known = residents.ToList().ConvertAll((UserResident x) => x.ToString()).Contains(fullName);
                        // A row becomes a resident only when its name is new and at least one
                        // matching flat exists; otherwise it is skipped without a message. When
                        // several flats match, the first one is used.
                        if (!known && flats.Count() > 0)
                        {
                            UserResident newUser = BaseObj.NewInstance<UserResident>();
                            newUser.Title = title;
                            newUser.FirstName = firstName;
                            // The tenancy start cell holds an Excel serial date (an OLE Automation
                            // date), which is converted here. A blank or non-numeric cell makes
                            // double.Parse throw, and that aborts the whole import before anything is
                            // changed. The date is stored through SetBirthDay.
                            DateTime dateTime = DateTime.FromOADate(double.Parse(tenancyStartDate));
                            newUser.SetBirthDay(dateTime);
                            newUser.LastName = lastName;
                            newUser.FlatGUID = flats.First().UUID;
                            newUser.Phone = phone;
                            newUser.Note1 = relationship;
                            newUsers.Add(newUser);
                        }
                    }
                    if (check_remove)
                    {
                        // Clearing happens only after every row has been read and just before
                        // adding. The blank resident made before the loop is passed to truncate
                        // here and is used nowhere else.
                        DataManagement.truncate(resident);
                    }
                    foreach (UserResident newUser in newUsers)
                    {
                        // A failure while adding or notifying does not stop the rest of the import;
                        // it is reported on the page.
                        try
                        {
                            // The model returned by AddModel is the one passed on to clients as an
                            // insert notification.
                            ClientManagement.NotifyMsgInsert(DataManagement.AddModel(newUser), null);
                        }
                        catch (Exception ex)
                        {
                            // Each failure adds one line with the resident's name and the message,
                            // so several failures are listed together.
                            ViewBag.ImportError += String.Format("{0}: {1}\r\n", newUser.ToString(), ex.Message);
                        }
                    }
                }
                finally
                {
                    // The COM objects are released in reverse order of acquisition and Excel is quit,
                    // even when the import fails, so no Excel process stays running on the server.
                    Marshal.ReleaseComObject(usedRange);
                    Marshal.ReleaseComObject(worksheet);
                    ((Microsoft.Office.Interop.Excel._Workbook)workbook).Close(Missing.Value, Missing.Value, Missing.Value);
                    Marshal.ReleaseComObject(workbook);
                    // Quit comes after the workbook is closed and released, and the application
                    // itself is released last.
                    application.Quit();
                    Marshal.ReleaseComObject(application);
                }
            }
            return View("Index");
        }

    }
}
